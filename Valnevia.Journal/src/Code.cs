/*
 * Defines every kind of event a journal record can carry, as a data-contract enum whose members
 * all have explicit numeric values. Most actions come in a plain form and a matching Fail form,
 * such as AddObject and AddObjectFail. The queue-size codes come in Critical and BackToNormal
 * pairs, and the hard stop and start codes have Requested and Failed variants. Record and
 * JournalReadRecord carry a code as its integer value rather than by name.
 */
using System.Runtime.Serialization;

namespace Valnevia.Journal
{
    [DataContract]
    public enum Code
    {
        /// <summary>
        /// The numbers are written out because both record classes send and keep the code as a
        /// plain int in their private _code member. Reordering or renumbering members would change
        /// the meaning of codes already stored or sent, so new codes go at the end with the next
        /// free value.
        /// </summary>
        [EnumMember] AddObject = 0,
        [EnumMember] DeleteObject = 1,
        [EnumMember] AddProperty = 2,
        [EnumMember] DeleteProperty = 3,
        [EnumMember] ChangeObject = 4,
        [EnumMember] ChangeProperty = 5,
        [EnumMember] Hang = 6,
        [EnumMember] UserRegistered = 7,
        [EnumMember] UserUnregistered = 8,
        [EnumMember] UnexpectedStop = 9,
        [EnumMember] HardStop = 10,
        [EnumMember] HardStart = 11,
        [EnumMember] ImportFromXml = 12,
        [EnumMember] UnhandledException = 13,
        [EnumMember] ChangeParameter = 14,
        [EnumMember] UserRegisterFail = 15,
        [EnumMember] AddObjectFail = 16,
        [EnumMember] AddPropertyFail = 17,
        [EnumMember] ChangeObjectFail = 18,
        [EnumMember] ChangePropertyFail = 19,
        [EnumMember] ImportFromXmlFail = 20,
        [EnumMember] ChangeParameterFail = 21,
        [EnumMember] LoadSpaceFail = 22,
        [EnumMember] StartObroTiaFail = 23,
        [EnumMember] CopyObject = 24,
        [EnumMember] CopyObjectFail = 25,
        [EnumMember] CriticalCallbackQueueSize = 26,
        [EnumMember] CallbackQueueSizeBackToNormal = 27,
        [EnumMember] DBConnectFail = 28,
        [EnumMember] CriticalWriteQueueSize = 29,
        [EnumMember] WriteQueueSizeBackToNormal = 30,
        [EnumMember] NotSupportedObjectType = 31,
        /// <summary>
        /// These four codes sit beside HardStop (10) and HardStart (11) but have their own numbers,
        /// so filters that match a hard stop or start by value do not pick them up.
        /// </summary>
        [EnumMember] HardStopRequested = 32,
        [EnumMember] HardStartRequested = 33,
        [EnumMember] HardStopFailed = 34,
        [EnumMember] HardStartFailed = 35,
        [EnumMember] DifferentFingerprints = 36,
        [EnumMember] OverLicenseLimits = 37,
        [EnumMember] LicenseChanged = 38,
        [EnumMember] Stopping = 39,
        [EnumMember] Stopped = 40,
        [EnumMember] Starting = 41,
        [EnumMember] Started = 42,
        [EnumMember] MemoryLeak = 43,
        [EnumMember] SavePropertyValueToDbFail = 44,
        [EnumMember] SaveMeteringToDbFail = 45,
        [EnumMember] AgentWithoutDevice = 46,
        [EnumMember] PropertySyncFail = 47,
        [EnumMember] SourceItemNotFound = 48,
        [EnumMember] OutputItemNotFound = 49,
        [EnumMember] FormulaCompileError = 50,
        [EnumMember] SourceItemNotAssign = 51,
        [EnumMember] ConnectorReconnectCore = 52,
        [EnumMember] ConnectorAdressSpaceGuidChanged = 53,
        [EnumMember] ConnectorCoreConnectionLost = 54,
    }
}
