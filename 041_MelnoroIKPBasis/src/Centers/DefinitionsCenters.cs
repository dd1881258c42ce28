using Melnoro.IKPBasis.Channels;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.IKPBasis.Centers
{
    /// <summary>
    /// Чётность КП
    /// </summary>
    public enum RS_Parity
    {
        /// <summary>
        /// None is 0, so a default-initialised field means no parity.
        /// </summary>
        None    = 0,
        Even    = 1,
        Odd     = 2
    }
}
namespace Melnoro.IKPBasis.Centers.WorkModes
{
    /// <summary>
    /// Тип кадра ТС-3
    /// </summary>
    public enum FrameType_TS3
    {
        Extended    = 0,
        Logical    = 1
    }
}
