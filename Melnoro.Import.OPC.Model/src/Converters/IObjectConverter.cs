/*
 * Contract for turning a controller and one of its objects into OPC objects.
 */
using System.Collections.Generic;

using Melnoro.ImportExport;

namespace Melnoro.Import.OPC.Model.Converters
{
    public interface IObjectConverter
    {
        IEnumerable<OpcObject> Convert(SmallObject controller, SmallObject @object);
    }
}
