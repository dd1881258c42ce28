using System;

// ReSharper disable CheckNamespace
namespace Melnoro.Model.Iec870
{
    /// <summary>
    ///     права для идентификаторов данных
    /// </summary>
    [Flags]
    public enum IoaRights
    {
        /// <summary>
        ///     чтение
        /// </summary>
        Read = 1,

        /// <summary>
        ///     запись
        /// </summary>
        Write = 2,

        /// <summary>
        ///     запись для мэ
        /// </summary>
        Event = 4,

        /// <summary>
        ///     сканирование
        /// </summary>
        Backscan = 8,

        /// <summary>
        ///     очередь
        /// </summary>
        Queue = 0x10,

        /// <summary>
        ///     накладывается на описание стандарта при несоответствии в ied
        /// </summary>
        NotIec = 0x20,

        /// <summary>
        /// Flag value 0x40 is left unassigned. Interogation and the group bits follow the per-group
        /// interrogation layout; 0x80000 and 0x100000 carry groups 15 and 16, skipping 12 to 14.
        /// </summary>
        Interogation = 0x80, //  128
        Group1 = 0x100, //  256
        Group2 = 0x200, //  512
        Group3 = 0x400, //  1024
        Group4 = 0x800, //  2048
        Group5 = 0x1000, // 4096
        Group6 = 0x2000, //  8192
        Group7 = 0x4000, //  16384
        Group8 = 0x8000, //  32768
        Group9 = 0x10000, // 65536
        Group10 = 0x20000, // 131072
        Group11 = 0x40000, // 262144
        Group15 = 0x80000,
        Group16 = 0x100000,

        //  двухбитовые права
        /// <summary>
        ///     R+E+B
        /// </summary>
        REB = Read + Event + Backscan, //13

        /// <summary>
        ///     регистраторы
        /// </summary>
        RE = Read + Event, //5

        /// <summary>
        ///     R+W
        /// </summary>
        RW = Read + Write, //3

        /// <summary>
        ///     R+W+E//для кнопок ТУ, повторения ТС
        /// </summary>
        RWE = Read + Write + Event,

        //  трехбитовые права
        /// <summary>
        ///     R+W+E+B
        /// </summary>
        RWEB = Read + Write + Event + Backscan, //15
    }
}
