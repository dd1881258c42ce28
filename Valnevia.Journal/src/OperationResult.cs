/*
 * Lists the outcomes the journal service reports for written records. The values are implicit, so
 * Success is 0 and the rest count up in declaration order.
 */
using System.Runtime.Serialization;

namespace Valnevia.Journal
{
    [DataContract]
    public enum OperationResult
    {
        [EnumMember]
        Success,
        [EnumMember]
        CantConnectToDb,
        [EnumMember]
        UnknownProductId,
        [EnumMember]
        UnknownModuleId,
        [EnumMember]
        Exception,
        [EnumMember]
        HostNameIsNotSet,
        [EnumMember]
        SourceHostNameIsNotSet,
        [EnumMember]
        SaveToDbFailed,
    }
}
