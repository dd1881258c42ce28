using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Значение, исключённое из диапазона свойства.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class RangeExcludeAttribute : Attribute
    {
        public RangeExcludeAttribute(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }
}
