using System.Collections.Generic;
using System.Linq;

namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Подбор имени, которого нет среди существующих: "Имя", затем "Имя 1", "Имя 2", ...
    /// </summary>
    public class UniqueService
    {
        /// <summary>
        /// Имя на основе желаемого, не совпадающее ни с одним из существующих.
        /// </summary>
        /// <param name="wanted">Желаемое имя</param>
        /// <param name="existing">Существующие имена</param>
        public string Generate(string wanted, IEnumerable<string> existing)
        {
            var names = new HashSet<string>(existing ?? Enumerable.Empty<string>());
            if (!names.Contains(wanted))
                return wanted;
            var number = 1;
            while (names.Contains(wanted + " " + number))
                number++;
            return wanted + " " + number;
        }
    }
}
