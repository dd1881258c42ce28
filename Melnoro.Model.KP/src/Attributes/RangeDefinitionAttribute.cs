using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Имя диапазона допустимых значений свойства (определение диапазона в словаре).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RangeDefinitionAttribute : Attribute
    {
        public RangeDefinitionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
