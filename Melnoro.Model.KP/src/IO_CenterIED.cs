using Grid;
using Melnoro.Common.Maths;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Представляет группу Входов/выходов (ЦУО) контроллера
    /// </summary>
    public class IO_CenterIED:IO_CenterBase
    {
        /// <summary>
        /// Internal construction binds the group to an existing object; the parameterless
        /// constructor passes null for both the parent and the object.
        /// </summary>
        internal IO_CenterIED(InputOutput param, IObjectBase inputOutput)
            : base(param,inputOutput)
        {
                  
        }

        public IO_CenterIED()
            : base(null, null)
        {
        }

        /// <summary>
        /// Признак инверсии индикации
        /// </summary>
        public bool Inversion {
            // Reads false when no inversion value has been stored.
            get { return Properties.Inversion.Get<bool>(false); }
            set
            {
                Properties.Inversion.Set(value);
                RaisePropertyChanged("Inversion");
            }
        }

        /// <summary>
        /// Период запросов текущих данных в сочетании с контроллерами 7 версии
        /// </summary>
        public int PeriodMeasure {
            // Reads 0 when no period has been stored.
            get { return Properties.PeriodMeasure.Get<int>(0); }
            set
            {
                Properties.PeriodMeasure.Set(value);
                RaisePropertyChanged("PeriodMeasure");
            }
        }
    }
}
