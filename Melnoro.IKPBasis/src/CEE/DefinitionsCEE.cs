using System;
using System.ComponentModel;

namespace Melnoro.IKPBasis.CEE
{
    /// <summary>
    /// Типы счетчиков
    /// </summary>
    public enum TypeCEE : int
    {
        /// <param name="Unknown">Неизвестный тип счётчика </param>
        Unknown = 0,

        /// <param name="TII_USPD">TII_USPD (адрес 7 - = 0; адрес 8 - = 0)</param>
        TII_USPD = 0,

        /// <param name="SET4TM">SET4TM (адрес 7 - = 0; адрес 8 - = 1)</param>
        SET4TM = 1,

        /// <param name="EuroAlpha">EuroAlpha (адрес 7 - = 0; адрес 8 - = 2)</param>
        EuroAlpha = 2,

        /// <param name="Alpha">Альфа (TTL) (адрес 7 - = 0; адрес 8 - = 3, возможные подтипы 0, 1, 2)</param>
        Alpha = 3,

        /// <param name="Merkury">Меркурий (адрес 7 - = 0; адрес 8 - = 4)</param>
        Merkury = 4,

        /// <param name="AlphaPlus">АльфаПлюс (адрес 7 - = 0; адрес 8 - = 5)</param>
        AlphaPlus = 5,

        /// <param name="CTE560">CTE560 (адрес 7 - = 1; адрес 8 - = 0; возможные подтипы 3)</param>
        CTE560 = 6,

        /// <param name="Psch3TA">ПСЧ3ТА (адрес 7 - = 1; адрес 8 - = 1, возможные подтипы 0, 1, 2)</param>
        Psch3TA = 7,

        /// <param name="Psch4TA">ПСЧ4ТА (адрес 7 - = 1; адрес 8 - = 2)</param>
        Psch4TA = 8,

        /// <param name="Seb2TA">СЭБ2ТА (адрес 7 - = 1; адрес 8 - = 3, возможные подтипы 0, 1, 2)</param>
        Seb2TA = 9,

        /// <param name="ValneviaC123">МИР-С123 (адрес 7 - = 1; адрес 8 - = 4)</param>
        ValneviaC123 = 10,

        /// <param name="EPQS">EPQS (адрес 7 - = 1; адрес 8 - = 5)</param>
        EPQS = 11,

        /// <param name="CE6850">СЕ6850 (адрес 7 - = 1; адрес 8 - = 6)</param>
        CE6850 = 12,

        /// <param name="A1800">A1800 (адрес 7 - = 1; адрес 8 - = 7; возможные подтипы 3)</param>
        A1800 = 13,

        /// <param name="CE303">СЕ303 (адрес 7 - = 1; адрес 8 - = 11, возможные подтипы 2)</param>
        CE303 = 14,

        /// <param name="CE6850M">СЕ6850М (адрес 7 - = 1; адрес 8 - = 12)</param>
        CE6850M = 15,

        /// <param name="A1700">A1700 (адрес 7 - = 1; адрес 8 - = 20)</param>
        A1700 = 16,

        /// <param name="A1140">A1140 (адрес 7 - = 1; адрес 8 - = 21)</param>
        A1140 = 17,

        /// <param name="TaskIU">Задача ИУ</param>
        TaskIU = 18,

        /// <param name="CE102">СЕ102 (адрес 7 - = 2; адрес 8 - = 0; возможные подтипы 0, 1, 2, 3, 4, 5, 6, 7)</param>
        CE102 = 19,

        /// <param name="CE301M">CE301M (адрес 7 - = 2; адрес 8 - = 2)</param>
        CE301M = 20,

        /// <param name="CE6822">CE6822 (адрес 7 - = 2; адрес 8 - = 20; возможные подтипы 2)</param>
        CE6822 = 21,

        /// <param name="TII_USPD22">TII_USPD22 (адрес 7 - = 2; адрес 8 - = 21; возможные подтипы 0)</param>
        TII_USPD22 = 22,

        /// <param name="GAMA300">GAMA300 (адрес 7 - = 2; адрес 8 - = 22)</param>
        GAMA300 = 23,

        /// <param name="DLMS">DLMS (адрес 7 - = 3; адрес 8 - = 0)</param>
        DLMS = 24,

        /// <param name="CE102M">CE102M</param>
        CE102M = 25,

        /// <summary>
        /// Every value from 0 to 27 has a member. Unknown and TII_USPD both equal 0, so a TII_USPD
        /// meter also compares equal to Unknown, and ToString on 0 may give either name.
        /// </summary>
        OTAN_MODBUS = 26,

        Saiman_DLMS = 27,
        EMPTY = 28,
        EPQS1 = 29,
        Energomera_CE102_M_R5_1T = 30,
        Energomera_CE103_M_R6 = 31,
        Energomera_CE200M1_R5 = 32,
        Energomera_CE201 = 33,
        Energomera_CE201M1_R5 = 34,
        Energomera_CE202 = 35,
        Energomera_CE303 = 36,
        Energomera_CE303_3V = 37,
        Energomera_CE6850M = 38,
        Mercury_230 = 41,
        NP = 42,
        OTAN = 43,
        OTAN2 = 44,
        PSCH_23012 = 45,
        PSCH_33004 = 46,
        Pulsar = 47,
        SETTI_10 = 48,
        SL = 49,
        SpodesMicro_SE102 = 50,
        SpodesMicro_SE303 = 51,
        T_UNKNOWN = 52,
        USPDTSTII = 53,
        Valnevia = 54,
        КОНТАР_303 = 55,
        НЕВА_303 = 56,

        /// <summary>
        /// Meter types whose software version Electricity.SetVersionPO formats by type; values
        /// inferred (free range after the members above).
        /// </summary>
        TypeA1ALBaseOptix = 57,
        TypeA1RLN = 58,
        TypeA1ALEffectOptix = 59,
        TypeA14ALIN = 60,
        TypeA1RLM = 61,
        TypeIEK = 62,
        TypeA1Optix = 63,
        TypeSE102 = 64,
        TypeCE301 = 65,
        TypeCE302 = 66,
        TypeCE301_BY = 67,
        TypeCE102M_R5 = 68,
        TypeCE201_R5 = 69,
        TypeCE208 = 70,
        TypeCE208_R6 = 71,
        TypeCE208_R7 = 72,
        TypeCE307 = 73,
        TypeCE308 = 74,
    }

    /// <summary>
    /// Режим работы опроса по виду счетчика
    /// </summary>
    public enum CEE_Mode
    {
        /// <param name="Disabled">Опрос отключен</param>
        Disabled = 0,

        /// <param name="AIISByIEC">Опрос ТИИ_УСПД по IEC протоколу</param>
        AIISByIEC = 1,

        /// <param name="RREByDLMS">Опрос ТИИ_УСПД или счётчиков по DLMS протоколу</param>
        RREByDLMS = 2,
        AIISKUE = 3,
        AccountingOnly = 4,
        HAND = 5,
        MODE_0 = 6,
        NONE = 7,
        RRE = 8,
        SCHEDULE_WAY = 9,
    }

    /// <summary>
    /// Уровень доступа к счётчику
    /// </summary>
    public enum CEE_Access
    {
        /// <summary>
        /// Levels are numbered 0 to 3 without gaps. NoPassword is 0 and so is the default.
        /// </summary>
        NoPassword = 0,
        User = 1,
        Owner = 2,
        Factory = 3,
        Harmonized = 4,
        Password = 5,
    }

    /// <summary>
    /// Коэффициенты
    /// </summary>
    public enum CEE_Coef
    {
        /// <param name="Old">Mk*Kтт*Kнн</param>
        Old = 0,
        /// <param name="Meter">Mk*Kтт*KннсетиMk*Kннсч</param>
        Meter = 1,
        /// <param name="One">Равно единице</param>
        One = 2,
        /// <param name="User">Значения пользовательские</param>
        User = 3,
        Amount = 4,
        Auto = 5,
        NoCoef = 6,
        Transformation = 7,
        Расчет = 8,
        СС = 9,
        СУ = 10,
    }

    /// <summary>
    /// CEE_Delivery
    /// </summary>
    [Flags]
    public enum CEE_Delivery
    {
        /// <param name="None">Нечего</param>
        None = 0,
        /// <summary>
        /// Each flag is a separate bit, and flags combine with |, so BillingDay | BillingMonth =
        /// 96. For CEE_DeliveryType values 1 to 7 the matching flag equals 1 &lt;&lt; type:
        /// Profile1 (1) gives 2, BillingDay (5) gives 32 and BillingYear (7) gives 128.
        /// BillingCurrent (1) has no CEE_DeliveryType counterpart, since type 0 is None.
        /// </summary>
        BillingCurrent = 1,
        Profile1 = 2,
        Profile2 = 4,
        Profile3 = 8,
        Profile4 = 16,
        BillingDay = 32,
        BillingMonth = 64,
        BillingYear = 128,
        AXat_R = 256,
        AXme_R = 512,
        AXyt_R = 1024,
        BothAndAll = 2048,
        CumCEE = 4096,
        Day = 8192,
        DayCum = 16384,
        Month = 32768,
        MonthCum = 65536,
        Profile30MinCEE1 = 262144,
        Profile30MinCEE2 = 524288,
        Реверс = 1048576,
    }

    /// <summary>
    /// Типы поставок
    /// </summary>
    public enum CEE_DeliveryType
    {
        /// <param name="None">Выдача данных отключена</param>
        None = 0,

        /// <param name="Profile1">Профиль 30 минутный</param>
        Profile1 = 1,

        /// <param name="Profile2">Профиль нестандартный или 60 минутный</param>
        Profile2 = 2,

        /// <param name="Profile3">Профиль суточный (из МГВЭС)</param>
        Profile3 = 3,

        /// <param name="Profile4">Профиль добавочный</param>
        Profile4 = 4,

        /// <param name="BillingDay">Посуточные показания, где данные через сутки</param>
        BillingDay = 5,

        /// <param name="BillingMonth">Ежемесячные показания, где данные через сутки</param>
        BillingMonth = 6,
        
        /// <param name="BillingYear">Ежегодные показания</param>
        BillingYear = 7,
        
        /// <param name="ETypeArray_max">Коичество ETypeArray_t типов данных</param>
        ETypeArray_max = 8,

        /// <param name="BillingBegin"> Начало диапазона биллинговых данных</param>
        BillingBegin = BillingDay,
        
        /// <param name="BillingEnd"> Конец диапазона биллинговых данных</param>
        BillingEnd = BillingYear,

        /// <param name="ProfileBegin"> Начало диапазона профильных данных</param>
        ProfileBegin = Profile1,

        /// <param name="ProfileEnd"> Конец диапазона профильных данных</param>
        ProfileEnd = Profile3,
        
        /// <param name="CountOfProfiles"> Количество профильных данных</param>
        CountOfProfiles = ProfileEnd - ProfileBegin,

        /// <param name="CountOfBillings"> Количество биллинговых данных</param>
        CountOfBillings = BillingEnd - BillingBegin,
        
        /// <param name="CountOfArchives"> Количество архивных данных</param>
        CountOfArchives = CountOfProfiles + CountOfBillings,
        Day = 9,
        Month = 10,
        Null = 11,
        Year = 12,
    }

    /// <summary>
    /// Размер локального адреса
    /// </summary>
    public enum CEE_LAddrSize
    {
        /// <summary>
        /// The number is the size itself: 1, 2 or 4. Casting 3 to this type yields a value with no
        /// name, and Enum.IsDefined returns false for it.
        /// </summary>
        Value1 = 1,
        Value2 = 2,
        Value4 = 4,
    }

    /// <summary>
    /// Тип запроса профиля
    /// </summary>
    public enum ProfileResetType
    {
        /// <summary>
        /// Month values run 1 to 6 and day values 1001 to 1006. n months back is 1 + n and n days
        /// back is 1001 + n, so TwoLastDay = 1001 + 2 = 1003.
        /// </summary>
        CurrentMonth   = 1,
        OneLastMonth   = 2,
        TwoLastMonth   = 3,
        ThreeLastMonth = 4,
        FourLastMonth  = 5,
        FiveLastMonth  = 6,
        /// <summary>
        /// A day value minus 1000 equals the month value for the same count back, so ThreeLastDay
        /// 1004 - 1000 = 4 = ThreeLastMonth.
        /// </summary>
        CurrentDay     = 1001,
        OneLastDay     = 1002,
        TwoLastDay     = 1003,
        ThreeLastDay   = 1004,
        FourLastDay    = 1005,
        FiveLastDay    = 1006,
        DayFiveBack = 1007,
        DayFourBack = 1008,
        DayOneBack = 1009,
        DayThreeBack = 1010,
        DayTwoBack = 1011,
        MonthOneBack = 1012,
        MonthThreeBack = 1013,
        MonthTwoBack = 1014,
        ResetWithBackup = 1015,
    }

    /// <summary>
    /// Измеряемые параметры УСПД
    /// </summary>
    public enum PinnumUSPD
    {
        /// <summary>
        /// Every member here has the same name and number as in PinnumUchet, so a cast between the
        /// two enums keeps the name. A number added to one needs the same name in the other to keep
        /// that true.
        /// </summary>
        Ia             = 24,
        Ib             = 25,
        Ic             = 26,
        Ua             = 27,
        Ub             = 28,
        Uc             = 29,
        PowerP         = 30,
        PowerQ         = 31,
        PowerS         = 32,
        Frequency      = 33,
        KSa            = 34,
        KSb            = 35,
        KSc            = 36,
        CosFa          = 37,
        CosFb          = 38,
        CosFc          = 39,
        Temperature    = 40,
        PowerPa        = 41,
        PowerPb        = 42,
        PowerPc        = 43,
        PowerQa        = 44,
        PowerQb        = 45,
        PowerQc        = 46,
        PowerSa        = 47,
        PowerSb        = 48,
        PowerSc        = 49,
        CosF           = 50,
        DiffTime       = 51,
        Profile2_Ap    = 52,
        Profile2_Am    = 53,
        Profile2_Rp    = 54,
        Profile2_Rm    = 55,
        Month_Ap       = 56,
        Month_Am       = 57,
        Month_Rp       = 58,
        Month_Rm       = 59,
        Day_Ap         = 60,
        Day_Am         = 61,
        Day_Rp         = 62,
        Day_Rm         = 63,
        Year_Ap        = 64,
        Year_Am        = 65,
        Year_Rp        = 66,
        Year_Rm        = 67,
        AngleA         = 68,
        AngleB         = 69,
        AngleC         = 70,
        Billing_Ap     = 71,
        Billing_Am     = 72,
        Billing_Rp     = 73,
        Billing_Rm     = 74,
    }

    /// <summary>
    /// Параметры УСПД
    /// </summary>
    public enum PinnumUchet
    {
        /// <summary>
        /// Индекс отсутствует
        /// </summary>
        [Description("Нет входа")]
        NonePinnum = -1,

        /// <summary>
        /// Практическая константа чтобы проверять количество входов массива pinnum UniversalDataTag
        /// </summary>
        MaxPinnums = 80,

        /// <summary>
        /// Событие СЭЭ и время опроса (вход 0) 
        /// </summary>
        [Description("События")]
        EventsAndInfo = 0,

        /// <summary>
        /// Получасовой профиль (A+) (вход 1) 
        /// </summary>
        [Description("Профиль 1 A+")]
        Profile1_Ap_Aux = 1,

        /// <summary>
        /// Получасовой профиль (A-) (вход 2) 
        /// </summary>
        [Description("Профиль 1 A-")]
        Profile1_Am = 2,

        /// <summary>
        /// Получасовой профиль (R+) (вход 3) 
        /// </summary>
        [Description("Профиль 1 R+")]
        Profile1_Rp = 3,

        /// <summary>
        /// Получасовой профиль (R-) (вход) 4 
        /// </summary>
        [Description("Профиль 1 R-")]
        Profile1_Rm = 4,

        /// <summary>
        /// Текущее время (вход 5) 
        /// </summary>
        [Description("Время счетчика")]
        TimeDevice = 5,

        /// <summary>
        /// Команда «сброса» СЭ (вход 6) 
        /// </summary>
        [Description("Команда \"сброса\" СЭЭ")]
        CmdResetCEE = 6,

        /// <summary>
        /// Качество связи (вход 8) 
        /// </summary>
        [Description("Качество связи")]
        PercentLink = 8,

        /// <summary>
        /// Универсальные данные (вход 9) 
        /// </summary>
        [Description("Данные")]
        UniversalData = 9,

        /// <summary>
        /// Тип счетчика (10) 
        /// </summary>
        [Description("Тип счетчика")]
        TypeCEE = 10,

        /// <summary>
        /// Подтип счетчика (11) 
        /// </summary>
        [Description("Подтип счетчика")]
        SubtypeCEE = 11,

        /// <summary>
        /// Коэффициент по напряжению (вход 12) 
        /// </summary>
        [Description("Коэффициент по напряжению")]
        KU = 12,

        /// <summary>
        /// Коэффициент по току (вход 13) 
        /// </summary>
        [Description("Коэффициент по току")]
        KI = 13,

        /// <summary>
        /// Дополнительный (KSm) множитель (вход 14) 
        /// </summary>
        [Description("Дополнительный множитель")]
        Multip = 14,

        /// <summary>
        /// Делитель получасового профиля нагрузки (продолжительность интересующего периода по отношению к получасовке) (вход 15) 
        /// </summary>
        [Description("Делитель профиля нагрузки")]
        DelimProfile = 15,

        /// <summary>
        /// Серийный номер (16) 
        /// </summary>
        [Description("Серийный номер")]
        SerialNumber = 16,

        /// <summary>
        /// Постоянная счетчика, имп на кВт*ч (вход 17) 
        /// </summary>
        [Description("Постоянная счетчика")]
        ImpKWh = 17,

        /// <summary>
        /// Версия прошивки (18) 
        /// </summary>
        [Description("Версия ПО")]
        Firmware = 18,

        /// <summary>
        /// Период Получасовки (19) 
        /// </summary>
        [Description("Период профиля 1")]
        PeriodProfile1 = 19,

        /// <summary>
        /// Период Получасовки (20) 
        /// </summary>
        [Description("Период профиля 2")]
        PeriodProfile2 = 20,

        /// <summary>
        /// Маска активных энергий (21) 
        /// </summary>
        [Description("Маска активных энергий")]
        MaskChannels = 21,

        /// <summary>
        /// Переход на летнее время (22) 
        /// </summary>
        [Description("Переход на лето")]
        SummerTime = 22,

        /// <summary>
        /// Переход на зимнее время (23) 
        /// </summary>
        [Description("Переход на зиму")]
        WinterTime = 23,

        /// <summary>
        /// Inputs 24 to 50 match PinnumUSPD by name and number. Most carry no Description
        /// attribute, so a lookup of that attribute finds none for them.
        /// </summary>
        Ia             = 24,       
        Ib             = 25,       
        Ic             = 26,       
        Ua             = 27,
        Ub             = 28,
        Uc             = 29,
        PowerP         = 30,
        PowerQ         = 31,
        PowerS         = 32,
        Frequency      = 33,
        KSa            = 34,
        KSb            = 35,
        KSc            = 36,
        CosFa          = 37,
        CosFb          = 38,
        CosFc          = 39,

        /// <summary>
        /// Temperature is the only input from 24 to 50 with a Description.
        /// </summary>
        [Description("Температура")]
        Temperature    = 40,
        PowerPa        = 41,
        PowerPb        = 42,
        PowerPc        = 43,
        PowerQa        = 44,
        PowerQb        = 45,
        PowerQc        = 46,
        PowerSa        = 47,
        PowerSb        = 48,
        PowerSc        = 49,
        CosF           = 50,

        [Description("Разница времени")]
        DiffTime       = 51,

        /// <summary>
        /// Each archive group keeps the channel order A+, A-, R+, R- of inputs 1 to 4, so start + 0
        /// is A+ and start + 3 is R-. The starts are 52 for profile 2, 56 for month, 60 for day, 64
        /// for year and 71 for billing. For example, Day_Rp = 60 + 2 = 62.
        /// </summary>
        [Description("Профиль 2 A+")]
        Profile2_Ap    = 52,

        [Description("Профиль 2 A-")]
        Profile2_Am    = 53,

        [Description("Профиль 2 R+")]
        Profile2_Rp    = 54,

        [Description("Профиль 2 R-")]
        Profile2_Rm    = 55,

        [Description("Месяц A+")]
        Month_Ap       = 56,

        [Description("Месяц A-")]
        Month_Am       = 57,

        [Description("Месяц R+")]
        Month_Rp       = 58,

        [Description("Месяц R-")]
        Month_Rm       = 59,

        [Description("Сутки A+")]
        Day_Ap         = 60,

        [Description("Сутки A-")]
        Day_Am         = 61,

        [Description("Сутки R+")]
        Day_Rp         = 62,

        [Description("Сутки R-")]
        Day_Rm         = 63,

        [Description("Год A+")]
        Year_Ap        = 64,

        [Description("Год A-")]
        Year_Am        = 65,

        [Description("Год R+")]
        Year_Rp        = 66,

        [Description("Год R-")]
        Year_Rm        = 67,
        /// <summary>
        /// Phase angles 68 to 70 carry no Description and sit between the year group and the
        /// billing group, so 67 + 1 is not a billing input.
        /// </summary>
        AngleA         = 68,
        AngleB         = 69,
        AngleC         = 70,

        [Description("Показание от сброса A+")]
        Billing_Ap     = 71,

        [Description("Показание от сброса A-")]
        Billing_Am     = 72,

        [Description("Показание от сброса R+")]
        Billing_Rp     = 73,

        [Description("Показание от сброса R-")]
        Billing_Rm     = 74,

        /// <summary>
        /// Numbers 7 and 75 to 79 have no member. Uab shares 80 with MaxPinnums, so ToString on 80
        /// may give either name, and Ubc and Uca lie above MaxPinnums.
        /// </summary>
        Uab            = 80,
        Ubc            = 81,
        Uca            = 82,
        Cos = 83,
        CosL1 = 84,
        CosL2 = 85,
        CosL3 = 86,
        E230 = 87,
        E231 = 88,
        E232 = 89,
        E233 = 90,
        E234 = 91,
        E246 = 92,
        E248 = 93,
        E249 = 94,
        E250 = 95,
        E251 = 96,
        E252 = 97,
        E253 = 98,
        E254 = 99,
        E255 = 100,
        E256 = 101,
        E257 = 102,
        ENERGY_ACT_WIN = 103,
        ENERGY_ACT_WOUT = 104,
        ENERGY_HOUR_ACT_WOUT = 105,
        ENERGY_REACT_WIN = 106,
        ENERGY_REACT_WOUT = 107,
        Energy = 108,
        Ers = 109,
        F = 110,
        FL1 = 111,
        FL2 = 112,
        FL3 = 113,
        FLL12 = 114,
        FLL23 = 115,
        FLL31 = 116,
        HOUR_VALUE_DT_KMNT = 117,
        HOUR_VALUE_DT_MSK = 118,
        HOUR_VALUE_DT_STANDARD = 119,
        I = 120,
        IL1 = 121,
        IL2 = 122,
        IL3 = 123,
        None = 124,
        P_MAX_CONS = 125,
        P_MAX_CONS_START_TIME = 126,
        P_MAX_CONS_STOP_TIME = 127,
        P_MAX_GEN = 128,
        P_MAX_GEN_DAY = 129,
        P_MAX_GEN_START_TIME = 130,
        P_MAX_GEN_STOP_TIME = 131,
        P_MAX_MINUS = 132,
        P_MAX_MINUS_DAY = 133,
        P_MAX_MINUS_START_TIME = 134,
        P_MAX_MINUS_START_TIME_DAY = 135,
        P_MAX_MINUS_STOP_TIME = 136,
        P_MAX_MINUS_STOP_TIME_DAY = 137,
        P_MAX_PLUS = 138,
        P_MAX_PLUS_DAY = 139,
        P_MAX_PLUS_START_TIME = 140,
        P_MAX_PLUS_START_TIME_DAY = 141,
        P_MAX_PLUS_STOP_TIME = 142,
        P_MAX_PLUS_STOP_TIME_DAY = 143,
        Pinnum = 144,
        Rssi = 145,
        Sin = 146,
        SinL1 = 147,
        SinL2 = 148,
        SinL3 = 149,
        TIT13 = 150,
        TIT14 = 151,
        TIT15 = 152,
        TIT16 = 153,
        TIT17 = 154,
        TIT28 = 155,
        TIT5 = 156,
        U = 157,
        UL1 = 158,
        UL1UL2 = 159,
        UL2 = 160,
        UL2UL3 = 161,
        UL3 = 162,
        UL3UL1 = 163,
        aux_AV = 164,
        aux_AV10 = 165,
        aux_AV11 = 166,
        aux_AV12 = 167,
        aux_AV13 = 168,
        aux_AV14 = 169,
        aux_AV15 = 170,
        aux_AV16 = 171,
        aux_AV2 = 172,
        aux_AV3 = 173,
        aux_AV4 = 174,
        aux_INPUT_CHANNEL_1 = 175,
        aux_INPUT_CHANNEL_2 = 176,
        aux_INPUT_CHANNEL_3 = 177,
        aux_INPUT_CHANNEL_4 = 178,
        aux_INPUT_CHANNEL_AV5 = 179,
        aux_INPUT_CHANNEL_AV6 = 180,
        aux_INPUT_CHANNEL_AV7 = 181,
        aux_INPUT_CHANNEL_AV8 = 182,
        aux_INPUT_CHANNEL_AV9 = 183,
        aux_INPUT_CHANNEL_DV1 = 184,
        aux_INPUT_CHANNEL_DV10 = 185,
        aux_INPUT_CHANNEL_DV11 = 186,
        aux_INPUT_CHANNEL_DV2 = 187,
        aux_INPUT_CHANNEL_DV3 = 188,
        aux_INPUT_CHANNEL_DV4 = 189,
        aux_INPUT_CHANNEL_DV5 = 190,
        aux_INPUT_CHANNEL_DV6 = 191,
        aux_INPUT_CHANNEL_DV7 = 192,
        aux_INPUT_CHANNEL_DV8 = 193,
        aux_INPUT_CHANNEL_DV9 = 194,
    }
}
