using Grid;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Общие свойства объектов модели под именами определений Melnoro; каждое имя - код Grid.PropertyType.
    /// </summary>
    public static class MelnoroDefinitionsProperties
    {
        /// <summary> Адрес устройства </summary>
        public const PropertyType Addr = PropertyType.DeviceAddress;

        /// <summary> Использовать телемеханику </summary>
        public const PropertyType UseTelemechanics = PropertyType.UseTelemechanics;

        /// <summary> Комментарий </summary>
        public const PropertyType Comment = PropertyType.Comment;

        /// <summary> Уникальный идентификатор объекта </summary>
        public const PropertyType GUID = PropertyType.GUID;
    }
}
