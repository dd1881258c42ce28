/*
 * Models a TU command output of a meter, holding the command duration in seconds and a read-only
 * identifier that DTU outputs use to refer to it. Both command and state TOIs point to the IED
 * module with the meter's IU device number and the output's Pinnum.
 */
using Grid;
using JetBrains.Annotations;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.IU
{
    /// <summary>
    /// 	Модель входного сигнала ИУ c типом IGT_TU
    /// </summary>
    public class IuOutputTU : IuInOutBase, IOutputTu
    {
        internal IuOutputTU([NotNull] Device module, [NotNull] IObjectBase inputOutput)
            : base(module, inputOutput)
        {
        }

        /// <summary>
        /// Длительность команды сек
        /// </summary>
        public int TimeHold
        {
            get { return Object.Get(PropertyType.TimeRetention, 0); }
            set { Object.Set(PropertyType.TimeRetention, value); }
        }

        /// <summary>
        /// Номер в сообщении ТУ
        /// </summary>
        public int Identifier
        {
            // InitIdentifier fills this in, and IuOutputDTU calls it when this output is chosen as
            // a source.
            get { return Properties.Identifier.Get(0); }
        }

        #region IOutputTu

        public InputOutput Self
        {
            get { return this; }
        }

        public override TOI GetToiCommand()
        {
            return GetToi();
        }

        public override TOI GetToi()
        {
            Toi.Set(EModule.IED, Meter().DevnumIU());
            Toi.SetPinnum(Pinnum);
            return Toi;
        }

        #endregion
    }
}
