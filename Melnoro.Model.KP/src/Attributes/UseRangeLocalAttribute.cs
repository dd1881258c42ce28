using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Диапазон свойства задаётся локально, а не определением словаря.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UseRangeLocalAttribute : Attribute
    {
    }
}
