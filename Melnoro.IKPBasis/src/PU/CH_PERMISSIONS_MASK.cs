namespace Melnoro.IKPBasis.PU
{
    using System;

    /// <summary>
    /// Маска запретов системных вызовов ИКП
    /// </summary>
    [Flags]
    public enum CH_PERMISSIONS_MASK
    {
        /// <summary>
        /// калибровка часов
        /// </summary>
        PermitClockSync = 0x0001,
        /// <summary>
        /// Выдача ТУ
        /// </summary>
        PermitCmdTU = 0x0002,
        /// <summary>
        /// Each bit is the index in CH_PERMISSIONS_MASK_INDEX shifted left: PermitCurrE is index 2,
        /// and 1 &lt;&lt; 2 gives 0x0004.
        /// </summary>
        PermitCurrE = 0x0004,
        /// <summary>
        /// Запись параметров М
        /// </summary>
        PermitCurrM = 0x0008,
        /// <summary>
        /// Чтение журналов
        /// </summary>
        PermitBuffE = 0x0010,
        /// <summary>
        /// Запись задания
        /// </summary>
        PermitSetPoint = 0x0020,
        /// <summary>
        /// The numbers are bit positions stored in the device word, so keep them fixed.
        /// </summary>
        PermitClearE = 0x0040,
        PermitOscil = 0x0080,
        PermitConfigure = 0x0100,
        PermitFileR = 0x0100,
        PermitFileT = 0x0200,
    }
}
