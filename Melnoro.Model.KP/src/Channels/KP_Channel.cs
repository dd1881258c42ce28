/*
 * Enumerates channel identifiers as explicit one-byte codes, with zero meaning unknown or absent.
 */
namespace Melnoro.Model.KP.Channels
{
    public enum KP_Channel
    {
        UnknownOrAbsent = 0x00,
        ChannelMain = 0x01,
        ChannelReserve = 0x02,
        Subbloks = 0x03,
        RadioWatch = 0x04,
        OperatorPanel = 0x05,
    }
}
