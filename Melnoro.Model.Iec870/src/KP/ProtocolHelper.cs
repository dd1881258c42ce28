/*
 * Converts between integer and enum settings used by the IEC 60870 configuration through three
 * independent static classes that share no state and need no call order. An int address size is
 * narrowed to one of two enum sizes, channel protocols are translated in both directions between
 * the IEC-specific and the common protocol enums, and profile reset periods are translated into
 * their IEC equivalents. Each conversion is a plain switch with a fixed fallback for unmatched
 * input.
 */
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.Iec870.KP
{
    public static class IECAddressSizeExtensions
    {
        /// <summary>
        /// Any size other than 3, including 0 or 1, falls back to the 2-byte address size.
        /// </summary>
        public static IEC_AddressSize GetValidAddressSize(this int addressSize)
        {
            // The test is exact equality, so 4 or -3 also yield e2 rather than an error.
            if (addressSize == 3)
                return IEC_AddressSize.e3;

            return IEC_AddressSize.e2;
        }
    }

    public static class ChannelConversion
    {
        #region Convert

        /// <summary>
        /// Protocols without a common equivalent map to -1, which is not a named member. Callers
        /// must check for it.
        /// </summary>
        public static ProtocolChannelCommon GetChannelProtocol(this IEC_ChannelProtocol protocol)
        {
            // The two GetChannelProtocol overloads are inverses only for the six listed pairs, so
            // a protocol added to one switch must also be added to the other or a round trip loses
            // it.
            switch (protocol)
            {
                case IEC_ChannelProtocol.IEC101:
                    return ProtocolChannelCommon.IEC101;

                case IEC_ChannelProtocol.IEC104:
                    return ProtocolChannelCommon.IEC104;

                case IEC_ChannelProtocol.DLMS_TCP_HDLC:
                    return ProtocolChannelCommon.Dlms;

                case IEC_ChannelProtocol.MODBUS_RTU:
                    return ProtocolChannelCommon.MODBUS_RTU;

                // MI_120_1 pairs with Mi_120, not a same-named member, and the reverse switch maps
                // Mi_120 back to MI_120_1.
                case IEC_ChannelProtocol.MI_120_1:
                    return ProtocolChannelCommon.Mi_120;

                case IEC_ChannelProtocol.MI_120_3:
                    return ProtocolChannelCommon.MI_120_3;

                default:
                    // Round trip example: IEC_ChannelProtocol.Unknown has no case here, so it
                    // becomes -1, and passing that -1 to the reverse overload falls to its default
                    // and yields Unknown again.
                    return (ProtocolChannelCommon)(-1);
            }
        }

        /// <summary>
        /// The reverse mapping returns Unknown for any unmatched protocol, not -1.
        /// </summary>
        public static IEC_ChannelProtocol GetChannelProtocol(this ProtocolChannelCommon protocol)
        {
            switch (protocol)
            {
                case ProtocolChannelCommon.IEC101:
                    return IEC_ChannelProtocol.IEC101;

                case ProtocolChannelCommon.IEC104:
                    return IEC_ChannelProtocol.IEC104;

                case ProtocolChannelCommon.Dlms:
                    return IEC_ChannelProtocol.DLMS_TCP_HDLC;

                case ProtocolChannelCommon.MODBUS_RTU:
                    return IEC_ChannelProtocol.MODBUS_RTU;

                case ProtocolChannelCommon.Mi_120:
                    return IEC_ChannelProtocol.MI_120_1;

                case ProtocolChannelCommon.MI_120_3:
                    return IEC_ChannelProtocol.MI_120_3;

                default:
                    // Any common value without a case lands here, including the -1 produced by the
                    // forward mapping.
                    return IEC_ChannelProtocol.Unknown;
            }
        }
        #endregion Convert
    }

    public static class ProfileResetConversion
    {
        #region Convert

        /// <summary>
        /// Unmapped reset types fall back to CurrentMonth, which is indistinguishable from a real
        /// CurrentMonth.
        /// </summary>
        public static IEC_ProfileResetType GetProfileResetType(ProfileResetType type)
        {
            // Unlike the other converters this is not an extension method, so it is called on the
            // class. Each case keeps the same offset, for example MonthThreeBack gives
            // ThreeLastMonth and DayFiveBack gives FiveLastDay.
            switch (type)
            {
                case ProfileResetType.CurrentMonth: return IEC_ProfileResetType.CurrentMonth;
                case ProfileResetType.MonthOneBack: return IEC_ProfileResetType.OneLastMonth;
                case ProfileResetType.MonthTwoBack: return IEC_ProfileResetType.TwoLastMonth;
                case ProfileResetType.MonthThreeBack: return IEC_ProfileResetType.ThreeLastMonth;
                case ProfileResetType.CurrentDay: return IEC_ProfileResetType.CurrentDay;
                case ProfileResetType.DayOneBack: return IEC_ProfileResetType.OneLastDay;
                case ProfileResetType.DayTwoBack: return IEC_ProfileResetType.TwoLastDay;
                case ProfileResetType.DayThreeBack: return IEC_ProfileResetType.ThreeLastDay;
                case ProfileResetType.DayFourBack: return IEC_ProfileResetType.FourLastDay;
                case ProfileResetType.DayFiveBack: return IEC_ProfileResetType.FiveLastDay;

                default: return IEC_ProfileResetType.CurrentMonth;
            }
        }
        #endregion Convert
    }
}
