namespace Melnoro.Model.Iec870.KP
{
    /// <summary>
    /// Members are aliases: begin, c1 and ForMelnoro-size relationships hold only while end = 8
    /// matches c8 + 1. Adding a channel means updating end, last and size together. AllChannels
    /// reuses -1.
    /// </summary>
    public enum IEC_KP_Channel_Type
    {
        Undefined = -1,
        begin = 0,
        c1 = 0,
        c2 = c1 + 1,
        c3 = c1 + 2,
        c4 = c1 + 3,
        c5 = c1 + 4,
        c6 = c1 + 5,
        c7 = c1 + 6,
        c8 = c1 + 7,


        end = 8,
        last = c8,
        size = end - begin,
        ForMelnoro = size,
        AllChannels = Undefined,
        kp_ChannelDefault = 9,
    }
}
