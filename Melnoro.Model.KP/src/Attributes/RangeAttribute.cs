using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Верхняя граница значения свойства.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(int max)
        {
            Max = max;
        }

        public int Max { get; }
    }
}
