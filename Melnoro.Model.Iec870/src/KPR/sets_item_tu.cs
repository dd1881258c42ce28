/*
 * Item indexes within one five-slot record, matching Limits.TuSetsGap.
 */
namespace Melnoro.Model.Iec870.KPR {
    public enum sets_item_tu {
        eioSetsTU_command_ms = 0,
        eioSetsTU_enable = 1,
        eioSetsTU_mask = 2,
        eioSetsTU_prio = 3,
        eioSetsTU_size = 5
    }
}
