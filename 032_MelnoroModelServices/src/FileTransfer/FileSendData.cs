using Melnoro.CfgFiles.Common;
using Grid.Commands;

namespace Melnoro.Model.Services.FileTransfer
{
    /// <summary>
    /// Pairs a file with the command that transfers it.
    /// </summary>
    public class FileSendData
    {
        public FileData File;
        public IObjectCommand Command;
    }
}
