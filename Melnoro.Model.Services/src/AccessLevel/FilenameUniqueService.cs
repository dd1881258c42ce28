using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Подбор имени файла, которого нет среди существующих файлов: имя без расширения делается
    /// уникальным, расширение сохраняется ("a.cid", затем "a 1.cid", ...).
    /// </summary>
    public class FilenameUniqueService
    {
        /// <summary>
        /// Имя файла на основе желаемого, не совпадающее с именами существующих файлов.
        /// </summary>
        /// <param name="wantedFileName">Желаемое имя файла</param>
        /// <param name="existing">Существующие файлы</param>
        public string Generate(string wantedFileName, IEnumerable<FileInfo> existing)
        {
            var extension = Path.GetExtension(wantedFileName);
            var basename = Path.GetFileNameWithoutExtension(wantedFileName);
            var siblings = (existing ?? Enumerable.Empty<FileInfo>())
                .Where(f => string.Equals(f.Extension, extension, System.StringComparison.OrdinalIgnoreCase))
                .Select(f => Path.GetFileNameWithoutExtension(f.Name));
            return new UniqueService().Generate(basename, siblings) + extension;
        }
    }
}
