/*
 * Ethernet operating modes. RingModesStart and RingModesEnd bound the ring versions so that one
 * range check can select them.
 */
namespace Melnoro.IKPBasis.Interfaces
{
    public enum ETH_OperatingMode
    {
        Ethernet1 = 0,
        Ethernet1Ethernet2,
        Ethernet2,

        /// <summary>
        /// RingModesStart takes 3 and RingVer1 aliases it. With RingModesEnd = 6, the check 3 &lt;=
        /// v &lt;= 6 matches the ring versions but not RING, RING_Begin_1 or RING_Begin_2.
        /// </summary>
        RingModesStart,

        RingVer1 = RingModesStart,
        RingVer2 = 5,
        RingVerMain2,

        RingModesEnd = RingVerMain2,
        LAN_2 = 7,
        LAN_2_Only = 8,
        Off = 9,
        RING = 10,
        RING_Begin_1 = 11,
        RING_Begin_2 = 12,
    }
}
