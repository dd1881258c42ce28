using Melnoro.CfgFiles.Common.Wrappers;

namespace Melnoro.CfgFiles.Common.TM_csv_udmp2uf
{
    /// <summary>
    /// Файл конфигурации ТМ контроллера общий для проводных датчиков
    /// Для создания, обработки и сохранения значений в файл формата uf
    /// </summary>
    public class UfTmMp04 : UfPackage
    {
        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="filename">Имя файла конфигурации</param>
        public UfTmMp04(string filename)
            : base(Wrappers.Uf.TypeUf.TM_MP04, filename)
        { }
    }
}
