namespace Melnoro.IKPBasis.PU
{
    /// <summary>
    /// Номера запретов "элементов" ИКП. 
    /// </summary>
    public enum CH_PERMISSIONS_MASK_INDEX
    {
        /// <summary>
        /// калибровка часов
        /// </summary>
        PermitClockSync = 0,
        /// <summary>
        /// Выдача ТУ
        /// </summary>
        PermitCmdTU,
        /// <summary>
        /// Entries without an explicit value count up from the one before, so a new entry inserted
        /// here shifts all the later indices.
        /// </summary>
        PermitCurrE,
        /// <summary>
        /// Запись параметров М
        /// </summary>
        PermitCurrM,
        /// <summary>
        /// Чтение журналов
        /// </summary>
        PermitBuffE,
        /// <summary>
        /// Запись задания
        /// </summary>
        PermitSetPoint,
        PermitClearE,
        PermitOscil,
        PermitConfigure,
        PermitFileR = 8,
        PermitFileT = 9,
        /// <summary>
        /// End is one past the highest index and can serve as a count of entries.
        /// </summary>
        End = 10,
        CSD_GPRS = 17,
        ETHERNET = 18,
        GSM = 19,
    }
}
