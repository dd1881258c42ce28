/*
 * Keeps one internal static value, StepTmPinnum, which starts at 32.
 */
namespace Melnoro.IKPBasis.ObjId
{
    class Const
    {
        internal static int StepTmPinnum = 32;
    }
}
