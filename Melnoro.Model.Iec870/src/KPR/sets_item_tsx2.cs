/*
 * Item indexes within one ten-slot record; indexes 7 to 9 have no name.
 */
namespace Melnoro.Model.Iec870.KPR {
    public enum sets_item_tsx2 {
        eioSetsTSx2_enable = 0,
        eioSetsTSx2_mask = 1,
        eioSetsTSx2_prio = 2,
        eioSetsTSx2_off = 3,
        eioSetsTSx2_on = 4,
        eioSetsTSx2_start_osc = 5,  // 0/3
        eioSetsTSx2_start_rms = 6,  // 0/2
        eioSetsTSx2_size = 10
    }
}
