// ReSharper disable InconsistentNaming
namespace Melnoro.Model.Iec870.CP2
{
    /// <summary>
    /// Base addresses of address blocks. Common_begin and AddressingIVK_CurrentChannel share
    /// 0x26FF, so name lookup of that value is ambiguous.
    /// </summary>
    public enum IoaCp2
    {
        Retranslator = 0x600,
        SubblokTS = 0x1000,
        SubblokTS3 = 0x1400,
        SubblokTI = 0x2000,
        SubblokTII = 0x3000,
        SubblokTU = 0x4000,
        SubblokTU_DTU = 0x4800,
        SubblokTIT = 0x5000,

        Common_begin = 0x26FF,

        /// <summary>
        ///     IvkOnOverIec104
        /// </summary>
        AddressingIVK_CurrentChannel = 0x26FF,

        /// <summary>
        ///     Общие параметры
        /// </summary>
        CommonDeviceType = 0x2700,


        /// <summary>
        ///     IvkOnOverIec870
        /// </summary>
        IndexIVK_Channel = 0x2701,

        /// <summary>
        /// Channels 1..8 are consecutive: the address for channel n is 0x2701 + n, so channel 8
        /// gives 0x2709.
        /// </summary>
        AddressingIVK_Channel1 = 0x2702, // IvkOnOverIec104
        AddressingIVK_Channel2 = 0x2703,
        AddressingIVK_Channel3 = 0x2704,
        AddressingIVK_Channel4 = 0x2705,
        AddressingIVK_Channel5 = 0x2706,
        AddressingIVK_Channel6 = 0x2707,
        AddressingIVK_Channel7 = 0x2708,
        AddressingIVK_Channel8 = 0x2709,

        /// <summary>
        /// Common_end sits past the last channel address and is used as a bound, not as a data
        /// point.
        /// </summary>
        Common_end = 0x2710, // спецификация 0х2710

        /// <summary>
        ///     Подстанция
        /// </summary>
        UchetCeeId97 = 0x5700, // 22272

        /// <summary>
        ///     IedCppOn
        /// </summary>
        UchetCeeId1 = 0x7000, // 28672

        /// <summary>
        ///     Задачи
        /// </summary>
        UchetTask = 0x8E00, // 36352 

        /// <summary>
        ///     Каналы
        /// </summary>
        UchetCeeId177 = 0x8F40, // 36672

        /// <summary>
        ///     Ихо (инф хар объектов IedIXO)
        /// </summary>
        UchetCeeId281 = 0xFE1E80, // 16653952


        /// <summary>
        ///     Ихо из медиаконвертора
        /// </summary>
        UchetCeeId8000 = 0xFEFF80, // 16711552


        /// <summary>
        ///     Id в базе
        /// </summary>
        ASUTP = 0xB000,

        /// <summary>
        ///     IedDetail
        /// </summary>
        ASUTP_Ied = 0xB020,
    }
}
