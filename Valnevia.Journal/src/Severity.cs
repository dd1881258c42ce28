/*
 * Data-contract enum of four severity levels, numbered 0 (Information) through 3 (CriticalError).
 */
using System.Runtime.Serialization;

namespace Valnevia.Journal
{
    [DataContract]
    public enum Severity
    {
        [EnumMember]
        Information,
        [EnumMember]
        Warning,
        [EnumMember]
        Error,
        [EnumMember]
        CriticalError
    }
}
