/*
 * Prepares a flash disk on a QNX controller through a chain of asynchronous command-line commands
 * and file-transfer subservices, where each step is started from the completion callback of the
 * step before it. A constructor stores one of four workflows in _runAction, and Run starts it. The
 * workflows are: start the USB drivers, send a system archive, partition a disk from a USB port,
 * or the long on-controller path. The on-controller path reads sysinit, installs and checks the
 * partitioning utilities (trying each VDIR file name in turn), writes the archive, runs the
 * partition script and then a cleanup script. The shared connection timeout is raised during
 * transfers and restored on the exit paths, while EmulateProgress timers advance Progress as
 * commands run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;
using NLog;

using Grid;
using Grid.Commands;

using CommonServiceLocator;

using Melnoro.Strings.Properties;

using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.FileTransfer;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.ConfigurationController;

using Melnoro.CfgFiles;
using Melnoro.CfgFiles.Common;

using Melnoro.Logic.KP.Commands;
using Melnoro.IKPBasis.KP;
using System.IO;

namespace Melnoro.Model.Services.Update
{
	/// <summary>
	/// Each instance runs a single workflow. The outcome is reported through NotifyComplete or
	/// NotifyFail inside the last callback of the chain, not when Run returns.
	/// </summary>
	public class CreateFlashDiskService : ControllerServiceBase
	{
		/// <summary>
		/// Set by whichever constructor was used; Run only invokes it.
		/// </summary>
		private Action _runAction;
        private Logger _logger;

        /// <summary>
        /// Main controller host or the reserve's HostMP2, depending on the hot reserve type. Like
        /// _agentName, it is used only in log messages.
        /// </summary>
        private string _agentHost;
        private string _agentName;

        /// <summary>
        /// Returns the controller codes read from the archive at the given path and hands back the
        /// archive bytes, which can then be passed to the constructors that take systemTarContent.
        /// </summary>
        public static Dictionary<string, string> GetDeviceTypesFromArchive(string pathToSystemTar, out byte[] systemTarContent)
        {
            // Cleared before the call; the converter fills it through out.
            systemTarContent = null;
            return new ModelConverterQnx().GetControllersCodesFromSystemTar(pathToSystemTar, out systemTarContent);
        }

        /// <summary>
        /// Matches check output such as "vdir: not found", "vdir : not exist" or "vdir: Read-only
        /// file system". Any match makes the utility check fail even if the command itself
        /// succeeded.
        /// </summary>
        private const string VDIRNotExistPattern = @"vdir\s*:\s*(not\s*(exist|found)|(R|r)ead-only\s*file\s*system)";

        /// <summary>
        /// Formatted with the device code. A partition step counts as successful only if stdout
        /// contains the result; for code A1 the text must end with FOR 'A1' IS DONE.
        /// </summary>
        private const string CreatePartitionsScriptSuccess = "EXCELENT!!! CREATE DISK FOR '{0}' IS DONE";
        /// <summary>
        /// Matches a line containing vdir and ending in "-n /tmp" plus whitespace. If it appears in
        /// the check output, the archive step is told that /tmp is already virtual.
        /// </summary>
        private const string CreatedTMPWithVDIRPattern = @"vdir[^\r\n]+-n\s+/tmp[\s\r\n]+";

        /// <summary>
        /// Workflows that need no arguments; the matching constructor maps each value to a method.
        /// </summary>
        public enum ExtendedCommand
        {
            LoadUSBDeviceInfo
        }

		/// <summary>
		/// Shared by the other constructors, which all pass one stage; progress is reported as a
		/// subservice.
		/// </summary>
		public CreateFlashDiskService(AgentController controllerAgent, IServiceLocator services, int stagesCount, KP_HotReserveType hotReserveType)
			: base(controllerAgent, services, stagesCount, hotReserveType, ProgressType.SubService)
        {
            _logger = LogManager.GetCurrentClassLogger();
            // Object and Object2 are chosen by the same test below, so the logged host matches the
            // controller being commanded.
            _agentHost = hotReserveType == KP_HotReserveType.MainController ? controllerAgent.Host : controllerAgent.HostMP2;
            _agentName = controllerAgent.Name;
        }

        /// <summary>
        /// Sends the system archive. The bytes are captured by the lambda and used only when Run is
        /// called.
        /// </summary>
        public CreateFlashDiskService(AgentController controllerAgent, byte[] systemTarContent, IServiceLocator services, KP_HotReserveType hotReserveType)
            : this(controllerAgent, services, 1, hotReserveType)
		{
            _runAction = () => LoadSystemArchiveAction(systemTarContent);
        }
		
		/// <summary>
		/// On-controller path: sysinit, utility check, archive transfer, partitioning and cleanup.
		/// </summary>
		public CreateFlashDiskService(AgentController controllerAgent, byte[] systemTarContent, string deviceCode, IServiceLocator services, KP_HotReserveType hotReserveType)
			: this(controllerAgent, services, 1, hotReserveType)
		{
            _runAction = () => CreatePartitionsOnControlerWithExtendedInfo(systemTarContent, deviceCode);
        }

        /// <summary>
        /// Runs the partition script for the given device code and USB port, then shuts the
        /// controller down.
        /// </summary>
        public CreateFlashDiskService(AgentController controllerAgent, IServiceLocator services, string deviceCode, string usbPort, KP_HotReserveType hotReserveType)
            : this(controllerAgent, services, 1, hotReserveType)
        {
            _runAction = () => CreatePartitions(deviceCode, usbPort);
        }

        public CreateFlashDiskService(AgentController controllerAgent, ExtendedCommand commandType, IServiceLocator services, KP_HotReserveType hotReserveType)
            : this(controllerAgent, services, 1, hotReserveType)
		{
            switch (commandType)
            {
                case ExtendedCommand.LoadUSBDeviceInfo:
                    _runAction = LoadUSBDeviceInfoByMountDriver;
                    break;
            }
        }

		/// <summary>
		/// Returns once the first command or transfer is started; later steps run in callbacks.
		/// </summary>
		public override void Run()
		{
			_runAction();
		}

        /// <summary>
        /// Stdout of the latest command whose output was captured. Each step overwrites it, so
        /// after completion it holds the last one.
        /// </summary>
        public string ScriptOutput { get; private set; }

        #region Extrended Privates
        private void LoadUSBDeviceInfoByMountDriver()
        {
            // Milliseconds passed to RunCommandWithExTimeout in place of the default timeout.
            var tryTime = 10000;
            var obrazFolder = "OBRAZE";
            _logger.Info(Resources.LoadUSBDeviceIdentifications + "... " + _agentName + "," + _agentHost);
            // All lines run in one command: change into OBRAZE, then start the two driver programs
            // from its FS folder with the shown options.
            var commandLines = $"cd {obrazFolder}\n" +
                "FS/io-usb\n" +
                "FS/Fsys.umass fsys -m5 -n0=usb\n";

            // Object addresses the main controller and Object2 the hot reserve.
            var command = CommandFactory.CreateCommandLineCommand(AddressSpace,
                                                                    HotReserveType == KP_HotReserveType.MainController ? Agent.Object : Agent.Object2, true, false,
                                                                                                                                                                commandLines);
            State = Resources.LoadUSBDeviceIdentifications;
            RunCommandWithExTimeout(command, HotReserveType, tryTime, (s, e) =>
            {
                ScriptOutput = command.ResultData.Get<string>(Grid.PropertyType.CMD_STR_STDOUT, string.Empty);
                var state = e.Command.Result == CommandResult.Successed;
                if (state)
                {
                    _logger.Info(Resources.LoadUSBDeviceIdentifications + "... " + Resources.StateSuccess + " " + _agentName + "," + _agentHost);
                }
                else
                {
                    if (e.Command.Result != CommandResult.Error_WrongVersion)
                    {
                        _logger.Info(Resources.LoadUSBDeviceIdentifications + "... " + Resources.StateFail + " " + _agentName + "," + _agentHost);
                        NotifyFail(Resources.LoadUSBDeviceIdentifications + "... " + Resources.StateFail);
                    }
                }

                // A wrong-version result gets neither the failure notice nor the shutdown. Every
                // other result goes on to Shutdown, which reports state as the final outcome.
                if (e.Command.Result != CommandResult.Error_WrongVersion)
                {
                    Shutdown(state);
                }

            }, false);

        }

        private void LoadSystemArchiveAction(byte[] systemTarContent)
        {
            _logger.Info(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + _agentName + "," + _agentHost);

            var converter = new ModelConverterQnx();
            IEnumerable<FileData> systemTarData;

            // Without archive bytes nothing is sent; the failure is reported and the method
            // returns.
            if (systemTarContent != null)
            {
                // Converts the archive bytes into the list of files to write; the second output is
                // discarded.
                systemTarData = converter.CreateFlashDisk(systemTarContent, out _);
            }
            else
            {
                NotifyFail(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Melnoro.Strings.Properties.Resources.StateFail);
                _logger.Error(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Melnoro.Strings.Properties.Resources.StateFail + " " + _agentName + "," + _agentHost);
                return;
            }

            // Sends the files together with a lambda that obtains the create-flash-disk
            // after-write script from the controller object.
            var systemTarSender = new FileWriter(Agent, HotReserveType, Services, systemTarData, null, (kp, _) => kp.GenerateScriptAfterWriteCreateFlashDiskData(), null, true);
            RunSubservice(systemTarSender, (s, e) =>
            {
                _logger.Info(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Melnoro.Strings.Properties.Resources.StateSuccess + " " + _agentName + ", " + _agentHost);
                // The outcome passed on is the writer's Succeded flag.
                NotifyComplete(systemTarSender.Succeded);
            }, false);
        }

        private void CreatePartitions(string deviceCode, string usb)
		{
            _logger.Info(Melnoro.Strings.Properties.Resources.StateCreatePartitions + "... " + _agentName + "," + _agentHost);
            var converter = new ModelConverterQnx();
            var command = CommandFactory.CreateCommandLineCommand(AddressSpace,
                                                                    HotReserveType == KP_HotReserveType.MainController ? Agent.Object : Agent.Object2, true, false,
                                                                                                                                                                QNXCommands.GetCreatePartitionsScript(deviceCode, usb));
			State = Melnoro.Strings.Properties.Resources.StateCreatePartitions;
            // Adds 0.01 to Progress every second until it reaches 0.47; starting from 0 this takes
            // about 47 seconds.
            EmulateProgress(0.47, 1000);
			RunCommand(command, HotReserveType, (s,e) =>
			{
                ScriptOutput = command.ResultData.Get<string>(Grid.PropertyType.CMD_STR_STDOUT, string.Empty);
                // The command must succeed and stdout must contain the formatted success marker; a
                // successful exit code alone is not enough.
                var state = e.Command.Result == CommandResult.Successed && ScriptOutput.Contains(string.Format(CreatePartitionsScriptSuccess, deviceCode));
                if (state)
                {
                    _logger.Info(Melnoro.Strings.Properties.Resources.StateCreatePartitions + "... " + Melnoro.Strings.Properties.Resources.StateSuccess + " " + _agentName + "," + _agentHost);
                }
                else
                {
                    _logger.Info(Melnoro.Strings.Properties.Resources.StateCreatePartitions + "... " + Melnoro.Strings.Properties.Resources.StateFail + " " + _agentName + "," + _agentHost);
                    NotifyFail(Melnoro.Strings.Properties.Resources.StateCreatePartitions + "... " + Melnoro.Strings.Properties.Resources.StateFail);
                }

                // Shutdown runs whatever the result. State is carried through and reported when
                // the shutdown command completes.
                Shutdown(state);
            }, false);
		}

        /// <summary>
        /// First step of the on-controller path. It shows the sysinit file and logs it so it can be
        /// used for diagnosis.
        /// </summary>
        private void GetExtendedInfoAboutController(byte[] systemTarContent, string deviceCode)
		{
            _logger.Info(Melnoro.Strings.Properties.Resources.GetExtendedInfoAboutController + "... " + _agentName + "," + _agentHost);

            _logger.Info(Melnoro.Strings.Properties.Resources.StateSystemFiles + "... " + _agentName + "," + _agentHost);
            var commandSysinit = CommandFactory.CreateCommandLineCommand(AddressSpace,
                                                                    HotReserveType == KP_HotReserveType.MainController ? Agent.Object : Agent.Object2, true, false,
                                                                                                                                                    ControllerCommands.ViewSysinitFile());
            State = Melnoro.Strings.Properties.Resources.StateSystemFiles;
            EmulateProgress(0.5, 1000);
            RunCommand(commandSysinit, HotReserveType, (s, e) =>
             {
                 var outStr = commandSysinit.ResultData.Get<string>(Grid.PropertyType.CMD_STR_STDOUT, string.Empty);
                 var state = e.Command.Result == CommandResult.Successed;
                 _logger.Info(outStr);
                 if (state)
                 {
                     _logger.Info(Melnoro.Strings.Properties.Resources.StateSystemFiles + "... " + Melnoro.Strings.Properties.Resources.StateSuccess + " " + _agentName + "," + _agentHost);
                 }
                 else
                 {
                     _logger.Info(Melnoro.Strings.Properties.Resources.StateSystemFiles + "... " + Melnoro.Strings.Properties.Resources.StateFail + " " + _agentName + "," + _agentHost);
                 }

                 // Moves on to the utility check whether or not sysinit was read. The default
                 // tryCount of -1 selects autorun mode there.
                 CreatePartitionsOnControlerWithCheckUtilities(systemTarContent, deviceCode);

             }, false);
        }

        private void CreatePartitionsOnControlerWithExtendedInfo(byte[] systemTarContent, string deviceCode)
        {
            GetExtendedInfoAboutController(systemTarContent, deviceCode);
        }

        /// <summary>
        /// Runs the cleanup script and reports only after it completes. Success is decided by the
        /// caller; the result of the cleanup command itself is not consulted.
        /// </summary>
        private void FinishCreatePartitionsOnController(bool success, string clearDataScript)
        {
            var commandClear = CommandFactory.CreateCommandLineCommand(AddressSpace,
                                                                    HotReserveType == KP_HotReserveType.MainController ? Agent.Object : Agent.Object2, false, false,
                                                                                                                                                                clearDataScript);
            RunCommand(commandClear, HotReserveType, (senderClear, argsClear) =>
            {
                // возвращаем обратно настройки коммуникационного интерфейса на контроллере
                Extensions.Settings().SetDefaultConnectionTimeout();

                if (success)
                {
                    _logger.Info(Melnoro.Strings.Properties.Resources.CreatePartitionsOnController + "..." + Melnoro.Strings.Properties.Resources.StateSuccess + " " + _agentName + "," + _agentHost);
                    NotifyComplete(true);
                }
                else
                {
                    _logger.Error(Melnoro.Strings.Properties.Resources.CreatePartitionsOnController + "..." + Melnoro.Strings.Properties.Resources.StateFail + " " + _agentName + "," + _agentHost);
                    NotifyFail(Melnoro.Strings.Properties.Resources.StateCreatePartitions + "... " + Melnoro.Strings.Properties.Resources.StateFail);
                }
            }, false);
        }

        private void PostCreatePartitionsOnController(object sender, ObjectCommandCompleteEventArgs args, string deviceCode, string clearDataScript)
        {
            ScriptOutput = args.Command.ResultData.Get<string>(Grid.PropertyType.CMD_STR_STDOUT, string.Empty);
            _logger.Info(Resources.CreatePartitionsOnController + "...Результат:" + ScriptOutput);

            // Same two-part test as in CreatePartitions: a successful result and the success
            // marker for this device code in stdout.
            var state = args.Command.Result == CommandResult.Successed && ScriptOutput.Contains(string.Format(CreatePartitionsScriptSuccess, deviceCode));
            FinishCreatePartitionsOnController(state, clearDataScript);
        }

        /// <summary>
        /// Callback of the utility check. tryCount is -1 after the autorun check; otherwise it is
        /// one past the VDIR name index whose files were just sent.
        /// </summary>
        private void CheckRunningAndInstalledUtilities(object sender, ObjectCommandCompleteEventArgs args, int tryCount, byte[] systemTarContent, string deviceCode, string vdirFilePath)
        {
            var checkMessage = "Проверка необходимых утилит для разметки диска";
            ScriptOutput = args.Command.ResultData.Get<string>(Grid.PropertyType.CMD_STR_STDOUT, string.Empty);
            _logger.Info(checkMessage + "...Результат:" + ScriptOutput);

            var regExpVDIR = new Regex(VDIRNotExistPattern);
            // Success needs a successful command and no VDIRNotExistPattern match in stdout.
            var state = (args.Command.Result == CommandResult.Successed && !regExpVDIR.Match(ScriptOutput).Success);

            // возвращаем обратно настройки коммуникационного интерфейса на контроллере
            Extensions.Settings().SetDefaultConnectionTimeout();

            if (!state)
            {
                // -1 from autorun becomes 0, so the next attempt sends the utility files for the
                // first VDIR name.
                if (tryCount < 0)
                { 
                    tryCount = 0;
                }

                // Retries while an untried name remains. With three names: the autorun check
                // fails, then indices 0, 1 and 2 are sent; after index 2 the check gets 3, 3 > 3
                // is false, and the step fails.
                if (ModelConverterQnx.VDIRFileNames.Count() > tryCount)
                {
                    CreatePartitionsOnControlerWithCheckUtilities(systemTarContent, deviceCode, tryCount);
                }
                else
                {
                    _logger.Error(checkMessage + "... " + Resources.StateFail + " " + _agentName + "," + _agentHost);
                    NotifyFail(checkMessage + "... " + Resources.StateFail);
                }
            }
            else
            {
                var regExpTMP = new Regex(CreatedTMPWithVDIRPattern);
                // Tells the archive step whether the check output shows vdir already mounted as
                // /tmp.
                var isVirtualTMP = regExpTMP.Match(ScriptOutput).Success; 

                // vdirFilePath is the Name of the first utility file sent for the successful
                // index.
                CreatePartitionsOnController(systemTarContent, deviceCode, vdirFilePath, isVirtualTMP);
            }

        }

        /// <summary>
        /// Sends the system archive with the VDIR service file, then runs the partition script. It
        /// calls itself once more with a virtual /tmp when /tmp turns out to be read-only.
        /// </summary>
        private void CreatePartitionsOnController(byte[] systemTarContent, string deviceCode, string vdirFilePath, bool isVirtualTMP = false)
        {
            var converter = new ModelConverterQnx();
            IEnumerable<FileData> systemTarData;
            FileData vdir;
            FileData clearPartition;

            string createPartsScript;
            string clearDataScript;

            if (systemTarContent != null)
            {
                // The converter also returns the VDIR file, the partition script and the cleanup
                // script used by the later steps.
                systemTarData = converter.CreateFlashDiskOnController(systemTarContent, deviceCode, vdirFilePath, isVirtualTMP, out vdir, out clearPartition, out createPartsScript, out clearDataScript);
            }
            else
            {
                _logger.Error(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Melnoro.Strings.Properties.Resources.StateFail + " " + _agentName + "," + _agentHost);
                NotifyFail(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Melnoro.Strings.Properties.Resources.StateFail);
                return;
            }

            // временно поменяли настройки коммуникационного интерфейса на контроллере, чтобы увеличить время ожидания ответа
            Extensions.Settings().SetExtendedConnectionTimeout();

            // The VDIR file is passed separately from the archive files. The lambda builds the
            // after-write script for vdirFilePath.
            var systemTarSender = new FileWriter(Agent, HotReserveType, Services, 
                systemTarData, vdir,
                (kp, _) => kp.GenerateScriptAfterWriteCreateFlashDiskDataOnController(vdirFilePath),
                null, false);

            // Only services under /bin/ are checked for the read-only warning below.
            var isBinVDir = vdirFilePath.StartsWith("/bin/");
            var dirNameVDir = Path.GetFileName(vdirFilePath);
            // For "/bin/vdir" this gives vdir:\s+(R|r){1}ead-only, which matches "vdir:
            // Read-only".
            var regExpVDIRStr = dirNameVDir + @":\s+(R|r){1}ead-only";
            var regExpVDIR = new Regex(regExpVDIRStr);
            // Detects a read-only /tmp in the pre-script error text, which triggers the virtual
            // /tmp fallback.
            var regExpTMP = new Regex(@"/tmp:\s+(R|r){1}ead-only");

            RunSubservice(systemTarSender, (s, e) =>
            {
                _logger.Info("Post script result: " + systemTarSender.ResultPostMessage);
                if (!string.IsNullOrWhiteSpace(systemTarSender.ErrorPreMessage))
                {
                    _logger.Info("ErrorPreScript: " + systemTarSender.ErrorPreMessage);
                }
                if (!string.IsNullOrWhiteSpace(systemTarSender.ErrorMessage))
                {
                    _logger.Info("ErrorMessage: " + systemTarSender.ErrorMessage);
                }
                if (!string.IsNullOrWhiteSpace(systemTarSender.ErrorPostMessage))
                {
                    _logger.Info("ErrorPostScript: " + systemTarSender.ErrorPostMessage);
                }

                // A transfer failure ends the workflow and puts the timeout back.
                if (!systemTarSender.Succeded)
                {
                    _logger.Info(Melnoro.Strings.Properties.Resources.StateUSBVirtualWrongTransmittingData + "... " + _agentName + "," + _agentHost);

                    NotifyFail(Melnoro.Strings.Properties.Resources.StateUSBVirtualWrongTransmittingData);
                    Extensions.Settings().SetDefaultConnectionTimeout();
                    return;
                }

                // Only logs the problem with installing the service; the workflow continues.
                if (isBinVDir && !string.IsNullOrWhiteSpace(systemTarSender.ErrorPostMessage) && regExpVDIR.IsMatch(systemTarSender.ErrorPostMessage))
                {
                    _logger.Info(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + string.Format(Melnoro.Strings.Properties.Resources.ProblemsInstallingServiceTemplate, vdirFilePath, _agentName, _agentHost));
                }

                // Succeded without AllFilesWrited goes to the else branch, where the /tmp fallback
                // is decided.
                if (systemTarSender.Succeded && systemTarSender.AllFilesWrited)
                {
                    _logger.Info(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Melnoro.Strings.Properties.Resources.StateSuccess + " " + _agentName + "," + _agentHost);
                    // Advances the stage before partitioning; completion goes through
                    // PostCreatePartitionsOnController and then the cleanup.
                    NextStage();

                    var commandCreatePartitions = CommandFactory.CreateCommandLineCommand(AddressSpace,
                                                                    HotReserveType == KP_HotReserveType.MainController ? Agent.Object : Agent.Object2, true, false,
                                                                                                                                                                createPartsScript);

                    State = Melnoro.Strings.Properties.Resources.StateCreatePartitions;
                    // Raises Progress toward 0.97 in 0.01 steps every 700 ms; an earlier timer
                    // with a lower cap stops itself once Progress passes its cap.
                    EmulateProgress(0.97, 700);
                    RunCommand(commandCreatePartitions, HotReserveType, (sender, args) =>
                    {
                        PostCreatePartitionsOnController(sender, args, deviceCode, clearDataScript);

                    }, false);
                }
                else
                {
                    //переход на виртуальную матрешку
                   if (!isVirtualTMP && !string.IsNullOrWhiteSpace(systemTarSender.ErrorPreMessage) && regExpTMP.IsMatch(systemTarSender.ErrorPreMessage))
                   {
                       _logger.Info(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + "Не удалось воспользоваться папкой /tmp. Пробуем создать виртуальную, используя сервис " + vdirFilePath + 
                           " " + _agentName + "," + _agentHost);
                       // !isVirtualTMP is true here, so the retry uses a virtual /tmp. In that
                       // retry the condition above is false, which limits the fallback to one
                       // extra attempt.
                       CreatePartitionsOnController(systemTarContent, deviceCode, vdirFilePath, !isVirtualTMP);
                   }
                   else
                   {
                        _logger.Error(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Melnoro.Strings.Properties.Resources.StateFail + " " + _agentName + "," + _agentHost);
                        NotifyFail(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Melnoro.Strings.Properties.Resources.StateFail);
                        // возвращаем обратно настройки коммуникационного интерфейса на контроллере
                        Extensions.Settings().SetDefaultConnectionTimeout();
                   }

                }
            }, false);

        }

        /// <summary>
        /// Runs the given utility script and passes its result, with the same retry state, to
        /// CheckRunningAndInstalledUtilities.
        /// </summary>
        private void CheckInstalledUtilities(string scriptUtils, int tryCount, byte[] systemTarContent, string deviceCode, string vdirFilePath)
        {
            _logger.Info(Melnoro.Strings.Properties.Resources.InstallingNecessaryDiskPartitioningUtilities + "... " + Melnoro.Strings.Properties.Resources.StateSuccess + " " + _agentName + "," + _agentHost);
            var commandUtils = CommandFactory.CreateCommandLineCommand(AddressSpace,
                                                                    HotReserveType == KP_HotReserveType.MainController ? Agent.Object : Agent.Object2, true, false,
                                                                                                                                                                scriptUtils);
            RunCommand(commandUtils, HotReserveType, (sender, args) =>
            {
                CheckRunningAndInstalledUtilities(sender, args, tryCount, systemTarContent, deviceCode, vdirFilePath);
            }, false);

        }

        /// <summary>
        /// tryCount -1 is autorun mode, which only checks utilities already on the controller. A
        /// value of 0 or more is the index in VDIRFileNames whose utility files are sent before
        /// checking.
        /// </summary>
        private void CreatePartitionsOnControlerWithCheckUtilities(byte[] systemTarContent, string deviceCode, int tryCount = -1)
        {
            // Only tryCount 0 produces no attempt text in the log line.
            var convertMessage = tryCount != 0 ? $"Попытка номер {tryCount} по отправке файла сервиса " : string.Empty;
            _logger.Info(Melnoro.Strings.Properties.Resources.CreatePartitionsOnController + "... " + _agentName + "," + _agentHost + " " + convertMessage);
            State = Melnoro.Strings.Properties.Resources.CreateFlashDiskPrepare;

            var converter = new ModelConverterQnx();
            IEnumerable<FileData> systemTarData = null;

            // Autorun still builds the files for index 0, because the VDIR file Name is needed as
            // vdirFilePath.
            var autorunMode = tryCount == -1;
            if (autorunMode)
            {
                tryCount++;
            }

            string preScriptUtils;
            string scriptUtils;
            // An index outside the VDIR name list ends the workflow before the timeout is changed.
            if (ModelConverterQnx.VDIRFileNames.Count() > tryCount && tryCount >= 0)
            {
                // Builds the utility files for this index with /tmp as the target, plus two
                // scripts; only the pre-script is run below.
                systemTarData = ModelConverterQnx.UpdateUtilsOnController(tryCount, "/tmp", out preScriptUtils, out scriptUtils);
            }
            else
            {
                _logger.Error(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Resources.StateFail + " " + _agentName + "," + _agentHost);
                NotifyFail(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Resources.StateFail);
                return;
            }

            // временно поменяли настройки коммуникационного интерфейса на контроллере, чтобы увеличить время ожидания ответа
            Extensions.Settings().SetExtendedConnectionTimeout();

            // The first file is taken as the VDIR service.
            var vdirFileData = systemTarData.First();
            
            if (autorunMode)
            {
                // Autorun sends nothing and only runs the check.
                CheckInstalledUtilities(preScriptUtils, -1/*это для того чтобы перепроверить VDIR и remount*/, systemTarContent, deviceCode, vdirFileData.Name);
            }
            else
            {
                var utilsSender = new FileWriter(Agent, HotReserveType, Services, systemTarData, null, null, null, false);
                RunSubservice(utilsSender, (s, e) =>
                {
                    // tryCount now points past the index just sent, so it is both the next index
                    // to try and the count of names used.
                    tryCount++;
                    if (utilsSender.Succeded && utilsSender.AllFilesWrited)
                    {
                        State = Melnoro.Strings.Properties.Resources.CreateFlashDiskPrepare;
                        CheckInstalledUtilities(preScriptUtils, tryCount, systemTarContent, deviceCode, vdirFileData.Name);
                    }
                    else
                    {
                        // When the write fails, the next index is tried until every name has been
                        // used.
                        if (tryCount >= ModelConverterQnx.VDIRFileNames.Count())
                        {
                            _logger.Error(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Resources.StateFail + " " + _agentName + "," + _agentHost);
                            NotifyFail(Melnoro.Strings.Properties.Resources.StateLoadingSystemArchive + "... " + Resources.StateFail);

                            // возвращаем обратно настройки коммуникационного интерфейса на контроллере
                            Extensions.Settings().SetDefaultConnectionTimeout(); 
                        }
                        else
                        {
                            CreatePartitionsOnControlerWithCheckUtilities(systemTarContent, deviceCode, tryCount);
                        }
                    }
                }, false);
            }

        }



        #endregion

        /// <summary>
        /// Sends the shutdown command. prevState is the result of the step before, and it becomes
        /// the reported outcome.
        /// </summary>
        private void Shutdown(bool prevState)
        {
            _logger.Info(Melnoro.Strings.Properties.Resources.RestartCommandTitle + " " + _agentName + "," + _agentHost);
            var command = CommandFactory.CreateCommandLineCommand(AddressSpace,
                                    HotReserveType == KP_HotReserveType.MainController ? Agent.Object : Agent.Object2, false, true,
                                                                                                ControllerCommands.Shutdown());
            State = Melnoro.Strings.Properties.Resources.RestartCommandTitle;
            EmulateProgress(0.97, 300);
            // The callback logs success and reports prevState without looking at the shutdown
            // command's own result.
            RunCommand(command, HotReserveType, (s, e) =>
            {
                _logger.Info(Melnoro.Strings.Properties.Resources.RestartCommandTitle + "..." + Melnoro.Strings.Properties.Resources.StateSuccess + " " + _agentName + "," + _agentHost);

                NextStage();
                NotifyComplete(prevState);
            }, false);
        }

        /// <summary>
        /// Starts a timer that raises Progress by 0.01 every updateTimeoutMs until threshold is
        /// reached, then disposes the timer. It returns at once and does not wait.
        /// </summary>
        private void EmulateProgress(double threshold, int updateTimeoutMs)
        {
            Timer progressEmulator = null;

            // A due time of 0 makes the first tick run immediately, possibly before the variable
            // is assigned.
            progressEmulator = new Timer((arg) =>
            {
                if (Progress < threshold)
                {
                    Progress = Progress + 0.01;
                }
                else
                {
                    // The ?. handles a tick that runs before the assignment; in that case a later
                    // tick disposes the timer.
                    progressEmulator?.Dispose();
                }
            }, null, 0, updateTimeoutMs);
        }
	}
}
