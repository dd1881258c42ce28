/*
 * Three modification codes whose values 0, 5 and 20 are set explicitly.
 */
namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    public enum TITModification
    {
        TIT = 0x00,
        TIT2_5 = 5,
        TIT2_20 = 20
    }
}
