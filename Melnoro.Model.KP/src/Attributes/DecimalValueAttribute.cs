using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Целочисленное значение свойства: допустим ли ноль, только ли для чтения.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DecimalValueAttribute : Attribute
    {
        public bool EnableZero { get; set; }

        public bool ReadOnly { get; set; }
    }
}
