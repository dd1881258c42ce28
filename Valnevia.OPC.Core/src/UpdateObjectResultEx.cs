using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// Result of a change of one object made by AddObjectsEx, MoveObject or SetLink.
    /// </summary>
    [DataContract]
    public class UpdateObjectResultEx : UpdateObjectResult
    {
    }
}
