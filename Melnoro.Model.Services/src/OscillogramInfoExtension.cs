/*
 * Computes the byte sizes of oscillogram and RMS binary files from the channel count, sample count
 * and sample width.
 */
using Melnoro.IKPBasis.Oscillograms;
using Melnoro.Model.Services.Oscillograms;

/// <summary>
/// Размер бинарных файлов Осциллограмм и Суточных дат
/// </summary>
public static class OscillogramInfoExtension
{
    /// <summary>
    /// Размер Отсчета в зависмости от кол-ва бит
    /// </summary>
    /// <param name="osc"></param>
    /// <returns></returns>
    public static int OscBinSize(this OscillogramInfo osc)
    {
        int sampleSize = 1 + osc.NumChannels * 4;
        // Each sample takes one byte plus its channel data. 8-bit uses one byte per channel;
        // 12-bit packs two channels into three bytes (5 channels: 1+5+2+1 = 9); 16-bit uses two
        // bytes; any other width uses four.
        switch (osc.OscBits)
        {
            case SampleBits.E8:
                sampleSize = 1 + osc.NumChannels;
                break;
            case SampleBits.E12:
                sampleSize = 1 + osc.NumChannels + osc.NumChannels / 2 + osc.NumChannels % 2;
                break;
            case SampleBits.E16:
                sampleSize = 1 + osc.NumChannels * 2;
                break;
        }
        int oscBinSize = 116 + osc.NumSamples() * sampleSize + 64;

        return oscBinSize;
    }
    public static int RmsBinSize(this OscillogramInfo osc)
    {
        int sampleSize = 5 + osc.NumChannels * 4;
        // Each RMS sample takes a fixed five bytes plus four per channel, and no extra 64 bytes
        // are added as they are for the oscillogram size.
        int rmsBinSize = 116 + osc.NumSamples() * sampleSize;
        return rmsBinSize;
    }
}
