using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grid;
using Grid.Commands;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Commands;
using Melnoro.Strings.Properties;
using CommonServiceLocator;

namespace Melnoro.Model.Services.FileTransfer
{
    /// <summary>
    /// Класс получает файл, представляющий из себя архив файлов
    /// Архив получается путем отправки и запуска скрипта, создающего архив в файловом пространстве контроллера (/ram)
    /// После чего выполняется чтение файла с контроллера
    /// </summary>
    public class FileArchiveReader : ControllerServiceBase
    {
        /// <summary>
        /// Имя команды tar
        /// </summary>
        public const string TarPath = @"/bin/tar";
        /// <summary>
        /// Имя команды gzip
        /// </summary>
        public const string GzipPath = @"/bin/gzip";
        /// <summary>
        /// Имя временного файла архивации без сжатия
        /// </summary>
        private const string FileArchiveTar = @"/ram/cftp.tar";
        /// <summary>
        /// Имя файла архива
        /// </summary>
        private const string FileArchive = @"/ram/cftp.tar.gz";
        /// <summary>
        /// Имя временного файла архива
        /// </summary>
        private const string FileArchiveTmp = @"/ram/cftp.tar.gz.tmp";
        /// <summary>
        /// Командная строка проверки наличия файла архива
        /// </summary>
        private const string IsFileArchiveExistsCmdLine = @"ls /ram/cftp.tar.gz";

        /// <summary>
        /// Массив имен файлов, из которых требуется сформировать архив
        /// </summary>
        private readonly string[] _files;
        /// <summary>
        /// Сжатый архив
        /// </summary>
        private byte[] _archive;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="controllerAgent">ControllerAgent, с которым работает служба</param>
        /// <param name="services">Сервисы доступные для службы</param>
        /// <param name="files">Имена файлов, из которых требуется сформировать архив</param>
        public FileArchiveReader(AgentController controllerAgent, IServiceLocator services, IEnumerable<string> files)
            : base(controllerAgent, services, 6, KP_HotReserveType.MainController, ProgressType.SubService)
        {
            _files = files.ToArray();
        }

        #region Переопределения

        /// <summary>
        /// Запуск действий, в ходе которых запускается таймер Timeout для действий службы
        /// </summary>
        public override void Run()
        {
            base.Run();

            // With no files there is nothing to archive. The run succeeds and Archive stays null.
            if (_files.Length == 0)
            {
                NotifyComplete(true);
                return;
            }

            State = Resources.PrepairingForCompress;

            // Any archive left from an earlier run is removed first, so the existence poll cannot
            // pick up a stale file.
            RunCommand(CommandFactory.CreateRemoveFileCommand(AddressSpace, Agent.Object, FileArchive), HotReserveType, OnRemovedPreviousLastFileArchive, false);
        }
        #endregion Переопределения

        /// <summary>
        /// Проверят возможность компрессии файлов на контроллере (наличие утилит tar и gzip)
        /// </summary>
        /// <param name="crcCalculator">Хеши файлов на контроллере</param>
        /// <returns>Результат проверки, true - возможность есть, false - возможность отсутствует</returns>
        public static bool IsCompressionAvailable(CrcCalculator crcCalculator)
        {
            // Compression needs the zip option enabled on the agent and both tar and gzip present
            // in the controller's MD5 list.
            if ((crcCalculator == null) || (!crcCalculator.Agent.UseFileZip))
                return false;

            return crcCalculator.FilesMd5.ContainsKey(TarPath) &&
                   crcCalculator.FilesMd5.ContainsKey(GzipPath);
        }

        #region Операции

        /// <summary>
        /// Свойство возвращает сжатый архив
        /// </summary>
        public byte[] Archive
        {
            get { return _archive; }
        }
        #endregion Операции

        #region Обработчики событий

        /// <summary>
        /// Обработчик удаления последнего файла архива (из предыдущих считываний архива)
        /// </summary>
        /// <param name="sender">Объект, который вызвал событие</param>
        /// <param name="e">Набор данных события</param>
        private void OnRemovedPreviousLastFileArchive(object sender, ObjectCommandCompleteEventArgs e)
        {
            if ((e.Command.Result != CommandResult.Successed) || (StopRequested))
            {
                NotifyComplete(false);
                return;
            }

            NextStage();

            SendCompressScript();
        }

        /// <summary>
        /// Посылает скрипт архивации на контроллер
        /// </summary>
        private void SendCompressScript()
        {
            State = String.Format(Resources.SendingFile, FileSrv.BackgroundScriptPath);

            var script = GenerateCompressScript();
            var data = Encoding.GetEncoding(1251).GetBytes(script);

            // The script is uploaded under a .tmp name and renamed afterwards, so it only appears
            // at the script path once fully written.
            SendFile(FileSrv.BackgroundScriptPath + ".tmp", data, HotReserveType,
                OnCompressScriptSendResult);
        }

        /// <summary>
        /// Обработчик окончания посылки скрипта на контроллер
        /// </summary>
        /// <param name="sender">Объект, который вызвал событие</param>
        /// <param name="e">Набор данных события</param>
        private void OnCompressScriptSendResult(object sender, ObjectCommandCompleteEventArgs e)
        {
            if ((e.Command.Result != CommandResult.Successed) || (StopRequested))
            {
                NotifyComplete(false);
                return;
            }

            NextStage();

            RunCommandLine(ControllerCommands.RenameFile(FileSrv.BackgroundScriptPath + ".tmp", FileSrv.BackgroundScriptPath), 
                HotReserveType, OnScriptRenameResult);
        }

        /// <summary>
        /// Обработчик окончания переименования скрипта
        /// </summary>
        /// <param name="sender">Объект, который вызвал событие</param>
        /// <param name="e">Набор данных события</param>
        private void OnScriptRenameResult(object sender, ObjectCommandCompleteEventArgs e)
        {
            if ((e.Command.Result != CommandResult.Successed) || (StopRequested))
            {
                NotifyComplete(false);
                return;
            }

            NextStage();

            State = Resources.CreatingFileArchive;

            WaitForFileArchive();
        }

        /// <summary>
        /// Запускает проверку готовности файла архива 
        /// </summary>
        private void WaitForFileArchive()
        {
            RunCommandLine(IsFileArchiveExistsCmdLine, HotReserveType, OnWaitFileArchiveResult);
        }

        /// <summary>
        /// Обработчик результата командой строки, проверяющей готовность файла архива 
        /// </summary>
        /// <param name="sender">Объект, который вызвал событие</param>
        /// <param name="e">Набор данных события</param>
        private void OnWaitFileArchiveResult(object sender, ObjectCommandCompleteEventArgs e)
        {
            if ((e.Command.Result != CommandResult.Successed) || (StopRequested))
            {
                NotifyComplete(false);
                return;
            }

            // A missing result counts as an empty string, which does not contain "No such file"
            // and so moves on to reading.
            var res = e.Command.ResultData.Get(PropertyType.CMD_STR_STDOUT, String.Empty);
            if (res.Contains("No such file"))
            {
                // Polls again with no delay or retry limit. The loop ends only when the archive
                // appears, a command fails, or a stop is requested.
                WaitForFileArchive();
                return;
            }

            NextStage();

            ReadFileArchive();
        }

        /// <summary>
        /// Считывает файл архива с контроллера
        /// </summary>
        private void ReadFileArchive()
        {
            State = Resources.ReadingFileArchive;
            ReadFile(FileArchive, HotReserveType, OnReadFileArchiveResult);
        }

        /// <summary>
        /// Обработчик окончания считывания файла архива
        /// </summary>
        /// <param name="sender">Объект, который вызвал событие</param>
        /// <param name="e">Набор данных события</param>
        private void OnReadFileArchiveResult(object sender, ObjectCommandCompleteEventArgs e)
        {
            if ((e.Command.Result != CommandResult.Successed) || (StopRequested))
            {
                NotifyComplete(false);
                return;
            }

            // A command that returned Ok but carried no data is still treated as a failure.
            if (!e.Command.ResultData[PropertyType.C_PropType_Configuration_Data].Assigned)
            {
                NotifyComplete(false);
                return;
            }

           _archive = e.Command.ResultData.Get(PropertyType.C_PropType_Configuration_Data, EmptyArray);
            
            NextStage();

            RemoveFileArchive();
        }

        /// <summary>
        /// Удаляет файл архива на контроллере
        /// </summary>
        private void RemoveFileArchive()
        {
            State = Resources.RemovingFileArchive;

            RunCommand(CommandFactory.CreateRemoveFileCommand(AddressSpace, Agent.Object, FileArchive),
               HotReserveType, OnRemoveFileArchiveResult, false);
        }

        /// <summary>
        /// Обработчик окончания удаления файла архива
        /// </summary>
        /// <param name="sender">Объект, который вызвал событие</param>
        /// <param name="e">Набор данных события</param>
        private void OnRemoveFileArchiveResult(object sender, ObjectCommandCompleteEventArgs e)
        {
            // Stop requests are not checked here, so the archive on the controller is still
            // removed after a stop.
            if (e.Command.Result != CommandResult.Successed)
            {
                NotifyComplete(false);
                return;
            }

            NotifyComplete(true);
        }

        /// <summary>
        /// Формирует строки архивации для отправки и запуска на контроллере
        /// </summary>
        /// <returns>Текст скрипта</returns>
        private string GenerateCompressScript()
        {
            var sb = new StringBuilder();

            sb.Append("#!/bin/sh\n");
            // tar writes the uncompressed archive to /ram, and the file names are appended to this
            // same line.
            sb.Append(string.Format(@"nice -n2 tar -cvf {0}", FileArchiveTar));

            foreach (var file in _files)
            {
                // Names are inserted without quoting, so a name containing spaces splits into
                // separate tar arguments.
                sb.Append(string.Format(" {0}", file));
            }
            sb.Append("\n");
            // gzip with suffix .gz.tmp turns cftp.tar into cftp.tar.gz.tmp and removes the .tar
            // file. The final name does not exist yet at this point.
            sb.Append(string.Format("nice -n2 gzip -f -S .gz.tmp {0}\n", FileArchiveTar));
            // The rename makes cftp.tar.gz appear only when compression is complete, which is what
            // the ls poll waits for.
            sb.Append(ControllerCommands.RenameFile(FileArchiveTmp, FileArchive));

            return sb.ToString();
        }

        #endregion Обработчики событий
    }
}
