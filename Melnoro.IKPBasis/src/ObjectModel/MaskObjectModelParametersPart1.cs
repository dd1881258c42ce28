namespace Melnoro.IKPBasis.ObjectModel
{
    using System;

    /// <summary>
    /// Маска цифрового выхода ИКП
    /// </summary>
    [Flags]
    public enum MaskObjectModelParametersPart1 : uint
    {
        /// <summary>
        /// По умолчанию
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Фаза А, ток
        /// </summary>
        Ia = 0x00000001,

        /// <summary>
        /// Фаза А, напряжение
        /// </summary>
        Ua = 0x00000002,

        /// <summary>
        /// Фаза В, ток
        /// </summary>
        Ib = 0x00000004,

        /// <summary>
        /// Фаза В, напряжение
        /// </summary>
        Ub = 0x00000008,

        /// <summary>
        /// Фаза С, ток
        /// </summary>
        Ic = 0x00000010,

        /// <summary>
        /// Фаза С, напряжение
        /// </summary>
        Uc = 0x00000020,

        /// <summary>
        /// Нейтраль, ток
        /// </summary>
        In = 0x00000040,

        /// <summary>
        /// Фаза А, полная мощность 
        /// </summary>
        Sa = 0x00000080,

        /// <summary>
        /// Фаза B, полная мощность 
        /// </summary>
        Sb = 0x00000100,

        /// <summary>
        /// Фаза С, полная мощность 
        /// </summary>
        Sc = 0x00000200,

        /// <summary>
        /// Фаза А, активная мощность 
        /// </summary>
        Pa = 0x00000400,

        /// <summary>
        /// Фаза B, активная мощность 
        /// </summary>
        Pb = 0x00000800,

        /// <summary>
        /// Фаза С, активная мощность 
        /// </summary>
        Pc = 0x00001000,

        /// <summary>
        /// Фаза А, реактивная мощность 
        /// </summary>
        Qa = 0x00002000,

        /// <summary>
        /// Фаза B, реактивная мощность 
        /// </summary>
        Qb = 0x00004000,

        /// <summary>
        /// Фаза С, реактивная мощность 
        /// </summary>
        Qc = 0x00008000,

        /// <summary>
        /// Междуфазное напряжение, AB
        /// </summary>
        Uab = 0x00010000,

        /// <summary>
        /// Междуфазное напряжение, BC
        /// </summary>
        Ubc = 0x00020000,

        /// <summary>
        /// Междуфазное напряжение, CA
        /// </summary>
        Uca = 0x00040000,

        /// <summary>
        /// Частота 
        /// </summary>
        F = 0x00080000,

        /// <summary>
        /// Косинус фи Фазы А
        /// </summary>
        CosA = 0x00100000,

        /// <summary>
        /// Косинус фи Фазы В
        /// </summary>
        CosB = 0x00200000,

        /// <summary>
        /// Косинус фи Фазы С
        /// </summary>
        CosC = 0x00400000,

        /// <summary>
        /// Создаваемая активная мощность суммарная
        /// </summary>
        Ps = 0x00800000,

        /// <summary>
        /// Реактивная создавемая мощность суммарная 
        /// </summary>
        Qs = 0x01000000,

        /// <summary>
        /// Полная создавемая мощность 
        /// </summary>
        Ss = 0x02000000,

        /// <summary>
        /// Температура
        /// </summary>
        T = 0x04000000,

        /// <summary>
        /// Суммарный косинус фи 
        /// </summary>
        Coss = 0x08000000,

        /// <summary>
        /// Ток прямой последовательности 
        /// </summary>
        I1 = 0x10000000,

        /// <summary>
        /// Ток обратной последовательности
        /// </summary>
        I2 = 0x20000000,

        /// <summary>
        /// Ток нулевой последовательности
        /// </summary>
        I0 = 0x40000000,

        /// <summary>
        /// Напряжение прямой последовательности
        /// </summary>
        U1 = 0x80000000,
    }
}
