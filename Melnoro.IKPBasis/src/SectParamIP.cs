/*
 * Holds network parameters: a MAC string, a current IP and a list of IPs, all starting empty.
 */
using System.Collections.Generic;

namespace Melnoro.IKPBasis
{
    public class SectParamIP
    {
        public string MAC;
        public readonly string CurrentIP;
        /// <summary>
        /// The list reference is fixed, but its items can still be added or removed.
        /// </summary>
        public readonly List<string> NetIPs;

        public SectParamIP()
        {
            MAC = string.Empty;
            CurrentIP = string.Empty;
            NetIPs = new List<string>();
        }
    }
}
