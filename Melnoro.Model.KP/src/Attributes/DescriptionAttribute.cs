using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Описание свойства; строка - ключ локализованного описания.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        public DescriptionAttribute(string description)
            : base(description)
        {
        }
    }
}
