/*
 * Extension check that is true only when the object's definition ID lies in the inclusive range
 * 200814 to 200893; a null object gives false.
 */
using Grid;

namespace Melnoro.Model.KP.Dictionary
{
    internal static class ObsoleteItems
    {
        public static bool IsObsoleteControllerObject(this IObjectBase @object)
        {
            if (@object == null)
                return false;

            return @object.Definition.ID >= 200814 && @object.Definition.ID <= 200893;
        }
    }
}
