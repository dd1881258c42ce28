/*
 * Holds the centre-side settings of a meter input: the aperture and four thresholds, stored in the
 * object's properties with 0.0 as the default. Threshold setters raise a change notification under
 * their own names. UseApertVal switches the aperture on or off by giving it a value or clearing
 * it.
 */
using JetBrains.Annotations;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP.Task.IU
{   /// <summary>
    /// 	Модель цетрального сигнала ИУ
	/// 	Данная модель отличается от родительской модели ограниченным набором свойств
    /// </summary>
    public class IuCenterInput : IO_CenterIED
    {
        public IuCenterInput()
            : base(null, null)
        {
        }

        /// <summary>
        /// Апертура
        /// </summary>
        public double ApertVal
        {
            get { return Properties.ApertVal.Get(0.0); }
            set { Properties.ApertVal.Set(value); }
        }

        // <summary>
        /// Значение апертуры используется
        /// </summary>
        public bool UseApertVal
        {
            // A missing ApertVal property reads as unused; enabling stores 0.0, replacing any
            // earlier aperture, and disabling stores null.
            get { return Properties.ApertVal != null && Properties.ApertVal.Assigned; }
            set
            {
                if (value) Properties.ApertVal.Set(0.0);
                else Properties.ApertVal.Set(null);
            }
        }

        public double Threshold1
        {
            get { return Properties.Threshold1.Get(0.0); }
            set
            {
                Properties.Threshold1.Set(value);
                // Notifies under the property's own name so bound editors reload the threshold;
                // the thresholds of IuAnalogInput do not notify.
                RaisePropertyChanged("Threshold1");
            }
        }

        public double Threshold2
        {
            get { return Properties.Threshold2.Get(0.0); }
            set
            {
                Properties.Threshold2.Set(value);
                RaisePropertyChanged("Threshold2");
            }
        }

        public double Threshold3
        {
            get { return Properties.Threshold3.Get(0.0); }
            set
            {
                Properties.Threshold3.Set(value);
                RaisePropertyChanged("Threshold3");
            }
        }

        public double Threshold4
        {
            get { return Properties.Threshold4.Get(0.0); }
            set
            {
                Properties.Threshold4.Set(value);
                RaisePropertyChanged("Threshold4");
            }
        }
    }
}
