/*
 * Serializable enum of plugin lifecycle states, including transitional Starting and Stopping.
 */
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    [DataContract] public enum PluginRunState { [EnumMember]Stopped, [EnumMember]Starting, [EnumMember]Started, [EnumMember]Stopping }
}
