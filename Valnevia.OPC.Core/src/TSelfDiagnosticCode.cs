/*
 * Serializable enum of self-diagnostic codes covering hangs, exceptions, detected windows, host
 * crashes and memory leaks.
 */
using System.Runtime.Serialization;


namespace Valnevia.OPC.Core
{
    [DataContract] public enum TSelfDiagnosticCode {[EnumMember]sdcTimerProcHangs, [EnumMember]sdcException, [EnumMember]sdcWindowDetected, [EnumMember]sdcHostCrashed, [EnumMember]sdcStdException, [EnumMember]sdcMemoryLeak}

}
