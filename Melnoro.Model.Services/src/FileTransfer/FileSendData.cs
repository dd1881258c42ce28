using Melnoro.CfgFiles.Common;
using Grid.Commands;

namespace Melnoro.Model.Services.FileTransfer
{
    /// <summary> Сопоставление файла и команды на его запись </summary>
    public class FileSendData
    {
        /// <summary> Файл </summary>
        public FileData File { get; set; }
        /// <summary> Команда на запись файла </summary>
        public IObjectCommand Command { get; set; }
    }
}
