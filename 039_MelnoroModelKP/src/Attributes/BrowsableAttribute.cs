using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Показывать ли свойство в таблице свойств.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BrowsableAttribute : System.ComponentModel.BrowsableAttribute
    {
        public BrowsableAttribute(bool browsable)
            : base(browsable)
        {
        }
    }
}
