using System.Collections.Generic;
using System.Xml.Linq;

namespace Melnoro.Dictionary
{
    /// <summary>
    /// класс для определения схожести XML элементов и их совпадений
    /// </summary>
    public class ElementDefineEqualityComparer : IEqualityComparer<XElement>
    {
        /// <summary>
        /// Определяет одинаковы ли параметры xml элемента
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="x2"></param>
        /// <returns></returns>
        public bool Equals(XElement x1, XElement x2)
        {
            if (x2 == null && x1 == null)
                return true;
            if (x1 == null || x2 == null)
                return false;
            // Only definitionId is compared; casting a missing attribute to int throws, so both
            // elements must carry it.
            if ((int)x1.Attribute("definitionId") == (int)x2.Attribute("definitionId"))
                 return true;
            return false;
        }
        /// <summary>
        /// Получить значение HashCode для элемента
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public int GetHashCode(XElement x)
        {
            // Must agree with Equals by hashing only definitionId; a null element or a missing
            // attribute throws here.
            return ((int)x.Attribute("definitionId")).GetHashCode();
        }
    }
}
