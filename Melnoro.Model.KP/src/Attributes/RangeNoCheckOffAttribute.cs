using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Значение вне диапазона не отключает проверку свойства.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RangeNoCheckOffAttribute : Attribute
    {
    }
}
