using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Config
{
    /// <summary>
    /// Содержит информацию о клиенте
    /// </summary>
    [DataContract]
    public class ClientInfo
    {
        /// <summary>
        /// Имя машины-клиента
        /// </summary>
        [DataMember]
        public string ComputerName;

        /// <summary>
        /// Имя пользователя на машине-клиенте
        /// </summary>
        [DataMember]
        public string UserName;

        [DataMember]
        public string DomainName;

        [DataMember]
        public string IPAddress;

        /// <summary>
        /// Имя программы-клиента (например, AM.exe или SCADA.exe)
        /// </summary>
        [DataMember]
        public string ClientName;

        [DataMember]
        public bool OPCCompliance;

        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Null parts show up as empty text because string concatenation treats null as empty.
            return "'" + this.ClientName + "': host=" + this.ComputerName + ", user=" + this.UserName + ", domain=" + this.DomainName;
        }

        /// <summary>
        /// Compares client name, user name and domain only; the computer name, IP address and
        /// version are ignored. The info argument must not be null.
        /// </summary>
        public bool IsSame(ClientInfo info)
        {
            // string.Compare is case sensitive and treats two nulls as equal.
            return (string.Compare(this.ClientName, info.ClientName) == 0)
            && (string.Compare(this.UserName, info.UserName) == 0)
            && (string.Compare(this.DomainName, info.DomainName) == 0);
        }

        /// <summary>
        /// Returns the computer name, followed by a dot and the domain when a domain is set. For
        /// example "pc1" with "corp" gives "pc1.corp"; with no domain it gives just "pc1"; a null
        /// info gives an empty string.
        /// </summary>
        public static string FullDomainName(ClientInfo info)
        {
            if (info == null)
                return string.Empty;

            if (string.IsNullOrEmpty(info.DomainName))
                return info.ComputerName ?? "";
            
            // If ComputerName is null here, the result starts with the dot.
            return info.ComputerName + "." + info.DomainName;
        }
    };
}
