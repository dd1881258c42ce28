/*
 * Picks the unit-of-measure label for a telemetry object of the KPR module. The extension method
 * casts the object's pin number to IoaKpr and groups the cases by quantity: current, voltage,
 * apparent, active and reactive power, frequency and temperature. Each group returns one constant.
 * A null object, an object from another module, or an unlisted pin number gets an empty string.
 * The class keeps no state, so calls need no order.
 */
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.Iec870.KPR;

namespace Melnoro.Logic.KP
{
    public static class ExtensionUnitsMeasurement
    {
        /// <summary>
        /// Russian unit symbols, returned exactly as written, with no localisation step.
        /// </summary>
        private const string UnitCurrent_RU = "А";
        private const string UnitVoltage_RU = "В";
        private const string UnitFullPower_RU = "ВА";
        private const string UnitActivePower_RU = "Вт";
        private const string UnitReactivePower_RU = "ВАр";
        private const string UnitFrequency_RU = "Гц";
        private const string UnitTemperature_RU = "°С";

        /// <summary>
        /// Определить единицы измервения по объекту id_to
        /// </summary>
        /// <param name="toi"></param>
        /// <returns></returns>
        public static string GetUnitMeasurement(this TOI toi)
        {
            // The null test runs before Module is read, so a null object returns empty instead of
            // throwing. Pin numbers from other modules are never read as IoaKpr values.
            if (toi == null || toi.Module != EModule.KPR)
                return string.Empty;

            // The cast does not check the value. A pin number that matches no listed member falls
            // through to default.
            switch ((IoaKpr)toi.Pinnum)
            {
                //Ток
                case IoaKpr.Ia:
                case IoaKpr.Ib:
                case IoaKpr.Ic:
                case IoaKpr.CurrentMinValue_Hour:
                case IoaKpr.CurrentMaxValue_Hour:
                case IoaKpr.CurrentValue_Percentile:
                case IoaKpr.CurrentAverageValue95_Percentile:
                    return UnitCurrent_RU;

                //Напряжение
                case IoaKpr.Uab:
                case IoaKpr.Ubc:
                case IoaKpr.Uca:
                case IoaKpr.VoltageMinValue_Hour:
                case IoaKpr.VoltageMaxValue_Hour:
                case IoaKpr.VoltageAverageValue95_Percentile:
                case IoaKpr.VoltagePrecent15_NormalPercentile:
                case IoaKpr.VoltagePrecent15_IncreasedPercentile:
                case IoaKpr.VoltagePrecent15_DecreasedPercentile:
                    return UnitVoltage_RU;

                //Полная мощность
                case IoaKpr.Sa:
                case IoaKpr.Sb:
                case IoaKpr.Sc:
                case IoaKpr.FullPowerMax_Hour:
                    return UnitFullPower_RU;

                //Активная мощность
                case IoaKpr.Pa:
                case IoaKpr.Pb:
                case IoaKpr.Pc:
                // The three-phase calculated parameter is grouped with the per-phase active
                // powers, so it gets the same unit.
                case IoaKpr.CalcParamPower3X:
                    return UnitActivePower_RU;

                //Реактивная мощность
                case IoaKpr.Qa:
                case IoaKpr.Qb:
                case IoaKpr.Qc:
                case IoaKpr.CalcParamPower3F:
                    return UnitReactivePower_RU;

                case IoaKpr.F:
                    return UnitFrequency_RU;

                //Температура контакта
                case IoaKpr.T:
                    return UnitTemperature_RU;

                // This returns the same empty string as the guard above, so callers see one "no
                // unit" result for every unmatched case.
                default:
                    return string.Empty;
            }
        }
    }
}
