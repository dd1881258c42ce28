using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace Valnevia.Journal
{
    public static class Utils
    {
        public static string GetFullHostName()
        {
            string hostName = Dns.GetHostName();
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            // Joins the DNS host name to the machine's IP domain name, for example pc and lan give
            // pc.lan. If no domain is set, it returns the bare host name.
            return string.IsNullOrEmpty(domainName) ? hostName : hostName + "." + domainName;
        }
    }
}
