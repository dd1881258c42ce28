/*
 * Selects a profile reset period: 0 to 3 step back month by month from the current month, and 4 to
 * 9 step back day by day from the current day.
 */
namespace Melnoro.Model.Iec870.KP
{
    public enum IEC_ProfileResetType
    {
        CurrentMonth = 0,
        OneLastMonth = 1,
        TwoLastMonth = 2,
        ThreeLastMonth = 3,
        CurrentDay = 4,
        OneLastDay = 5,
        TwoLastDay = 6,
        ThreeLastDay = 7,
        FourLastDay = 8,
        FiveLastDay = 9,
    }
}
