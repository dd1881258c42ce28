namespace Melnoro.Model.Iec870.Uchet {
    /// <summary>
    /// Пространства имен в базе данных. В настоящее время два (DOS, GOST)
    /// </summary>
    public enum UchetSpace {
        /// <summary>
        /// пространство для объектов DOS.
        /// </summary>
        DOS = 0,
        /// <summary>
        /// по внешнему номер объекта
        /// </summary>
        ByObjectNumber,
        /// <summary>
        /// по внутреннему номеру объекта
        /// </summary>
        ByObjectId,
        /// <summary>
        /// Неопределенное пространство для заполнения по умолчанию
        /// </summary>
        Unknown,
        /// <summary>
        /// пространство для объектов GOST
        /// </summary>
        GOST,
        /// <summary>
        /// Its value is implicitly 5, following GOST. Inserting members earlier would shift it.
        /// </summary>
        GOST_PRDATA,
        All = 6,
        Basic = 7,
        CustomStep = 9,
        Enabled = 10,
        KP = 12,
        LVSFirst = 13,
        Medium = 14,
        Quality_1 = 16,
        UchetMarshEnergo = 18,
        UseFinalEnergy = 20,
        /// <summary>
        /// Формат ГОСТ 31819.21 и DLMS (AccountingConfig.GOST() true for both; UspdIni writes them as
        /// std_format=1, prdata telling them apart: GOST_31819_21 without, DlmsComm with). Values inferred.
        /// </summary>
        GOST_31819_21 = 21,
        DlmsComm = 22,
    }
}
