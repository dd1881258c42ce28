namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Возможные протоколы связи
    /// </summary>
    public enum ProtocolMeter
    {
        /// <summary>
        /// Уникальный, для вычисляемых, и заранее неопределенных счетчиков
        /// </summary>
        Unique = 0,

        /// <summary>
        /// Протокол DLMS/COSEM. Унифицированная работа с приборами учета
        /// </summary>
        DLMS_COSEM = 1,

        /// <summary>
        /// Бинарный протокол обмена данными по основе (БЕЗ HDLC)
        /// </summary>
        SPODES = 2,

        COSEM_Saiman = 3,

        ValneviaC123 = 3100,

        ValneviaC3_IEC104 = 3101,

        SetTM = 3102,

        A1140 = 3103,

        A1700 = 3104,

        EPQS = 3105,

        Alpha = 3106,

        PSCH_TA = 3107,

        CouncernEnergomera = 3108,

        A1800 = 3109,

        Om_HDLC = 3110,

        IEC870_KP = 3111,

        CE102 = 3112,

        InsideTheCarcas = 3113,

        Mercury = 3114,

        ModBus = 3115,

        KPR_IEC = 3116,

        DLMS_GAMA300 = 3117,

        RadioClock_01_02 = 3118,

        SPABus = 3119,

        IEC103 = 3120,

        PC6806 = 3121,

        IEC850 = 3122,
        Auto = 3123,
        MT3000 = 3124,
        MT3000IEK = 3125,
        MT300MDTr = 3126,
        ProtocolNONE = 3127,
        ROU = 3128,
        ROU500k = 3129,
        SET131 = 3130,
        VIP = 3131,
        r = 3132,
        rs = 3133,
    }
}
