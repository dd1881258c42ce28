/*
 * Backs up, restores and images the file system of a controller reached through an agent. It works
 * by sending shell commands and file transfers in command queues and continuing in their
 * completion callbacks. Every run first uploads and runs a detect program, and its output is later
 * passed to the archive reader and writer. A backup lists the backup directories with ls, parses
 * permissions and paths, downloads each file and writes an archive; a full backup instead reads
 * the whole /dev/hd0 device into one file. A restore first makes an automatic backup, deletes
 * leftover unconfirmed files, checks free space and the partition layout, then uploads each file
 * under a temporary name, sets its mode, renames it and finally searches for files still marked
 * unconfirmed. Paths are remapped between the plain directories and their copies under /mnt/2 when
 * the flash has partitions, and one report builder collects lines across these stages.
 */
namespace Melnoro.Model.Services.Backup
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;

    using ControllerCommands = Melnoro.Model.Services.ControllerCommands;
    using DecodingCommands = Melnoro.Logic.KP.DecodingCommands;
    using Resources = Melnoro.Strings.Properties.Resources;
    using Melnoro.Model.KP;
    using Melnoro.Model.Properties;
    using Melnoro.Model.Services.Commands;
    using Melnoro.Model.Services.CommandLine;
    using Melnoro.IKPBasis.KP;

    using CommonServiceLocator;

    using NLog;

    using Grid;
    using Grid.Commands;

    /// <summary>
    /// Runs as a staged subservice of ControllerServiceBase: each step starts a command or queue
    /// through RunSubservice, RunCommand or RunCommandLine and carries on in the callback, so the
    /// methods form callback chains instead of returning results. Most failure branches call
    /// NotifyFail and end the chain there without calling the next handler.
    /// </summary>
    public class BackupControllersFirmware : ControllerServiceBase
    {
        /// <summary>
        /// Maps each plain backup directory to its location under /mnt/2 on flash with partitions.
        /// It is applied with string.Replace over whole paths or command strings: Key to Value when
        /// listing or writing on the controller, Value to Key when naming files for the archive, so
        /// /mnt/2/home/a becomes /home/a.
        /// </summary>
        private static readonly Dictionary<string, string> DirectoriesForDiskWithPartitions = new Dictionary<string, string>()
                                                                                                  {
                                                                                                      { "/etc", "/mnt/2/etc" }, 
                                                                                                      {
                                                                                                          "/home", "/mnt/2/home"
                                                                                                      }, 
                                                                                                      {
                                                                                                          "/TM", "/mnt/2/TM"
                                                                                                      }, 
                                                                                                      {
                                                                                                          "/InDev", "/mnt/2/InDev"
                                                                                                      }
                                                                                                  };

        /// <summary>
        /// Property key under which a command-line command keeps its command text, read when
        /// logging and building reports.
        /// </summary>
        private const Grid.PropertyType CommandLinePropertyType = Grid.PropertyType.CommandLine;

        /// <summary>
        /// Reset to false and then set by CheckFreeSpaceForFile from the free-space output.
        /// GetUpdatedFileInfo and PrepareFilesWithOutAdditionalSection read it, so in a restore
        /// they must run after the free-space check, as the OnCompletedRestore chain does.
        /// </summary>
        private bool _detectAdditionalSection;

        /// <summary>
        /// Standard output of the detect program run at the start of Run; it is handed to
        /// BackupArchiveReaderWriter both when reading and when creating an archive, so it is
        /// filled before any of those steps.
        /// </summary>
        private string _detectResultOutput;

        /// <summary>
        /// -l gives the permission string, -p appends a slash to directory names and -R recurses;
        /// {0} takes the space-separated directory list.
        /// </summary>
        private const string GetFilenamesWithRulesConmmand =
            @"ls -lpR {0}";

        /// <summary>
        /// Group 1 takes the ten-character type and permission field, such as -rw-r--r--; group 2
        /// takes the text that starts with a slash after a digit and whitespace and runs to the end
        /// of the line, which for a link holds both names around the arrow. Lines that do not
        /// match, such as totals, are skipped.
        /// </summary>
        private const string PatternForLsRowOutput = @"^([-dclpsbD][-rwx]{9}).*\d\s+(\/.*?)$";

        /// <summary>
        /// Files uploaded during a restore carry this suffix until renamed into place; any file
        /// still carrying it afterwards marks the restore as failed, and such leftovers are deleted
        /// before the next restore.
        /// </summary>
        private const string NotConfirmedFilePostfix = "_not_confirmed";

        /// <summary>
        /// -f lets mv overwrite the existing file; both names sit inside single quotes, so they
        /// must pass through EscapeForSingleQuotes.
        /// </summary>
        private const string RenameFileCommandTemplate = @"mv -f '{0}' '{1}'";

        /// <summary>
        /// ln -s takes the link target first and the link name second; -f replaces whatever already
        /// exists at the link name.
        /// </summary>
        private const string CreateSymbloicLinkCommandTemplate = @"ln -f -s '{0}' '{1}'";

        /// <summary>
        /// Files uploaded only after the unconfirmed-file search has been queued, so they are left
        /// out of the first upload batch and sent last.
        /// </summary>
        private string[] _lastFilenamesBackupRestore = new[] { "/etc/shadow" };
        /// <summary>
        /// On flash with partitions these are the only /etc files restored; PrepareFilesDefinitions
        /// drops every other file whose path contains /etc.
        /// </summary>
        private string[] _etcFilesForFlashWithPartitions =
            new string[]
                {
                    "/etc/appinit", "/etc/mp", "/etc/netstart", "/etc/netstartOptions", "/etc/userinit"
                };
        /// <summary>
        /// -p creates missing parents and does not fail when the directory exists, so repeated
        /// restores pass this step.
        /// </summary>
        private const string MkDirScript = @"mkdir -p '{0}'";

        /// <summary>
        /// Long listing filtered to unconfirmed names, used after a restore so its lines can be
        /// parsed by ParseOutput.
        /// </summary>
        private const string FindNotConfirmedFilesTemplate = "ls -lpR {0} | grep _not_confirmed";
        /// <summary>
        /// Names-only listing, used before a restore to collect leftover unconfirmed entries for
        /// deletion.
        /// </summary>
        private const string FindNotConfirmedFilesTemplateWithoutInfo = "ls -pR {0} | grep _not_confirmed";
        /// <summary>
        /// Device read as one file by FullBackup.
        /// </summary>
        private const string Hd0Path = "/dev/hd0";
        /// <summary>
        /// The flash counts as partitioned when the existence check for this file reports it
        /// present.
        /// </summary>
        private const string PartitionsIndicatorFileName = "/bin/safe";
        /// <summary>
        /// Text the check output must contain, the word on its own line between CRLF pairs, for the
        /// flash to count as partitioned.
        /// </summary>
        private const string ResultPartIndicatorScript = "\r\nexist\r\n";

        /// <summary>
        /// Upload location of the detect program on the controller.
        /// </summary>
        private const string DetectPathOncontroller = "/tmp/detect";

        /// <summary>
        /// Checked by NeedAddToBackup with plain substring matching, so .log excludes any path
        /// containing it anywhere and /TM/TM also excludes /TM/TMx.
        /// </summary>
        private readonly string[] _excludedFiles = new[]
                                                       {
                                                           "/TM/base", "/TM/JRN", "/TM/TM", "/TM/i104",
                                                           "/TM/logs", "/TM/fd_log",
                                                           "/InDev/logs", "/InDev/tmp",
                                                           ".log", ".log$", ".txt", ".txu", ".tbl", ".bak", ".bk"
                                                       };

        /// <summary>
        /// Space-separated roots; ClearControllerAfterPrevRestore splits it, the other methods
        /// rewrite it with string.Replace for flash with partitions.
        /// </summary>
        private const string BackupDirectories = @"/etc /home /.boot /TM /InDev";

        /// <summary>
        /// Error text whose lines are dropped from the list of leftover files.
        /// </summary>
        private const string NotADirectory = "Not a directory";

        private const string BackupFileNameTemplate = "{0}_{1}.zip";

        /// <summary>
        /// Minute resolution: two default backups of one agent within the same minute get the same
        /// name.
        /// </summary>
        private const string BackupDateTimeFileFormat = "yyyy_MM_dd-HH_mm";

        /// <summary>
        /// Chosen at construction and read once in Run to pick backup, restore or full backup.
        /// </summary>
        private BackupOperation _backupOperation;

        /// <summary>
        /// Archive written by Backup and FullBackup, or the archive read back by a restore.
        /// </summary>
        private string _backupFileName;

        private readonly Logger _logger;

        /// <summary>
        /// Shared by all stages; OnReadFilesComplete clears it after taking the backup report, so a
        /// restore report starts with the lines added after the automatic backup.
        /// </summary>
        private readonly ReportBuilder _reportBuilder;

        /// <summary>
        /// The stage count given to the base depends on the operation: 4 for Backup, 8 for Restore
        /// and also for FullBackup.
        /// </summary>
        public BackupControllersFirmware(
            AgentController controllerAgent, string backupFileName, IServiceLocator services, BackupOperation backupOperation, KP_HotReserveType hotReserveType)
            : base(
                controllerAgent,
                services,
                backupOperation == BackupOperation.Backup ? 4 : 8,
                hotReserveType,
                ProgressType.SubService)
        {
            this._logger = LogManager.GetCurrentClassLogger();

            this._backupOperation = backupOperation;
            this._backupFileName = backupFileName;
            this._reportBuilder = new ReportBuilder();
            this._detectResultOutput = string.Empty;
        }

        /// <summary>
        /// Combines the agent name and local DateTime.Now in yyyy_MM_dd-HH_mm form with a .zip
        /// ending, giving a name like KP1_&lt;date&gt;-&lt;time&gt;.zip for an agent named KP1.
        /// </summary>
        public static string GetDefaultBackupName(AgentController agent)
        {
            return string.Format(BackupFileNameTemplate, agent.Name, DateTime.Now.ToString(BackupDateTimeFileFormat));
        }

        public override void Run()
        {
            // Every operation waits for the detect program to finish, because its output is needed
            // by the archive reader and writer.
            this.SendDetectAndDetectControllerType(
                (s, e) =>
                {
                    this.NextStage();

                    switch (this._backupOperation)
                    {
                        case BackupOperation.Backup:
                            this.Backup(
                                this._backupFileName,
                                (bfd, isSuccessComplete, report) =>
                                {
                                    // For a plain backup the backup report becomes the service
                                    // report before completion is signalled.
                                    this.Report = report;
                                    this.NotifyComplete(isSuccessComplete);
                                });
                            break;
                        case BackupOperation.Restore:
                            // The automatic backup goes beside the archive being restored, named
                            // AutoBackup_ plus the default name, so the controller's current state
                            // is saved before anything is overwritten.
                            var autoBackupFileName = Path.Combine(Path.GetDirectoryName(this._backupFileName), 
                                "AutoBackup_" + GetDefaultBackupName(this.Agent));
                            this.Backup(
                                autoBackupFileName,
                                (bfd, isSuccessCompleteBackupPart, report) =>
                                {
                                    // The restore itself only starts from OnCompletedRestore, and
                                    // only when this automatic backup succeeded.
                                    this.OnCompletedRestore(autoBackupFileName, bfd, isSuccessCompleteBackupPart, report);
                                });
                            break;
                        case BackupOperation.FullBackup:
                        {
                            // A full backup skips the file listing and reads the raw device
                            // instead.
                            this.FullBackup(this._backupFileName);
                        }
                            break;
                        default:
                            throw new ArgumentException("Неизвестный тип _backupOperation");
                    }
                });
        }

        /// <summary>
        /// Set when Backup or Restore finishes, and on some restore failures, from the accumulated
        /// report lines; FullBackup does not set it.
        /// </summary>
        public string Report { get; private set; }

        /// <summary>
        /// Uses the shell idiom of closing the quote, adding an escaped quote and reopening, so a'b
        /// becomes a'\''b and stays one argument inside '...'. Null is returned unchanged.
        /// </summary>
        private static string EscapeForSingleQuotes(string value)
        {
            return value == null ? value : value.Replace("'", "'\\''");
        }

        /// <summary>
        /// Reads the detect program from a path relative to the executing assembly, uploads it to
        /// /tmp/detect, runs a command line on it and keeps its standard output before calling the
        /// handler.
        /// </summary>
        private void SendDetectAndDetectControllerType(Action<object, EventArgs> onCompleteHandler)
        {

            byte[] fileContent;
            try
            {
                fileContent = File.ReadAllBytes(
                                Path.Combine(
                                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
                                    Settings.Default.DetectServiceFilePath));
            }
            catch (Exception ex)
            {
                // When the file cannot be read, the service fails and the handler is never
                // invoked, so no operation starts.
                this.NotifyFail(ex.Message);
                this._logger.Error(ex);
                return;
            }

            List<IObjectCommand> detectCommands = new List<IObjectCommand>();
            detectCommands.Add(
                CommandFactory.CreateSendFileCommand(this.AddressSpace, this.Agent.Object, DetectPathOncontroller, fileContent));
            detectCommands.Add(
                CommandFactory.CreateCommandLineCommand(
                    this.AddressSpace, this.Agent.Object, true, false, "chmod 0777 /tmp/detect", DetectPathOncontroller));

            var commandGroup = new CommandQueue(this.Agent, this.HotReserveType, this.Services, detectCommands.ToArray());
            this.RunSubservice(commandGroup, (s, e) =>
            {
                // The command-line command is the last in the queue, so its standard output is the
                // detect result; an absent value yields an empty string.
                this._detectResultOutput =
                    detectCommands.Last().ResultData.Get(Grid.PropertyType.CMD_STR_STDOUT, string.Empty);

                onCompleteHandler.Invoke(s, e);
            }, false);
        }

        /// <summary>
        /// Continues a restore after the automatic backup: lists leftover unconfirmed files,
        /// deletes them, checks free space for the archive, then restores. The report passed in is
        /// the backup part and is prefixed to the restore report.
        /// </summary>
        private void OnCompletedRestore(
            string autoBackupFileName, BackupFilesDefinitions bfd, bool isSuccessCompleteBackupPart, string report)
        {
            if (isSuccessCompleteBackupPart)
            {

                this._reportBuilder.AddReportLine(
                    "Автоматически создана резервная копия текущей версии контроллера '" + autoBackupFileName + "'");
                // Leftovers from an earlier interrupted restore would otherwise be reported as
                // unconfirmed by the final check, so they are removed first.
                this.ClearControllerAfterPrevRestore(
                    (isConnected, listFileNames) =>
                    {

                        this.DeleteFiles(
                            listFileNames, 
                            isConnectedToDel =>
                            {
                                // The free-space check also sets _detectAdditionalSection, which
                                // the later restore steps depend on.
                                this.CheckFreeSpaceForFile(this._backupFileName, (isSuccessCheckFreeSpace, infoFreeSpace) =>
                                {
                                    if (isSuccessCheckFreeSpace)
                                    {
                                        this.RestoreFromBackup(this._backupFileName,
                                                               (isSuccessComplete, r) =>
                                                               {
                                                                   // The final report is the automatic-backup report
                                                                   // followed by the restore report.
                                                                   this.Report = report + r;
                                                                   this.NotifyComplete(isSuccessComplete);
                                                               });
                                    }
                                    else
                                    {
                                        var msg = Resources.RestoreFirmwareBackup + "... " + Resources.StateFail;
                                        this.NotifyFail(msg);
                                        // On insufficient space the report ends with the
                                        // free-space check's lines, which explain the shortfall.
                                        this.Report = report + infoFreeSpace;
                                        this._logger.Error(msg + ". Недостаточно свободного места на устройстве." + "Отчет:" + this.Report);
                                    }
                                });
                            });
                    });
            }
            else
            {
                var msg = Resources.RestoreFirmwareBackup + "... " + Resources.StateFail;
                this.NotifyFail(msg);
                this.Report = report;
                this._logger.Error(msg + ". Стадия получения резервной копии перед " +
                                   "восстановлением завершилась с ошибкой." + "Отчет:" + report);
            }
        }

        /// <summary>
        /// Runs one names-only unconfirmed-file listing per backup root and passes the handler the
        /// connection success flag and the cleaned output lines.
        /// </summary>
        private void ClearControllerAfterPrevRestore(Action<bool, IEnumerable<string>> onCompleteHandler = null)
        {
            bool isConnected = true;
            List<IObjectCommand> commandsRestoreBackup = new List<IObjectCommand>();

            string[] directories = BackupDirectories.Split(new[] { ' ' });
            foreach (var directory in directories)
            {
                // Each root is normalised to a leading and trailing slash, so /.boot gives ls -pR
                // /.boot/ | grep _not_confirmed.
                string command = string.Format(FindNotConfirmedFilesTemplateWithoutInfo, "/" + directory.Trim('/') + "/");
                commandsRestoreBackup.Add(
                    CommandFactory.CreateCommandLineCommand(this.AddressSpace, this.Agent.Object, true, false, command));
            }

            var queue = new CommandQueue(this.Agent, this.HotReserveType, this.Services, commandsRestoreBackup.ToArray(), false);
            this.RunSubservice(queue, (s, e) =>
            {
                // Success of the whole queue, not of individual commands, is what the handler
                // receives as the connection flag.
                isConnected = (s as ControllerServiceBase).Succeded;

                //Отчет по командам
                var res = new List<string>();
                foreach (var command in commandsRestoreBackup)
                {
                    var data = command.ResultData;
                    if (data != null)
                    {
                        var files = data.Get(Grid.PropertyType.CMD_STR_STDOUT, string.Empty).Split(new[] { '\n' });

                        bool first = true;
                        foreach (var f in files)
                        {
                            // The first output line of each command is always skipped.
                            if (first)
                            {
                                first = false;
                                continue;
                            }

                            // Strips carriage returns and whitespace, then # and BEL characters
                            // from both ends.
                            var line = f.Trim('\r').Trim().Trim('#').Trim('\x07');
                            // Blank lines and ls errors about non-directories are dropped, so only
                            // candidate names reach DeleteFiles.
                            if (!string.IsNullOrWhiteSpace(line) && !line.Contains(NotADirectory))
                            {
                                res.Add(line);
                            }
                        }
                    }
                }
                if (onCompleteHandler != null)
                {
                    onCompleteHandler.Invoke(isConnected, res);
                }
            }, false);
        }

        /// <summary>
        /// Builds one remove command per name and runs them in one queue; an empty list still runs
        /// the queue and calls the handler with its success flag.
        /// </summary>
        private void DeleteFiles(IEnumerable<string> fileNameList, Action<bool> onCompleteHandler = null)
        {
            bool isConnected = true;
            List<IObjectCommand> commandsRestoreBackup = new List<IObjectCommand>();
            
            foreach (var f in fileNameList)
            {
                var c = ControllerCommands.RemoveFile(f, false, true);
                commandsRestoreBackup.Add(
                    CommandFactory.CreateCommandLineCommand(this.AddressSpace, this.Agent.Object, false, false, c));
            }
            var queue = new CommandQueue(this.Agent, this.HotReserveType, this.Services, commandsRestoreBackup.ToArray(), false);
            this.RunSubservice(queue, (s, e) =>
            {
                isConnected = (s as ControllerServiceBase).Succeded;
                if (onCompleteHandler != null)
                {
                    onCompleteHandler.Invoke(isConnected);
                }
            }, false);
        }

        /// <summary>
        /// Reads the archive, filters and remaps its entries, then builds one queue: mkdir for each
        /// directory, uploads of all files except the last set, symbolic links, the
        /// unconfirmed-file search, and finally the last-set uploads. Success is decided from the
        /// search result.
        /// </summary>
        private void Restore(bool isFlashWithPartitions, 
            string backupFileName, Action<bool, string> onCompleteHandler)
        {
            BackupFilesDefinitions filesDefinitions;
            ICollection<string> directoriesToRecord;
            try
            {
                using (var source = File.OpenRead(backupFileName))
                {
                    filesDefinitions = BackupArchiveReaderWriter.ReadBackupArchive(
                        source, backupFileName, this._detectResultOutput, out directoriesToRecord);
                }
            }
            catch (Exception ex)
            {
                // An unreadable archive fails the service here without calling the handler.
                var msg = Resources.ReadingFileArchive + " Path=" + backupFileName + " ... " + Resources.StateFail;
                this.NotifyFail(msg);
                this._logger.Error(ex, msg);
                this._reportBuilder.AddReportLine(msg);
                return;
            }

            // Remaps paths and filters links by whether the flash has the extra section found by
            // the free-space check.
            filesDefinitions = this.PrepareFilesWithOutAdditionalSection(filesDefinitions);

            if (isFlashWithPartitions)
            {
                // Partitioned flash also restricts /etc content to the listed files and drops /etc
                // links.
                filesDefinitions = this.PrepareFilesDefinitions(filesDefinitions);
            }

            // An archive with no files left after filtering is treated as a read failure.
            if (filesDefinitions.BackupFilesInfos.Length == 0)
            {
                this.NotifyFail(Resources.ReadingFileArchive + " Path=" + backupFileName + " ... " + Resources.StateFail);
                this._logger.Error(Resources.ReadingFileArchive + " Path=" + backupFileName + " ... " + Resources.StateFail);
                return;
            }

            var readingFeArchiveSuccessfully = Resources.ReadingFileArchive + " Path=" + backupFileName + " ... " + Resources.StateSuccess;
            this._logger.Info(readingFeArchiveSuccessfully);
            this._reportBuilder.AddReportLine(readingFeArchiveSuccessfully);

            // Advances the progress stage once the archive is loaded, before the long upload queue
            // starts.
            this.NextStage();

            List<IObjectCommand> commandsRestoreBackup = new List<IObjectCommand>();

            // Создание директорий
            foreach (var dir in directoriesToRecord.Select(d => string.Format(MkDirScript, EscapeForSingleQuotes(d))).ToArray())
            {
                // The whole formatted mkdir command is remapped, so mkdir -p '/etc/x' becomes
                // mkdir -p '/mnt/2/etc/x' on partitioned flash.
                string correctDir = dir;
                if (isFlashWithPartitions)
                {
                    foreach (var kv in DirectoriesForDiskWithPartitions)
                    {
                        correctDir = correctDir.Replace(kv.Key, kv.Value);
                    }
                }
                commandsRestoreBackup.Add(
                    CommandFactory.CreateCommandLineCommand(this.AddressSpace, this.Agent.Object, false, false, correctDir));
            }

            // Отправки файлов
            var backupFileInfos = filesDefinitions.BackupFilesInfos.Where(
                f => !_lastFilenamesBackupRestore.Any(fn => fn == f.Filename));
            // Both selections are lazy and are enumerated only inside
            // UpdateRestoreCommandForFileInfos, after that method may already have rewritten
            // Filename on the shared info objects.
            var backupFileInfosLast = filesDefinitions.BackupFilesInfos.Where(
                f => _lastFilenamesBackupRestore.Any(fn => fn == f.Filename));

            // Commands are appended to the list in order, and the queue runs them in that order.
            this.UpdateRestoreCommandForFileInfos(isFlashWithPartitions, backupFileInfos, ref commandsRestoreBackup);

            // Создание ссылок
            foreach (var l in filesDefinitions.BackupLinksInfos)
            {
                // The link target comes first in the ln -s command and the link name second.
                var command = string.Format(
                    CreateSymbloicLinkCommandTemplate,
                    EscapeForSingleQuotes(l.TargetFileName),
                    EscapeForSingleQuotes(l.SourceFileName));
                commandsRestoreBackup.Add(
                    CommandFactory.CreateCommandLineCommand(this.AddressSpace, this.Agent.Object, false, false, command));
            }

            // Поиск не обработанных файлов
            string directoriesToSearch = BackupDirectories;
            // The search roots are remapped the same way as the uploads, so the search looks where
            // the files were written.
            if (isFlashWithPartitions)
            {
                foreach (var kv in DirectoriesForDiskWithPartitions)
                {
                    directoriesToSearch = directoriesToSearch.Replace(kv.Key, kv.Value);
                }
            }
            string findFilesCommand = string.Format(FindNotConfirmedFilesTemplate, directoriesToSearch);
            var findNotConfirmedFilesCmd = CommandFactory.CreateCommandLineCommand(this.AddressSpace, this.Agent.Object, true, false, findFilesCommand);
            // Queued before the last-set files, so those uploads happen after the search and do
            // not appear in its result.
            commandsRestoreBackup.Add(findNotConfirmedFilesCmd);
            this.UpdateRestoreCommandForFileInfos(isFlashWithPartitions, backupFileInfosLast, ref commandsRestoreBackup);

            // Logs each command text or upload destination before the queue runs.
            if (this._logger.IsInfoEnabled)
            {
                foreach (var command in commandsRestoreBackup)
                {
                    if (command.Type == CommandType.ExecuteCommandLine)
                    {
                        var s = command.CommandData.Get(CommandLinePropertyType, string.Empty);
                        this._logger.Info(s);
                    }
                    else if (command.Type == CommandType.SendFile)
                    {
                        var s = command.CommandData.Get(Grid.PropertyType.FileName, string.Empty);
                        this._logger.Info(s);
                    }
                }
            }
            var commandGroup = new CommandQueue(this.Agent, this.HotReserveType, this.Services, commandsRestoreBackup.ToArray(), false);
            this.RunSubservice(commandGroup, (s, e) =>
            {
                // The command report lists every command with its final state, whatever the
                // outcome.
                this._reportBuilder.AddReportLine(this.GenerateReportOfCommands(commandsRestoreBackup));
                this.NextStage();
                bool isSuccess = true;
                try
                {
                    foreach (var c in commandsRestoreBackup)
                    {
                        // Each failed command with result data has its stdout logged, reported and
                        // sent to NotifyFail.
                        if (c.Result != CommandResult.Successed && c.ResultData != null)
                        {
                            var eMsg = c.ResultData.Get(Grid.PropertyType.CMD_STR_STDOUT, string.Empty);
                            this._logger.Error(eMsg);
                            this._reportBuilder.AddReportLine(eMsg);
                            this.NotifyFail(eMsg);
                        }
                    }

                    var result = findNotConfirmedFilesCmd.ResultData.Get(Grid.PropertyType.CMD_STR_STDOUT, string.Empty);

                    // The search output is parsed with the same parser as a backup listing, so
                    // only lines matching the ls pattern and not excluded by NeedAddToBackup count
                    // as unconfirmed files.
                    var filesDef = this.ParseOutput(result);
                    // Success needs both a successful search command and no parsed unconfirmed
                    // files.
                    if (findNotConfirmedFilesCmd.Result == CommandResult.Successed &&
                        (filesDef.BackupFilesInfos == null || filesDef.BackupFilesInfos.Length == 0))
                    {
                        readingFeArchiveSuccessfully = Resources.RestoreFirmwareBackup + " " + Resources.StateSuccess;
                        this._logger.Info(readingFeArchiveSuccessfully + " " + this.FullAgentName);
                        this._reportBuilder.AddReportLine(readingFeArchiveSuccessfully);
                    }
                    else
                    {
                        // The list of unconfirmed names is added to the log and report so the
                        // failed files can be identified.
                        isSuccess = false;
                        string msg = Resources.RestoreFirmwareBackup + "... " + Resources.StateFail + ". ";
                        this._logger.Error(msg);
                        this._reportBuilder.AddReportLine(msg);
                        this.NotifyFail(msg);
                        string filesInfo = string.Empty;
                        if (filesDef.BackupFilesInfos != null)
                        {
                            filesInfo =string.Join(", ", filesDef.BackupFilesInfos.Select(bfi => "\'" + bfi.Filename + "\'"));
                        }
                        var resultMsg = "Обнаружены не подтвержденные файлы после восстановления бэкапа." + filesInfo;
                        this._logger.Error (msg +resultMsg);
                        this._reportBuilder.AddReportLine(resultMsg);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while reading results, such as missing result data, turns into
                    // a failed restore rather than escaping the callback.
                    var errorMsg = "Сбой при обработке результата поиска не подтвержденных файлов на контроллере " + this.Agent.Name;
                    
                    this._logger.Error(ex, errorMsg);
                    this._reportBuilder.AddReportLine(errorMsg);
                    isSuccess = false;
                }

                var report = this._reportBuilder.GetReport();

                onCompleteHandler.Invoke(isSuccess, report);
            }, false);

        }

        /// <summary>
        /// Appends three commands per file: upload under a temporary name, chmod with the archived
        /// mode, and mv onto the final name. A file whose rename never runs keeps the unconfirmed
        /// suffix for the final search to find. A null list reference is replaced by a new list; a
        /// null file list adds nothing.
        /// </summary>
        private void UpdateRestoreCommandForFileInfos(bool isFlashWithPartitions, IEnumerable<BackupFileInfo> backupFileInfos, ref List<IObjectCommand> commandsRestoreBackup)
        {
            if (commandsRestoreBackup == null)
            {
                commandsRestoreBackup = new List<IObjectCommand>();
            }
            if (backupFileInfos == null)
            {
                return;
            }
            foreach (var f in backupFileInfos)
            {
                // Only the exact path /.boot is skipped; files beneath it are still uploaded.
                if (f.Filename == "/.boot")
                {
                    continue;
                }

                if (isFlashWithPartitions)
                {
                    foreach (var kv in DirectoriesForDiskWithPartitions)
                    {
                        // Filename is overwritten on the info object itself, so the remapped name
                        // persists in the archive definitions after this call.
                        f.Filename = f.Filename.Replace(kv.Key, kv.Value);
                    }
                }

                // For /etc/mp the upload goes to /etc/mp_not_confirmed and is renamed to /etc/mp.
                string tempFilename = f.Filename + NotConfirmedFilePostfix;

                commandsRestoreBackup.Add(
                    CommandFactory.CreateSendFileCommand(this.AddressSpace, this.Agent.Object, tempFilename, f.FileContent));

                // Установка прав для файла
                string chmodCommand = ControllerCommands.ChmodFile(tempFilename, f.Mode);
                commandsRestoreBackup.Add(
                    CommandFactory.CreateCommandLineCommand(this.AddressSpace, this.Agent.Object, true, false, chmodCommand));

                // Переименование временного файла
                var renameCmd = CommandFactory.CreateCommandLineCommand(
                    this.AddressSpace, 
                    this.Agent.Object, 
                    true, 
                    false, 
                    string.Format(RenameFileCommandTemplate, EscapeForSingleQuotes(tempFilename), EscapeForSingleQuotes(f.Filename)));
                commandsRestoreBackup.Add(renameCmd);
            }
        }

        /// <summary>
        /// Without the extra section, a path under /mnt/2/... is mapped back to its plain
        /// directory. With it, a plain path is mapped onto /mnt/2. The pattern from the first
        /// matching dictionary entry is used for the replacement. This is the pattern the loop
        /// variables hold after the loop ends.
        /// </summary>
        private BackupFileInfo GetUpdatedFileInfo(BackupFileInfo fileInfo)
        {
            bool filePathContains = false;
            string pattern = string.Empty;
            string replacement = string.Empty;
            // Each entry is tested in turn until a path prefix matches, for example /mnt/2/etc
            // when the section is absent.
            foreach (var kv in DirectoriesForDiskWithPartitions)
            {
                pattern = this._detectAdditionalSection ? kv.Key : kv.Value;
                replacement = this._detectAdditionalSection ? kv.Value : kv.Key;
                if (fileInfo.Filename.StartsWith(pattern))
                {
                    filePathContains = true;
                    break;
                }
            }
            if (!filePathContains)
            {
                return fileInfo;
            }
            
            // The path is rewritten only at its start: /mnt/2/etc/mp without the section becomes
            // /etc/mp.
            return new BackupFileInfo(Regex.Replace(fileInfo.Filename, "^" + pattern, replacement), fileInfo.Mode, fileInfo.FileContent);
            
        }

        /// <summary>
        /// Returns new definitions with every file path remapped and, unless the extra section was
        /// detected, every link whose source path contains /etc removed.
        /// </summary>
        private BackupFilesDefinitions PrepareFilesWithOutAdditionalSection(BackupFilesDefinitions filesDefinitions)
        {
            var updatedBackupFilesInfos = filesDefinitions.BackupFilesInfos.Select(bfi => this.GetUpdatedFileInfo(bfi)).ToArray();
            var updatedBackupLinksInfos = filesDefinitions.BackupLinksInfos.Where(bli => this._detectAdditionalSection || !bli.SourceFileName.Contains("/etc")).ToArray();
            return new BackupFilesDefinitions
                       {
                           BackupFilesInfos = updatedBackupFilesInfos, BackupLinksInfos = updatedBackupLinksInfos
                       };
        }

        /// <summary>
        /// Files whose path contains /etc are kept only when their full path equals one of the
        /// listed names; all other files pass. Links whose source contains /etc are dropped.
        /// </summary>
        private BackupFilesDefinitions PrepareFilesDefinitions(BackupFilesDefinitions filesDefinitions)
        {
            var updatedBackupFilesInfos = filesDefinitions.BackupFilesInfos.Where(
                bfi => bfi.Filename.Contains("/etc") ? this._etcFilesForFlashWithPartitions.Contains(bfi.Filename) : true).ToArray();
            var updatedBackupLinksInfos = filesDefinitions.BackupLinksInfos.Where(bli => !bli.SourceFileName.Contains("/etc")).ToArray();
            return new BackupFilesDefinitions
                       {
                           BackupFilesInfos = updatedBackupFilesInfos,
                           BackupLinksInfos = updatedBackupLinksInfos
                       };
        }

        /// <summary>
        /// Compares the archive's size with the free space reported by the controller and calls the
        /// handler with the verdict and the report so far. A missing archive fails without calling
        /// the handler.
        /// </summary>
        private void CheckFreeSpaceForFile(string backupFileName, Action<bool, string> onCompleteHandler)
        {
            this.State = Resources.FirmwareCheckingFreeSpace;

            this._detectAdditionalSection = false;
            if (!File.Exists(backupFileName))
            {
                FileNotFoundException ex = new FileNotFoundException(backupFileName);
                var msg =
                    "Сбой при определении свободного места на устройстве  " + this.FullAgentName
                    + ", для файла " + backupFileName + ". Файл отсутствует.";
                this.NotifyFail(msg);
                this._logger.Error(ex, msg);
                this._reportBuilder.AddReportLine(msg);
                return;
            }
            // Integer division rounds down, so a 2047-byte archive counts as 1 KB.
            var fileSize_KB = new FileInfo(backupFileName).Length / 1024;
            var findFreeSpace = ControllerCommands.CheckFreeSpaceCommand();
            ControllerCommandLineService checkingFreeSpace = new ControllerCommandLineService(
                this.Agent,
                new[] { findFreeSpace },
                this.Services,
                this.HotReserveType);
            this.RunSubservice(
                checkingFreeSpace,
                (s, e) =>
                    {
                        this.State = Resources.FirmwareCheckingFreeSpace;
                        var checkingFreeSpaceResult = ((ControllerCommandLineService)s).Results.FirstOrDefault();
                        bool result = false;
                        // Only the first result is used; a null or unsuccessful result is reported
                        // as a free-space failure.
                        if (checkingFreeSpaceResult?.Success == true)
                        {
                            var lines = checkingFreeSpaceResult.ResultCommand.Split(new[] { '\n' }).Select(
                                    l => l.TrimEnd(new[] { '\r' }));
                            // When no output line ends with a slash, the result stays false and
                            // the handler is still called.
                            if (!string.IsNullOrWhiteSpace(lines.FirstOrDefault(l => l.EndsWith("/"))))
                            {
                                bool detectAdditionalSection;
                                // A return of -1 means the free space could not be found; the out
                                // flag records whether the extra section was seen.
                                var freeSpaceKB = DecodingCommands.FindFreeSpaceKBInCommandResults(lines, out detectAdditionalSection);
                                this._detectAdditionalSection = detectAdditionalSection;
                                if (freeSpaceKB != -1)
                                {
                                    // For a 5 000 000-byte archive, size is 4882 KB, so 4000 KB
                                    // free fails with a message naming both numbers.
                                    if (freeSpaceKB >= fileSize_KB)
                                    {
                                        result = true;
                                    }
                                    else
                                    {
                                        var msg = $"{(global::Common.Strings.Properties.Resources.Error)}: {string.Format(Resources.FirmwareCheckingFreeSpaceNeedMore, fileSize_KB, freeSpaceKB)}";
                                        this.NotifyFail(msg);
                                        this._logger.Info(msg);
                                        this._reportBuilder.AddReportLine(msg);
                                    }
                                }
                                else
                                {
                                    var msg = Resources.FirmwareCheckingFreeSpaceFailure + " на устройстве  " + this.FullAgentName;
                                    this.NotifyFail(msg);
                                    this._logger.Info(msg);
                                    this._reportBuilder.AddReportLine(msg);
                                }
                            }
                        }
                        else
                        {
                            var msg = Resources.FirmwareCheckingFreeSpaceFailure + " на устройстве  " + this.FullAgentName;
                            this.NotifyFail(msg);
                            this._logger.Info(msg);
                            this._reportBuilder.AddReportLine(msg);
                        }

                        // The handler receives the full report text in every branch that reaches
                        // here.
                        var report = this._reportBuilder.GetReport();
                        if (onCompleteHandler != null)
                        {
                            onCompleteHandler.Invoke(result, report);
                        }
                    },
                false);
        }

        /// <summary>
        /// Checks the partition indicator and starts Restore with the result; if the check itself
        /// fails, the service fails and the handler is not called.
        /// </summary>
        private void RestoreFromBackup(string backupFileName, Action<bool, string> onCompleteHandler)
        {
            // Определение типа флеш-диска (с партициями или без).
            ControllerCommandLineService checkingPartitionsCmd = new ControllerCommandLineService(
                this.Agent,
                new[] { ControllerCommands.CheckFileExistCommand(PartitionsIndicatorFileName) },
                this.Services,
                this.HotReserveType);
            this.RunSubservice(
                checkingPartitionsCmd,
                (s, e) =>
                    {
                        var checkResult = ((ControllerCommandLineService)s).Results.FirstOrDefault();

                        if (checkResult?.Success == true)
                        {
                            this.Restore(checkResult.ResultCommand.Contains(ResultPartIndicatorScript), backupFileName, onCompleteHandler);
                        }
                        else
                        {
                            var msg = "Сбой при определении типа флеш-диска  " + this.FullAgentName;
                            this.NotifyFail(msg);
                            this._logger.Error(msg);
                        }
                    }, 
                false);
        }

        /// <summary>
        /// Same partition check as RestoreFromBackup, but reports the result to a handler.
        /// </summary>
        private void CheckDiskPartitions(Action<bool> isDiskWithPartitionsHandler)
        {
            // Определение типа флеш-диска (с партициями или без).
            ControllerCommandLineService checkingPartitionsCmd = new ControllerCommandLineService(
                this.Agent, 
                new[] { ControllerCommands.CheckFileExistCommand(PartitionsIndicatorFileName) }, 
                this.Services, 
                this.HotReserveType);
            this.RunSubservice(
                checkingPartitionsCmd,
                (s, e) =>
                {
                    var checkResult = ((ControllerCommandLineService)s).Results.FirstOrDefault();
                    if (checkResult?.Success == true)
                    {
                        isDiskWithPartitionsHandler.Invoke(checkResult.ResultCommand.Contains(ResultPartIndicatorScript));
                    }
                    else
                    {
                        var msg = "Сбой при определении типа флеш-диска  " + this.FullAgentName;
                        this.NotifyFail(msg);
                        this._logger.Error(msg);
                    }
                }, 
                false);
        }
        
        /// <summary>
        /// One line per command-line or upload command, holding its command text or destination
        /// name and trimmed state; other command types are left out.
        /// </summary>
        private string GenerateReportOfCommands(IEnumerable<IObjectCommand> commands)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var command in commands)
                {
                    if (command.Type == CommandType.ExecuteCommandLine)
                    {
                        var s = command.CommandData.Get(CommandLinePropertyType, string.Empty);
                        sb.AppendLine(s + " " + command.State.Trim());
                    }
                    else if (command.Type == CommandType.SendFile)
                    {
                        var s = command.CommandData.Get(Grid.PropertyType.FileName, string.Empty);
                        sb.AppendLine(s + " " + command.State.Trim());
                    }
                }


            return sb.ToString();
        }

        /// <summary>
        /// Reads /dev/hd0 with one receive command and writes the received bytes to the backup
        /// file; on success with no data an empty file is written.
        /// </summary>
        private void FullBackup(string backupFileName)
        {
            this._logger.Info("FullBackup " + this.FullAgentName);

            var cmd = CommandFactory.CreateRecieveFileCommand(this.AddressSpace, this.Agent.Object, Hd0Path);

            this.RunCommand(
                cmd,
                this.HotReserveType,
                (s, e) =>
                    {
                        var success = e.Command.Result == CommandResult.Successed;
                        if (success)
                        {
                            var resultData = e.Command.ResultData.Get(Grid.PropertyType.C_PropType_Configuration_Data, new byte[0]);

                            File.WriteAllBytes(backupFileName, resultData);
                        }

                        this.NotifyComplete(success);
                    }, 
                false);
        }

        /// <summary>
        /// Lists the backup directories on the controller, parses the listing and hands the
        /// definitions to ReadFiles, which writes the archive and calls the handler.
        /// </summary>
        private void Backup(string backupFileName, Action<BackupFilesDefinitions, bool, string> onCompleteHandler)
        {
            var msg = Resources.RetrievingBackupFileList + " " + this.FullAgentName;
            this._logger.Info(msg);
            this._reportBuilder.AddReportLine(msg);
            this.State = Resources.RetrievingBackupFileList;

            this.CheckDiskPartitions(
                isFlashDiskWithPartitions =>
                    {
                        string preparedBackupDirectories = BackupDirectories;
                        if (isFlashDiskWithPartitions)
                        {
                            foreach (var kv in DirectoriesForDiskWithPartitions)
                            {
                                // On partitioned flash the list becomes /mnt/2/etc /mnt/2/home
                                // /.boot /mnt/2/TM /mnt/2/InDev, and the appended /etc adds the
                                // root /etc as well.
                                preparedBackupDirectories = preparedBackupDirectories.Replace(kv.Key, kv.Value);
                            }

                            preparedBackupDirectories += " " + "/etc";
                        }

                        // Получаем список файлов контроллера.
                        this.RunCommandLine(
                            string.Format(GetFilenamesWithRulesConmmand, preparedBackupDirectories), 
                            this.HotReserveType,
                            (s, e) =>
                        {
                            var result = e.Command.ResultData.Get(Grid.PropertyType.CMD_STR_STDOUT, string.Empty);
                            // An empty listing counts as failure even when the command succeeded.
                            if (string.IsNullOrWhiteSpace(result) || e.Command.Result != CommandResult.Successed)
                            {
                                msg = Resources.RetrievingBackupFileList + "..." + Resources.StateFail + " " + this.FullAgentName;
                                this.NotifyFail(msg);
                                this._logger.Info(msg);
                                this._reportBuilder.AddReportLine(msg);
                                return;
                            }

                            BackupFilesDefinitions filesDef = null;
                            try
                            {
                                filesDef = this.ParseOutput(result);
                            }
                            catch (Exception ex)
                            {
                                var msgErr = Resources.RetrievingBackupFileList + "... " + Resources.StateFail;
                                this.NotifyFail(msgErr);
                                this._logger.Error(ex, msgErr + ". " + ex.Message);
                                this._reportBuilder.AddReportLine(msgErr);
                                return;
                            }

                            // The partition flag travels on so that file names can be mapped back
                            // to plain paths after reading.
                            this.ReadFiles(filesDef, isFlashDiskWithPartitions, backupFileName, onCompleteHandler);
                        });
                    });
        }

        /// <summary>
        /// Creates one receive command per listed file, in listing order, and runs them as one
        /// queue; completion goes to OnReadFilesComplete.
        /// </summary>
        private void ReadFiles(
            BackupFilesDefinitions backupFilesDefinitions, bool isFlashWithPartitions, 
            string backupFileName, Action<BackupFilesDefinitions, bool, string> onCompleteHandler)
        {
            this.NextStage();
            var commandsReadFiles = new IObjectCommand[backupFilesDefinitions.BackupFilesInfos.Length];
            
            int i = 0;
            foreach (var fi in backupFilesDefinitions.BackupFilesInfos)
            {
                commandsReadFiles[i] = CommandFactory.CreateRecieveFileCommand(this.AddressSpace, this.Agent.Object, fi.Filename);
                i++;
            }

            var commandGroup = new CommandQueue(this.Agent, this.HotReserveType, this.Services, commandsReadFiles);
            this.RunSubservice(commandGroup, (s, e) => this.OnReadFilesComplete(commandsReadFiles, backupFilesDefinitions, isFlashWithPartitions, backupFileName, onCompleteHandler), false);
        }

        /// <summary>
        /// Attaches each received body to its file info, maps partitioned paths back to plain ones,
        /// removes duplicates, writes the archive and passes the definitions and report to the
        /// handler.
        /// </summary>
        private void OnReadFilesComplete(IObjectCommand[] commands, BackupFilesDefinitions backupFilesDefinitions, 
            bool isFlashDiskWithPartitions, string backupFileName, Action<BackupFilesDefinitions, bool, string> onCompleteHandler)
        {
            Dictionary<string, byte[]> readFilesData = null;

            try
            {
                // Keyed by requested file name; two commands for the same name make ToDictionary
                // throw, which is caught below as a receive failure.
                readFilesData = commands.ToDictionary(
                    cmd => cmd.CommandData.Get(Grid.PropertyType.FileName, string.Empty),
                    cmd => cmd.ResultData.Get(Grid.PropertyType.C_PropType_Configuration_Data, (byte[])null));

                foreach (var fi in backupFilesDefinitions.BackupFilesInfos)
                {
                    byte[] fileBody;
                    // A name with no matching command aborts the whole backup via the exception
                    // below; a body that is null still counts as found.
                    if (readFilesData.TryGetValue(fi.Filename, out fileBody))
                    {
                        var msg = string.Format(Resources.FileRecieved, fi.Filename);
                        this._logger.Info(msg + " " + this.FullAgentName);
                        this._reportBuilder.AddReportLine(msg);
                        fi.FileContent = fileBody;

                        if (isFlashDiskWithPartitions)
                        {
                            string correctFileName = fi.Filename;
                            foreach (var kv in DirectoriesForDiskWithPartitions)
                            {
                                // Value-to-Key replacement turns /mnt/2/etc/mp into /etc/mp, so
                                // the archive always holds plain paths.
                                correctFileName = correctFileName.Replace(kv.Value, kv.Key);
                            }
                            fi.Filename = correctFileName;
                        }
                    }
                    else
                    {
                        FileNotFoundException ex = new FileNotFoundException(fi.Filename);
                        var msg = "Файл не считан с устройства FileName = " + fi.Filename;
                        this._logger.Error(ex, msg);
                        this._reportBuilder.AddReportLine(msg);
                        throw ex;
                    }
                }

                // Проверяем что нет файлов с одинаковыми именами
                var filesList = backupFilesDefinitions.BackupFilesInfos.ToList();
                // After mapping, a file read from both /mnt/2/etc and /etc can share a name; only
                // the first in list order is kept.
                backupFilesDefinitions.BackupFilesInfos = filesList.GroupBy(x => x.Filename).Select(g => g.First()).ToArray();
            }
            catch (Exception ex)
            {
                var msg = string.Format(Resources.FileRecievingFailed, ex.Message);
                this._logger.Error(ex, msg);
                this._reportBuilder.AddReportLine(msg);
                this.NotifyFail(msg);
                return;
            }

            this.NextStage();

            this.State = Resources.CreatingFileArchive;

            try
            {
                // Create truncates an existing file, so no bytes from an older, larger file remain
                // at the end.
                using (var bos = File.Open(backupFileName, FileMode.Create, FileAccess.Write))
                {
                    // Each progress increment reported by the archive writer is added to the
                    // service progress.
                    BackupArchiveReaderWriter.CreateArchive(bos, backupFilesDefinitions, this._detectResultOutput, p => this.Progress += p);
                }

                var endSuccessfully = Resources.CreatingFileArchive + " Path=" + backupFileName + " ... " + Resources.StateSuccess;
                this._logger.Info(endSuccessfully);
                this._reportBuilder.AddReportLine(endSuccessfully);
            }
            catch (Exception ex)
            {
                var msg = Resources.CreatingFileArchive + " Path=" + backupFileName + " ... " + Resources.StateFail;
                this.NotifyFail(msg);
                this._logger.Error(ex, msg);
                this._reportBuilder.AddReportLine(msg);
                return;
            }

            var report = this._reportBuilder.GetReport();
            // Cleared so a restore following this automatic backup builds its own report.
            this._reportBuilder.Clear();

            onCompleteHandler.Invoke(backupFilesDefinitions, true, report);
        }

        /// <summary>
        /// Splits ls output into files and links with numeric modes, skipping the first line, lines
        /// that do not match the pattern, and names excluded by NeedAddToBackup.
        /// </summary>
        private BackupFilesDefinitions ParseOutput(string scriptOutput)
        {
            var lines = scriptOutput.Split(new[] { '\n' });
            var backupFilesInfos = new List<BackupFileInfo>();
            var backupLinksInfos = new List<BackupLinkInfo>();
            var regex = new Regex(PatternForLsRowOutput);

            for (int i = 1; i < lines.Length; i++)
            {
                if (regex.IsMatch(lines[i]))
                {
                    var match = regex.Match(lines[i]);
                    var rules = match.Groups[1].Value;
                    var name = match.Groups[2].Value;
                    if (!string.IsNullOrWhiteSpace(rules) && !string.IsNullOrWhiteSpace(name))
                    {
                        //Если имя файла не попадает под фильтр, пропускаем этот файл
                        bool isLink;
                        var mod = this.ParseRules(rules, out isLink);

                        if (this.NeedAddToBackup(name))
                        {
                            if (isLink)
                            {
                                // A link line holds both names around the arrow; anything other
                                // than exactly two parts throws, failing the whole parse.
                                var linkData = name.Split(new[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
                                if (linkData.Length != 2)
                                {
                                    throw new FormatException("Невозможно преобразовать строку '" + name + "' к именам файлов");
                                }

                                backupLinksInfos.Add(new BackupLinkInfo(linkData[0].Trim(), linkData[1].Trim(), mod));
                            }
                            else
                            {
                                // Trim also removes the carriage return left because lines are
                                // split on newline only; file contents are filled in later by
                                // OnReadFilesComplete.
                                backupFilesInfos.Add(new BackupFileInfo(name.Trim(), mod, null));
                            }
                        }
                        else
                        {
                            this._logger.Info("Пропущен файл name='" + name + "' в соответствии с правилами резервного копирования");
                        }
                    }
                }
            }

            return new BackupFilesDefinitions { BackupFilesInfos = backupFilesInfos.ToArray(), BackupLinksInfos = backupLinksInfos.ToArray() };
        }

        /// <summary>
        /// Reads the type character, then three rwx triplets, adding each triplet's combined
        /// FileModes value times 100, 10 and 1.
        /// </summary>
        private int ParseRules(string symbolicRules, out bool isLink)
        {
            isLink = false;
            int mod = 0;
            int digit = 100;
            if (symbolicRules[0] == 'l')
            {
                isLink = true;
            }

            for (int i = 1; i < symbolicRules.Length; i += 3)
            {
                FileModes f = 0;
                if (symbolicRules[i] == 'r')
                {
                    f = f | FileModes.Read;
                }

                if (symbolicRules[i + 1] == 'w')
                {
                    f = f | FileModes.Write;
                }

                if (symbolicRules[i + 2] == 'x')
                {
                    f = f | FileModes.Execute;
                }

                // For -rwxr-x---, the owner triplet is weighted 100, the group 10 and others, with
                // no flags, add 0.
                mod = mod + (digit * (int)f);
                digit = digit / 10;
            }

            return mod;
        }

        /// <summary>
        /// Returns false as soon as any excluded string occurs anywhere in the name.
        /// </summary>
        private bool NeedAddToBackup(string filename)
        {
            foreach (string excluded in this._excludedFiles)
            {
                if (filename.Contains(excluded))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
