/*
 * Two value transform kinds, Default at 0 and SecondsToMin at 1.
 */
namespace Melnoro.Model.KP.Objects.Properties
{
    public enum TypeTransformOfValue
    {
        Default,
        SecondsToMin
    }
}
