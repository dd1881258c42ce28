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
