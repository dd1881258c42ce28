using System;
using System.Linq;
using OPCBase;

namespace Melnoro.Channel.Direct.IEC
{
    /// <summary>
    /// Канал драйвера: объекты и свойства адресного пространства драйвера. Значения записываются в свойства
    /// объектов без уведомления (SetPropertyToObject) и передаются драйверу одним пакетом (SetProperties);
    /// ответы драйвера приходят как изменения свойств (IProperty.Changed).
    /// </summary>
    public abstract class BaseValneviaDrvChannel
    {
        /// <summary>
        /// Записывает значение в свойство объекта, не передавая его драйверу. Вернёт свойство для SetProperties.
        /// </summary>
        public IProperty SetPropertyToObject(IObject obj, int propertyId, object value)
        {
            IProperty property = obj.PropertyByID(propertyId);
            property.Set(this, value, DateTime.Now, property.Quality.Value, false, false);
            return property;
        }

        /// <summary>
        /// Свойство объекта по имени его определения, null если такого нет.
        /// </summary>
        public IProperty GetPropertyByName(IObject obj, string name)
        {
            return obj.Properties.FirstOrDefault(p => p.Definition != null && p.Definition.Name == name);
        }

        /// <summary>
        /// Передаёт драйверу значения свойств.
        /// </summary>
        public abstract void SetProperties(params IProperty[] properties);
    }
}
