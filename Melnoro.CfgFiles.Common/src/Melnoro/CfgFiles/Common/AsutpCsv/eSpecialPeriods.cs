namespace Melnoro.CfgFiles.Common.AsutpCsv
{
    /// <summary>
    /// Several members share values, with 0 for both OnlyEvents and PollPeriodDisable, and 1000 for
    /// both maxima. Converting such a number to a name is therefore ambiguous.
    /// </summary>
    internal enum eSpecialPeriods : int
    {
        /// <summary>
        /// -1 is the only negative value and marks the case where a period is not available.
        /// </summary>
        IzmPeriodNA = -1,       ///<  Период формирования УД на запрашиваемые данные не доступен (по датчику, событию или заданному порогу только если пробы нет) - только для команды ASDU 107.
        IzmPeriodMaxSpeed = 1000,       ///<  Максимально возможный
        IzmPeriodOnlyQuery = 100,       ///<  Только по запросу
        IzmPeriodOnlyEvents = 0,        ///<  Формирование только по событию (по датчику или заданному в КП фильтру)
        PollPeriodDisable = 0,      ///<  Опрос отключен
        PollPeriodMinimal = 1,      ///<  Минимальный доступный
        PollPeriodMaxSpeed = 1000,      ///<  Максимальный доступный по скорости
    }
}
