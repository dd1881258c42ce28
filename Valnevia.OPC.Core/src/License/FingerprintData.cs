using System.Runtime.Serialization;

namespace Valnevia.OPC.License
{
    /// <summary>
    /// The machine a licence is bound to.
    /// </summary>
    [DataContract]
    public class FingerprintData
    {
        [DataMember]
        public string DigitalFingerprint { get; set; }

        [DataMember]
        public string DomainName { get; set; }

        [DataMember]
        public string HostName { get; set; }
    }
}
