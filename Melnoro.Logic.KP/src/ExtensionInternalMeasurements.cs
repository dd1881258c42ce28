/*
 * Adjusts a relative deviation percentage for one telemetry point. Values above 100 are capped
 * first. Null or non-KPR points are then returned as they are. For KPR points, a lower bound is
 * chosen by point type and by minDeviations. Cos phi and temperature points are instead snapped to
 * the step list 1, 2, 3, 5, 10, 15, 20, in the direction of change from the previous value.
 */
namespace Melnoro.Logic.KP
{
    using System.Linq;
    using Melnoro.IKPBasis.ObjId;
    using Melnoro.Model.Iec870.KPR;

    /// <summary>
    /// Методы расширения для дельты.
    /// </summary>
    public static class ExtensionInternalMeasurements
    {
        /// <summary>
        /// Последовательность значений из косинуса.
        /// </summary>
        private static readonly double[] CosPercentValues = new[] { 1.0, 2, 3, 5, 10, 15, 20 };

        /// <summary>
        /// Минимально возможное значение процентов.
        /// </summary>
        private const double MinPercent0 = 0;

        /// <summary>
        /// Минимально возможное значение процентов.
        /// </summary>
        private const double MinPercent1 = 1.0;

        /// <summary>
        /// Минимально возможное значение процентов.
        /// </summary>
        private const double MinPercent_2 = 0.2;

        /// <summary>
        /// Минимально возможное значение процентов.
        /// </summary>
        private const double MinPercent_4 = 0.4;

        /// <summary>
        /// Минимально возможное значение процентов.
        /// </summary>
        private const double MinPercent_01 = 0.01;

        /// <summary>
        /// Минимально возможное значение процентов.
        /// </summary>
        private const double MinPercent_02 = 0.02;

        /// <summary>
        /// Минимально возможное значение процентов.
        /// </summary>
        private const double MinPercent_05 = 0.05;

        /// <summary>
        /// Минимально возможное значение процентов.
        /// </summary>
        private const double MinPercent_002 = 0.002;

        /// <summary>
        /// Максимально возможное значение процентов.
        /// </summary>
        private const double MaxPercent100 = 100;

        /// <summary>
        /// Получить корректное отклонение относительно тоика измерений.
        /// </summary>
        /// <param name="toi">Идентификатор телеизмерения.</param>
        /// <param name="percentageValue">Текущее значение процентов.</param>
        /// <param name="precentageOldValue">Предыдущее значение процентов.</param>
        /// <param name="minDeviations">Минимальное отклонение.</param>
        /// <returns>Процент отклонения.</returns>
        public static double GetValidRelativeDeviation(this TOI toi, double percentageValue, double precentageOldValue, bool minDeviations = true)
        {
            // The cap runs before the null check, so even a null toi gets 150 turned into 100, and
            // the step snapping never sees values above 100.
            if (percentageValue > MaxPercent100)
            {
                return MaxPercent100;
            }

            // Here the value is at most 100 and is returned without any lower bound.
            if (toi == null || toi.Module != EModule.KPR)
            {
                return percentageValue;
            }

            // KPR pins not listed below keep this 0 bound, so negatives become 0 and anything from
            // 0 to 100 passes through.
            var constPercentage = MinPercent0;
            switch ((IoaKpr)toi.Pinnum)
            {
                case IoaKpr.Ia:
                case IoaKpr.Ib:
                case IoaKpr.Ic:
                case IoaKpr.I0:

                    // Example: Ia with 0.03 and minDeviations true gives 0.05; with minDeviations
                    // false, 0.5 is raised to 1.0.
                    constPercentage = minDeviations ? MinPercent_05 : MinPercent1;
                    break;
                case IoaKpr.Ua:
                case IoaKpr.Ub:
                case IoaKpr.Uc:
                case IoaKpr.Ls2ComponentOfZeroSequenceVoltage:
                case IoaKpr.Ls3ForZeroSequenceVoltage:
                case IoaKpr.UCollector:
                    constPercentage = minDeviations ? MinPercent_05 : MinPercent_2;
                    break;
                case IoaKpr.Psum:
                case IoaKpr.Qsum:
                case IoaKpr.Ssum:
                case IoaKpr.ActiveEnergyFromCollector:
                case IoaKpr.ReactiveEnergyFromCollector:
                case IoaKpr.FullEnergyFromCollector:
                case IoaKpr.ActiveEnergyFromLine:
                case IoaKpr.ReactiveEnergyFromLine:
                case IoaKpr.FullEnergyFromLine:
                case IoaKpr.ActiveIneturnedLinearVoltageThroughLine:
                case IoaKpr.ReactiveIneturnedLinearVoltageThroughLine:
                case IoaKpr.FullIneturnedLinearVoltageThroughLine:
                    constPercentage = minDeviations ? MinPercent1 : MinPercent_01;
                    break;
                // The cable phase currents have no statements of their own and share the
                // line-voltage bounds of 0.4 or 0.05.
                case IoaKpr.ICable1APhase:
                case IoaKpr.ICable1BPhase:
                case IoaKpr.ICable1CPhase:

                case IoaKpr.Uab:
                case IoaKpr.Ubc:
                case IoaKpr.Uca:
                    constPercentage = minDeviations ? MinPercent_4 : MinPercent_05;
                    break;
                case IoaKpr.F:

                    constPercentage = minDeviations ? MinPercent_02 : MinPercent_002;
                    break;
                case IoaKpr.CosFa:
                case IoaKpr.CosFb:
                case IoaKpr.CosFc:
                case IoaKpr.CosFsum:
                case IoaKpr.T:
                    // Contains uses exact double equality, so only exact step values are returned
                    // unchanged here.
                    if (CosPercentValues.Contains(percentageValue))
                    {
                        return percentageValue;
                    }

                    // An unchanged or rising value (old <= new) rounds up to the next step, while
                    // a falling value rounds down to the largest step below it.
                    var lessOldValue = precentageOldValue <= percentageValue;
                    var tempValue = CosPercentValues.First();
                    foreach (var value in CosPercentValues)
                    {
                        // Example rising: old 2, new 4 gives 5.
                        if (lessOldValue && value >= percentageValue)
                        {
                            return value;
                        }

                        // Example falling: old 8, new 7 keeps tempValue at 5 until step 10 and
                        // returns 5; a fall to 0.5 returns the first step, 1.
                        if (!lessOldValue)
                        {
                            if (percentageValue > value)
                            {
                                tempValue = value;
                            }
                            else
                            {
                                return tempValue;
                            }
                        }
                    }

                    // Reached when rising past 20 (the last step, 20, is returned) or falling above 20
                    // (tempValue is 20).
                    return lessOldValue ? CosPercentValues.Last() : tempValue;
            }

            // Only non-cos and non-temperature KPR pins reach this point, because the step branch
            // always returns.
            if (percentageValue < constPercentage)
            {
                return constPercentage;
            }

            return percentageValue;
        }
    }
}
