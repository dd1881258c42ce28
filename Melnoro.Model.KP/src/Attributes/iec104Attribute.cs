using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Свойство относится к протоколу МЭК 60870-5-104.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class iec104Attribute : Attribute
    {
    }
}
