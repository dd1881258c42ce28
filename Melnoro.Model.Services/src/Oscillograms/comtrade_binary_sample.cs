/*
 * Sizes the digital part of a binary record: the channel count is rounded up to a multiple of 16
 * bits (20 channels → 32 bits) and bytes_for_bits then turns that into a byte count.
 */
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.Model.Services.Oscillograms
{
    public static class comtrade_binary_sample
    {
        public static uint d_channels_size(uint NumDiscreteChannels)
        {
            return bytes_for_bits(get_align_ceil(NumDiscreteChannels, 16));
        }

        static uint bytes_for_bits(uint bitsCount)
        {
            return (uint)((bitsCount / 8) + ExtensionsBool.ToInt(bitsCount % 8 != 0, false));
        }

        static uint get_align_ceil(uint Vx, uint Rx)
        {
            return (Rx > 0) ? (Vx - Vx % Rx + (Vx % Rx > 0 ? Rx : 0)) : Vx;
        }
    }
}
