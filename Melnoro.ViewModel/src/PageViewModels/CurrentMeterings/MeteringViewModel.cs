/*
 * Wraps one input/output parameter and its live data source as a row of the current-meterings
 * grid. The constructor copies the value, timestamp, summer flag, quality, reason and device-time
 * flag from the source, then subscribes to its Changed event. Each change copies the fields again
 * and raises notifications only for those that differ. Cleanup detaches the handler; until then
 * the source keeps a reference to this view model through the subscription.
 */
using GalaSoft.MvvmLight;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Data;
using System;

namespace Melnoro.ViewModel.PageViewModels.CurrentMeterings
{
    public class MeteringViewModel : ViewModelBase
    {
        private readonly InputOutput _parameter;
        private readonly IDataSource _dataSource;
        private string _value;
        private DateTime _timestamp;
        private bool _summer;
        private Qualities _quality;
        private TransferReason _reason;
        private bool _isDeviceTime;

        public MeteringViewModel(InputOutput parameter, IDataSource dataSource)
        {
            _dataSource = dataSource;
            // The first value uses plain ToString, while later values go through
            // UniDataPreprocessor in ToStringValue, so the text can differ before and after the
            // first change.
            _value = _dataSource.Value is null ? string.Empty : _dataSource.Value.ToString();
            _timestamp = _dataSource.Timestamp;
            _summer = _dataSource.Summer;
            _quality = _dataSource.Quality;
            _reason = _dataSource.Reason;
            _isDeviceTime = _dataSource.IsDeviceTime;
            _parameter = parameter;
            _dataSource.Changed += OnDataSourceChanged;
        }

        public override void Cleanup()
        {
            _dataSource.Changed -= OnDataSourceChanged;
            base.Cleanup();
        }

        public TOI Id => _dataSource.Id;

        public string IdString => Id is null ? string.Empty : Id.ToStringNumeric();

        public string Value
        {
            get { return _value; }
            set
            {
                // When the stored value is null, the equality check is skipped and the new value
                // is always stored and announced.
                if (_value != null && _value.Equals(value))
                    return;
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public DateTime Timestamp
        {
            get { return _timestamp; }
            set
            {
                if (_timestamp == value)
                    return;
                _timestamp = value;
                RaisePropertyChanged(nameof(Timestamp));
            }
        }

        public bool Summer
        {
            get { return _summer; }
            set
            {
                if (_summer == value)
                    return;
                _summer = value;
                RaisePropertyChanged(nameof(Summer));
            }
        }

        public Qualities Quality
        {
            get { return _quality; }
            set
            {
                if (_quality == value)
                    return;
                _quality = value;
                RaisePropertyChanged(nameof(Quality));
            }
        }

        public TransferReason Reason
        {
            get { return _reason; }
            set
            {
                if (_reason == value)
                    return;
                _reason = value;
                RaisePropertyChanged(nameof(Reason));
            }
        }

        public bool IsDeviceTime
        {
            get { return _isDeviceTime; }
            set
            {
                if (_isDeviceTime == value)
                    return;
                _isDeviceTime = value;
                RaisePropertyChanged(nameof(IsDeviceTime));
            }
        }


        /// <summary>
        /// Module name, name, units and type are read from the parameter on each access and raise
        /// no change notifications.
        /// </summary>
        public string ModuleName => _parameter.Parent.NameView;

        public string Name => _parameter.Name;

        public string Units => _parameter.MeasureUnit;

        public string Type => _parameter.Title();

        public IDataSource DataSource => _dataSource;

        /// <summary>
        /// This is a direct cast, so it throws InvalidCastException when the parameter's parent is
        /// not a Device.
        /// </summary>
        public Device Device => (Device)_parameter.Parent;

        private void OnDataSourceChanged(object sender, DataSourceEventArgs e)
        {
            var value = e.Source.Value;
            // Timestamp is stored before Value because ToStringValue formats with _timestamp, so
            // the new value is rendered with its own timestamp rather than the previous one.
            Timestamp = e.Source.Timestamp;
            Summer = e.Source.Summer;
            Quality = e.Source.Quality;
            Reason = e.Source.Reason;
            IsDeviceTime = e.Source.IsDeviceTime;
            Value = ToStringValue(value);
        }

        private string ToStringValue(object value)
        {
            // A null source value shows as an empty string, and the preprocessor is not called.
            if (value is null)
                return string.Empty;

            return UniDataPreprocessor.GetStringValue(_dataSource.Id, value, _timestamp);
        }
    }
}
