using System.ComponentModel;

namespace Melnoro.IKPBasis.KP
{
    /// <summary> Модификации КП </summary>
    public enum KP_Modif
    {
        /// <summary> Неизвестно </summary>
        [Description("Неизвестно")]
        Unknown = -1,

        /// <summary> УСПД-01.00 </summary>
        [Description("УСПД-01.00")]
        USPD_01_00,

        /// <summary> УСПД-01.06 </summary>
        [Description("УСПД-01.06")]
        USPD_01_06 = 6,

        /// <summary> УСПД-01.12 </summary>
        [Description("УСПД-01.12")]
        USPD_01_12 = 12,

        /// <summary> УСПД-01.14 </summary>
        [Description("УСПД-01.14")]
        USPD_01_14 = 14,

        /// <summary> ЦП2.01(и.01 и 00)? </summary>
        [Description("ЦП2.01")]
        CP2_01 = 201,

        /// <summary> ЦП2.02 </summary>
        [Description("ЦП2.02")]
        CP2_02 = 202,

        /// <summary> ЦП2.03 </summary>
        [Description("ЦП2.03")]
        CP2_03 = 203,


        /// <summary> MP_02.00 </summary>
        [Description("МП-02")]
        MP_02_00 = 420,

        /// <summary> MP_04.00 </summary>
        [Description("МП-04.00")]
        MP_04_00 = 400,

        /// <summary> MP_04.01 </summary>
        [Description("МП-04.01")]
        MP_04_01,

        /// <summary> MP_04.02 </summary>
        [Description("МП-04.02")]
        MP_04_02,

        /// <summary> MP_04.03 </summary>
        [Description("МП-04.03")]
        MP_04_03,


        /// <summary> КПР_01М_v5(v4, v5) </summary>
        [Description("КПР-01М v5")]
        KPR_01M_v5 = 105,

        /// <summary> КПР_01М_v7 </summary>
        [Description("КПР-01М v7")]
        KPR_01M_v7 = 107,

        /// <summary> КПР_01МБ </summary>
        [Description("КПР-01МБ")]
        KPR_01MB = 108,
        CP_HP3QSF2_401 = 421,
        CP_HP6QSF1_401 = 422,
        CP_UHP_401 = 423,
        FIXATOR_v2 = 424,
        FIXATOR_v3 = 425,
        KP1_05 = 426,
        KP1_07 = 427,
        KPR = 431,
        KPR_QB_v4 = 432,
        KPR_QIB_v4 = 433,
        KPR_QI_v4 = 434,
        KPR_Q_v4 = 435,
        KP_KP07BE1L = 436,
        KP_KPR01MD25 = 437,
        KP_Other = 438,
        M3 = 439,
        M4 = 440,
        MODIF_110202 = 442,
        MODIF_701 = 447,
        MODIF_APU = 450,
        McpuModif04 = 456,
        McpuModif05 = 457,
        ModificationUnknow = 458,
        Nevsky = 459,
        NoModif = 460,
        None = 461,
        SPDim = 462,
        Standard = 463,
        USPD601 = 465,
        USPD601SYN = 466,
        VM = 467,
    };

    /// <summary> Программа </summary>
    public enum KP_Software
    {
        /// <summary> Неизвестно </summary>
        [Description("Неизвестно")]
        Unknown = -1,

        /// <summary> V0.7 - V0.9 </summary>
        [Description("V0.7 - V0.9")]       
        Version_07xx_09xx = 1,

        /// <summary> V14.хх </summary>
        [Description("V14.хх")]
        Version_14xx = 2,

        /// <summary> V2.х, V3.x, V15.x </summary>
        [Description("V2.х, V3.x, V15.x")]
        Version_2xx_3xx_15xx = 3,
        AS_EU = 4,
        IS = 5,
        K102 = 6,
        KP103 = 7,
        KP_PCL_CEE = 8,
        MPC_QNX = 9,
        MPC_Windows = 10,
        MPEK = 11,
        NoSoftware = 12,
        None = 13,
        Primary = 15,
        QNX6_64bit = 17,
        RAY = 18,
        SP72 = 20,
        SPxx = 21,
        Secondary = 22,
        Telemax = 23,
        UNDEF = 24,
        USPD = 25,
    };

    /// <summary> Программа </summary>
    public enum KP_SoftwareDirectly
    {
        /// <summary>
        /// Values are the major version numbers 14 and 15, unlike KP_Software, which uses 1..3.
        /// </summary>
        Unknown = -1,   
        Version_14xx = 14,
        Version_2xx_3xx_15xx = 15,
    }
}
