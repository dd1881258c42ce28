/*
 * Holds the result of one formula evaluation and republishes it through PropertyChanged whenever
 * it changes. Each constructor builds the calculator once: either from a factory and a formula
 * object, or as an ExpressionEx over a formula string bound to a meterings storage and time zone.
 * Only the storage-backed instance subscribes to MeteringsAdded and recalculates on every batch
 * with the same Parameters dictionary, which callers may change before calling ResetValue. Dispose
 * detaches that handler.
 */
namespace Grid.FollowingMetering
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using SoldeVex.ASExtention;

    using Thread.Utils;

    public class FollowingMetering : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        private readonly IMeteringsStorage _meteringsStorage;

        private object _value;

        private readonly ICalculator _expression;

        public readonly IObjectBase FormulaObject;

        public readonly Dictionary<string, object> Parameters;

        #endregion

        #region Properties

        public object Value
        {
            get { return _value; }

            private set
            {
                // Object == compares references, so a freshly boxed number equal to the old one
                // still counts as a change; only the same instance or two nulls are skipped.
                if (_value == value)
                    return;

                _value = value;
                OnPropertyChanged("Value");
            }
        }

        #endregion

        #region Constructors and Destructors

        public FollowingMetering(IObjectBase formulaObject, ICalculatorsFactory calculatorsFactory)
        {
            FormulaObject = formulaObject;

            if (calculatorsFactory == null)
            {
                throw new MeteringsStorageException("Невозможно инициализировать объект-измерение");
            }
            
            // This instance has no storage, so it is evaluated here and afterwards only when
            // ResetValue is called.
            _expression = calculatorsFactory.CreateCalculator(formulaObject);
            // The formula object brings no parameters: an empty set, as the other constructor
            // makes of a null one (the calculator refuses a null set).
            Parameters = new Dictionary<string, object>();
            Value = _expression.Calculate(Parameters);
            SubscribeToChanges();
        }

        public FollowingMetering(string formula,
            Dictionary<string, object> initParams,
            IMeteringsStorage meteringsStorage,
            string timeZoneId)
        {
            _meteringsStorage = meteringsStorage;

            if (meteringsStorage == null)
            {
                throw new MeteringsStorageException("Невозможно инициализировать объект-измерение");
            }
            
            Parameters = initParams ?? new Dictionary<string, object>();

            _expression = new ExpressionEx(formula, meteringsStorage, timeZoneId);
            // A null initParams leaves Value null until ResetValue or the next MeteringsAdded,
            // which then evaluate with the empty dictionary.
            Value = initParams == null ? null : _expression.Calculate(Parameters);

            SubscribeToChanges();
        }

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Methods

        /// <summary>
        /// пересчитывает Value используя исходное измерение и переданные параметры
        /// </summary>  
        public void ResetValue()
        {
            Value = _expression.Calculate(Parameters);
        }

        #endregion

        #region Methods

        private void SubscribeToChanges()
        {
            if (_meteringsStorage == null)
                return;

            _meteringsStorage.MeteringsAdded += MeteringsStorageOnMeteringsAdded;
        }

        private void MeteringsStorageOnMeteringsAdded(object sender, MeteringsAddedArgs meteringsAddedArgs)
        {
            // Every batch triggers a full recalculation; the event arguments are not inspected.
            Value = _expression.Calculate(Parameters);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// The storage event keeps a reference to this handler, so without Dispose the instance
        /// keeps recalculating and stays reachable for as long as the storage does.
        /// </summary>
        public void Dispose()
        {
            if (_meteringsStorage == null)
                return;

            _meteringsStorage.MeteringsAdded -= MeteringsStorageOnMeteringsAdded;
        }
    }
}
