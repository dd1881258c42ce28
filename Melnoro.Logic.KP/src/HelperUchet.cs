using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.Iec870.KPR;
using Melnoro.Model.Iec870.Uchet;
using Melnoro.Model.KP;

namespace Melnoro.Logic.KP
{
    /// <summary>
    /// Класс для рассчета IOA Ceei Ceex по id_cee
    /// </summary>
    public class HelperUchet
    {
        /// <summary>
        /// пространство УЧЕТ
        /// </summary>
        public UchetSpace uchetSpace;

        /// <summary>
        /// Рассчитать IOA Ceei по id_cee
        /// </summary>
        /// <param name="idCee"></param>
        /// <param name="pinnum"></param>
        /// <returns></returns>
        public int UchetIoaCeeById(ushort idCee, PinnumUchet pinnum = PinnumUchet.Pinnum)
        {
            // The IOA depends on the subsystem: only DOS is passed as true (dosFormat), so every
            // other space uses the same second layout.
            return IoaAllocatorUchet.IoaCeeById(idCee, uchetSpace == UchetSpace.DOS, pinnum);
        }

        /// <summary>
        /// Рассчитать pinnum по IOA Ceei
        /// </summary>
        /// <param name="ioa"></param>
        /// <returns></returns>
        public int UchetPinnumByIoa(int ioa)
        {
            // An IOA that falls in the TII range of the current space is decoded by the TII rule;
            // any other IOA is treated as a Ceei address.
            return IoaAllocatorUchet.HasRangeTii(ioa, uchetSpace)
                ? IoaAllocatorUchet.PinnumTiiByIoa(ioa)
                : IoaAllocatorUchet.PinnumByIoa(ioa, uchetSpace == UchetSpace.DOS);
        }

        /// <summary>
        /// Рассчитать id_cee по IOA Ceei
        /// </summary>
        /// <param name="ioa"></param>
        /// <returns></returns>
        public int UchetIdCeeByIoa(int ioa)
        {
            // This always decodes by the Ceei rule, even when the IOA lies in a TII range, so
            // callers should check HasUchetRangeTii first.
            return IoaAllocatorUchet.IdCeeByIoa(ioa, uchetSpace == UchetSpace.DOS);
        }

        /// <summary>
        /// проверить, входит ли в список УЧЕТ диапазон урочек, привязанных к группе ТИИ
        /// </summary>
        /// <param name="ioa"></param>
        /// <returns></returns>
        public bool HasUchetRangeTii(int ioa)
        {
            return IoaAllocatorUchet.HasRangeTii(ioa, uchetSpace);
        }

        /// <summary>
        /// Диапазоны урочек для ТИИ уникальны в рамках подсистем учета (УСПД, ИИК). Рассчитать IOA стандартным алгоритмом
        /// </summary>
        /// <param name="idCeeTii"></param>
        /// <param name="pinnum"></param>
        /// <returns></returns>
        public int UchetIoaTiiById(ushort idCeeTii, PinnumUchet pinnum = PinnumUchet.Pinnum)
        {
            // TII addresses exist only for the spaces ordered before UchetMarshEnergo. From that
            // space on, 0 is returned, so 0 means "no address" and the enum order must be kept.
            return uchetSpace < UchetSpace.UchetMarshEnergo
            ? IoaAllocatorUchet.IoaTiiById(idCeeTii, uchetSpace == UchetSpace.DOS, pinnum)
            : 0;
        }

        /// <summary>
        /// Диапазоны урочек для ТИИ уникальны в рамках подсистем учета (УСПД, ИИК). Рассчитать id_cee стандартным алгоритмом
        /// </summary>
        /// <param name="ioa"></param>
        /// <returns></returns>
        public int UchetIdTiiByIoa(int ioa)
        {
            // Same limit as UchetIoaTiiById: from UchetMarshEnergo on, 0 is returned instead of an
            // id.
            return uchetSpace < UchetSpace.UchetMarshEnergo
                ? IoaAllocatorUchet.IdTiiByIoa(ioa, uchetSpace == UchetSpace.DOS)
                : 0;
        }
    }
}
