using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// An object to add in AddObjectsEx.
    /// </summary>
    [DataContract]
    public class NewObjectDataEx : NewObjectData
    {
    }
}
