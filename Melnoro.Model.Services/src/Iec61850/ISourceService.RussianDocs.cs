using System.Collections.Concurrent;
using System.Threading.Tasks;

using NLog;

using Melnoro.Model.KP;
using Melnoro.Model.Services.FileTransfer;

// ReSharper disable once CheckNamespace
namespace Melnoro.Model.Services.Iec61850
{
    /// <summary>
    /// Общий сервис работы с файлами конфигурации по сети
    /// </summary>
    public interface ISourceService
    {
        /// <summary>
        /// Получить содержимое SCLtemplate file
        /// </summary>
        string GetContentOfSclTemplateFile();

        /// <summary>
        /// Запустить
        /// </summary>
        Task Run61850(params string[] args);
    }
}
