/*
 * Pairs the license data with the service's current property count so one reply carries both.
 */
using System.Runtime.Serialization;
using Valnevia.OPC.License;

namespace Valnevia.OPC.Core.Service.License
{
    [DataContract]
    public class LicenseDataFull
    {
        [DataMember]
        public LicenseData License { get; set; }

        [DataMember]
        public int CurrentPropertiesCount { get; set; }
    }
}
