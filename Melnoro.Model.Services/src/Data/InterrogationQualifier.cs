using System;

namespace Melnoro.Model.Services.Data
{
    /// <summary>
    /// Состав запрашиваемых данных 0x14
    /// </summary>
    [Flags]
    public enum InterrogationQualifier
    {
        /// <summary>
        /// Запрос станционных данных
        /// </summary>
        Station = 0x01,

        /// <summary>
        /// Запрос группы 1
        /// </summary>
        Group1 = 0x02,

        /// <summary>
        /// 0x14.XX – Запрос группы из 16 ТС доступных в КП
        /// </summary>
        Group2 = 0x04,

        /// <summary>
        /// 0x14.XX – Запрос группы из 16 ТС доступных в КП
        /// </summary>
        Group3 = 0x08,

        /// <summary>
        /// 0x14.XX – Запрос группы из 16 ТС доступных в КП
        /// </summary>
        Group4 = 0x10,
        
        /// <summary>
        /// 0x14.XX – Запрос группы из 16 ТС доступных в КП
        /// </summary>
        Group5 = 0x20,
        /// <summary>
        /// 0x14.XX – Запрос группы из 16 ТС доступных в КП
        /// </summary>
        Group6 = 0x40,

        /// <summary>
        /// Group7 through Group15 follow the same one-bit-per-group pattern, so values must stay
        /// distinct powers of two for masks to combine.
        /// </summary>
        Group7 = 0x80,   
        Group8 = 0x100,
        Group9 = 0x200,
        Group10 = 0x400,
        Group11 = 0x800,
        Group12 = 0x1000,
        Group13 = 0x2000,
        Group14 = 0x4000,
        Group15 = 0x8000,

        /// <summary>
        /// 0x14.XX – Запрос группы из 16 ТС доступных в КП
        /// </summary>
        Group16 = 0x10000,
        /// <summary>
        /// LastGroup is an alias of Group16 (0x10000), not a separate bit; a loop bounded by it
        /// must treat it as inclusive.
        /// </summary>
        LastGroup = Group16
    }
}
