namespace Melnoro.CfgFiles.Common.CredentialArchive2arc
{
    /// <summary>
    /// The values 0 to 7 are listed explicitly; the summary text does not always match the member
    /// name, for example Prof2 is described as profile 5.
    /// </summary>
    public enum EIndicationType : int
    {
        /// <summary>
        /// Профиль 1
        /// </summary>
        Prof1 = 0,  /// только для ТО (в ТУ будет напряжение)

        /// <summary>
        /// Профиль 1
        /// </summary>
        ProfTUcalc = 1,  /// для ТУ расчетные получасовые мощности

        /// <summary>
        /// День
        /// </summary>
        Day = 2,

        /// <summary>
        /// Месяц
        /// </summary>
        Month = 3,

        /// <summary>
        /// Год
        /// </summary>
        Year = 4,

        /// <summary>
        /// Профиль 3
        /// </summary>
        ProfSumTU = 5,  /// для ТУ получасовые мощности

        /// <summary>
        /// Профиль 4
        /// </summary>
        ProfSumCU = 6,  /// для ТУ получасовые инвар мощности

        /// <summary>
        /// Профиль 5
        /// </summary>
        Prof2 = 7,  /// только для ТО (в ТУ будет инвариантная мощность), ТУ здесь - это фактическое ТУ
    }

    /// <summary>
    /// Members with no value continue from the one before: Tarif2 = 2, Tarif3 = 3, Tarif4 = 4,
    /// TarifReserve = 5, and TarifAbsent = 7, right after TarifIncorrect = 6.
    /// </summary>
    public enum ETypeTarifs : int
    {
        /// <summary>
        /// Тариф суммарный
        /// </summary>
        TarifSum = 0,

        /// <summary>
        /// Тариф 1
        /// </summary>
        Tarif1 = 1,

        /// <summary>
        /// Тариф 2
        /// </summary>
        Tarif2,

        /// <summary>
        /// Тариф 3
        /// </summary>
        Tarif3,

        /// <summary>
        /// Тариф 4
        /// </summary>
        Tarif4,

        /// <summary>
        /// Тариф резервный
        /// </summary>
        TarifReserve,

        /// <summary>
        /// Недостоверность тарифа
        /// </summary>
        TarifIncorrect = 6,

        /// <summary>
        /// Отсутствие тарифа
        /// </summary>
        TarifAbsent
    }
}
