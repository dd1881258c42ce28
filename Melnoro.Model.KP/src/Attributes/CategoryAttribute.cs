using System;

namespace Melnoro.Model.KP.Attributes
{
    /// <summary>
    /// Категория свойства в таблице свойств; строка - ключ локализованного названия категории.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CategoryAttribute : System.ComponentModel.CategoryAttribute
    {
        public CategoryAttribute(string category)
            : base(category)
        {
        }
    }
}
