/*
 * Describes one node of a ring network through plain settable properties and gives two checks:
 * whether its type string marks it as the master, and whether its ring version is 2 or higher.
 */
using System;

namespace Melnoro.CfgFiles.RAY.Ring
{
    public class RingTreeInfo
    {
        private const string MasterType = "m";
        private const int LastRingVersion = 2;

        public bool IsMaster()
        {
            // Type is lowered before the comparison, so "M" and "m" both count as master; Type
            // must be set, because ToLower on null throws.
            return Type.ToLower() == MasterType;
        }

        public bool IsLastVerRing()
        {
            // The check is greater-or-equal, so any version above 2 also passes.
            return VerRing >= LastRingVersion;
        }

        public string Type { get; set; }
        public string MAC { get; set; }
        public string IP { get; set; }
        public string Name { get; set; }
        public DateTime Time { get; set; }
        public bool IsUTC { get; set; }
        public bool IsSummer { get; set; }
        public int VerRing { get; set; }
        public int IdRing { get; set; }
        public int Adr { get; set; }
        public string Eth1 { get; set; }
        public bool Eth1TX { get; set; }
        public bool Eth1RX { get; set; }
        public string Eth2 { get; set; }
        public bool Eth2TX { get; set; }
        public bool Eth2RX { get; set; }
        public bool Eth1Eth2 { get; set; }
    }
}
