using Melnoro.CfgFiles.Common.Wrappers;

namespace Melnoro.CfgFiles.Common.AsutpCsv
{
    /// <summary>
    /// Представляет файл УФ АСУТП
    /// </summary>
    public class UfAsutp : UfPackage
    {
        /// <summary>
        /// Создает экземпляр класса <see cref="UfAsutp"/>
        /// </summary>
        /// <param name="filename">Имя файла</param>
        public UfAsutp(string filename)
            : base(Wrappers.Uf.TypeUf.ASUTP, filename) { }
    }
}
