/*
 * Contract for types that return a sequence of IObjectBase objects on request.
 */
using System.Collections.Generic;
using Grid;

namespace Melnoro.Model.KP.Controllers
{
    public interface IConfigurationObject
    {
        IEnumerable<IObjectBase> GetConfigurationObjects();
    }
}
