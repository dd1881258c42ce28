/*
 * Models a meter's discrete input with a read-only identifier and an inversion flag. GetToi
 * addresses it through the IED module with the parent meter's IU device number and the input's
 * Pinnum.
 */
using Grid;
using JetBrains.Annotations;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.IU
{
    /// <summary>
    /// 	Модель входного сигнала ИУ c типом IGT_DiprInp
    /// </summary>
    public class IuDiscreteInput : IuInOutBase
    {
        internal IuDiscreteInput([NotNull] Device module, [NotNull] IObjectBase inputOutput)
            : base(module, inputOutput)
        {
        }

        /// <summary>
        /// Номер дискретного входа
        /// </summary>
        public int Identifier
        {
            // There is no setter here; InitIdentifier in IuInOutBase assigns the value.
            get { return Properties.Identifier.Get(0); }
        }

        /// <summary>
        /// Инверсия дискретного входа
        /// </summary>
        public bool Inversion
        {
            get { return Properties.Inversion.Get(false); }
            set
            {
                Properties.Inversion.Set(value);
                RaisePropertyChanged("Inversion");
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
