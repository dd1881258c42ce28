using System.Runtime.Serialization;

namespace Valnevia.OPC.License
{
    /// <summary>
    /// The licence: the machine it is bound to and the number of properties (tags) it allows.
    /// </summary>
    [DataContract]
    public class LicenseData
    {
        [DataMember]
        public FingerprintData Fingerprint { get; set; }

        [DataMember]
        public int PropertyCountLimit { get; set; }
    }
}
