using Grid;
using JetBrains.Annotations;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.IU
{
    /// <summary>
    /// 	Базовая модель сигнала ИУ, идентификатор которого строится автоматически (по устройству и пиннуму)
    /// 	или задаётся при создании
    /// </summary>
    public class IuIOBase : IuInOutBase
    {
        /// <param name="device">Устройство, которому принадлежит сигнал</param>
        /// <param name="inputOutput">Объект сигнала</param>
        /// <param name="autoToi">Идентификатор строится автоматически по устройству и пиннуму</param>
        internal IuIOBase([NotNull] Device device, [NotNull] IObjectBase inputOutput, bool autoToi)
            : base(device, inputOutput)
        {
            AutoTOI = autoToi;
        }

        /// <summary>
        /// Идентификатор строится автоматически по устройству и пиннуму
        /// </summary>
        public bool AutoTOI { get; }

        #region IO

        /// <summary>
        /// The TOI is built from the meter's IU device number and Pinnum, like the other IU signals.
        /// </summary>
        public override TOI GetToi()
        {
            Toi.Set(EModule.IED, Meter().DevnumIU());
            Toi.SetPinnum(Pinnum);
            return Toi;
        }

        #endregion
    }
}
