using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Значение свойства по умолчанию.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultValueAttribute : System.ComponentModel.DefaultValueAttribute
    {
        public DefaultValueAttribute(object value)
            : base(value)
        {
        }
    }
}
