using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// A self-diagnostic event of a driver host: sent by the native driver as a structure
    /// (PtrToStructure) and passed on to the plug-in through the callback contract.
    /// </summary>
    [DataContract]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class SelfDiagnosticData
    {
        [DataMember]
        public TSelfDiagnosticCode Code;

        /// <summary>
        /// Module the event comes from.
        /// </summary>
        [DataMember]
        [MarshalAs(UnmanagedType.LPWStr)]
        public string PluginModule;

        [DataMember]
        public int HostId;

        /// <summary>
        /// Text of the event.
        /// </summary>
        [DataMember]
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Data;

        public SelfDiagnosticData()
        {
        }

        public SelfDiagnosticData(TSelfDiagnosticCode code, string module, int hostId, string msg)
        {
            Code = code;
            PluginModule = module;
            HostId = hostId;
            Data = msg;
        }

        public override string ToString()
        {
            return Code + " " + PluginModule + " (" + HostId + "): " + Data;
        }
    }
}
