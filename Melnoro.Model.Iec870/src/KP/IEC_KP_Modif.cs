/*
 * Lists device modifications, each with a Description text; Unknown is -1 and known ones start at
 * 1.
 */
using System.ComponentModel;

namespace Melnoro.Model.Iec870.KP
{
    public enum IEC_KP_Modif
    {
        [Description("Неизвестно")]
        Unknown = -1,

        [Description("КПР-01М v5")] KPR_01M_v5 = 1,

        [Description("КПР-01М v7")] KPR_01M_v7 = 2,
    }
}
