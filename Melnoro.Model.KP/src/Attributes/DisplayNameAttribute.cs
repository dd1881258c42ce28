using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Отображаемое имя свойства; строка - ключ локализованного имени.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
    {
        public DisplayNameAttribute(string displayName)
            : base(displayName)
        {
        }
    }
}
