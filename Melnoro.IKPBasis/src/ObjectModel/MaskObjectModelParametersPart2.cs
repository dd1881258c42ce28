namespace Melnoro.IKPBasis.ObjectModel
{
    using System;

    /// <summary>
    /// Маска цифрового выхода ИКП
    /// </summary>
    [Flags]
    public enum MaskObjectModelParametersPart2 : uint
    {
        /// <summary>
        /// По умолчанию
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Напряжение обратной последовательности
        /// </summary>
        U2 = 0x00000001,

        /// <summary>
        /// Напряжение нулевой последовательности
        /// </summary>
        U0 = 0x00000002,
    }
}
