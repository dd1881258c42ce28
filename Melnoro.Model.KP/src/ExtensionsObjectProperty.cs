using Grid;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Чтение и запись свойства объекта, заданного самим свойством (обертки Properties моделей).
    /// </summary>
    public static class ExtensionsObjectProperty
    {
        /// <summary>
        /// Значение свойства объекта; нет свойства или значения - defaultval.
        /// </summary>
        public static T Get<T>(this IObjectBase @object, IPropertyBase property, T defaultval = default(T))
        {
            return property.Get(defaultval);
        }

        /// <summary>
        /// Записать значение в свойство объекта (нет свойства - ничего не делает).
        /// </summary>
        public static void Set(this IObjectBase @object, IPropertyBase property, object value)
        {
            property.Set(value);
        }
    }
}
