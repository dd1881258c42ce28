/*
 * Computes apparent power and its angle from total active power P and reactive power Q. The
 * constructor takes the P and Q measures by type. Only when both exist (Ready) does it subscribe
 * to their changes, and it runs one calculation immediately. Each Value change then recomputes
 * SAngle and raises Calculated, while S is evaluated from current values on every read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Thread.Utils;

namespace Diagrams.SPower
{
    public class Calculator : IDisposable
    {
        private readonly IMeasure _pPower;
        private readonly IMeasure _qPower;

        /// <summary>
        /// When P or Q is missing, the angle is reset to 0 and Calculated is still raised.
        /// </summary>
        private void Calculate()
        {
            if (!Ready)
            {
                SAngle = 0;
                Calculated.Raise(EventArgs.Empty, this);
                return;
            }
            double cosPhi, fi;

            try
            {
                var sPowerValue = Math.Sqrt(_qPower.Value * _qPower.Value + _pPower.Value * _pPower.Value);

                // With P and Q both zero, floating-point 0/0 gives NaN, which maps to cosPhi 1 and
                // an angle of 0.
                cosPhi = _pPower.Value / sPowerValue;
                if(Double.IsNaN(cosPhi))
                {
                    cosPhi = 1;
                }
                else
                {
                    // Clamping keeps rounding from pushing the ratio outside the domain of
                    // Math.Acos, which returns NaN there.
                    if (cosPhi > 1)
                        cosPhi = 1;
                    if (cosPhi < -1)
                        cosPhi = -1;

                }

            }
            catch (DivideByZeroException)
            {
                cosPhi = 1;

            }

            // Acos gives 0..180 degrees and the sign then comes from Q. For example, P=100 and
            // Q=100 give cosPhi 0.7071 and 45, which becomes -45 because Q is positive, while
            // P=-100 and Q=0 give 180.
            fi = Math.Acos(cosPhi) * 180 / Math.PI;

            if (_qPower.Value > 0)
            {
                fi *= -1;
            }

            SAngle = fi;
            Calculated.Raise(EventArgs.Empty, this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Unsubscribe();
                GC.SuppressFinalize(this);
            }
        }

        private void OnMeasureValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != Measure.ValuePropertyName)
                return;

            Calculate();
        }

        /// <summary>
        /// Ready cannot change after construction because both fields are readonly, so Subscribe
        /// and Unsubscribe make the same decision. With only one of P or Q present, nothing is
        /// subscribed and SAngle stays 0.
        /// </summary>
        private void Subscribe()
        {
            if (!Ready)
                return;

            Subscribe(_pPower);
            Subscribe(_qPower);
        }

        private void Subscribe(IMeasure measure)
        {
            var notifyPropertyChanged =
                measure as INotifyPropertyChanged;

            if (notifyPropertyChanged == null)
                return;

            notifyPropertyChanged.PropertyChanged += OnMeasureValueChanged;
        }

        private void Unsubscribe()
        {
            if (!Ready)
                return;

            Unsubscribe(_pPower);
            Unsubscribe(_qPower);
        }

        private void Unsubscribe(IMeasure measure)
        {
            var notifyPropertyChanged =
                measure as INotifyPropertyChanged;

            if (notifyPropertyChanged == null)
                return;

            notifyPropertyChanged.PropertyChanged -= OnMeasureValueChanged;
        }

        public Calculator(IEnumerable<IMeasure> measures)
        {
            foreach (var measure in measures)
            {
                switch (measure.Type)
                {
                    case MeasureType.P:
                        _pPower = measure;
                        break;
                    case MeasureType.Q:
                        _qPower = measure;
                        break;
                }
            }

            Subscribe();
            Calculate();
        }

        ~Calculator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public bool Ready
        {
            get { return _pPower != null && _qPower != null; }
        }

        public double SAngle
        {
            get;
            private set;
        }

        /// <summary>
        /// Recomputed from P and Q on each read rather than cached, and 0 unless Ready.
        /// </summary>
        public double S
        {
            get
            {
                if (!Ready)
                    return 0;

                return Math.Sqrt(_qPower.Value * _qPower.Value + _pPower.Value * _pPower.Value);
            }
        }

        public event EventHandler Calculated;
    }
}
