namespace Melnoro.Logic.KP
{
    using System.Collections.Generic;
    using Melnoro.IKPBasis.ObjId;
    using Melnoro.Model.KP;
    using Melnoro.Model.Iec870.KPR;

    /// <summary>
    /// Вспомогательные методы для распознавания телеметрии по адресу и определении и корректровки диапазона значений.
    /// </summary>
    public static class ExtensionDeltaRanges
    {
        /// <summary>
        /// Имя шаблона первичного номинального тока.
        /// </summary>
        private const string TemplateNameIPrimary = "IPrimary";

        /// <summary>
        /// Имя шаблона первичного номинального напряжения.
        /// </summary>
        private const string TemplateNameUPrimary = "UPrimary";

        /// <summary>
        /// Поправочный коэффициент для линейного напряжения.
        /// </summary>
        private const double VoltageLinearConstant = 1.732;

        /// <summary>
        /// Поправочный коэффициент для суммарной активной и реативной мощностей.
        /// </summary>
        private const double SummaryPowerConstant = 3.0;

        /// <summary>
        /// Максимальная частота.
        /// </summary>
        private const double FrequencyMax = 50;

        /// <summary>
        /// Максимальное косинус фи.
        /// </summary>
        private const double CosMax = 1.0;

        /// <summary>
        /// Температура окружающего воздуха.
        /// </summary>
        private const double TemperatureMax = 100;

        /// <summary>
        /// Получает значения констант из уставок, присоединения.
        /// </summary>
        /// <param name="kp">Контроллер присоединения.</param>
        /// <returns>Словарь имен шаблонов и их длельта диапазонов.</returns>
        public static IDictionary<string, double> GetConstants(Controller kp)
        {
            var constants = new Dictionary<string, double>();
            // A setting missing from the properties leaves its key out, so GetDeltaRange falls
            // back to 0 for measurements that need it.
            if (kp.Accession.Properties.PrimaryCurrent != null)
            {
                constants.Add(TemplateNameIPrimary, (double)kp.Accession.PrimaryCurrent);
            }

            if (kp.Accession.Properties.PhasePrimaryVoltage != null)
            {
                constants.Add(TemplateNameUPrimary, (double)kp.Accession.PhasePrimaryVoltage);
            }

            return constants;
        }

        /// <summary>
        /// Определить диапазон значения для измерения.
        /// </summary>
        /// <param name="toi">Идентификатор телеизмерения.</param>
        /// <param name="kp">Контроллер присоединения.</param>
        /// <returns>Вычисленный диапазон значения для телеизмерения.</returns>
        public static double GetDeltaRange(this TOI toi, Controller kp)
        {
            return GetDeltaRange(toi, GetConstants(kp));
        }

        /// <summary>
        /// Определить диапазон значения для измерения.
        /// </summary>
        /// <param name="toi">Идентификатор телеизмерения.</param>
        /// <param name="values">Словарь наименование шаблона и его значения.</param>
        /// <returns>Вычисленный диапазон значения для телеизмерения.</returns>
        public static double GetDeltaRange(this TOI toi, IDictionary<string, double> values)
        {
            // 0 is returned for a null identifier, another module, an unlisted pin, or a missing
            // required setting.
            var range = 0.0;
            if (toi == null || toi.Module != EModule.KPR)
            {
                return range;
            }

            // Pinnum is read as an IoaKpr value only after the module check, since the pin
            // numbering is specific to that module.
            switch ((IoaKpr)toi.Pinnum)
            {
                case IoaKpr.Ia:
                case IoaKpr.Ib:
                case IoaKpr.Ic:
                case IoaKpr.ICable1APhase:
                case IoaKpr.ICable1BPhase:
                case IoaKpr.ICable1CPhase:
                case IoaKpr.I0:
                    double iPrimary;
                    if (values.TryGetValue(TemplateNameIPrimary, out iPrimary))
                    {
                        // Current measurements range up to the primary current itself.
                        return iPrimary;
                    }

                    break;
                case IoaKpr.Uab:
                case IoaKpr.Ubc:
                case IoaKpr.Uca:
                case IoaKpr.Ua:
                case IoaKpr.Ub:
                case IoaKpr.Uc:
                    double uPrimary;
                    if (values.TryGetValue(TemplateNameUPrimary, out uPrimary))
                    {
                        return uPrimary;
                    }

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
                    double iPrimaryPower, uPrimaryPower;
                    if (values.TryGetValue(TemplateNameIPrimary, out iPrimaryPower) &&
                        values.TryGetValue(TemplateNameUPrimary, out uPrimaryPower))
                    {
                        // Single-phase style power and energy range is current times voltage, e.g.
                        // 600 A and 6000 V give 3 600 000.
                        return iPrimaryPower * uPrimaryPower;
                    }

                    break;
                case IoaKpr.ActiveIneturnedLinearVoltageThroughLine:
                case IoaKpr.ReactiveIneturnedLinearVoltageThroughLine:
                case IoaKpr.FullIneturnedLinearVoltageThroughLine:
                    double iPrimarySummaryPower, uPrimarySummaryPower;
                    if (values.TryGetValue(TemplateNameIPrimary, out iPrimarySummaryPower) &&
                        values.TryGetValue(TemplateNameUPrimary, out uPrimarySummaryPower))
                    {
                        // Three times the product, e.g. 600 A and 6000 V give 10 800 000.
                        return iPrimarySummaryPower * uPrimarySummaryPower * SummaryPowerConstant;
                    }

                    break;
                case IoaKpr.Ls2ComponentOfZeroSequenceVoltage:
                case IoaKpr.Ls3ForZeroSequenceVoltage:
                case IoaKpr.UCollector:
                    double uPrimaryLinear;
                    if (values.TryGetValue(TemplateNameUPrimary, out uPrimaryLinear))
                    {
                        // Phase voltage scaled by 1.732 to a line value, e.g. 6000 gives 10 392.
                        return uPrimaryLinear * VoltageLinearConstant;
                    }

                    break;
                case IoaKpr.CosFa:
                case IoaKpr.CosFb:
                case IoaKpr.CosFc:
                case IoaKpr.CosFsum:
                    // Fixed ranges below need no settings and are returned even when the
                    // dictionary is empty.
                    return CosMax;
                case IoaKpr.F:
                    return FrequencyMax;
                case IoaKpr.T:
                    return TemperatureMax;
            }

            return range;
        }
    }
}
