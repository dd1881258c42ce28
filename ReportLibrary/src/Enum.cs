using System.ComponentModel;

namespace ReportLibrary
{
    /// <summary>Интервалы времени выбранные из списка.
    /// </summary>
    [System.Serializable]
    public enum DateIntervals
    {
        /// <summary>Тип даты, выставленной вручную.
        /// </summary>
        [Description("Вручную")]
        CustomDate,

        /// <summary>Тип даты на сегодняшний день.
        /// </summary>
        [Description("Сегодня")]
        Today,

        /// <summary>Тип даты со вчерашним днем.
        /// </summary>
        [Description("Вчера")]
        Yesterday,

        /// <summary>Тип даты на текущую неделю.
        /// </summary>
        [Description("Текущая неделя")]
        ThisWeek,

        /// <summary>Тип даты на прошлую неделю.
        /// </summary>
        [Description("Прошлая неделя")]
        PreviousWeek,

        /// <summary>Тип даты на текущий месяц.
        /// </summary>
        [Description("Текущий месяц")]
        ThisMonth,

        /// <summary>Тип даты на прошлый месяц.
        /// </summary>
        [Description("Прошлый месяц")]
        PreviousMonth,

        /// <summary>Тип даты на текущий квартал.
        /// </summary>
        [Description("Текущий квартал")]
        ThisQuarter,

        /// <summary>Часть первого квартала .
        /// </summary>
        [Description("I квартал")]
        FirstQuarter,

        /// <summary>Часть второго квартала .
        /// </summary>
        [Description("II квартал")]
        SecondQuarter,

        /// <summary>Часть третьего квартала .
        /// </summary>
        [Description("III квартал")]
        ThirdQuarter,

        /// <summary>Часть четверного квартала .
        /// </summary>
        [Description("IV квартал")]
        FourthQuarter,

        /// <summary>Часть тетекущего года .
        /// </summary>
        [Description("Текущий год")]
        ThisYear,

        /// <summary>Часть предыдущего года.
        /// </summary>
        [Description("Прошлый год")]
        PreviousYear,
    }

    /// <summary>
    /// Типы фаз электросчетчиков.
    /// </summary>
    public enum PhaseType
    {
        /// <summary>
        /// Трехфазный счетчик.
        /// </summary>
        ABC,

        /// <summary>
        /// Фаза А.
        /// </summary>
        A,

        /// <summary>
        /// Фаза В.
        /// </summary>
        B,

        /// <summary>
        /// Фаза С.
        /// </summary>
        C,
    }

    /// <summary>
    /// Типы Приложений.
    /// </summary>
    public enum ReportsApp
    {
        /// <summary>
        /// Конфигуратор.
        /// </summary>
        [Description("Конфигуратор РРЭ")]
        VELRENIA = 0,

        /// <summary>
        /// Заря.
        /// </summary>
        [Description("АРМ ПК ЗАРЯ")]
        NextGenPTK = 1,

        /// <summary>
        /// Феникс.
        /// </summary>
        [Description("Конфикуратор Феникс")]
        Melnoro = 2,

        /// <summary>
        /// Отчет отключен от продуктов.
        /// </summary>
        [Description("Очет отключен от всех продуктов")]
        OffAll = 3,
    }

    /// <summary>
    /// Доступные отчеты.
    /// </summary>
    [System.Serializable]
    public enum ReportsTypes
    {
        /// <summary>Отчет по балансу, краткий.
        /// </summary>
        [Description("Баланс электроэнергии краткий")]
        BalanceShort = 1,

        /// <summary>Отчет по балансу, полный.
        /// </summary>
        [Description("Баланс электроэнергии расширенный")]
        BalanceFull = 2,

        /// <summary>
        /// Отчет по потребителям.
        /// </summary>
        [Description("Отчет по потребителю")]
        Consumers = 3,

        /// <summary>
        /// Протокол замеров.
        /// </summary>
        [Description("Протокол замеров")]
        MetersImpulse = 4,

        /// <summary>Отчет по отсутствующим измерениям.
        /// </summary>
        [Description("Отчет по отсутствию данных")]
        LostMeterings = 5,

        /// <summary>
        /// Отчет по конфигурации метаданных.
        /// </summary>
        [Description("Отчет по конфигурации устройства")]
        DeviceConf = 6,

        /// <summary>Акт по потреблению за месяц по потребителям.
        /// </summary>
        [Description("Акт счет по потребителям")]
        ConsumersAct = 7,

        /// <summary>
        /// Отчет по актуальным измерениям.
        /// </summary>
        [Description("Отчет по измерительным каналам")]
        ActualMeterings = 8,

        /// <summary>
        /// Отчет по результатам импорта приборов по PLC.
        /// </summary>
        [Description("Отчет импорт устройств по PLC")]
        PLCimport = 9,

        /// <summary>
        /// Отчет Паспорт АИИС.
        /// </summary>
        [Description("Паспорт системы")]
        SystemPassort = 10,

        /// <summary>
        /// Отчет по балансу по срезам.
        /// </summary>
        [Description("Баланс электроэнергии по срезам")]
        BalanceMetering = 11,

        /// <summary>
        /// Отчет по адресентам в данный момент времени.
        /// </summary>
        [Description("Адреса объектов информации")]
        UsingAddress = 12,

        /// <summary>
        /// Акт контрольных снятий.
        /// </summary>
        [Description("Акт контрольных снятий показаний")]
        MeteringReadout = 13,

        /// <summary>
        /// Members have explicit numbers and the enum is serializable, so a stored value maps back
        /// to a member by number. Renumbering an existing member makes saved values point to a
        /// different report. No member uses 15, so the numbers are not contiguous, and code must
        /// not assume they are. A new member needs a number that no other member already uses. The
        /// Description text is the name that reports write into their log lines.
        /// </summary>
        [Description("Информационные каналы")]
        Measures = 14,

        /// <summary>
        /// Отчет по состоянию сбора измерения.
        /// </summary>
        [Description("Отчет по состоянию сбора измерений")]
        MeteringReadoutStatistic = 16,

        /// <summary>
        /// The explicit number must stay fixed once saved settings or serialized data hold it.
        /// Changing the Description text renames the report where its description is shown, but
        /// this does not affect stored values.
        /// </summary>
        [Description("Таблицы адресаций")]
        TableAddressing = 17,
    }
}
