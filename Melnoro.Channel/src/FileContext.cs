namespace Melnoro.Channel
{
    /// <summary>
    /// Класс контекста файловой операции
    /// </summary>
    public class FileContext : BaseContext
    {
        /// <summary>
        /// Имя файла
        /// </summary>
        public readonly string FileName;

        /// <summary>
        /// Создает контекст файловой операции
        /// </summary>
        /// <param name="id">Внешний идентификатор операции</param>
        /// <param name="fileName">Имя файла</param>
        public FileContext(int id, string fileName)
            : base(id)
        {
            // FileName is the path used for the FTP commands. Upload also splits the folder part
            // off this path, so it should include the folder when the file lives in a subfolder.
            FileName = fileName;
        }
    }
}
