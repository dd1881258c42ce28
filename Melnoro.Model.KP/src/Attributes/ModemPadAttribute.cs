using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Свойство относится к настройкам модема.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ModemPadAttribute : Attribute
    {
    }
}
