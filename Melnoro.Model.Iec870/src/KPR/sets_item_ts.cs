/*
 * Item indexes within one ten-slot record; indexes 8 and 9 have no name here.
 */
namespace Melnoro.Model.Iec870.KPR {
    public enum sets_item_ts {
        eioSetsTS_time_comm = 0,
        eioSetsTS_time_hold = 1,
        eioSetsTS_enable = 2,
        eioSetsTS_start_osc = 3,  // 0/3
        eioSetsTS_start_rms = 4,  // 0/2
        eioSetsTS_mask = 5,  // 0/3095
        eioSetsTS_prio = 6, // 0/3
        eioSetsTS_negative = 7,
        /// <summary>
        /// Equals Limits.TsSetsGap.
        /// </summary>
        eioSetsTS_size = 10
    }
}
