/*
 * Converts raw integers into Ethernet port values and maps those onto the matching KP_Interface
 * members, with Unknown as the fallback.
 */
using System;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Logic.KP.Channels
{
    public enum Channel_Eth_Interface
    {
        Unknown = -1,
        LAN1 = 0,
        LAN2 = LAN1 + 1,
        LAN3 = LAN2 + 1
    }

    public static class Channel_Eth_InterfaceExtensions
    {
        /// <summary>
        /// Only -1, 0, 1 and 2 are defined: 3 returns false and leaves Unknown, while -1 returns
        /// true with Unknown.
        /// </summary>
        public static Boolean TryGetChannelInterface(this Int32 value, out Channel_Eth_Interface eth)
        {
            eth = Channel_Eth_Interface.Unknown;
            if (!Enum.IsDefined(typeof (Channel_Eth_Interface), value))
            {
                return false;
            }
            eth = (Channel_Eth_Interface)value;
            return true;
        }

        /// <summary>
        /// Unknown, or any undefined value cast to this enum, falls through to
        /// KP_Interface.Unknown.
        /// </summary>
        public static KP_Interface ToKPInterface(this Channel_Eth_Interface @interface)
        {
            switch (@interface)
            {
                case Channel_Eth_Interface.LAN1: return KP_Interface.LAN1;
                case Channel_Eth_Interface.LAN2: return KP_Interface.LAN2;
                case Channel_Eth_Interface.LAN3: return KP_Interface.LAN3;
            }
            return KP_Interface.Unknown;
        }
    }
}
