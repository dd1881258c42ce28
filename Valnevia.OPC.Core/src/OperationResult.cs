/*
 * Declares a serializable enum of operation outcome codes, separating success variants from
 * failures such as unknown identity, bad or out-of-range values, denied access, cancellation and
 * reference cycles.
 */
using System.Runtime.Serialization;


namespace Valnevia.OPC.Core
{
    [DataContract] public enum OperationResult {[EnumMember]Success,[EnumMember]SuccessButPluginRestartRequired, [EnumMember]SuccessExistsAlready, [EnumMember]UnknownIdentity, [EnumMember]WrongValue, [EnumMember]ValueOutOfRange, [EnumMember]Fail, [EnumMember]StopRequired, [EnumMember]AccessDenied, [EnumMember]Canceled, [EnumMember]Processing, [EnumMember]NotLoadedToHost, [EnumMember]ReferenceOnReference, [EnumMember]CyclicReference, [EnumMember]Warning, [EnumMember]NotAuthorized}

}
