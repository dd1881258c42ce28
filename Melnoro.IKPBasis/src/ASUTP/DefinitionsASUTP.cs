/*
 * Fixed integer codes shared across the program: TypeIU numbers device kinds, TypeReserveIED
 * numbers reservation schemes, and PinnumIU numbers parameters. Many members carry a
 * DescriptionAttribute from System.ComponentModel holding Russian display text that code can read
 * by reflection; members without one have no such text. Every value is written out explicitly, so
 * the numbers define each code, not member order, and gaps in the numbering are simply unassigned.
 * PinnumIU is laid out in bands: common parameters below 30, a device parameter band from 30 to
 * 1999, and timing intervals and later entries from 20000.
 */
using System.ComponentModel;

namespace Melnoro.IKPBasis.ASUTP
{
    /// <summary>
    /// Типы ИУ
    /// ВНИМАНИЕ! Содержимое менять нельзя
    /// </summary>
    public enum TypeIU
    {
        /// <summary>
        /// Unknown is the only negative code; every device kind after it is zero or above, so a
        /// test such as value &lt; 0 singles it out.
        /// </summary>
        [Description("Неизвестно")]
        Unknown  = -1,

        [Description("Micom P12X")]
        MicomP12X = 0,

        [Description("IPR-a1r")]
        IPRA    = 1,

        [Description("Sepam 1000+")]
        Sepam1000 = 2,

        [Description("Micom P92X")]
        MicomP92X = 3,

        [Description("Sepam 2000")]
        Sepam2000 = 4,
        
        [Description("Сириус")]
        Sirius = 5,
        
        [Description("Talus")]
        Talus = 6,

        [Description("Temp")]
        Temp = 7,

        [Description("BMRZ")]
        BMRZ = 8,

        /// <summary>
        /// Reserve has the same description text as Unknown, so a list built from descriptions
        /// shows these two codes with identical captions.
        /// </summary>
        [Description("Неизвестно")]
        Reserve = 9,

        [Description("ВИУС")]
        VIUS = 10,
        
        [Description("Торнадо")]
        Tornado = 11,

        [Description("МАГИ-Э")]
        MAGI = 12, 

        [Description("Siemens S7")]
        SiemensS7 = 13,

        [Description("МЭК103")]
        IEC103 = 14,

        [Description("Modbus RTU")]
        ModbusRTU = 15,

        [Description("Mirage")]
        Mirage = 16,

        [Description("MiCOM P63x")]
        MicomP63X = 17,

        [Description("ПЦ6806")]
        PC6806 = 18,

        [Description("МИР-С01/02/03")]
        ValneviaC123 = 19,

        [Description("Modbus Сириус")]
        SiriusModbus = 20,

        [Description("ВЗЛЕТ")]
        VJLET = 21,

        [Description("БМРЗ-100")]
        BMRZ100 = 22,

        [Description("ТЭКОН-17")]
        TEKON17 = 23,

        [Description("CM4")]
        CM4 = 24,

        [Description("IPRA1R")]
        IPRA1R = 25,

        [Description("DYMETIC")]
        DYMETIC = 26,

        [Description("Задача ИУ")]
        ASUTP = 27,

        [Description("SPA-bus")]
        SPABus = 28,

        [Description("УПП")]
        UPP = 29,

        [Description("Ресурс-ПКЭ")]
        ResourcePKE = 30,

        [Description("Сириус-v3")]
        SiriusV3 = 31,

        [Description("МЭК101 (КПР-01М)")]
        KPR01 = 32,

        [Description("Novar")]
        Novar = 33,

        [Description("BZP")]
        BZP = 34,

        [Description("BEMP")]
        BEMP = 35,

        [Description("Kontar")]
        Kontar = 36,

        [Description("МЭК104 (КПР-01М)")]
        KPR01_104 = 37,

        [Description("ВКТ")]
        VKT = 38,

        [Description("Фрунзе СЭТ")]
        SetTM = 39,

        [Description("МЭК-61850")]
        IEC850 = 40,

        [Description("Меркурий")]
        Mercury = 41,
        /// <summary>
        /// From here to the end of TypeIU, members carry no Description attribute, so a description
        /// lookup finds none for codes 42 through 70.
        /// </summary>
        DefaultValueForCCtype_ICCC4 = 42,
        DefaultValueForCCtype_ICCC8plus = 43,
        IU_TYPE_2 = 44,
        IU_TYPE_20 = 45,
        IU_TYPE_25 = 46,
        IU_TYPE_3 = 47,
        KPR01_PR24 = 48,
        KPR01_PR24_IEC104 = 49,
        KP_ST4 = 50,
        None = 51,
        RetranslatorIntensity = 52,
        /// <summary>
        /// Code 53 is unassigned: the sequence goes from RetranslatorIntensity at 52 straight to
        /// TransitiveSchems at 54, so casting 53 gives a value with no named member.
        /// </summary>
        TransitiveSchems = 54,
        VALNEVIA_PR24 = 55,
        Valnevia_C06 = 56,
        Valnevia_C08 = 57,
        r_07m = 58,
        r_07m1 = 59,
        r_07m_1 = 60,
        r_07m_131 = 61,
        r_07m_mdtr = 62,
        r_07m_mvv = 63,
        r_07s = 64,
        r_07tciph = 65,
        r_08 = 66,
        r_08_500k = 67,
        r_08m = 68,
        r_08m_2 = 69,
        r_08m_mvv = 70,
    }

    /// <summary>
    /// Резервирование ИУ
    /// </summary>
    public enum TypeReserveIED
    {
        // НЕТ
        None         = 0,   

        // Коллектив. шина RS-485
        BusRS485       = 1, 
        
        // ВЛ
        IndependentLine = 2,

        // С тунеллированием через свою ВЛ
        WithTunnel      = 3,            

        // Резервированная сеть LAN
        RingLAN = 10,
        /// <summary>
        /// Absent and Empty follow RingLAN at 11 and 12; codes 4 through 9 have no member.
        /// </summary>
        Absent = 11,
        Empty = 12,
    }

    /// <summary>
    /// Параметры ADS RPC 
    /// </summary>
    public enum PinnumIU
    {
        // Общие
        [Description("Версия ASUTP")]
        FirmwareASUTP = 0,  

        [Description("Хэш уставок")]
        HashSets = 1,

        [Description("Трафик Tx, байт")]
        TraficTx = 2,  

        /// <summary>
        /// TraficRx is 4, not 3; codes 3, 5 and 6 are unused between the traffic counters and
        /// QualityLink.
        /// </summary>
        [Description("Трафик Rx, байт")]
        TraficRx = 4,

        [Description("Качество связи")]
        QualityLink = 7,

        [Description("Номер ТУ")]
        NumberTU = 8,

        [Description("Период опроса")]
        PoolPeriod = 9,


        [Description("События с ИУ")]
        EventsIED = 10,

        [Description("События с ИУ (стр.)")]
        EventsIEDstring = 11,

        [Description("События для ИУ")]
        EventsForIED = 12,

        /// <summary>
        /// Code 13 is skipped between EventsForIED (12) and Firmware (14).
        /// </summary>
        [Description("Firmware ИУ")]
        Firmware = 14,

        [Description("Заводской номер")]
        SerialNumber = 15,

        [Description("Управление осц.")]
        ControlOscil = 16,

        [Description("Строка состояния")]
        StateString = 17,

        /// <summary>
        /// DataCommand1 to DataCommand4 are consecutive, 18 to 21, so command slot n maps to 17 +
        /// n; slot 3 gives 20.
        /// </summary>
        [Description("Данные команды 1")]
        DataCommand1 = 18,

        [Description("Данные команды 2")]
        DataCommand2 = 19,

        [Description("Данные команды 3")]
        DataCommand3 = 20,

        [Description("Данные команды 4")]
        DataCommand4 = 21,

        [Description("Результат ТУ")]
        ResultTU = 22,

        // Параметры ИУ
        BeginParamsDevice = 30,
        /// <summary>
        /// BeginParamsDevice and EndParamsDevice mark the ends of a device parameter band from 30
        /// to 1999 that has no named members inside it; a number in that band is an int cast to
        /// PinnumIU.
        /// </summary>
        EndParamsDevice = 1999,


        // Временные метки
        [Description("Период установки времени")]
        TimeIntervalBegin = 20000,

        /// <summary>
        /// TimeSyncInterval is an alias of TimeIntervalBegin: both are 20000 with the same
        /// description, so Enum.ToString or Enum.GetName on 20000 may return either name.
        /// </summary>
        [Description("Период установки времени")]
        TimeSyncInterval = 20000,

        [Description("Период опроса общий")]
        PollGroupInterval = 20001,

        /// <summary>
        /// Poll group n sits at 20001 + n, so group 1 is 20002 and group 16 is 20017, just above
        /// the general PollGroupInterval at 20001; 20018 to 20029 stay unassigned before
        /// OscListInterval.
        /// </summary>
        [Description("Период опроса группы 1")]
        PollGroup1IntervalBegin = 20002,

        [Description("Период опроса группы 2")]
        PollGroup2IntervalBegin = 20003,

        [Description("Период опроса группы 3")]
        PollGroup3IntervalBegin = 20004,

        [Description("Период опроса группы 4")]
        PollGroup4IntervalBegin = 20005,

        [Description("Период опроса группы 5")]
        PollGroup5IntervalBegin = 20006,

        [Description("Период опроса группы 6")]
        PollGroup6IntervalBegin = 20007,

        [Description("Период опроса группы 7")]
        PollGroup7IntervalBegin = 20008,

        [Description("Период опроса группы 8")]
        PollGroup8IntervalBegin = 20009,

        [Description("Период опроса группы 9")]
        PollGroup9IntervalBegin = 20010,

        [Description("Период опроса группы 10")]
        PollGroup10IntervalBegin = 20011,

        [Description("Период опроса группы 11")]
        PollGroup11IntervalBegin = 20012,

        [Description("Период опроса группы 12")]
        PollGroup12IntervalBegin = 20013,

        [Description("Период опроса группы 13")]
        PollGroup13IntervalBegin = 20014,

        [Description("Период опроса группы 14")]
        PollGroup14IntervalBegin = 20015,

        [Description("Период опроса группы 15")]
        PollGroup15IntervalBegin = 20016,

        [Description("Период опроса группы 16")]
        PollGroup16IntervalBegin = 20017,

        [Description("Период чтения списка осциллограм")]
        OscListInterval = 20030,

        [Description("Период опроса событий")]
        EventPollInterval = 20031,

        /// <summary>
        /// Journal n sits at 20031 + n, from 20032 for journal 1 to 20047 for journal 16, directly
        /// above the general EventPollInterval at 20031.
        /// </summary>
        [Description("Период опроса журнала 1")]
        EventPollIntervalBegin = 20032,

        [Description("Период опроса журнала 2")]
        EventPollInterval2 = 20033,

        [Description("Период опроса журнала 3")]
        EventPollInterval3 = 20034,

        [Description("Период опроса журнала 4")]
        EventPollInterval4 = 20035,

        [Description("Период опроса журнала 5")]
        EventPollInterval5 = 20036,

        [Description("Период опроса журнала 6")]
        EventPollInterval6 = 20037,

        [Description("Период опроса журнала 7")]
        EventPollInterval7 = 20038,

        [Description("Период опроса журнала 8")]
        EventPollInterval8 = 20039,

        [Description("Период опроса журнала 9")]
        EventPollInterval9 = 20040,

        [Description("Период опроса журнала 10")]
        EventPollInterval10 = 20041,
        
        [Description("Период опроса журнала 11")]
        EventPollInterval11 = 20042,
        
        [Description("Период опроса журнала 12")]
        EventPollInterval12 = 20043,
        
        [Description("Период опроса журнала 13")]
        EventPollInterval13 = 20044,
        
        [Description("Период опроса журнала 14")]
        EventPollInterval14 = 20045,

        [Description("Период опроса журнала 15")]
        EventPollInterval15 = 20046,
          
        [Description("Период опроса журнала 16")]
        EventPollInterval16 = 20047,

        /// <summary>
        /// EventPollIntervalEnd is 20064, leaving 20048 through 20063 unnamed past journal 16.
        /// </summary>
        EventPollIntervalEnd = 20064,

        [Description("Период проверки уставок или команд")]
        CheckIedSetsFile = 20065,

        /// <summary>
        /// TimeIntervalEnd at 20066 sits just above CheckIedSetsFile, so all timing members lie
        /// between TimeIntervalBegin (20000) and it; members from CounterRec on are numbered past
        /// that end.
        /// </summary>
        TimeIntervalEnd = 20066,
        CounterRec = 20067,
        DateTimeFix = 20068,
        DeviceTimeSynch = 20069,
        /// <summary>
        /// EventsPollInterval (20070) is a separate code from EventPollInterval (20031) and lies
        /// outside the timing band.
        /// </summary>
        EventsPollInterval = 20070,
        FCN = 20071,
        LastErrors = 20072,
        Level1InS1 = 20073,
        Level1InS2 = 20074,
        Level2InS1 = 20075,
        Level2InS2 = 20076,
        OscList = 20077,
        OscListOscCounter = 20078,
        Phases = 20079,
        Response850 = 20080,
        TimeDecp = 20081,
        VTI = 20082,
        VTKCMD = 20083,
        VTU = 20084,
        Valarms = 20085,
    }
}
