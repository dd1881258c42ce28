using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// Identity of a parameter of a plug-in (plug-in 0: the service itself).
    /// </summary>
    [DataContract]
    public class ParameterIdentity
    {
        [DataMember]
        public int PluginId;

        [DataMember]
        public long Id;
    }
}
