using System.Collections.Generic;
using System.Linq;
using Grid;
using JetBrains.Annotations;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.IU
{
    /// <summary>
    /// Модель двухпозиционного входа ИУ: состояние собирается из двух дискретных входов того же устройства
    /// (вход «Откл» и вход «Вкл»), на которые вход ссылается по их идентификаторам.
    /// </summary>
    public class IuInputDTS : IuInOutBase
    {
        internal IuInputDTS([NotNull] Device module, [NotNull] IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            SetToiInputZeroNumber(ETypePin.InputDTS);
        }

        /// <summary>
        /// Identifier of the off-state input, stored in the NumberInputOff property.
        /// </summary>
        public int NumberInputOff
        {
            get { return Properties.NumberInputOff.Get(0); }
            set
            {
                Properties.NumberInputOff.Set(value);
                RaisePropertyChanged("SelectedInputOff");
            }
        }

        /// <summary>
        /// Identifier of the on-state input, stored in the NumberInputOn property.
        /// </summary>
        public int NumberInputOn
        {
            get { return Properties.NumberInputOn.Get(0); }
            set
            {
                Properties.NumberInputOn.Set(value);
                RaisePropertyChanged("SelectedInputOn");
            }
        }

        /// <summary>
        /// Коллекция доступных дискретных входов устройства
        /// </summary>
        public IEnumerable<IuDiscreteInput> Source
        {
            get { return Parent.ChildrenOfType<IuDiscreteInput>(); }
        }

        public IuDiscreteInput SourceOff
        {
            get { return Source.FirstOrDefault(i => i.Identifier == NumberInputOff); }
            set
            {
                if (value != null)
                {
                    value.InitIdentifier();
                    NumberInputOff = value.Identifier;
                }
            }
        }

        public IuDiscreteInput SourceOn
        {
            get { return Source.FirstOrDefault(i => i.Identifier == NumberInputOn); }
            set
            {
                if (value != null)
                {
                    value.InitIdentifier();
                    NumberInputOn = value.Identifier;
                }
            }
        }

        #region IO

        public override TOI GetToi()
        {
            Toi.Set(EModule.IED, Meter().DevnumIU());
            Toi.SetPinnum(Pinnum);
            return Toi;
        }

        #endregion
    }
}
