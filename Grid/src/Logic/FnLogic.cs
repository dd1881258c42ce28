/*
 * Internal shortcuts that compare an object's or definition's type, or its subtype ID, with a
 * given value; the controller and dictionary checks rely on them.
 */
using Thread.Utils;

namespace Grid.Logic
{
    public  static class FnLogic
    {
        internal static bool EqualType(this IObjectBase Object,  ObjectType type)
        {
            return Object.Definition.Type == type;
        }

        internal static bool EqualSubType(this IObjectBase Object, ObjectSubtype subtype)
        {
            return Object.Definition.SubType.ID == subtype;
        }

        internal static bool EqualSubType(this IObjectDefinition def, ObjectSubtype subtype)
        {
            return def.SubType.ID == subtype;
        }
    }
}
