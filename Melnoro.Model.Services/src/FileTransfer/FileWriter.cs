/*
 * Writes a set of files to a controller and confirms the result, choosing between three routes set
 * up by the constructors. Two routes hand the whole job to an IEC or OPC sub-writer, and Run
 * forwards that writer's outcome. The third route works on the FileData list and runs an optional
 * pre-script. It then optionally compares checksums on the controller to drop unchanged files, and
 * sends the rest as single commands or as one archive. It can then verify MD5 hashes and run a
 * post-script. Each step starts the next from the completion callback of a sub-service, so the
 * chain moves forward only through RunSubservice handlers, and every branch ends in NotifyComplete
 * or NotifyFail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CommonServiceLocator;
using NLog;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.KP;
using Melnoro.IecLibrary;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.FileTransfer;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Model.Services.OPC;
using Melnoro.CfgFiles.Common;
using Grid;
using Grid.Commands;
using Melnoro.Strings.Properties; 

namespace Melnoro.Model.Services.FileTransfer
{

    // Класс для записи файлов на КП
    public class FileWriter : ControllerServiceBase
    {


        /// <summary>
        /// Path on the controller that the code reads back after the CRC script runs; each line is
        /// expected to carry a file path in field 1 and a 32-character hash in field 2.
        /// </summary>
        private const string _sended_files_md5 = "/tmp/sended_files.md5";

        /// <summary>
        /// Prefix removed from file paths in log messages only; it never changes which file is
        /// written.
        /// </summary>
        private const string _config_dir = "/tmp/MelnoroCfg";
        /// <summary>
        /// Path on the controller read back after the post-script; any line in it that contains one
        /// of the two error texts below marks the apply step as failed.
        /// </summary>
        private const string _log_mv_cp = "/tmp/log_mv_cp";

        private const string _error_no_such_file = "No such file";
        private const string _error_access_denied = "Access is denied";


        //Сервис для записи файлов напрямую 
        private readonly FileWriterIEC DirectWriteByIECService;

        /// <summary>
        /// Set only by the two constructors that take a connection when the agent is not an IEC
        /// agent on Linux; it is mutually exclusive with DirectWriteByIECService.
        /// </summary>
        private readonly FileWriterOPC WriteByOPCService;


        #region Параметры

        /// <summary>
        /// Builds the post-script for a controller from the files being written. It is called once
        /// in the constructor with the full list, and again with the optimized list after the
        /// checksum comparison.
        /// </summary>
        public delegate Melnoro.CfgFiles.Common.FileData GetPostScript(Melnoro.Model.KP.Controller kp, IEnumerable<Melnoro.CfgFiles.Common.FileData> data);

        /// <summary>
        /// Kept so the post-script can be rebuilt for a shorter list in OnCrcCalculated; null means
        /// no post-script is ever produced.
        /// </summary>
        private readonly GetPostScript _getPostScript;

        /// <summary>
        /// Filled only by the public FileData constructor; the other constructors leave it null,
        /// but Run returns before reading it when a sub-writer exists.
        /// </summary>
        private readonly FileData[] _files;

        private readonly FileData _preScript;
        /// <summary>
        /// Not readonly because OnCrcCalculated may replace it after optimization.
        /// </summary>
        private FileData _postScript;
        /// <summary>
        /// When set, a successful command write goes through CheckCRC and the logged post-script
        /// path instead of the plain post-script path.
        /// </summary>
        private readonly FileData _crcScript;

        private const string MD5Delimeter = "-";

        /// <summary>
        /// Тип работы горячего резерва КП
        /// </summary>
        private readonly KP_HotReserveType _hotReserveType;

        /// <summary>
        /// Логгер для записи сообщений об ошибках
        /// </summary>
        private readonly Logger _logger;

        /// <summary>
        /// Passed to every CommandQueue created here, so it controls whether a queue stops after
        /// its first failed command.
        /// </summary>
        private bool _stopOnFail;
        /// <summary>
        /// True when every failed file matched IgnoreOnFailMask, or when the archive write
        /// succeeded; a false value suppresses the post-script.
        /// </summary>
        private bool _allImportantFilesWrited;
        /// <summary>
        /// Strict counterpart of _allImportantFilesWrited: false if any single file failed, masked
        /// or not.
        /// </summary>
        private bool _allFilesWrited;
        #endregion

        #region Публичные свойства
        /// <summary>
        /// Returns the agent object from the base class; it is used as the target when building
        /// script, send and read commands and as the cache key in SaveInCache.
        /// </summary>
        public IObjectBase CurrentAgent { get { return _agentObject; } }
        #endregion


        //---------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Конструктор класса
        /// </summary>
        public FileWriter(Melnoro.Model.KP.AgentController controllerAgent,
                          KP_HotReserveType hotReserveType,
                          IServiceLocator services,
                          IEnumerable<FileData> files,
                          FileData preScript = null,
                          GetPostScript getPostScript = null,
                          FileData  crcScript = null,
                          bool stopOnFail = true)
            : base(controllerAgent, services, 4, hotReserveType, ProgressType.SubService)
        {
            // The file list is required here because Run and the MD5 pass both enumerate it.
            if (files == null)
                throw new ArgumentNullException("files");

            this._logger = LogManager.GetCurrentClassLogger();
                        
            // Copied to an array so the caller's enumerable is read only once here; the
            // post-script call below still receives the original enumerable.
            this._files = files.ToArray();
            this._preScript = preScript;
            this._getPostScript = getPostScript;
            if (_getPostScript != null)
                this._postScript = _getPostScript(Agent.Physical, files);
            this._crcScript = crcScript;

            this._hotReserveType = hotReserveType;
            this._stopOnFail = stopOnFail;

            this._allImportantFilesWrited = false;

            // Stores an MD5 hex string on every file before any writing, so CheckCRC can later
            // compare it with the hashes reported by the controller.
            CalculatedMD5ForChachedFiles();
        }



        //Конструктор класса используется для записи файлов только по протоколу МЭК 60870
        //В дополнительных сервисах для работы по МЭК конфигурацию писать не надо
        internal FileWriter(IecLibrary.Iec10X connection,
                        AgentControllerIEC controllerAgent,
                        KP_HotReserveType hotReserveType,
                        IServiceLocator services,
                        Dictionary<int, byte[]> filesDic,
                        string statusOfWriteFiles,
                        bool completeOnFail = false,
                        bool createDirectory = false) : 
                        base(controllerAgent, services, 1, hotReserveType, ProgressType.SubService)
        {

            // This constructor always uses the IEC sub-writer and gives the base class a single
            // stage.
            _logger = LogManager.GetCurrentClassLogger();

            // The total byte count is passed to FileWriterIEC, with null contents counted as zero.
            // For example, {1: 10 bytes, 2: null} gives 10.
            int filesLength = 0;

            foreach (KeyValuePair<int, byte[]> item in filesDic)
            {
                filesLength += item.Value == null ? 0 : item.Value.Length;
            }

            this.DirectWriteByIECService = new FileWriterIEC(controllerAgent, hotReserveType, services, (IDictionary<int, byte[]>)filesDic,
                                                   filesLength, completeOnFail, createDirectory);
            this.DirectWriteByIECService.SetIecConnection(connection);
            // Only this constructor passes the cancellation token on, so stopping this service can
            // reach the IEC writer.
            this.DirectWriteByIECService.SetCancellation(this.GetCancellationToken());

            // A blank status leaves the sub-writer's own status text in place.
            if (!string.IsNullOrWhiteSpace(statusOfWriteFiles))
                this.DirectWriteByIECService.OverrideStateWriteFiles(statusOfWriteFiles);
        }



        // здесь производится запись как для IEC, так и для OPC 
        internal FileWriter(IecLibrary.Iec10X connection,
                        AgentController agent,
                        KP_HotReserveType hotReserveType,
                        IServiceLocator services,
                        IEnumerable<FileData> files,
                        int stagesCount,
                        string  statusOfWriteFiles,
                        bool writeFirstWithNum = false,
                        bool completeOnFail = false,
                        bool createDirectory = true
            )
            : base(agent, services, stagesCount, hotReserveType, ProgressType.Step)
        {

            // Both constructors below pick one sub-writer. They use IEC only when OnLinux reports
            // an IEC agent and returns a non-null one, and fall back to OPC otherwise.
            _logger = LogManager.GetCurrentClassLogger();

            
            AgentControllerIEC agentIEC;
            // The null check guards against OnLinux returning true without producing an IEC agent;
            // in that case the OPC writer is used.
            if (agent.OnLinux(out agentIEC) && agentIEC != null)
            {
                // writeFirstWithNum is passed only to the IEC writer; the OPC writer does not
                // receive it.
                this.DirectWriteByIECService = new FileWriterIEC(agentIEC, services, files, stagesCount, 
                        writeFirstWithNum, completeOnFail, createDirectory, hotReserveType);
                this.DirectWriteByIECService.SetIecConnection(connection);

                if (!string.IsNullOrWhiteSpace(statusOfWriteFiles))
                {
                    this.DirectWriteByIECService.OverrideStateWriteFiles(statusOfWriteFiles);
                }
            }
            else
            {
                this.WriteByOPCService = new FileWriterOPC(agent, services, files, stagesCount, completeOnFail, createDirectory, hotReserveType);

                if (!string.IsNullOrWhiteSpace(statusOfWriteFiles))
                {
                    this.WriteByOPCService.OverrideStateWriteFiles(statusOfWriteFiles);
                }
            }
        }


        /// <summary>
        /// Dictionary variant of the constructor above: files are keyed by number and given as raw
        /// bytes instead of FileData.
        /// </summary>
        public FileWriter(IecLibrary.Iec10X connection,
                        AgentController agent,
                        KP_HotReserveType hotReserveType,
                        IServiceLocator services,
                        IDictionary<int, byte[]> files,
                        int stagesCount,
                        string statusOfWriteFiles,
                        bool completeOnFail = false,
                        bool createDirectory = true
        )
            : base(agent, services, stagesCount, hotReserveType, ProgressType.Step)
        {

            _logger = LogManager.GetCurrentClassLogger();


            AgentControllerIEC agentIEC;
            if (agent.OnLinux(out agentIEC) && agentIEC != null)
            {
                // Unlike the internal dictionary constructor, this one does not pass the
                // cancellation token to the IEC writer.
                this.DirectWriteByIECService = new FileWriterIEC(agentIEC, hotReserveType, services, files, stagesCount, completeOnFail, createDirectory);
                this.DirectWriteByIECService.SetIecConnection(connection);

                if (!string.IsNullOrWhiteSpace(statusOfWriteFiles))
                {
                    this.DirectWriteByIECService.OverrideStateWriteFiles(statusOfWriteFiles);
                }
            }
            else
            {
                this.WriteByOPCService = new FileWriterOPC(agent, services, files, stagesCount, completeOnFail, createDirectory, hotReserveType);

                if (!string.IsNullOrWhiteSpace(statusOfWriteFiles))
                {
                    this.WriteByOPCService.OverrideStateWriteFiles(statusOfWriteFiles);
                }
            }
        }



        #region Публичные свойства
        /// <summary>
        /// Meaningful only after completion of the FileData route; the sub-writer routes never set
        /// it.
        /// </summary>
        public bool AllImportantFilesWrited { get { return _allImportantFilesWrited; } }
        public bool AllFilesWrited { get { return _allFilesWrited; } }
        /// <summary>
        /// Set only when the pre-script fails or is cancelled, taken from the script queue's error
        /// message.
        /// </summary>
        public string ErrorPreMessage { get; private set; }
        /// <summary>
        /// Cleared by PreparePostResultData before the plain post-script runs and filled in only if
        /// that script fails.
        /// </summary>
        public string ErrorPostMessage { get; private set; }
        public string ResultPostMessage { get; private set; }

        /// <summary>
        /// Regular expression matched against each file name in OnWriteFilesCompleted; a blank
        /// value disables masking, so every failed file counts as important.
        /// </summary>
        public string IgnoreOnFailMask { get; set; }

        #endregion



        //---------------------------------------------------------------------------------------------------------------
        public override void Run()
        {
            // The base run happens before any branch, so base state is ready even when the method
            // completes at once.
            base.Run();
            // Sub-writer routes take priority; the FileData steps below are reached only with the
            // public FileData constructor.
            if (DirectWriteByIECService != null)
            {
                RunSubservice(DirectWriteByIECService, OnWritedFilesByIECService);
                return;
            }

            if (WriteByOPCService != null)
            {
                // The OPC writer reuses the same handler, which copies its Succeded into
                // _allFilesWrited and completes with it.
                RunSubservice(WriteByOPCService, OnWritedFilesByIECService);
                return;
            }

            
            //Ничего записывать не надо
            if (_files.IsNullOrEmpty())
            {
                // An empty or null list counts as success without contacting the controller.
                NotifyComplete(true);
                return;
            }

            //Запуск предварительного скрипта
            if (_preScript != null)
            {
                //Отправка и запуск скрипта
                SendAndRunPreScript();
                // The CRC step is started later from OnPreScriptExecuted, so returning here avoids
                // starting it twice.
                return;
            }

            //Начинаем подсчет чексуммы
            CheckCrc();
        }

        /// <summary>
        /// Список файлов, которые будут записаны
        /// </summary>
        public FileData[] Files { get { return _files; } }


        // -- Получаем и запоминаем MD5 хэш для файлов из кэша --------------------------------- //

        public void CalculatedMD5ForChachedFiles()
        {
            // Throws if _files is null, which is the case for instances built by the connection
            // constructors.
            foreach (var item in this._files)
            {
                
                using (var md5 = MD5.Create())
                {
                    byte[] hash_data = md5.ComputeHash(item.Content);
                    // BitConverter writes dash-separated uppercase pairs, so removing dashes
                    // leaves 32 hex characters. For example, bytes 0A FF become "0A-FF" and then
                    // "0AFF".
                    item.MD5 =  BitConverter.ToString(hash_data).Replace("-", String.Empty);
                }
            }

            
        }


        //---------------------------------------------------------------------------------------------------------------
        private void OnWritedFilesByIECService(object sender, EventArgs args)
        {
            // The cast assumes the sender derives from ControllerServiceBase, which holds for both
            // sub-writers started in Run.
            bool result = (sender as ControllerServiceBase).Succeded;
            _allFilesWrited = result;
            
            NotifyComplete(result);
        }


        //---------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Отправка и запуск предварительного скрипта
        /// </summary>
        private void SendAndRunPreScript(bool withResult = false)
        {
            _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.SendingPrescriptTemplate, _preScript.Name));
            SendAndRunScript(_preScript, OnPreScriptExecuted, withResult);
        }

        /// <summary>
        /// Отправка и запуск скрипта
        /// </summary>
        private void SendAndRunScript(FileData script, Action<ControllerServiceBase> handler, bool withResult = false)
        {
            // Each script is turned into commands by FileTransferUtils; withResult is forwarded so
            // that script's output can be collected.
            IObjectCommand[] commands = FileTransferUtils.ScriptCommands(script, this.AddressSpace, CurrentAgent, withResult)
                                                           .Select(fsd => fsd.Command).ToArray();

            Melnoro.Model.Services.Commands.CommandQueue queue =
                new CommandQueue(this.Agent, this.HotReserveType, this.Services, commands, _stopOnFail, 0L);
            // The queue is run with useCompleteEventOnFail true, so the handler is always called, and it
            // decides from Succeded whether to continue. The _stopOnFail value passed to the queue
            // still controls whether the queue itself stops after a failed command.
            RunSubservice(queue, (sender, e) => handler((ControllerServiceBase)sender), useCompleteEventOnFail: true);
        }

        /// <summary>
        /// Метод, выполняемый после запуска предварительного скрипта
        /// </summary>
        private void OnPreScriptExecuted(ControllerServiceBase service)
        {
            // The same template that named the script before sending is reused here to log the
            // outcome.
            _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.SendingPrescriptTemplate,
                                        service.Succeded ? Melnoro.Strings.Properties.Resources.Successfully : Melnoro.Strings.Properties.Resources.Unsuccessfully));

            //Произошел сбой или отмена?
            if (!service.Succeded || StopRequested)
            {
                // A cancellation after a successful script also lands here, and ErrorPreMessage is
                // then the queue's message, not a failure text.
                ErrorPreMessage = service.ErrorMessage;
                NotifyComplete(false);
                return;
            }

            //Начинаем подсчет чексуммы
            CheckCrc();
        }

        /// <summary>
        /// Подсчет чексуммы
        /// </summary>
        private void CheckCrc()
        {
            // Checked first because this step may be reached straight from Run or from the
            // pre-script handler.
            if (StopRequested)
            {
                this.NotifyComplete(false);
                return;
            }

            // The controller is asked for checksums of each cached file name plus the two archiver
            // binaries, and the optimizer receives all of these results.
            CrcCalculator crcCalculator =
                new CrcCalculator(Agent, this.Services,
                                  _files.Select(f => f.CacheName)
                                  .Concat(new[] { "/bin/tar", "/bin/gzip" }))
                                    ;

            // Checksum optimization is used only when the agent enables file CRC and has no OPC
            // connection. Otherwise all files are sent, compressed if UseFileZip is set.
            if (Agent.UseFileCRC && !Agent.HasOPCConnection())
            {
                _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.WeReadChecksumForFilesOnControllerInAmountOfPieces, _files.Length));
                RunSubservice(crcCalculator, (sender, e) => OnCrcCalculated((CrcCalculator)sender));
            }
            else
            {
                WriteFiles(_files, Agent.UseFileZip);
            }
        }

        /// <summary>
        /// Метод, выполняемый после подсчета чексуммы на КП
        /// </summary>
        private void OnCrcCalculated(CrcCalculator crcCalculator)
        {
            // The stage advances before the result check, so a failed CRC step still counts as one
            // progress stage.
            this.NextStage();
            // В случае сбоя или отмены операции записи, выполняем остановку
            if (!crcCalculator.Succeded || StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            // оптимизируем список отправляемых файлов на основе подсчитанной чексуммы
            IEnumerable<FileData> optimizedList = FileTransferUtils.OptimizeWritingList(Agent.Physical, crcCalculator, _files);
            int sourceCount = _files.IsNullOrEmpty() ? 0 : _files.Count();
            int destCount = optimizedList.IsNullOrEmpty() ? 0 : optimizedList.Count();
            _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.AfterOptimizationFilesWillBeSentTemplate, destCount, sourceCount));

            _logger.Info(Melnoro.Strings.Properties.Resources.ReadyToSend);
            if (!optimizedList.IsNullOrEmpty())
            {
                foreach (FileData item in optimizedList)
                {
                    _logger.Info("\t" + item.Name);
                }
            }

            // On non-Linux agents the post-script is rebuilt for the shorter list, so it refers
            // only to files actually sent.
            if (!Agent.OnLinux() && _getPostScript != null)
            {
                this._postScript = _getPostScript(Agent.Physical, optimizedList);
                _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.PostScriptHasBeenUpdatedForFilesPiecesTemplate, optimizedList.Count()));
            }

            WriteFiles(optimizedList, Agent.UseFileZip);
        }

        private void WriteFiles(IEnumerable<FileData> optimizedList, bool useCompression)
        {
            // On the CRC route this is the second stage advance, after the one in OnCrcCalculated.
            this.NextStage();

            // If optimization left nothing to send, the run counts as successful and no
            // post-script is run.
            if (optimizedList.IsNullOrEmpty())
            {
                _logger.Info(Melnoro.Strings.Properties.Resources.NoFilesToSend);
                NotifyComplete(true);
                return;
            }

            _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.FilesInAmountHaveBeenPreparedForSendingToController, optimizedList.Count()));
            // The || binds looser than &&, so commands are used when compression is off, or when
            // there is an OPC connection and fewer than 3 files. For example, zip on, OPC, 2 files
            // uses commands, and zip on, OPC, 5 files uses the archive.
            if (!useCompression || Agent.HasOPCConnection() && optimizedList.Count() < 3)
            {
                // создаем команды отправки файлов, полученных после предыдущего шага
                FileSendData[] fsds = FileTransferUtils.CreateFileSendCommands(optimizedList, this.AddressSpace, CurrentAgent).ToArray();

                CommandQueue commandQueue = new CommandQueue(Agent, this.HotReserveType, this.Services,
                                                            fsds.Select(f => f.Command).ToArray(), _stopOnFail, 0L);
                // The FileSendData array is kept so the handler can read each command's Result and
                // pair it with its file.
                RunSubservice(commandQueue, (sender, e) => OnWriteFilesCompleted(commandQueue, fsds));
            }
            else
            {
                _logger.Info(Melnoro.Strings.Properties.Resources.AnArchiveIsGeneratedForSendingToDevice);
                // The whole list goes into one archive, so success is all or nothing: there are no
                // per-file results and IgnoreOnFailMask does not apply.
                var fileWriter = new FileArchiveWriter(Agent, this.Services, optimizedList, this._hotReserveType);
                RunSubservice(fileWriter, (sender, e) => OnWriteFilesByArchiveCompleted((FileArchiveWriter)sender, optimizedList));
            }
        }

        private void OnWriteFilesByArchiveCompleted(FileArchiveWriter fileArchiveWriter, IEnumerable<FileData> files)
        {
            var writeArchiveResult = fileArchiveWriter.Succeded ? Melnoro.Strings.Properties.Resources.Successfully
                                                           : Melnoro.Strings.Properties.Resources.Unsuccessfully;
            _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.WriteArchiveFileTemplate, writeArchiveResult));

            // Both flags take the archive result, since single-file outcomes are not known on this
            // route.
            _allImportantFilesWrited = fileArchiveWriter.Succeded;
            _allFilesWrited = fileArchiveWriter.Succeded;
            if (!fileArchiveWriter.Succeded || StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            // постскриптом не отправляем путь данных в КП, то файл сразу помечаем для обновления
            if (_postScript == null || !_allImportantFilesWrited )
            {
                // Files are saved to the local cache only on this route, and only when no
                // post-script follows.
                SaveInCache(files);
                NotifyComplete(true);
                return;
            }

            PreparePostResultData();
            _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.SendingPostscriptTemplate, _postScript.Name));
            // The archive route never goes through CheckCRC, even when _crcScript is set.
            SendAndRunScript(_postScript, OnPostScriptExecuted, true);
        }

        private void SaveInCache(IEnumerable<FileData> files)
        {
            foreach (FileData data in files)
            {
                // Stored under the cache name, which is the same name sent to the CRC calculator
                // on the next run.
                FileCache.SaveFile(CurrentAgent, data.CacheName, data.Content);
            }
        }

        /// <summary>
        /// Runs the CRC script on the controller, then reads back the hash list it leaves there and
        /// compares it in GetFileWithCRCAndCheck.
        /// </summary>
        private void CheckCRC()
        {
            _logger.Debug(string.Format(Melnoro.Strings.Properties.Resources.MD5Template, Melnoro.Strings.Properties.Resources.ChecksumVerificationForSentFiles));

            // создаем команды проверки отправленных файлов 
            // файлы name.CacheName
            IObjectCommand[] commands = FileTransferUtils.ScriptCommands(_crcScript, this.AddressSpace, CurrentAgent, false).Select(f => f.Command).ToArray();

            CommandQueue queue = new CommandQueue(Agent, this.HotReserveType, this.Services, commands, _stopOnFail, 0L);
            RunSubservice(queue, (s, e) =>
            {
                // The state text is set inside the callback, so it appears only once the script
                // queue has finished.
                State = Melnoro.Strings.Properties.Resources.ChecksumVerificationForSentFiles;
                if (!((CommandQueue)s).Succeded)
                {
                    _logger.Debug(string.Format(Melnoro.Strings.Properties.Resources.MD5Template, Melnoro.Strings.Properties.Resources.FailedToCheckFileChecksum));
                    NotifyFail(Melnoro.Strings.Properties.Resources.FailedToSendSettingsToDevice + ". " + Melnoro.Strings.Properties.Resources.FailedToCheckFileChecksum);
                    return;
                }

                // Compares against the full _files list, including files that the optimization
                // left out of this transfer.
                GetFileWithCRCAndCheck(_files, _sended_files_md5);
                return;
            });
        }


        string HumanFriendlyFilePath(string filePath)
        {
            // This strips the configuration directory from the path for messages. For example,
            // "/tmp/MelnoroCfg/net/a.cfg" becomes "/net/a.cfg".
            return filePath.Replace(_config_dir, string.Empty);
        }

        private void GetFileWithCRCAndCheck(IEnumerable<FileData> files, string filePath)
        {
            // Reads the single remote file given by filePath; the handler below looks for the
            // local copy under the settings Cache folder.
            IObjectCommand[] commands = FileTransferUtils.CreateFileReadCommands(new List<string> { filePath }, this.AddressSpace, CurrentAgent).ToArray();
            CommandQueue queue = new CommandQueue(Agent, this.HotReserveType, this.Services, commands, _stopOnFail, 0L);

            RunSubservice(queue, (s, e) =>
            {
                string message = String.Empty;

             

                bool result = (s as ControllerServiceBase).Succeded;

                // The remote path is appended as text, not combined, so with SettingsFolder
                // "C:\kp" and "/tmp/sended_files.md5" the local path is
                // "C:\kp\Cache/tmp/sended_files.md5".
                string destPath = Path.Combine(this.Agent.Physical.SettingsFolder, "Cache");
                destPath += filePath;
                byte[] data = null;
                if (result)
                {
                    // A successful queue is not enough: the local copy must also exist, or the
                    // checksums count as unknown.
                    result = File.Exists(destPath);
                    if (result)
                    {
                        data = File.ReadAllBytes(destPath);
                    }
                }
                //Произошел сбой 
                if (!result)
                {
                    message = Melnoro.Strings.Properties.Resources.CouldNotDetermineChecksumOfFilesBeingSent;
                    _logger.Debug(string.Format(Melnoro.Strings.Properties.Resources.MD5Template, message));
                    NotifyFail(message);
                    State = message;
                }

                if (result)
                {
                    
                    // Карта
                    String[] strings = Encoding.Default.GetString(data).Split('\n');
                    List<FileData> filesMD5 = new List<FileData>();
                    foreach (String line in strings)
                    {
                        String[] record = line.Split(' ');
                        // Lines with fewer than three space-separated fields, such as the empty
                        // final line, are skipped.
                        if (record.Length >= 3)
                        {
                            String hash_string = record[2].Trim(); // Строка с MD5-хэшем = chacheMD5;
                            String item_path = record[1].Trim(); // Строка с именем файла
                            // Only entries with exactly 32 characters are kept; other hash fields
                            // are dropped silently.
                            if (hash_string.Length == 32) /* Проверкаа корректности хеша*/
                            {
                                FileData fd_temp = new FileData(); // Временная заготовка для записи
                                fd_temp.MD5 = hash_string;
                                fd_temp.Name = item_path;
                                filesMD5.Add(fd_temp);
                            }
                        }
                    }


                    foreach (var file in files)
                    {

                        // A local file without a 32-character MD5 is not checked and cannot cause
                        // a failure.
                        if (file.MD5.Length == 32)
                        {
                            // Names are matched exactly, case-sensitively, against the path field
                            // read from the controller.
                            IEnumerable<FileData> fd_coll = filesMD5.Where(f => f.Name == file.Name);
                            if (fd_coll.Count() == 0)
                            {
                                message = string.Format(Melnoro.Strings.Properties.Resources.CouldNotDetermineChecksumForFileTemplate, HumanFriendlyFilePath(file.Name));
                                _logger.Debug(string.Format(Melnoro.Strings.Properties.Resources.MD5Template, message));
                                result = false; // File not found
                            }
                            else
                            {
                                // If the list has duplicate entries for one path, only the first
                                // is compared.
                                FileData fileMD5 = fd_coll.First();

                                // The case is ignored because the local hashes are uppercase hex
                                // and the remote ones may differ in case. For example, "0aff"
                                // matches "0AFF".
                                if (fileMD5.MD5.Equals(file.MD5, StringComparison.OrdinalIgnoreCase))
                                {
                                    _logger.Debug(string.Format(Melnoro.Strings.Properties.Resources.MD5Template, string.Format(Melnoro.Strings.Properties.Resources.ChecksumForFileVerified, HumanFriendlyFilePath(file.Name))));
                                }
                                else
                                {
                                    message = string.Format(Melnoro.Strings.Properties.Resources.ChecksumForFileDidNotMatchChecksumOfSentFile, HumanFriendlyFilePath(file.Name), file.MD5, fileMD5.MD5);
                                    _logger.Debug(string.Format(Melnoro.Strings.Properties.Resources.MD5Template, message));
                                    result = false; // Incorrect MD5 checksum
                                }
                            }
                        }
                    }

                }

                // The local copy is removed in every case, so a later check cannot read an old
                // list through the File.Exists test above.
                if (File.Exists(destPath))
                {
                    File.Delete(destPath);
                }

              

                message = string.Format(Melnoro.Strings.Properties.Resources.MD5Template, result ? Melnoro.Strings.Properties.Resources.SentFilesHavePassedChecksumVerification : Melnoro.Strings.Properties.Resources.SentFilesDidNotPassChecksumVerification);
                _logger.Debug(message);

                
                if (result)
                {
                    //Запускаем постскрипт
                    _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.SendingPostscriptWithResultTemplate, _postScript.Name));
                    // This path uses the logged handler with withResult false, so
                    // ResultPostMessage and ErrorPostMessage are not filled in.
                    SendAndRunScript(_postScript, OnPostScriptExecutedWithCheckLog, false);
                }
                else
                {
                    NotifyFail(message);
                }
                
            });
        }


        //---------------------------------------------------------------------------------------------------------------
        private void OnWriteFilesCompleted(ControllerServiceBase commandQueue, IEnumerable<FileSendData> files)
        {
            // A blank mask gives a null regex, and then ignoreWriteResult is false for every file.
            var regex = string.IsNullOrWhiteSpace(IgnoreOnFailMask) ? null : new Regex(IgnoreOnFailMask);

            // Проверяем, что все необходимые файлы записались успешно
            bool allImportantWrited = true;
            bool allWrited = true;

            // Логгируем все файлы
            foreach (FileSendData file in files)
            {
                // The mask is tested with Match, so it only needs to occur somewhere in the name.
                // For example, "\.log$" ignores a failed "net/a.log".
                bool ignoreWriteResult = regex != null && regex.Match(file.File.Name).Success;
                if (file.Command.Result != CommandResult.Successed)
                {
                    // Any failure clears allWrited, but allImportantWrited stays true when the
                    // failed file matches the mask.
                    allWrited = false;
                    if(!ignoreWriteResult)
                        allImportantWrited = false;
                }

                var writeResultPostMessage = file.Command.Result == CommandResult.Successed ? Melnoro.Strings.Properties.Resources.Successfully 
                                            : ignoreWriteResult ? Melnoro.Strings.Properties.Resources.UnsuccessfullySkip 
                                                                : Melnoro.Strings.Properties.Resources.Unsuccessfully;
                _logger.Info(file.File.Name + " " + writeResultPostMessage);
            }

            
            _allImportantFilesWrited = allImportantWrited;
            _allFilesWrited = allWrited;

            var writedResultPostMessage = commandQueue.Succeded && _allImportantFilesWrited ? Melnoro.Strings.Properties.Resources.Successfully
                                               : Melnoro.Strings.Properties.Resources.Unsuccessfully;
            _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.FilesHaveBeenWrittenTemplate, writedResultPostMessage));

            // Completes with failure when the queue failed and an important file failed, or when a
            // stop was requested. A queue that succeeded with an important file failing continues
            // to the next check.
            if ((!commandQueue.Succeded && !_allImportantFilesWrited) || StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            // Reached only past the failure check above, so files that did fail may still be in
            // the list passed here.
            FileTransferUtils.FinishSendCommands(CommandManager, files, Agent);

            

            // When a file that was not masked failed but the queue itself succeeded, the run
            // completes as successful without a post-script; AllImportantFilesWrited still reports
            // false.
            if (_postScript == null || !_allImportantFilesWrited)
            {
                NotifyComplete(true);
                return;
            }


            // With a CRC script, verification comes first, and the post-script then runs from
            // GetFileWithCRCAndCheck through the logged handler.
            if (this._crcScript != null)
            {
                CheckCRC();
                return;
            }


            // The messages are cleared so that values from an earlier post-script on this instance
            // are not reported again.
            PreparePostResultData();
            _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.SendingPostscriptTemplate, _postScript.Name));
            SendAndRunScript(_postScript, OnPostScriptExecuted, true);
        }


        /// <summary>
        /// Метод, выполняемый после запуска постскрипта с логом
        /// </summary>
        private void OnPostScriptExecutedWithCheckLog(ControllerServiceBase service)
        {
            string result = service.Succeded ? Melnoro.Strings.Properties.Resources.Successfully : Melnoro.Strings.Properties.Resources.Unsuccessfully;
            _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.SendingPostscriptWithResultTemplate, result));

            //Произошел сбой 
            if (!service.Succeded)
            {
                string message = Melnoro.Strings.Properties.Resources.FailedToExecuteScriptAfterSendingFiles;
                NotifyFail(message);
                _logger.Info(message);
                return;
            }


            // After the post-script, the move and copy log on the controller is read to find file
            // operations that failed.
            string filePath = _log_mv_cp;

            IObjectCommand[] commands = FileTransferUtils.CreateFileReadCommands(new List<string> { filePath }, this.AddressSpace, CurrentAgent).ToArray();
            CommandQueue queue = new CommandQueue(Agent, this.HotReserveType, this.Services, commands, _stopOnFail, 0L);

            RunSubservice(queue, (s, e) =>
            {
                string message = string.Empty;
                bool result = (s as ControllerServiceBase).Succeded;

                string destPath = Path.Combine(this.Agent.Physical.SettingsFolder, "Cache");
                // Built the same way as in GetFileWithCRCAndCheck, by appending the remote path to
                // the local Cache folder.
                destPath += filePath;
               
                byte[] data = null;
                if (result)
                {
                    result = File.Exists(destPath);
                    if (result)
                    {
                        data = File.ReadAllBytes(destPath);
                    }
                }

                //Произошел сбой 
                if (!result)
                {
                    message = Melnoro.Strings.Properties.Resources.MoveAndCopyFileCommandsFailed;
                    _logger.Debug(Melnoro.Strings.Properties.Resources.ReadingSentFiles + ": " + message);
                    NotifyFail(message);
                    State = message;
                }
                else
                {
                    String[] strings = Encoding.Default.GetString(data).Split('\n');
                    foreach (String line in strings)
                    {

                        // A plain substring test on each line. For example, any line that contains
                        // "Access is denied" fails the whole apply step, even if the other lines
                        // are clean.
                        if (line.Contains(_error_no_such_file) || line.Contains(_error_access_denied))
                        {
                            message = string.Format(Melnoro.Strings.Properties.Resources.AnErrorOccurredWhileReadingPreviouslySentFilesTemplate, line);
                            _logger.Debug(Melnoro.Strings.Properties.Resources.ReadingSentFiles + ": " + message);
                            result = false;
                        }
                    }
                }

                // The local copy is always deleted, so a later run must fetch a fresh log.
                if (File.Exists(destPath))
                {
                    File.Delete(destPath);
                }

                string success = result ? Melnoro.Strings.Properties.Resources.NoError : Melnoro.Strings.Properties.Resources.WithAnError;

                message = string.Format(Melnoro.Strings.Properties.Resources.ApplyingSettingsSettingsAppliedTemplate, success);
                _logger.Debug(message);

                if (result)
                    NotifyComplete(result);
                else
                {
                    NotifyFail(message);
                }
                
            });
        }

        /// <summary>
        /// Called just before each plain post-script run, so these properties show only that run's
        /// outcome.
        /// </summary>
        private void PreparePostResultData()
        {
            this.ErrorPostMessage = String.Empty;
            this.ResultPostMessage = String.Empty;
        }

        /// <summary>
        /// Метод, выполняемый после запуска постскрипта
        /// </summary>
        private void OnPostScriptExecuted(ControllerServiceBase service)
        {
            string result = service.Succeded ? Melnoro.Strings.Properties.Resources.Successfully : Melnoro.Strings.Properties.Resources.Unsuccessfully;
            _logger.Info(string.Format(Melnoro.Strings.Properties.Resources.SendingPostscriptTemplate, result));

            if (!service.Succeded)
            {
                this.ErrorPostMessage = service.ErrorMessage;
            }
            
            // The results text can be read only from a CommandQueue; SendAndRunScript always
            // passes one, so this branch runs in practice.
            if (service is Melnoro.Model.Services.Commands.CommandQueue)
            {
                this.ResultPostMessage = ((Melnoro.Model.Services.Commands.CommandQueue)service).GetResultsCommands();
            }

            // The outcome follows the script queue; a failed post-script fails the whole writer
            // even though the files were already written.
            NotifyComplete(service.Succeded);
        }


    }

}
