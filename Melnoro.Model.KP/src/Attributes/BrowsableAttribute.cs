using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Показывать ли свойство в таблице свойств.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BrowsableAttribute : Attribute
    {
        public BrowsableAttribute(bool browsable)
        {
            Browsable = browsable;
        }

        public bool Browsable { get; }
    }
}
