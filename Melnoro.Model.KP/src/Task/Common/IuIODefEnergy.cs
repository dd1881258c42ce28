/*
 * Energy-signal variant of IuIODefCommon, built only through the automatic-enrichment constructor
 * and adding no behaviour of its own.
 */
using Grid;
using JetBrains.Annotations;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.Common
{
    public class IuIODefEnergy : IuIODefCommon
    {
        internal IuIODefEnergy([NotNull] Device device, [NotNull] IObjectBase inputOutput) : base(device, inputOutput)
        {
        }
    }
}
