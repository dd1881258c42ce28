/*
 * Converts raw integers into serial port values, ten RS485 and two RS232, and maps each onto the
 * KP_Interface member of the same name, with Unknown as the fallback. The integer codes run
 * without gaps from 0 to 11, and -1 stands for Unknown.
 */
using System;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Logic.KP.Channels
{
    public enum Channel_RS_Interface
    {
        Unknown = -1,
        RS485_1 = 0,
        RS485_2 = RS485_1 + 1,
        RS485_3 = RS485_2 + 1,
        RS485_4 = RS485_3 + 1,
        RS485_5 = RS485_4 + 1,
        RS485_6 = RS485_5 + 1,
        RS485_7 = RS485_6 + 1,
        RS485_8 = RS485_7 + 1,
        RS485_9 = RS485_8 + 1,
        RS485_10 = RS485_9 + 1,

        /// <summary>
        /// RS232 ports continue the same numbering after RS485_10 (which is 9), so RS232_1 is 10
        /// and RS232_2 is 11.
        /// </summary>
        RS232_1 = RS485_10 + 1,
        RS232_2 = RS232_1 + 1,
    }

    public static class Channel_RS_InterfaceExtensions
    {
        /// <summary>
        /// Accepts only -1 through 11: for example 5 yields RS485_6 and true, while 12 returns
        /// false and leaves Unknown; -1 returns true with Unknown.
        /// </summary>
        public static Boolean TryGetChannelInterface(this Int32 value, out Channel_RS_Interface eth)
        {
            eth = Channel_RS_Interface.Unknown;
            if (!Enum.IsDefined(typeof(Channel_RS_Interface), value))
            {
                return false;
            }
            eth = (Channel_RS_Interface) value;
            return true;
        }

        /// <summary>
        /// Unknown, or any undefined value cast to this enum, reaches no case and returns
        /// KP_Interface.Unknown.
        /// </summary>
        public static KP_Interface ToKPInterface(this Channel_RS_Interface @interface)
        {
            switch (@interface)
            {
                case Channel_RS_Interface.RS485_1: return KP_Interface.RS485_1;
                case Channel_RS_Interface.RS485_2: return KP_Interface.RS485_2;
                case Channel_RS_Interface.RS485_3: return KP_Interface.RS485_3;
                case Channel_RS_Interface.RS485_4: return KP_Interface.RS485_4;
                case Channel_RS_Interface.RS485_5: return KP_Interface.RS485_5;
                case Channel_RS_Interface.RS485_6: return KP_Interface.RS485_6;
                case Channel_RS_Interface.RS485_7: return KP_Interface.RS485_7;
                case Channel_RS_Interface.RS485_8: return KP_Interface.RS485_8;
                case Channel_RS_Interface.RS485_9: return KP_Interface.RS485_9;
                case Channel_RS_Interface.RS485_10: return KP_Interface.RS485_10;
                case Channel_RS_Interface.RS232_1: return KP_Interface.RS232_1;
                case Channel_RS_Interface.RS232_2: return KP_Interface.RS232_2;
            }
            return KP_Interface.Unknown;
        }
    }
}
