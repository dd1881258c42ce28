namespace Melnoro.IKPBasis.TM
{
    /// <summary>
    /// Индексы ТС ТМ
    /// </summary>
    public enum PinnumEventTM
    {
        /// <summary>
        /// Ошибка журнала ТМ
        /// </summary>
        LogErr  = 0,
        /// <summary>
        /// Версия по умолчанию для старых ТМ, либо версия
        /// </summary>
        Versio  = 1,

        /// <summary>
        /// Код ошибки ТМ
        /// </summary>
        LogErrCode = 2,
        /// <summary>
        /// Номер записи об ошибке
        /// </summary>
        LogErrNum  = 3,
        /// <summary>
        /// Доп.состояние, при наличии
        /// </summary>
        ExtraState = 4,
        /// <summary>
        /// Доп.ошибка, при наличии
        /// </summary>
        ExtraStateBad = 5,
        /// <summary>
        /// Информация о ТИТ (для ТМ)
        /// </summary>
        TITInfo = 6,
        DateTimeTM = 7,
    }

    public enum PinnumFailTM
    {
        /// <summary>
        /// These are TM status indices, numbered from 0 like those in PinnumEventTM.
        /// </summary>
        NotConnect  = 0,
        Fail  = 1,
    }
}
