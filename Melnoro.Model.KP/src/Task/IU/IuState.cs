/*
 * Models a meter's state input; it adds only its TOI, made from the IED module, the parent meter's
 * IU device number and the input's Pinnum.
 */
using Grid;
using JetBrains.Annotations;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.IU
{
    /// <summary>
    /// 	Модель входного сигнала состояния ИУ с состоянием IGT_IDsts
    /// </summary>
    public class IuState : IuInOutBase
    {
        internal IuState([NotNull] Device module, [NotNull] IObjectBase inputOutput)
            : base(module, inputOutput)
        {   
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
