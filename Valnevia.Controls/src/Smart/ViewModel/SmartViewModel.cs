namespace Valnevia.Controls.Smart.ViewModel
{
    using System;
    using System.Globalization;
    using System.Linq;
    using GalaSoft.MvvmLight;
    using Grid;

    /// <summary>
    /// View model of one value edited by a smart control: the value and its property definition. A value
    /// typed in the view goes to OnUpdateValue; SetValue shows a value that came from the model. With
    /// range checking on, a number outside the definition's ranges (or its MinValue..MaxValue) is refused
    /// and Error says why.
    /// </summary>
    public class SmartViewModel : ViewModelBase
    {
        private object _value;
        private string _error;
        private readonly bool _checkRanges;

        public SmartViewModel(object value, IPropertyDefinition definition)
            : this(value, definition, false)
        {
        }

        public SmartViewModel(object value, IPropertyDefinition definition, bool checkRanges)
        {
            _value = value;
            Definition = definition;
            _checkRanges = checkRanges;
        }

        public IPropertyDefinition Definition { get; }

        /// <summary>The text of the last refused value, or null.</summary>
        public string Error
        {
            get { return _error; }
            private set
            {
                if (_error == value) return;
                _error = value;
                RaisePropertyChanged(nameof(Error));
            }
        }

        public object Value
        {
            get { return _value; }
            set
            {
                if (Equals(_value, value)) return;
                string error;
                if (_checkRanges && !InRanges(value, out error))
                {
                    Error = error;
                    // The view shows the kept value again.
                    RaisePropertyChanged(nameof(Value));
                    return;
                }
                Error = null;
                _value = value;
                OnUpdateValue(value);
                RaisePropertyChanged(nameof(Value));
            }
        }

        /// <summary>Shows a value that came from the model, without passing it back.</summary>
        public void SetValue(object value)
        {
            if (Equals(_value, value)) return;
            _value = value;
            Error = null;
            RaisePropertyChanged(nameof(Value));
        }

        /// <summary>Called with each value accepted from the view.</summary>
        protected virtual void OnUpdateValue(object value)
        {
        }

        private bool InRanges(object value, out string error)
        {
            error = null;
            if (Definition == null || value == null) return true;
            double number;
            try
            {
                if (value is string || value is bool || value is DateTime || !(value is IConvertible)) return true;
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return true;
            }

            var ranges = Definition.Ranges?.ToList();
            if (ranges != null && ranges.Count > 0)
            {
                if (ranges.Any(r => number >= r.Min && number <= r.Max)) return true;
                error = string.Join("; ", ranges.Select(r => string.Format(CultureInfo.CurrentCulture, "{0}..{1}", r.Min, r.Max)));
                return false;
            }

            if (Definition.MinValue < Definition.MaxValue && (number < Definition.MinValue || number > Definition.MaxValue))
            {
                error = string.Format(CultureInfo.CurrentCulture, "{0}..{1}", Definition.MinValue, Definition.MaxValue);
                return false;
            }
            return true;
        }
    }
}
