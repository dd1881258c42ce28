/*
 * Property list for a Meter that shows two coefficients, Ki and Ku, each made of a numerator row
 * and a denominator row taken from the device's parameters. Each ratio is computed when read, not
 * stored. When a row raises ValueChanged, a notification for KiValue or KuValue is raised so
 * bindings read the new ratio. Dispose detaches these handlers from the rows.
 */
using GalaSoft.MvvmLight;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using System;

namespace Melnoro.ViewModel.PageViewModels
{
    public class TransformationCoefficientsViewModel : PropertyListViewModel, IDisposable
    {
        private bool _isEnabled;
        #region Constants
        /// <summary>
        /// Used when a row is missing or its value does not parse as a double.
        /// </summary>
        private const double _defaultCoefficient = 1.0;
        /// <summary>
        /// Appends ": " to the resource name, for example "Ki" gives "Ki: ".
        /// </summary>
        private const string ParameterNameTemplate = "{0}: ";
        /// <summary>
        /// Denominator rows use only this delimiter as their name, so the unit suffix from GetName
        /// follows it.
        /// </summary>
        private const string NumeratorDenominatorDelimeter = " / ";
        #endregion
        #region Constructors and Finalizer
        public TransformationCoefficientsViewModel(Meter module) : base(module)
        {
            // Device casts the module back to Meter, which always succeeds here because the
            // constructor only accepts a Meter.
            KiNumerator = AddParameter(Device.Properties.KI_NumeratorParameter, string.Format(ParameterNameTemplate, Melnoro.Strings.Properties.Resources.KiName));
            KiDenominator = AddParameter(Device.Properties.KI_DenominatorParameter, NumeratorDenominatorDelimeter);
            KuNumerator = AddParameter(Device.Properties.KU_NumeratorParameter, string.Format(ParameterNameTemplate, Melnoro.Strings.Properties.Resources.KuName));
            KuDenominator = AddParameter(Device.Properties.KU_DenominatorParameter, NumeratorDenominatorDelimeter);
            // AddParameter returns null when the device has no such parameter, so only the rows
            // that exist are subscribed.
            if (KiNumerator != null) KiNumerator.ValueChanged += Ki_ValueChanged;
            if (KiDenominator != null) KiDenominator.ValueChanged += Ki_ValueChanged;
            if (KuNumerator != null) KuNumerator.ValueChanged += Ku_ValueChanged;
            if (KuDenominator != null) KuDenominator.ValueChanged += Ku_ValueChanged;
        }
        #endregion

        public void Dispose()
        {
            if (KiNumerator != null) KiNumerator.ValueChanged -= Ki_ValueChanged;
            if (KiDenominator != null) KiDenominator.ValueChanged -= Ki_ValueChanged;
            if (KuNumerator != null) KuNumerator.ValueChanged -= Ku_ValueChanged;
            if (KuDenominator != null) KuDenominator.ValueChanged -= Ku_ValueChanged;
        }

        #region Binding properties
        #region Ki
        public PropertyViewModel KiNumerator { get; }
        public PropertyViewModel KiDenominator { get; }
        public double KiNumeratorValue
        {
            get
            {
                double result;
                // Parses the value's text with double.TryParse, which uses the current culture.
                // For example, "2.5" gives 2.5 and "abc" gives 1.0.
                return KiNumerator == null || !double.TryParse(KiNumerator.Value.ToString(), out result) ? _defaultCoefficient : result;
            }
        }
        public double KiDenominatorValue
        {
            get
            {
                double result;
                return KiDenominator == null || !double.TryParse(KiDenominator.Value.ToString(), out result) ? _defaultCoefficient : result;
            }
        }

        public double KiValue
        {
            get
            {
                // With either row missing the ratio is 1.0. Otherwise, for example, 100 / 5 gives
                // 20. A zero denominator gives Infinity, or NaN for 0 / 0, by double arithmetic.
                if (KiNumerator == null || KiDenominator == null) return _defaultCoefficient;
                return KiNumeratorValue / KiDenominatorValue;
            }
        }

        private void Ki_ValueChanged(object sender, EventArgs e)
        {
            // Only the ratio is announced; KiNumeratorValue and KiDenominatorValue get no
            // notification of their own.
            RaisePropertyChanged(() => KiValue);
        }
        #endregion

        #region Ku
        public PropertyViewModel KuNumerator { get; }
        public PropertyViewModel KuDenominator { get; }
        public double KuNumeratorValue
        {
            get
            {
                double result;
                return KuNumerator == null || !double.TryParse(KuNumerator.Value.ToString(), out result) ? _defaultCoefficient : result;
            }
        }
        public double KuDenominatorValue
        {
            get
            {
                double result;
                return KuDenominator == null || !double.TryParse(KuDenominator.Value.ToString(), out result) ? _defaultCoefficient : result;
            }
        }
        public double KuValue
        {
            get
            {
                // Same rule as Ki: a missing row gives 1.0, and otherwise numerator divided by
                // denominator.
                if (KuNumerator == null || KuDenominator == null) return _defaultCoefficient;
                return KuNumeratorValue / KuDenominatorValue;
            }
        }
        private void Ku_ValueChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => KuValue);
        }
        #endregion
        #endregion

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // The notification is raised on every set, even when the value is unchanged.
                _isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// The cast returns null only if the module is not a Meter, which the constructor rules
        /// out.
        /// </summary>
        private Meter Device => _module as Meter;
    }
}
