/*
 * Runs a controller software update as a staged background task, and MainStart picks one of four
 * flows. Linux controllers get the package over the IEC connection, either whole or in parts. QNX
 * controllers get a ziproot archive, or a set of parts, together with generated shell scripts that
 * unpack and install them. Each stage method resets the shared _stageCompletedEvent, starts an
 * asynchronous command or sub-service, and blocks until a completion callback stores the outcome
 * in _stageIsPassed and sets the event. The worker folds every stage result into Failed, stops at
 * the first failure or cancellation, and calls NextStage so that Progress is the finished share of
 * StagesCount. Status, Progress, TextProgress and Failed raise StateChanged when they change; a
 * finally block sets _processCompletedEvent for Stop and then raises Completed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Grid;
using Grid.Commands;
using CommonServiceLocator;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.RAY;
using Melnoro.IecLibrary;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.ConfigurationController;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.FileTransfer;
using Melnoro.Model.Services.IEC60870;
using Common.Strings;
using NLog;
using Melnoro.Strings;
using Melnoro.Model.Iec870.KPR;
using lib60870;
using Melnoro.IKPBasis.IEC60870;
using Thread.Utils;
using Melnoro.CfgFiles;

using ConfigReaderWriter = Melnoro.Model.Services.ConfigurationController.ConfigReaderWriter;

namespace Melnoro.Model.Services.Update
{
    using Properties = Melnoro.Strings.Properties.Resources;

    public class FirmwareUpdater
    {
        /// <summary>
        /// Shared by every IEC sub-service started here. TryIECConnect creates it lazily through
        /// InitIECConnection, and DisconnectIEC sets it back to null, so the next connect attempt
        /// builds a fresh connection.
        /// </summary>
        private Melnoro.IecLibrary.Iec10X _iecConnection;
        /// <summary>
        /// OnGetCountFilesCompleted applies this to each line of a long directory listing. Group 1
        /// is a number that sits several fields after the first number. Group 2 is the rest of the
        /// line after a number followed by either a bare number or an hh:mm time. The leading
        /// patterns are greedy, so the captures are taken as late in the line as a match allows.
        /// </summary>
        private static readonly Regex FileInfoWithSize = new Regex(@".*\s+\d+\s+.*\s+.*\s+(\d+)\s+.*\s+\d+\s+(?:\d+|\d+\:\d+)\s+(.*)");
        /// <summary>
        /// Captures the fourth of five whitespace-separated numbers that follow leading text on a
        /// df line. OnGetFreeSpaceCommandCompleted compares that capture with the firmware's
        /// required free space divided by 1024.
        /// </summary>
        private static readonly Regex FreeSpaceRegEx = new Regex(@".+\s+\d+\s+\d+\s+\d+\s+(\d+)\s+\d+");
        /// <summary>
        /// Parses the "n/m: STAGE" lines that the generated install scripts echo into the status
        /// file. For example, "3/6: COPY" yields the groups 3, 6 and COPY.
        /// </summary>
        private static readonly Regex UpdateStatusRegEx = new Regex(@"(\d+)/(\d+):\s+(\w+)");
        /// <summary>
        /// Matches output reporting that vdir does not exist, was not found, or hit a read-only
        /// file system. A match makes OnCheckVdirUtil write the utility, and makes
        /// OnStartTMPFolderFromVDirUtil move on to the next install attempt.
        /// </summary>
        private const string VDIRNotExistPattern = @"vdir\s*:\s*(not\s*(exist|found)|(R|r)ead-only\s*file\s*system)";
        /// <summary>
        /// StartWithParts changes this to /tmp_update/ on the older disk type. The firmware, status
        /// and parts paths are properties built from it, so they follow the change, but only for
        /// reads made after the assignment.
        /// </summary>
        private string DestinationTmpFolderPath = "/tmp/";

        /// <summary>
        /// Checks for the auth, msgdt and safe items in one round trip.
        /// OnCheckFirmwareStructureCommandLine searches the combined output of all five commands.
        /// </summary>
        private const string CheckInstalledFirmwareStructureCommandLine = "sin -P auth; sin -P msgdt; ls /TM/auth; ls /TM/msgdt; ls /bin/safe";
        /// <summary>
        /// Set by OnCheckFirmwareStructureCommandLine and read by IsFirmwareCompatible.
        /// CheckSoftwareStructure clears the first two before each check; _containsSafe is
        /// overwritten only when the command succeeds.
        /// </summary>
        private bool _containsAuth;
        private bool _containsMsgdt;
        private bool _containsSafe;

        /// <summary>
        /// Used bare for the disk-type and per-part free-space checks. CheckFreeSpace appends an ls
        /// of /bin/safe to it.
        /// </summary>
        private const string SpaceUsageCommandLine = "df";

        /// <summary>
        /// Stage tokens that the generated scripts write into the status file. UpdateStepString
        /// maps them back to display text, with both unpack tokens sharing one text.
        /// </summary>
        private const string ApplyStageUnpack1 = "GZIP";
        private const string ApplyStageUnpack2 = "TAR";
        private const string ApplyStageCopy = "COPY";
        private const string ApplyStageClean = "DEL";
        private const string ApplyStageFinal = "FINAL";
        private const string ApplyStageRescue = "BAK";

        /// <summary>
        /// A sub-folder of the local file cache named with Windows separators. ClearParts deletes
        /// it recursively when the parts flow ends.
        /// </summary>
        private const string SoftwarePartsFolder = @"\SWParts\";
        /// <summary>
        /// OnStatusFileReadedAfterFail replaces each "\n" with this string, so that a multi-line
        /// status file prints as one indented log entry. Its characters also serve as the trim set
        /// for the end of that entry.
        /// </summary>
        private const string EndLineOfLogStringWithAnyLines = "\r\n\t\t\t   ";
        /// <summary>
        /// The folder for script and status files, and the default temp folder that StartWithParts
        /// uses when the disk is not of the older kind.
        /// </summary>
        private const string DestinationScriptPath = "/tmp/";
        private const string Version = "Version:";
        /// <summary>
        /// For example, part 2 of 5 while sending gives "(2 / 5) : " followed by the sending text.
        /// </summary>
        private const string PartsStateFormat = "({0} / {1}) : {2}";
        /// <summary>
        /// Takes either a bare file number or the result of the extension template, which yields
        /// text such as "2, Код ошибки 5".
        /// </summary>
        private const string StatusErrorUpdatePartTemplate = "Сбой при попытке обновления контроллера: Пакет обновления {0}";
        private const string StatusErrorUpdatePartExtensionCodeTemplate = "{0}, Код ошибки {1}";
        private const string DetailDelimeter = ": ";

        /// <summary>
        /// Start calls NextStage eight times, which matches StagesCountQNX. For StartWithParts,
        /// nine fixed stages plus four per part make up StagesCountQNXParts + n *
        /// StagesCountQNXItemPart.
        /// </summary>
        private const int StagesCountQNX = 8;
        private const int StagesCountQNXParts = 9;
        private const int StagesCountQNXItemPart = 4;

        /// <summary>
        /// The Linux counts feed StagesCount as a base plus a per-part multiplier. The option-check
        /// pair applies once StartIECParts switches _typeUpdate.
        /// </summary>
        private const int StagesCountLinuxItemPart = 3;
        private const int StagesCountLinuxWithOptionCheckItemPart = 4;
        private const int StagesCountLinux = 4;
        private const int StagesCountLinuxWithOptionCheck = 5;
        /// <summary>
        /// ReActiveServiceMode tries this many times, sleeping 200 ms between tries.
        /// </summary>
        private const int CountTryToReActiveServiceMode = 3;
        /// <summary>
        /// WaitTimeout sleeps this interval twice per requested second. WaitIECOptionPartOfFile and
        /// the version-read retry use it as their poll step.
        /// </summary>
        private const int DefaultTimeoutBetweenAttempsMs = 500;
        /// <summary>
        /// Two minutes: the cap on how long WaitScriptEnd and WaitScriptEndParts block for the
        /// script file to disappear.
        /// </summary>
        private const int QnxUpdateScriptTimeoutMs = 120000;
        /// <summary>
        /// Overall limit per option-check wait, measured on _watchCommand. Each poll round first
        /// sleeps for the check period of 15 seconds.
        /// </summary>
        private const double UpdateSoftwarePartByIECTimeoutMinutes = 5.0;
        private const int UpdateSoftwarePartByIECOptionCheckPeriodSeconds = 15;
        private Logger _logger;

        /// <summary>
        /// A fixed path, independent of DestinationTmpFolderPath. Every generated script is
        /// uploaded here and ends with "rm $0", so a non-empty read means the script is still
        /// present and an empty read means it has finished.
        /// </summary>
        private string DestinationBackgroundScriptFilePath { get { return "/tmp/script.run"; } }
        /// <summary>
        /// The ziproot archive is uploaded here; GenerateUpdateScript and
        /// GenerateUpdateScript_ziproot unpack it from this path.
        /// </summary>
        private string PathQnxFirmwareTGZ { get { return DestinationTmpFolderPath + "ph_firmware.tar.gz"; } }

        /// <summary>
        /// Passed to every sub-service and to the command manager, and used through
        /// IsReserveController when connection strings are built for the log.
        /// </summary>
        private KP_HotReserveType _hotReserveType;

        /// <summary>
        /// The scripts echo their progress lines into this file. OnStatusFileReaded polls it for
        /// progress, and LoadStatusFileOfUpdateDataOnFailInLog copies it to the log after a failed
        /// wait.
        /// </summary>
        private string PathQnxStatusUpdateRes { get { return DestinationTmpFolderPath + "ph_update.res"; } }
        /// <summary>
        /// Controller-side folder that receives the parts. GenerateUpdateScriptPart unpacks them
        /// there, and CheckCountFilesForPart lists it.
        /// </summary>
        private string PathQnxSoftwarePartsDestFolder { get { return DestinationTmpFolderPath + "SWParts"; } }

        /// <summary>
        /// Matches a process-list line that runs vdir with "-n" pointing at the script folder
        /// without its trailing slash. With "/tmp/" the pattern becomes
        /// vdir[^\r\n]+-n\s+/tmp[\s\r\n]+.
        /// </summary>
        private string CreatedScriptPathWithVDIRPattern { get { return @"vdir[^\r\n]+-n\s+" + DestinationScriptPath.TrimEnd('/') + @"[\s\r\n]+"; } }
        /// <summary>
        /// Same as above for the current temp folder; after the switch to "/tmp_update/" it looks
        /// for "-n /tmp_update".
        /// </summary>
        private string CreatedTMPWithVDIRPattern { get { return @"vdir[^\r\n]+-n\s+" + DestinationTmpFolderPath.TrimEnd('/') + @"[\s\r\n]+"; } }
        /// <summary>
        /// MainStart sets this, and StartIECParts may change it to LINUX_IEC_PARTS_OPTION_CHECK.
        /// StagesCount reads it on every progress update, so a change mid-run resizes the progress
        /// denominator.
        /// </summary>
        private TypeUpdate _typeUpdate;
        /// <summary>
        /// Random base for the per-file numbers written to the IEC parameter. File n gets base + n,
        /// and the upper bound int.MaxValue - CountParts keeps base + CountParts from overflowing.
        /// Example: base 1000 with 3 parts gives 1001, 1002 and 1003, and the final reset writes
        /// 1000.
        /// </summary>
        private int _startOptionFile;

        /// <summary>
        /// The chained constructor looks _kp up in the workspace by the agent's object; this
        /// constructor then replaces it with the controller instance passed in.
        /// </summary>
        public FirmwareUpdater(Melnoro.Model.KP.Controller controller, IServiceLocator services, KP_HotReserveType hotReserveType, string firmwarePath)
            : this(controller.Agent.Object, services, hotReserveType, firmwarePath)
        {
            _logger = NLog.LogManager.GetCurrentClassLogger();
            _kp = controller;
        }

        /// <summary>
        /// Construction only wires dependencies and sends nothing to the controller; MainStart or
        /// one of the Start methods begins the work.
        /// </summary>
        public FirmwareUpdater(IObjectBase controllerObject, IServiceLocator services, KP_HotReserveType hotReserveType, string firmwarePath)
        {
            _logger = NLog.LogManager.GetCurrentClassLogger();
            _controllerObject = controllerObject;
            // The workspace comes from ServiceLocator.Current, while the address space and command
            // manager come from the services argument.
            Workspace workspace = Locator().GetInstance<Workspace>();
            _kp = workspace.ControllerByObject(_controllerObject);
            _firmwarePath = firmwarePath;

            _addressSpace = services.GetInstance<IAddressSpace>();
            _commandManager = services.GetInstance<ICommandManager>();
            _hotReserveType = hotReserveType;
        }

        /// <summary>
        /// Chooses the flow from the platform and the firmware file, and returns once the
        /// background task is started.
        /// </summary>
        public void MainStart()
        {
            // Acts as the default for non-Linux controllers. The QNX branch below replaces it only
            // for a ziproot file.
            _typeUpdate = TypeUpdate.QNX_PARTS;
            if (_kp.Agent.OnLinux())
            {
                _firmware = new Firmware(_firmwarePath);
                // Returns before any task starts, so Completed is not raised on this path; only
                // Status and Failed change, through NotifyFail.
                if (_firmware.HasFirmwareProblems)
                {
                    NotifyFail(_firmware.Problems.First());
                    return;
                }
                // From here only LINUX_IEC or LINUX_IEC_PARTS can be chosen; the option-check type
                // is set later, inside StartIECParts, after a capability check.
                _typeUpdate = _firmware.Type == FirmwareType.PartsLinux ? TypeUpdate.LINUX_IEC_PARTS : TypeUpdate.LINUX_IEC;
                switch (_typeUpdate)
                {
                    case TypeUpdate.LINUX_IEC:
                        _logger.Info("Тип обновления: <Файл МЭК>");
                        StartIEC(); break;
                    case TypeUpdate.LINUX_IEC_PARTS:
                        _logger.Info("Тип обновления: <Файлы МЭК частями>");
                        StartIECParts(); break;
                    case TypeUpdate.LINUX_IEC_PARTS_OPTION_CHECK:
                        _logger.Info("Тип обновления: <Файлы МЭК частями с проверкой статуса обновления>");
                        StartIECParts(); break;
                }
            }
            else
            {
                // Takes the text after the last backslash of the local path. For example,
                // C:\fw\ziproot_1.tgz gives "ziproot_1.tgz", which selects the single-archive
                // flow; any other name goes to the parts flow.
                if (_firmwarePath.Substring(_firmwarePath.LastIndexOf("\\") + 1).StartsWith("ziproot"))
                {
                    _typeUpdate = TypeUpdate.QNX_ZROOT;
                    _logger.Info("Тип обновления: <QNX ziproot>");
                    Start();
                }
                else
                {
                    _logger.Info("Тип обновления: <QNX частями>");
                    StartWithParts();
                }
            }
        }

        /// <summary>
        /// False before any start, because no token source exists yet.
        /// </summary>
        public bool IsCancelled { get { return _cancelationToken != null && _cancelationToken.IsCancellationRequested; } }

        /// <summary>
        /// Runs the Linux parts flow on a thread-pool task and returns at once. Each stage blocks
        /// that task until its callback sets _stageCompletedEvent. Failed is only ever OR-ed here,
        /// so once any stage fails it stays true and every later check returns.
        /// </summary>
        public void StartIECParts()
        {
            _cancelationToken = new CancellationTokenSource();
            _stageCompletedEvent = new ManualResetEvent(false);
            _processCompletedEvent = new ManualResetEvent(false);
            _stagesCompleted = 0;

            var token = _cancelationToken.Token;
            Task.Factory.StartNew(() =>
                                        {
                                            try
                                            {
                                                // The extended connection timeout stays in force for
                                                // the whole flow, and the finally block restores the
                                                // default.
                                                Melnoro.CfgFiles.Common.Extensions.Settings().SetExtendedConnectionTimeout();
                                                var timer = new System.Diagnostics.Stopwatch();
                                                timer.Start();
                                                string firmwareName = System.IO.Path.GetFileName(_firmwarePath);
                                                // Parts are sent only over a direct or OPC channel.
                                                // Returning here still runs the finally block, so
                                                // Completed is raised with Failed set.
                                                if (!_kp.OnLinuxWithDirectChannel() && !_kp.OnLinuxWithOPCChannel())
                                                {
                                                    Failed = true;
                                                    return;
                                                }
                                                // Used only for log text.
                                                string info = _kp.Agent.GetConnectionString(_hotReserveType.IsReserveController(), true, true);
                                                _logger.Trace("Запуск обновления прикладного ПО " + firmwareName + " для " + info);

                                                // A non-silent connect, so a failure also sets
                                                // Status through NotifyFail. On an OPC channel
                                                // TryIECConnect returns true without opening a
                                                // connection.
                                                Failed = Failed | (!TryIECConnect(false));
                                                if (Failed || token.IsCancellationRequested) return;
                                                NextStage();

                                                Failed = Failed | (!IdentificationKPSuccess());
                                                if (Failed || token.IsCancellationRequested) return;
                                                NextStage();

                                                Failed = Failed | (!ActiveServiceMode());
                                                if (Failed || token.IsCancellationRequested) return;
                                                NextStage();

                                                // Checked after service mode is on. Switching the
                                                // type changes StagesCount, so the Progress fraction
                                                // is recomputed against a larger total from here on.
                                                if(SupportSoftwareUpdateWithCheck())
                                                {
                                                    _typeUpdate = TypeUpdate.LINUX_IEC_PARTS_OPTION_CHECK;
                                                    _logger.Trace("Обнаружен режим обновления с расширенной проверкой для " + info);
                                                    _logger.Info("Тип обновления изменен на: <Файлы МЭК частями с проверкой статуса обновления>");
                                                    // Bounding Next by int.MaxValue minus the part count
                                                    // keeps every base + fileNum within int range.
                                                    _startOptionFile = new Random().Next(int.MaxValue - _firmware.CountParts);
                                                }

                                                // Captured once, after the possible switch, so each
                                                // part and the final reset follow the same mode.
                                                var firmwareFilesIsPart = _typeUpdate == TypeUpdate.LINUX_IEC_PARTS_OPTION_CHECK;
                                                int personalFileNum = 1;
                                                // Parts go out in PartsContent order, numbered from
                                                // 1. Each iteration sends a part, waits for it to be
                                                // taken, re-enables service mode and checks the
                                                // reported version.
                                                foreach (var firmwareContent in _firmware.PartsContent)
                                                {
                                                    if (firmwareFilesIsPart)
                                                    {
                                                        // Writes base + n to the IEC parameter before the
                                                        // part is sent. WaitIECOptionPartOfFileAccepted
                                                        // later polls that same parameter for the value.
                                                        Failed = Failed | (!SetIECOptionPartOfFile(personalFileNum));
                                                        if (Failed || token.IsCancellationRequested) return;
                                                        NextStage();
                                                    }

                                                    // Every part is written to the same controller path,
                                                    // /tmp/update.tgz.
                                                    Failed = Failed | (!SendFirmwareIECParts(personalFileNum, _firmware.PartsContent.Count, firmwareContent.Value));
                                                    if (Failed || token.IsCancellationRequested) return;
                                                    NextStage();

                                                    if (firmwareFilesIsPart)
                                                    {
                                                        // In option-check mode the part is accepted when the
                                                        // parameter reads back base + n; a read of -(base +
                                                        // n) keeps the poll going.
                                                        Failed = Failed | (!WaitIECOptionPartOfFileAccepted(personalFileNum));
                                                        if (Failed || token.IsCancellationRequested) return;
                                                        NextStage();
                                                    }
                                                    else
                                                    {
                                                        // Without option check, WaitIECConnection repeats a
                                                        // listing command until the controller answers
                                                        // again, for up to about four minutes.
                                                        Failed = Failed | (!WaitIECConnection());
                                                        if (Failed || token.IsCancellationRequested) return;
                                                        NextStage();
                                                    }

                                                    // No NextStage follows here; this step shares its
                                                    // stage with the version check below.
                                                    Failed = Failed | (!ReActiveServiceMode());
                                                    if (Failed || token.IsCancellationRequested) return;

                                                    // Compares the version the controller reports for
                                                    // file n with _firmware.Version; a mismatch fails
                                                    // the run.
                                                    Failed = Failed | (!VersionIsCorrect(personalFileNum));
                                                    if (Failed || token.IsCancellationRequested) return;
                                                    NextStage();

                                                    personalFileNum++;
                                                }

                                                // Writing file number 0 sends the bare base value
                                                // once all parts are done.
                                                if (firmwareFilesIsPart)
                                                {
                                                    Failed = Failed | (!SetIECOptionPartOfFile(0));
                                                    if (Failed || token.IsCancellationRequested) return;
                                                    NextStage();
                                                }

                                                // Turns service mode on once more.
                                                // DeactivateServiceMode in the finally block then
                                                // turns it off on every exit path.
                                                Failed = Failed | (!ActiveServiceMode());
                                                if (Failed || token.IsCancellationRequested) return;
                                                NextStage();

                                                // Reached only when no stage failed or was
                                                // cancelled.
                                                timer.Stop();
                                                var ts = TimeSpan.FromMilliseconds(timer.ElapsedMilliseconds);
                                                var updateStatus = Failed ? Properties.Unsuccessfully : Properties.Successfully;
                                                _logger.Trace("Завершение обновления: Результат={0}, Затрачено {1} м {2} c", updateStatus, (int)ts.TotalMinutes, ts.Seconds);
                                            }
                                            finally
                                            {
                                                // Runs even after a failure or cancellation.
                                                // SetServiceMode returns true without traffic when
                                                // this run never turned service mode on or hot
                                                // reserve is not active.
                                                DeactivateServiceMode(false);
                                                NextStage();

                                                // Restores the timeout changed at the top of the try
                                                // block, including on early returns.
                                                Melnoro.CfgFiles.Common.Extensions.Settings().SetDefaultConnectionTimeout();

                                                // Disconnects and drops the connection, so the next
                                                // run builds a new one.
                                                Disconnect();

                                                _sendFilesMode = false;

                                                // Releases Stop, which blocks on this event until
                                                // the worker ends.
                                                if (_processCompletedEvent != null)
                                                    _processCompletedEvent.Set();

                                                // Raised last, after cleanup, so handlers see the
                                                // final Failed and Status.
                                                if (this.Completed != null)
                                                    new FirmwareUpdaterEventArgs(this).Raise(this, ref Completed);
                                            }
                                        });
        }

        /// <summary>
        /// Sends the whole firmware file in one piece between enabling and disabling service mode,
        /// on a thread-pool task. No explicit connect is made; SendFilesByIEC uses whatever
        /// _iecConnection currently holds.
        /// </summary>
        public void StartIEC()
        {
            _cancelationToken = new CancellationTokenSource();
            _stageCompletedEvent = new ManualResetEvent(false);
            _processCompletedEvent = new ManualResetEvent(false);
            _stagesCompleted = 0;

            var token = _cancelationToken.Token;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var timer = new System.Diagnostics.Stopwatch();
                    timer.Start();


                    // ActiveServiceMode passes without any write on OPC channels and when hot
                    // reserve is inactive or unsupported.
                    Failed = Failed | (!ActiveServiceMode());
                    if (Failed || token.IsCancellationRequested) return;
                    NextStage();

                    // Reads the whole local file and sends it to /tmp/update.tgz through the
                    // file-writer sub-service.
                    Failed = Failed | (!SendFirmwareIEC());
                    if (Failed || token.IsCancellationRequested) return;
                    NextStage();

                    // Here the disable step counts as a stage; the finally block repeats it, and
                    // that call is a no-op once _serviceModeActivity has been cleared by a
                    // successful disable.
                    Failed = Failed | (!DeactivateServiceMode());
                    if (Failed || token.IsCancellationRequested) return;
                    NextStage();

                    timer.Stop();
                    var ts = TimeSpan.FromMilliseconds(timer.ElapsedMilliseconds);
                    var updateStatus = Failed ? Properties.Unsuccessfully : Properties.Successfully;
                    _logger.Trace("Завершение обновления: Результат={0}, Затрачено {1} м {2} c", updateStatus, (int)ts.TotalMinutes, ts.Seconds);
                }
                finally
                {
                    // Unlike StartIECParts, this finally block neither restores the connection
                    // timeout nor disconnects.
                    DeactivateServiceMode(false);

                    _sendFilesMode = false;

                    if (_processCompletedEvent != null)
                        _processCompletedEvent.Set();

                    if (this.Completed != null)
                        new FirmwareUpdaterEventArgs(this).Raise(this, ref Completed);
                }
            });
        }

        /// <summary>
        /// The QNX ziproot flow. The token is passed to StartNew and is also checked between
        /// stages.
        /// </summary>
        public void Start()
        {
            _cancelationToken = new CancellationTokenSource();
            _stageCompletedEvent = new ManualResetEvent(false);
            _processCompletedEvent = new ManualResetEvent(false);
            _stagesCompleted = 0;

            var token = _cancelationToken.Token;
            Task.Factory.StartNew(() =>
                                      {
                                          try
                                          {
                                              // Prepares the controller-side service through the
                                              // Preparer sub-service before any file transfer.
                                              Failed = Failed | (!InstallIfNeedServices());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // Builds the Firmware object that the later
                                              // compatibility, free-space, send and version checks
                                              // read.
                                              Failed = Failed | (!LoadAndCheckFirmware());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // Must follow LoadAndCheckFirmware, because
                                              // IsFirmwareCompatible reads _firmware.Type.
                                              Failed = Failed | (!CheckSoftwareStructure());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // Passes without a size check when /bin/safe exists
                                              // on the controller; otherwise compares df output
                                              // with the firmware's required space.
                                              Failed = Failed | (!CheckFreeSpace());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // A stage that always passes; it still counts as one
                                              // of the eight stages.
                                              Failed = Failed | (!PrepareFirmware());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // Uploads the archive to PathQnxFirmwareTGZ, with
                                              // command progress flowing into Progress.
                                              Failed = Failed | (!SendFirmware());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // Uploads the install script to script.run. The
                                              // script removes itself and the status file when it
                                              // finishes, which is what WaitUpdateEnd watches for.
                                              Failed = Failed | (!SendUpdateScript());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // No cancellation check follows this stage, so
                                              // NextStage runs whatever the result.
                                              Failed = Failed | (!WaitUpdateEnd());
                                              NextStage();

                                          }
                                          finally
                                          {
                                              if (_processCompletedEvent != null)
                                                  _processCompletedEvent.Set();

                                              if (this.Completed != null)
                                                  new FirmwareUpdaterEventArgs(this).Raise(this, ref Completed);
                                          }
                                      }, token);
        }

        /// <summary>
        /// The QNX parts flow: cache the parts locally, clear the controller's temp folder, then
        /// for each part check space, upload it, upload an unpack script and wait for it. A final
        /// script installs the unpacked tree, and WaitUpdateEnd checks /TM/ver.
        /// </summary>
        public void StartWithParts()
        {
            _cancelationToken = new CancellationTokenSource();
            _stageCompletedEvent = new ManualResetEvent(false);
            _processCompletedEvent = new ManualResetEvent(false);
            _stagesCompleted = 0;

            var token = _cancelationToken.Token;
            Task.Factory.StartNew(() =>
                                      {
                                          try
                                          {
                                              // The first three stages match the ziproot flow.
                                              Failed = Failed | (!InstallIfNeedServices());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              Failed = Failed | (!LoadAndCheckFirmware());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              Failed = Failed | (!CheckSoftwareStructure());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // Builds _firmwareParts from the local file. Until
                                              // this succeeds, StagesCount assumes 20 parts.
                                              Failed = Failed | (!PrepareFirmwareParts());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // No NextStage for this check or for the vdir checks
                                              // below, so they do not advance Progress.
                                              bool isOld;
                                              Failed = Failed | (!CheckDiskTypeController(out isOld));
                                              if (Failed || token.IsCancellationRequested) return;

                                              // Must run before the clear script and every later
                                              // path is built, because the status, parts and
                                              // archive paths are derived from
                                              // DestinationTmpFolderPath when they are read.
                                              DestinationTmpFolderPath = isOld ? @"/tmp_update/" : DestinationScriptPath;

                                              // On the older disk, the script folder and the temp
                                              // folder are each checked for a running vdir
                                              // process, and vdir is installed and started for
                                              // whichever one lacks it.
                                              if (isOld)
                                              {
                                                  bool scriptFolderInstalled;
                                                  // _param1Success carries the regex result back
                                                  // through the out parameter.
                                                  Failed = Failed | (!CheckInstalledScriptFolder(out scriptFolderInstalled));
                                                  if (Failed || token.IsCancellationRequested) return;

                                                  if (!scriptFolderInstalled)
                                                  {
                                                      Failed = Failed | (!CheckOrInstalledVdirUtilFor(TryStartScriptFolderFromVDirUtil));
                                                      if (Failed || token.IsCancellationRequested) return;
                                                  }

                                                  bool tmpInstalled;
                                                  // Repeats the process check with the temp-folder
                                                  // pattern; for "/tmp_update/" it looks for "-n
                                                  // /tmp_update".
                                                  Failed = Failed | (!CheckInstalledTmpFolder(out tmpInstalled));
                                                  if (Failed || token.IsCancellationRequested) return;

                                                  if (!tmpInstalled)
                                                  {
                                                      Failed = Failed | (!CheckOrInstalledVdirUtilFor(TryStartTMPFolderFromVDirUtil));
                                                      if (Failed || token.IsCancellationRequested) return;
                                                  }
                                              }

                                              // Uploads a clearing script for the chosen temp
                                              // folder to script.run.
                                              Failed = Failed | (!SendClearTmpFolderScript());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // Only cancellation stops the flow here. A failed
                                              // wait is kept in Failed, so the first free-space
                                              // check in the loop still runs and then the Failed
                                              // check after it returns.
                                              Failed = Failed | (!WaitScriptEnd());
                                              if (token.IsCancellationRequested) return;
                                              NextStage();

                                              // Parts are numbered from 1 for status text and for
                                              // the free-space size lookup.
                                              for (int i = 0; i < _firmwareParts.CountParts; i++)
                                              {
                                                  // Compares df's free space with GetPartFullSizeKB
                                                  // for this part number.
                                                  Failed = Failed | (!CheckFreeSpaceForPart(i + 1, _firmwareParts.CountParts));
                                                  if (Failed || token.IsCancellationRequested) return;
                                                  NextStage();

                                                  // The bytes and file name come from _firmwareParts'
                                                  // current-part accessors, not from the loop index.
                                                  Failed = Failed | (!SendFirmwarePart(i + 1, _firmwareParts.CountParts));
                                                  if (Failed || token.IsCancellationRequested) return;
                                                  NextStage();

                                                  // The script expects the part as P{n}.tar.gz in the
                                                  // SWParts folder.
                                                  Failed = Failed | (!SendUpdateScriptPart(i + 1, _firmwareParts.CountParts));
                                                  if (Failed || token.IsCancellationRequested) return;
                                                  NextStage();

                                                  // Waits up to two minutes for script.run to
                                                  // disappear; on failure the status file is copied to
                                                  // the log.
                                                  Failed = Failed | (!WaitScriptEndParts(i + 1, _firmwareParts.CountParts));
                                                  if (Failed || token.IsCancellationRequested) return;
                                                  NextStage();
                                              }

                                              // Lists the SWParts folder and checks the name and
                                              // size of every file against _firmwareParts.
                                              Failed = Failed | (!CheckCountFilesForPart());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // Installs the unpacked tree and moves the ver file
                                              // from SWParts into /TM; WaitUpdateEnd then compares
                                              // /TM/ver with _firmware.Version.
                                              Failed = Failed | (!SendUpdateFromPartsScript());
                                              if (Failed || token.IsCancellationRequested) return;
                                              NextStage();

                                              // No cancellation check follows this stage, so
                                              // NextStage runs whatever the result.
                                              Failed = Failed | (!WaitUpdateEnd());
                                              NextStage();
                                          }
                                          finally
                                          {
                                              if (_processCompletedEvent != null)
                                                  _processCompletedEvent.Set();
                                              // Deletes the local part cache on every exit path,
                                              // after Stop has been released.
                                              ClearParts();
                                              if (this.Completed != null)
                                                  new FirmwareUpdaterEventArgs(this).Raise(this, ref Completed);
                                          }
                                      }, token);
        }
        
        /// <summary>
        /// Deletes the controller's local cache folder for parts, with its contents; does nothing
        /// when the folder is absent.
        /// </summary>
        private void ClearParts()
        {
            string swPartsPath = FileCache.CachePath(_controllerObject) + SoftwarePartsFolder;

            if (Directory.Exists(swPartsPath))
                Directory.Delete(swPartsPath, true);
        }

        /// <summary>
        /// Blocks the caller until the worker's finally block has run.
        /// </summary>
        public void Stop()
        {
            // Cancels first, then cancels the last command, so a stage waiting for it wakes, and
            // only then waits for the worker to finish.
            if (_cancelationToken != null)
                _cancelationToken.Cancel();
            if (_stageCommand != null)
                _commandManager.CancelCommand(_stageCommand);

            if (_processCompletedEvent != null)
                _processCompletedEvent.WaitOne();

            // For example, a ziproot run stopped after 5 of its 8 stages sets Failed. A Stop
            // before any start has no worker event, and since 0 is below any stage count, it also
            // sets Failed.
            if (_stagesCompleted < StagesCount())
            {
                Failed = true;
            }
        }

        /// <summary>
        /// Reflects the switch to the option-check type once StartIECParts has made it.
        /// </summary>
        public TypeUpdate TypeFirmwareFile { get { return _typeUpdate; } }

        #region public Options

        private bool _failed;
        /// <summary>
        /// Setting the same value, as the "Failed = Failed | ..." pattern often does, raises no
        /// StateChanged.
        /// </summary>
        public bool Failed
        {
            get { return _failed; }
            set
            {
                if (_failed == value) return;

                _failed = value;
                NotifyStateChanged();
            }
        }

        private string _status;
        /// <summary>
        /// Each distinct new value is written to the log at Info level before StateChanged is
        /// raised.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                if (_status == value) return;
                _status = value;
                _logger.Info(_status);
                NotifyStateChanged();
            }
        }

        private string _text_progress;
        /// <summary>
        /// Holds "x.xx/y.yy MB" while a file-sending sub-service reports state, and is empty
        /// otherwise.
        /// </summary>
        public string TextProgress
        {
            get { return _text_progress; }
            set
            {
                if (_text_progress == value) return;
                _text_progress = value;
                NotifyStateChanged();
            }
        }

        private double _progress;
        /// <summary>
        /// A fraction of StagesCount. Any change, however small, raises StateChanged, which during
        /// transfers happens on every state update of a command or sub-service.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value) return;

                _progress = value;
                NotifyStateChanged();
            }
        }

        /// <summary>
        /// Both events are raised on the worker task or on a command or sub-service callback
        /// thread, not on the thread that started the update.
        /// </summary>
        public event EventHandler<FirmwareUpdaterEventArgs> Completed;
        public event EventHandler<FirmwareUpdaterEventArgs> StateChanged;

        #endregion

        /// <summary>
        /// Returns the token source of the current run; each start method replaces it, and it is
        /// null before the first one.
        /// </summary>
        protected CancellationTokenSource GetCancellationTokenSource()
        {
            return _cancelationToken;
        }

        #region private Options

        /// <summary>
        /// Handlers receive only this instance and read the state from its properties.
        /// </summary>
        private void NotifyStateChanged()
        {
            if (this.StateChanged != null)
                new FirmwareUpdaterEventArgs(this).Raise(this, ref StateChanged);
        }

        /// <summary>
        /// The two constructors set _kp differently; see them before relying on which controller
        /// instance it is.
        /// </summary>
        private readonly KP.Controller _kp;
        private readonly IObjectBase _controllerObject;
        private readonly string _firmwarePath;
        private Firmware _firmware;

        private readonly IAddressSpace _addressSpace;
        private readonly ICommandManager _commandManager;
        private ControllerServiceBase _subService;
        /// <summary>
        /// The single handshake between a blocking stage and its callback: each stage resets it
        /// before starting work, and the callback or NotifyComplete sets it. Because the event and
        /// _stageIsPassed are shared, only one stage can be outstanding at a time.
        /// </summary>
        private ManualResetEvent _stageCompletedEvent;
        /// <summary>
        /// Created unset by each start method and set in the worker's finally block; Stop waits on
        /// it.
        /// </summary>
        private ManualResetEvent _processCompletedEvent;
        /// <summary>
        /// The last command pushed by RunCommandLine, ReadFile or SendFile; Stop cancels it through
        /// the command manager.
        /// </summary>
        private IObjectCommand _stageCommand;

        private CancellationTokenSource _cancelationToken;
        /// <summary>
        /// Advanced only by NextStage and reset to 0 by each start method; CalcProgress divides it
        /// by StagesCount.
        /// </summary>
        private int _stagesCompleted;

        /// <summary>
        /// Index passed to ModelConverterQnx.UpdateUtilsOnController. Each failed vdir write or
        /// start raises it, which selects the next file set.
        /// </summary>
        private int _stageAttempNumber;
        /// <summary>
        /// The result slot written by callbacks and read after WaitOne. Several callbacks set the
        /// event without writing it, so such a stage returns the value left by an earlier stage.
        /// </summary>
        private bool _stageIsPassed;
        /// <summary>
        /// Set to the requested state after a successful SetServiceMode write. When it is false, a
        /// disable request returns at once without any write.
        /// </summary>
        private bool _serviceModeActivity;

        /// <summary>
        /// Out-value slot for CheckDiskTypeController, CheckInstalledScriptFolder and
        /// CheckInstalledTmpFolder; each clears it, waits for its callback, then copies it out.
        /// </summary>
        private bool _param1Success;

        private FirmwareParts _firmwareParts;
        /// <summary>
        /// Size in KB that CheckFreeSpaceForPart requires for the current part; the free-space
        /// callback compares df's value against it.
        /// </summary>
        private long _firmwarePartFullSizeKB;

        /// <summary>
        /// While true, CalcTextProgress produces MB text; the IEC send stages set it, and the Linux
        /// finally blocks clear it.
        /// </summary>
        private bool _sendFilesMode;
        /// <summary>
        /// Times the IEC waits. Only WaitIECConnection resets it; the service-mode and option-file
        /// stages start and stop it without a reset, so its Elapsed adds up across those stages.
        /// </summary>
        private Stopwatch _watchCommand;

        /// <summary>
        /// Kept so that OnFirmwareSendCompleted can name the part in its failure status.
        /// </summary>
        private int _lastSendingPart;
        private int _lastSendingCountParts;
        /// <summary>
        /// SendFile records every destination here, and TryWriteVDirUtil uses it to avoid resending
        /// the same utility file.
        /// </summary>
        private string _lastSendedFilePath;

        /// <summary>
        /// Runs after vdir is confirmed present. A null value ends the vdir stage with success
        /// instead.
        /// </summary>
        private System.Action ActionAfterVdirInstall;

        #endregion

        /// <summary>
        /// Has no timeout. The callbacks loop between script.run and the status file until the
        /// script is gone, then read /TM/ver, and only OnVersionTypeChecked or a failure sets the
        /// event.
        /// </summary>
        private bool WaitUpdateEnd()
        {
            _stageCompletedEvent.Reset();

            Status = Properties.FirmwareRunUpdateScript;

            // A non-empty script.run means the install is still running, so OnScriptFileReaded
            // reads the status file next; an empty one leads to the version check.
            ReadFile(DestinationBackgroundScriptFilePath, OnScriptFileReaded);

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// Sleeps seconds * 2 times for 500 ms each; for example, 10 gives 20 sleeps, about 10 s.
        /// On cancellation it sets _stageCompletedEvent and returns early.
        /// </summary>
        private void WaitTimeout(int seconds, string title)
        {
            for (int i = 0; i < seconds*2; i++)
            {
                var token = GetCancellationTokenSource()?.Token;
                if (token.Value.IsCancellationRequested)
                {
                    this._logger.Info("Отмена операции: "+title);
                    this._stageCompletedEvent.Set();
                    return;
                }
                System.Threading.Thread.Sleep(DefaultTimeoutBetweenAttempsMs);
            }
        }

        /// <summary>
        /// Polls until the controller answers a command over IEC. With the extended wait, after the
        /// first success it waits 30 s more and polls again, so both answers are required.
        /// </summary>
        private bool WaitIECConnection(bool extendedWaitAfterReboot = true)
        {
            _stageCompletedEvent.Reset();
            _stageIsPassed = false;

            Status = Properties.FirmwareRunUpdateScript;

            // Gives the controller 10 s before the first poll.
            WaitTimeout(10, Status);

            // Reset only here, so the 4-minute limit in OnWaitingCommandIECCompleted covers both
            // poll rounds together.
            if (_watchCommand == null) _watchCommand = new Stopwatch();
            _watchCommand.Reset();
            _watchCommand.Start();

            StartWaitIECConnection();

            _stageCompletedEvent.WaitOne();
            _watchCommand.Stop();
            // _stageIsPassed is cleared before the second round, because StartWaitIECConnection
            // returns immediately while it is still true.
            if (extendedWaitAfterReboot)
            {
                _stageCompletedEvent.Reset();
                _stageIsPassed = false;
                Status = "Ожидание запуска контроллера";
                var itemExtendedWaitAfterRebootSeconds = 30;
                _logger.Debug($"Запущено расширенное ожидание подключения после перезагрузки: {itemExtendedWaitAfterRebootSeconds} сек");
                WaitTimeout(itemExtendedWaitAfterRebootSeconds, Status);

                if (_watchCommand == null) _watchCommand = new Stopwatch();
                _watchCommand.Start();

                // Continues the same stopwatch, without a reset.
                StartWaitIECConnection();

                _stageCompletedEvent.WaitOne();
                _watchCommand.Stop();
            }
            return _stageIsPassed;
        }

        /// <summary>
        /// Up to three enable attempts, 200 ms apart, each of which may write twice. OPC channels
        /// skip the attempts and report success.
        /// </summary>
        private bool ReActiveServiceMode()
        {
            if(_kp.OnLinuxWithOPCChannel())
                return true;
            // Cleared first, so that if every attempt fails, a later disable request does nothing.
            _serviceModeActivity = false;
            for (int i = 0; i < CountTryToReActiveServiceMode; i++)
            {
                _logger.Trace("Попытка включения сервисного режима №{0}", i + 1);
                if (SetServiceMode(true, true))
                {
                    _logger.Trace("Сервисный режим включен");
                    return true;
                }
                System.Threading.Thread.Sleep(200);
            }
            _logger.Trace("Не удалось включить сервисный режим");
            return false;
        }

        private bool ActiveServiceMode()
        {
            return SetServiceMode(true, true);
        }


        private bool DeactivateServiceMode(bool lookAtCancelation = true)
        {
            return SetServiceMode(false, lookAtCancelation);
        }

        /// <summary>
        /// Passes at once, without traffic, on OPC channels, when hot reserve on Linux is
        /// unsupported or inactive, or when asked to disable while this run never enabled it.
        /// Otherwise it writes the boolean to IEC parameter 8749, with two attempts.
        /// </summary>
        private bool SetServiceMode(bool enable, bool lookAtCancelation = true)
        {
            // Example: DeactivateServiceMode after a run in which ActiveServiceMode passed early
            // leaves _serviceModeActivity false, so it returns true here with no write.
            if (_kp.OnLinuxWithOPCChannel() ||
                !_kp.SupportHotReserveOnLinux() ||
                !_kp.HotReserveActive || (!enable && !_serviceModeActivity))
            {
                _stageIsPassed = true;
                return _stageIsPassed;
            }

            _stageCompletedEvent.Reset();
            if (_watchCommand == null) _watchCommand = new Stopwatch();
            _watchCommand.Start();
            Status = enable ? "Включение сервисного режима" : "Отключение сервисного режима";
            ParamVariant paramVariant = new ParamVariant();
            paramVariant.SetValue(enable);
            Dictionary<int, lib60870.ParamVariant> parameters = new Dictionary<int, ParamVariant>
            {
                { 8749, paramVariant }
            };

            // The write runs on another task while this thread blocks below; OnWritedParameters,
            // or NotifyFail on a failed sub-service, sets the event.
            Task.Factory.StartNew(() => WriteIECParameters(parameters, 2));
            _stageCompletedEvent.WaitOne();
            _watchCommand.Stop();
            if (_stageIsPassed)
                _serviceModeActivity = enable;
            return _stageIsPassed;
        }

        /// <summary>
        /// Writes base + fileNum into IEC parameter 4431; on a direct channel it also writes true
        /// into parameter 1606 in the same request. fileNum 0 is used once, after the last part.
        /// </summary>
        private bool SetIECOptionPartOfFile(int fileNum)
        {
            _stageCompletedEvent.Reset();
            if (_watchCommand == null) _watchCommand = new Stopwatch();
            _watchCommand.Start();
            Status = (fileNum == 0) ? "Завершение процесса обновления" : "Подготовка контроллера к отправке файла обновления";
            // Example: base 1000 and fileNum 2 write 1002; fileNum 0 writes 1000.
            int numberUpdate = _startOptionFile + fileNum;
            _logger.Trace($"Установка номера файла обновления {numberUpdate}");
            ParamVariant paramType = new ParamVariant();
            paramType.SetValue(numberUpdate);
            Dictionary<int, lib60870.ParamVariant> parameters = new Dictionary<int, ParamVariant>();
            // Only the direct channel adds the second parameter; on OPC only 4431 is written.
            if (_kp.OnLinuxWithDirectChannel())
            {
                ParamVariant paramIsForTFTP = new ParamVariant();
                paramIsForTFTP.SetValue(true);
                parameters[1606] = paramIsForTFTP;
            }
            parameters[4431] = paramType;
            Task.Factory.StartNew(() => WriteIECParameters(parameters, 2));
            _stageCompletedEvent.WaitOne();
            _watchCommand.Stop();
            return _stageIsPassed;
        }

        /// <summary>
        /// Starts the poll loop on a separate task and blocks until
        /// OnReadedFileNumberUpdateParameter, a timeout or a cancellation sets the event.
        /// </summary>
        private bool WaitIECOptionPartOfFileAccepted(int fileNum)
        {
            if (!_kp.OnLinuxWithDirectChannel() && !_kp.OnLinuxWithOPCChannel())
                return false;
            _stageCompletedEvent.Reset();
            if (_watchCommand == null) _watchCommand = new Stopwatch();
            _watchCommand.Start();
            int numberUpdate = _startOptionFile + fileNum;
            _logger.Trace($"Пакет обновления №{fileNum}: Запуск процесса ожидания завершения обновления для {numberUpdate}");
            Status = Properties.FirmwareRunUpdateScript;
            // Reads back the same parameter 4431 that SetIECOptionPartOfFile wrote.
            var iecOption = new Dictionary<int, TypeSurvey> { { 4431, TypeSurvey.ModbusReserveControllerOnly } };
            Task.Factory.StartNew(() => WaitIECOptionPartOfFile(_kp.Agent, iecOption, fileNum, numberUpdate));
            _stageCompletedEvent.WaitOne();
            _watchCommand.Stop();
            _logger.Trace($"Пакет обновления №{fileNum}: Процесс обновления завершен");
            return _stageIsPassed;
        }

        /// <summary>
        /// One poll round. It fails the stage once _watchCommand passes 5 minutes, otherwise sleeps
        /// about 15 s in 500 ms steps while watching for cancellation, then reads the parameter.
        /// The read's callback calls back into this method to continue the loop.
        /// </summary>
        private void WaitIECOptionPartOfFile(AgentController agent, IDictionary<int, TypeSurvey> addrs, int fileNum, int numberUpdate)
        {
            // Elapsed also includes time from earlier stages that started the stopwatch without
            // resetting it.
            if (_watchCommand != null)
            {
                if (_watchCommand.Elapsed.TotalMinutes > UpdateSoftwarePartByIECTimeoutMinutes)
                {
                    _stageIsPassed = false;
                    this.Status = String.Format(StatusErrorUpdatePartTemplate, fileNum);
                    this._stageCompletedEvent.Set();
                    return;
                }
            }

            {
                var start = DateTime.Now;
                var token = GetCancellationTokenSource()?.Token;
                // Seconds is the seconds component, which equals the elapsed whole seconds while
                // under a minute, so the loop ends after about 15 s.
                while ((DateTime.Now - start).Seconds < UpdateSoftwarePartByIECOptionCheckPeriodSeconds)
                {
                    if (token.Value.IsCancellationRequested)
                    {
                        _stageIsPassed = false;
                        this._stageCompletedEvent.Set();
                        _logger.Info("Отмена операции: Чтение текущего статуса обновления");
                        return;
                    }
                    System.Threading.Thread.Sleep(DefaultTimeoutBetweenAttempsMs);
                }

                this._logger.Trace("Чтение текущего статуса обновления");
                {
                    // Each round creates a new read sub-service on the current IEC connection,
                    // with the run's cancellation token.
                    var subService = new ConfigReaderWriter(agent, ConfigOperationType.ReadCustomParameters, this.Locator(), null, null, _hotReserveType, addrs);
                    subService.SetCancellation(token.Value);
                    subService.SetIecConnection(_iecConnection);
                    this.RunSubServiceLite(subService, (s, a) => this.OnReadedFileNumberUpdateParameter(s, a, agent, addrs, fileNum, numberUpdate));
                }
            }
        }

        /// <summary>
        /// The parameters go out as one write sub-service. OnWritedParameters may call this again
        /// with one fewer attempt.
        /// </summary>
        private void WriteIECParameters(IDictionary<int, lib60870.ParamVariant> parameters, int numberAttempts = 2)
        {
            if (!_kp.OnLinuxWithDirectChannel() && !_kp.OnLinuxWithOPCChannel())
            {
                _stageIsPassed = false;
                this._stageCompletedEvent.Set();
                return;
            }

            var subService = new ConfigReaderWriter(_kp.Agent, ConfigOperationType.WriteCustomParameters, this.Locator(), null, parameters, _hotReserveType, null);


            subService.SetCancellation(GetCancellationTokenSource().Token);

            subService.SetIecConnection(_iecConnection);

            // Through RunSubservice, a failed write goes to NotifyFail, which sets Failed and the
            // event, and OnWritedParameters is not called.
            RunSubservice(subService, (s, e) => this.OnWritedParameters(s, e, parameters, numberAttempts));
        }

        /// <summary>
        /// Sends a directory-listing command for "/" over IEC as file entry 250, encoded in code
        /// page 1251. OnWaitingCommandIECCompleted decides whether to retry.
        /// </summary>
        private void StartWaitIECConnection()
        {
            if (_stageIsPassed)
                return;

            AgentControllerIEC agent;

            if (_kp.OnLinux(out agent) && agent != null)
            {
                // Returns early when an earlier round has already passed.
                var lastCheckCommand = ControllerCommands.CheckFilesInDirectory("/", false, false, false);
                byte[] lastCheckContent = Encoding.GetEncoding(1251).GetBytes(lastCheckCommand);

                _logger.Info("Выполнение команды:[\r\n{0}\r\n], {1} байт", lastCheckCommand, lastCheckContent.Length);

                var parseFiles = new Dictionary<int, byte[]>
                {
                    { 250, lastCheckContent },
                };

                int allBytes = 0;
                foreach (var file in parseFiles)
                    allBytes += file.Value == null ? 0 : file.Value.Length;

                // The sub-service's displayed state is overridden with the current Status, so the
                // wait text stays on screen.
                var subService = new FileWriterIEC(agent, this._hotReserveType, this.Locator(), parseFiles, allBytes, true, false);

                subService.SetIecConnection(this._iecConnection);

                subService.SetCancellation(GetCancellationTokenSource().Token);
                subService.OverrideStateWriteFiles(Status);

                RunSubServiceLite(subService, OnWaitingCommandIECCompleted);
            }
            else
            {
                NotifyFail(string.Empty);
            }
        }

        /// <summary>
        /// Like WaitScriptEnd, with part numbers in the status text. When the two minutes pass,
        /// _stageIsPassed stays false, which also triggers the status-file dump.
        /// </summary>
        private bool WaitScriptEndParts(int numPart, int count)
        {
            _stageCompletedEvent.Reset();
            _stageIsPassed = false;

            Status = String.Format(PartsStateFormat, numPart, count, Properties.FirmwareRunUpdateScript);

            ReadFile(DestinationBackgroundScriptFilePath, OnScriptFileReadedIfNotExist);

            // Bounded wait: the stage fails if script.run has not disappeared within two minutes.
            _stageCompletedEvent.WaitOne(QnxUpdateScriptTimeoutMs);

            LoadStatusFileOfUpdateDataOnFailInLog();

            return _stageIsPassed;
        }

        private bool WaitScriptEnd()
        {
            _stageCompletedEvent.Reset();
            _stageIsPassed = false;

            Status = Properties.FirmwareRunUpdateScript;

            ReadFile(DestinationBackgroundScriptFilePath, OnScriptFileReadedIfNotExist);

            _stageCompletedEvent.WaitOne(QnxUpdateScriptTimeoutMs);

            LoadStatusFileOfUpdateDataOnFailInLog();

            return _stageIsPassed;
        }

        /// <summary>
        /// Runs only after an uncancelled failed stage. It reads the status file and waits up to 20
        /// s, so its content reaches the log.
        /// </summary>
        private void LoadStatusFileOfUpdateDataOnFailInLog()
        {
            if ((_cancelationToken != null && _cancelationToken.Token.IsCancellationRequested) || _stageIsPassed)
                return;

            _stageCompletedEvent.Reset();

            ReadFile(PathQnxStatusUpdateRes, OnStatusFileReadedAfterFail);
            _stageCompletedEvent.WaitOne(20000);
        }

        /// <summary>
        /// A failed read ends the stage. An empty file means the script has gone, which leads to
        /// the version check, and any content leads to the status poll.
        /// </summary>
        private void OnScriptFileReaded(object sender, ObjectCommandCompleteEventArgs e)
        {
            if (e.Command.Result != CommandResult.Successed)
            {
                _stageIsPassed = false;
                Status = Properties.FirmwareCheckScriptRunningStateFail;
                _stageCompletedEvent.Set();
                return;
            }

            var fileData = e.Command.ResultData.Get<byte[]>(PropertyType.C_PropType_Configuration_Data, new byte[0]);
            if (fileData == null || fileData.Length == 0)
            {
                Status = Properties.FirmwareUpdateCheckVersionOnEnd;
                ReadFile("/TM/ver", OnVersionTypeChecked);
            }
            else
            {
                ReadFile(PathQnxStatusUpdateRes, OnStatusFileReaded);
            }
        }

        /// <summary>
        /// On failure, and unless cancelled or past the 4-minute limit, it waits 10 s, drops the
        /// connection, reconnects silently and sends the listing command again.
        /// </summary>
        private void OnWaitingCommandIECCompleted(object sender, EventArgs e)
        {
            if (!((ControllerServiceBase)sender).Succeded)
            {
                this._stageIsPassed = false;
                var token = GetCancellationTokenSource()?.Token;
                if (token.Value.IsCancellationRequested)
                {
                    this._logger.Info("Отмена операции: Ожидание подключения к контроллеру");
                    this._stageCompletedEvent.Set();
                    return;
                }
                // Example: WaitIECConnection starts the stopwatch at 0, and a failure 4 min 10 s
                // later ends the wait with the connection error text.
                if (_watchCommand != null)
                {
                    if (_watchCommand.Elapsed.TotalMinutes > 4.0)
                    {
                        this._logger.Debug("Время ожидания подключения к контроллеру истекло (4 минуты)");
                        HandleErrorOnIECConnection(Properties.FailedWhenTryingToConnectToTheController);
                        this._stageCompletedEvent.Set();
                        return;
                    }
                }
                // The reconnect is silent, so a failed connect here does not call NotifyFail; the
                // loop simply tries again.
                this.WaitTimeout(10, "Ожидание подключения к контроллеру");
                this.Disconnect();
                this.TryIECConnect(true);
                this.StartWaitIECConnection();
            }
            else
            {
                this._stageIsPassed = true;
                this._stageCompletedEvent.Set();
            }
        }

        /// <summary>
        /// Polls script.run until a read comes back empty, which counts as "the script has
        /// finished". A failed read fails the stage, and a cancellation stops it.
        /// </summary>
        private void OnScriptFileReadedIfNotExist(object sender, ObjectCommandCompleteEventArgs e)
        {
            if (e.Command.Result != CommandResult.Successed)
            {
                _stageIsPassed = false;
                Status = Properties.FirmwareCheckScriptRunningStateFail;
                _stageCompletedEvent.Set();
                return;
            }

            var data = e.Command.ResultData == null ? new byte[0] : e.Command.ResultData.Get<byte[]>(PropertyType.C_PropType_Configuration_Data, new byte[0]);
            if (data == null || data.Length == 0)
            {
                _stageIsPassed = true;
                _stageCompletedEvent.Set();
                return;
            }

            if (_cancelationToken != null)
            {
                if (_cancelationToken.Token.IsCancellationRequested)
                {
                    _stageIsPassed = false;
                    _stageCompletedEvent.Set();
                    return;
                }
            }

            // Re-reads immediately, with no delay between polls; the caller's two-minute WaitOne
            // bounds the stage.
            ReadFile(DestinationBackgroundScriptFilePath, OnScriptFileReadedIfNotExist);
        }

        /// <summary>
        /// Logs the status file as a warning. A failed empty read is retried, while a successful
        /// empty read logs "пусто" and ends.
        /// </summary>
        private void OnStatusFileReadedAfterFail(object sender, ObjectCommandCompleteEventArgs e)
        {
            var fileData = e.Command.ResultData.Get<byte[]>(PropertyType.C_PropType_Configuration_Data, new byte[0]);
            if (fileData == null || fileData.Length == 0)
            {
                if (e.Command.Result == CommandResult.Successed)
                {
                    _logger.Warn("Статус обновления: пусто");
                    _stageCompletedEvent.Set();
                    return;
                }

                ReadFile(PathQnxStatusUpdateRes, OnStatusFileReadedAfterFail);
                return;
            }

            var str = Encoding.GetEncoding(1251).GetString(fileData);
            // Example: "a\nb\n" becomes "a" + separator + "b", because the trailing separator is
            // trimmed as a set of characters.
            str = str.Replace("\n", EndLineOfLogStringWithAnyLines).TrimEnd(EndLineOfLogStringWithAnyLines.ToArray());
            _logger.Warn("Статус обновления:");
            _logger.Warn("\"" + str + "\"");
            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// Loops on the status file while it has content. An empty read that is not Busy sends
        /// control back to the script-file check; an empty Busy read fails the stage.
        /// </summary>
        private void OnStatusFileReaded(object sender, ObjectCommandCompleteEventArgs e)
        {
            var fileData = e.Command.ResultData.Get<byte[]>(PropertyType.C_PropType_Configuration_Data, new byte[0]);
            if (fileData == null || fileData.Length == 0)
            {
                // The install scripts remove the status file last, so an empty read usually means
                // the script is done.
                if (e.Command.Result != CommandResult.Busy)
                {
                    ReadFile(DestinationBackgroundScriptFilePath, OnScriptFileReaded);
                    return;
                }

                _stageIsPassed = false;
                _stageCompletedEvent.Set();
                return;
            }

            var str = Encoding.GetEncoding(1251).GetString(fileData);

            var match = UpdateStatusRegEx.Match(str);
            if (match.Success)
            {
                try
                {
                    // Example: "3/6: COPY" during ziproot stage 8 gives 0.5, and Progress = 7/8 +
                    // 0.5/8 = 0.9375. A parse failure is logged and polling continues.
                    double partComplitedValue = double.Parse(match.Groups[1].Value) / double.Parse(match.Groups[2].Value);
                    var stateText = UpdateStepString(match.Groups[3].Value);
                    Status = String.Format(Properties.FirmwareUpdateApplyStep, stateText);

                    Progress = CalcProgress(null) + partComplitedValue / StagesCount();
                }
                catch (Exception ex)
                {
                    _logger.Error("Сбой при обработке строки статуса обновления '{0}': {1}", str, ex.Message);
                }
            }

            // Reads the status file again right away; the scripts overwrite it with ">", so each
            // read shows the latest step.
            ReadFile(PathQnxStatusUpdateRes, OnStatusFileReaded);
        }

        /// <summary>
        /// Unknown tokens are returned unchanged, so new script stages still show their raw name.
        /// </summary>
        private string UpdateStepString(string applyUpdateStageName)
        {
            switch (applyUpdateStageName)
            {
                case ApplyStageUnpack1:
                case ApplyStageUnpack2: return Properties.FirmwareUpdateApplyStepUnpack;
                case ApplyStageCopy: return Properties.FirmwareUpdateApplyStepCopy;
                case ApplyStageRescue: return Properties.FirmwareUpdateApplyStepRescue;
                case ApplyStageClean: return Properties.FirmwareUpdateApplyStepClean;
                case ApplyStageFinal: return Properties.FirmwareUpdateApplyStepFinal;
            }
            return applyUpdateStageName;
        }

        /// <summary>
        /// Compares the first line of /TM/ver, trimmed of CR and LF, with _firmware.Version. When
        /// the firmware carries no version, _stageIsPassed keeps the value left by the script
        /// upload stage, which is true on success.
        /// </summary>
        private void OnVersionTypeChecked(object sender, ObjectCommandCompleteEventArgs e)
        {
            var fileData = e.Command.ResultData.Get<byte[]>(PropertyType.C_PropType_Configuration_Data, new byte[0]);
            if (e.Command.Result == CommandResult.Successed)
            {
                var version = Encoding.GetEncoding(1251).GetString(fileData).Split('\n').FirstOrDefault().Trim('\n', '\r');
                if (!string.IsNullOrEmpty(_firmware.Version))
                {
                    // An exact, case-sensitive comparison of the two strings.
                    _stageIsPassed = version == _firmware.Version;
                }
                else
                {
                    // Reached only when the firmware version is empty; the version-compare branch
                    // above sets no Status.
                    Status = _stageIsPassed ? Properties.FirmwareUpdateCompleted : Properties.FirmwareUpdateFailed;
                }

            }
            else
            {
                _stageIsPassed = false;
                Status = $"{(global::Common.Strings.Properties.Resources.Error)}: {Properties.FirmwareUpdateFailed}";
            }
            _stageCompletedEvent.Set();
        }
        /// <summary>
        /// Divides StagesCnt and StagesComplitedCnt by 1048576 and shows them as MB. Example:
        /// 3145728 of 10485760 gives "3.00/10.00 MB", with the separators of the current culture.
        /// </summary>
        private string CalcTextProgress(ControllerServiceBase service)
        {
            if (!_sendFilesMode)
                return string.Empty;

            double stagesCnt = service.StagesCnt / 1048576.0;
            double stagesComplitedCnt = service.StagesComplitedCnt / 1048576.0;
            return string.Format("{0:N2}/{1:N2} MB", stagesComplitedCnt, stagesCnt);
        }
        /// <summary>
        /// Adds the running sub-service's Progress, or the command's, as a fraction of one stage.
        /// Example: 2 of 8 stages done plus a service at 0.5 gives 0.25 + 0.0625 = 0.3125; it
        /// returns 1 once every stage is counted.
        /// </summary>
        private double CalcProgress(IObjectCommand command, ControllerServiceBase service)
        {
            if (_stagesCompleted >= StagesCount())
                return 1;

            double result = _stagesCompleted / (double)StagesCount();
            if (service != null)
            {
                result += service.Progress / StagesCount();
            }
            else if (command != null)
            {
                result += command.Progress / StagesCount();
            }
            return result;
        }

        /// <summary>
        /// The handler is called whether the sub-service succeeded or not, so it must check
        /// Succeded itself. _subService keeps the reference after completion.
        /// </summary>
        protected void RunSubServiceLite(ControllerServiceBase subService, Action<object, EventArgs> onCompleteHandler)
        {
            if (onCompleteHandler == null)
                throw new ArgumentNullException("onCompleteHandler");

            subService.Completed += (sender, e) => { onCompleteHandler.Invoke(sender, e); };

            _subService = subService;
            subService.Run();
        }

        /// <summary>
        /// Forwards sub-service state into Status, Progress and TextProgress. On failure it calls
        /// NotifyFail with the service's error and skips the handler, so handlers run only on
        /// success.
        /// </summary>
        protected void RunSubservice(ControllerServiceBase subService, Action<object, EventArgs> onCompleteHandler)
        {
            if (onCompleteHandler == null)
                throw new ArgumentNullException("onCompleteHandler");

            subService.StateChanged += (sender, e) =>
                                                 {
                                                     var service = (ControllerServiceBase)sender;
                                                     if (!string.IsNullOrWhiteSpace(service.State))
                                                         Status = service.State;
                                                     Progress = CalcProgress(null, service);
                                                     TextProgress = CalcTextProgress(service);
                                                 };
            subService.Completed += (sender, e) =>
                                             {
                                                 _subService = null;
                                                 ControllerServiceBase service = (ControllerServiceBase)sender;
                                                 // NotifyFail sets the stage event, so the waiting
                                                 // stage wakes even though the handler is skipped.
                                                 if (!service.Succeded)
                                                 {
                                                     NotifyFail(service.ErrorMessage);
                                                     return;
                                                 }
                                                 TextProgress = CalcTextProgress(service);
                                                 onCompleteHandler.Invoke(sender, e);
                                             };
            _subService = subService;
            subService.Run();
        }

        /// <summary>
        /// Status is set before the event, so the worker sees the message once it wakes.
        /// </summary>
        protected void NotifyFail(string errorMessage)
        {
            Status = errorMessage;
            NotifyComplete(false);
        }

        /// <summary>
        /// Also clears Failed when called with true. It updates the stage result and wakes
        /// whichever stage is waiting.
        /// </summary>
        protected void NotifyComplete(bool succeded)
        {
            Failed = !succeded;
            _stageIsPassed = succeded;

            if (_stageCompletedEvent != null)
                _stageCompletedEvent.Set();
        }

        /// <summary>
        /// Runs a command string through a ConfigReaderWriter on the IEC connection. The handler
        /// sees every outcome, because RunSubServiceLite does not filter failures.
        /// </summary>
        private void RunCommand(string command, Action<object, EventArgs> onCompleteHandler)
        {
            var service = new ConfigReaderWriter(_kp.Agent, Locator(), command, _hotReserveType);

            service.SetCancellation(GetCancellationTokenSource().Token);
            service.SetIecConnection(_iecConnection);

            RunSubServiceLite(service, onCompleteHandler);
        }

        /// <summary>
        /// Output is captured only when a handler is given. With the default timeout of 0 the
        /// command always goes through PushCommand, after any timeout-aware manager gets the hot
        /// reserve type.
        /// </summary>
        private void RunCommandLine(string commandLine, Action<object, ObjectCommandCompleteEventArgs> onCompleteHandler, int timeoutMs = 0)
        {
            _logger.Trace("commandLine: {0}", commandLine);
            var command = CommandFactory.CreateCommandLineCommand(_addressSpace, _controllerObject, getOutput: onCompleteHandler != null, failIsFine: false, commands: new[] { commandLine });
            if (onCompleteHandler != null)
            {
                command.Completed += (sender, e) =>
                                          {
                                              onCompleteHandler.Invoke(sender, e);
                                          };
            }
            _stageCommand = command;
            // The timeout path needs both a positive timeout and the concrete CommandManager type.
            if (timeoutMs > 0 && _commandManager is CommandManager)
            {
                var cm = _commandManager as CommandManager;
                cm.SetHotReserveType(_hotReserveType);
                cm.PushCommandWithTimeout(command, timeoutMs);
                return;
            }
            var timeoutManager = _commandManager as ICommandManagerTimeout;
            if (timeoutManager != null)
                timeoutManager.SetHotReserveType(_hotReserveType);
            _commandManager.PushCommand(command);
        }

        /// <summary>
        /// File content arrives in ResultData under C_PropType_Configuration_Data. The callbacks
        /// here treat an empty result as a missing file, which is how script completion is
        /// detected.
        /// </summary>
        private void ReadFile(string sourcePath, Action<object, ObjectCommandCompleteEventArgs> onCompleteHandler)
        {
            _logger.Trace(sourcePath);
            var command = CommandFactory.CreateRecieveFileCommand(_addressSpace, _controllerObject, sourcePath);
            command.Completed += (sender, e) =>
                                      {
                                          onCompleteHandler.Invoke(sender, e);
                                      };

            _stageCommand = command;
            var timeoutManager = _commandManager as ICommandManagerTimeout;
            if (timeoutManager != null)
                timeoutManager.SetHotReserveType(_hotReserveType);
            _commandManager.PushCommand(command);
        }

        /// <summary>
        /// Recording the destination lets TryWriteVDirUtil notice that the utility it is about to
        /// write was the last file sent.
        /// </summary>
        private void SendFile(string destinationPath, byte[] content, Action<object, ObjectCommandCompleteEventArgs> onCompleteHandler, Action<object, ObjectCommandStateChangedEventArgs> onStateChangedHandler = null)
        {
            _logger.Info(String.Format("send '{0}'", destinationPath));
            _lastSendedFilePath = destinationPath;
            var command = CommandFactory.CreateSendFileCommand(_addressSpace, _controllerObject, destinationPath, content);
            command.Completed += (sender, e) =>
                                      {
                                          onCompleteHandler.Invoke(sender, e);
                                      };
            if (onStateChangedHandler != null)
                command.StateChanged += (sender, e) =>
                                              {
                                                  onStateChangedHandler.Invoke(sender, e);
                                              };

            _stageCommand = command;
            var timeoutManager = _commandManager as ICommandManagerTimeout;
            if (timeoutManager != null)
                timeoutManager.SetHotReserveType(_hotReserveType);
            _commandManager.PushCommand(command);
        }

        /// <summary>
        /// Makes script.run executable with mode 777 and runs a fixed command in the same command
        /// line; OnUpdateScriptRunCompleted records the result.
        /// </summary>
        private bool ExecuteScript()
        {
            _stageCompletedEvent.Reset();

            Status = Properties.FirmwareRunUpdateScript;

            RunCommandLine(ControllerCommands.ChmodFile(DestinationBackgroundScriptFilePath, 777) + ";/TM/melnoro -runcmd", OnUpdateScriptRunCompleted);
            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        private void OnUpdateScriptRunCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            _stageIsPassed = e.Command.Result == CommandResult.Successed;

            if (!_stageIsPassed)
            {
                Status = Properties.FirmwareUpdateScriptRunFail;
            }
            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// Only uploads the clearing script; the following WaitScriptEnd polls script.run until the
        /// script has removed itself.
        /// </summary>
        private bool SendClearTmpFolderScript()
        {
            _stageCompletedEvent.Reset();

            Status = Properties.FirmwareSendingUpdateScript;

            SendFile(DestinationBackgroundScriptFilePath, GenerateClearDir(DestinationTmpFolderPath), OnUpdateScriptSendCompleted, null);

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// Stores the part numbers for the failure text, then uploads the current part, with
        /// command progress flowing into Progress.
        /// </summary>
        private bool SendFirmwarePart(int numPart, int count)
        {
            _stageCompletedEvent.Reset();

            _lastSendingPart = numPart;
            _lastSendingCountParts = count;
            Status = String.Format(PartsStateFormat, _lastSendingPart, _lastSendingCountParts, Properties.FirmwareSending);

            // The bytes and name come from _firmwareParts' own current-part state, not from
            // numPart.
            var content = _firmwareParts.GetPartBytes();

            var packageName = _firmwareParts.GetCurrentPartName();

            var fullDestinationPath = PathQnxSoftwarePartsDestFolder + @"/" + packageName;
            SendFile(fullDestinationPath, content, OnFirmwareSendCompleted, OnCommandStateChanged);

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// After the listing is checked, a failed check copies the controller's status file into
        /// the log.
        /// </summary>
        private bool CheckCountFilesForPart()
        {
            _stageCompletedEvent.Reset();

            Status = "Проверяем целостность файлов обновления";

            RunCommandLine(ControllerCommands.CheckFilesInDirectory(PathQnxSoftwarePartsDestFolder, true, true, true), OnGetCountFilesCompleted);
            _stageCompletedEvent.WaitOne();

            LoadStatusFileOfUpdateDataOnFailInLog();

            return _stageIsPassed;
        }
        
        /// <summary>
        /// isOld is true only for a disk that FindedDiskInfo recognises as the older kind; an
        /// unrecognised disk fails the stage through NotifyFail.
        /// </summary>
        private bool CheckDiskTypeController(out bool isOld)
        {
            isOld = false;
            _param1Success = false;

            _stageCompletedEvent.Reset();

            Status = "Проверка диска контроллера";

            RunCommandLine(SpaceUsageCommandLine, OnGetDiskInfo);

            _stageCompletedEvent.WaitOne();

            isOld = _param1Success;

            return _stageIsPassed;
        }

        /// <summary>
        /// The out value is true when the process list already shows vdir serving the script
        /// folder.
        /// </summary>
        private bool CheckInstalledScriptFolder(out bool scriptFolderInstalled)
        {
            scriptFolderInstalled = false;
            _param1Success = false;

            _stageCompletedEvent.Reset();

            Status = "Проверка процессов";

            RunCommandLine(ControllerCommands.CheckStartedProcessesCommand(), OnCheckInstalledScriptFolder);

            _stageCompletedEvent.WaitOne();

            scriptFolderInstalled = _param1Success;

            return _stageIsPassed;
        }

        /// <summary>
        /// The out value is true when the process list already shows vdir serving the current temp
        /// folder.
        /// </summary>
        private bool CheckInstalledTmpFolder(out bool tmpInstalled)
        {
            tmpInstalled = false;
            _param1Success = false;

            _stageCompletedEvent.Reset();

            Status = "Проверка процессов";

            RunCommandLine(ControllerCommands.CheckStartedProcessesCommand(), OnCheckInstalledTmpFolder);

            _stageCompletedEvent.WaitOne();

            tmpInstalled = _param1Success;
            return _stageIsPassed;
        }

        /// <summary>
        /// A callback chain: check vdir, write it if missing, check again, then run the given
        /// action. The start callback moves to the next attempt index after a failure, and the
        /// stage ends when the action succeeds or no utility data is left.
        /// </summary>
        private bool CheckOrInstalledVdirUtilFor(System.Action actionAfterVdirInstall)
        {
            ActionAfterVdirInstall = actionAfterVdirInstall;
            _stageAttempNumber = 0;

            _stageCompletedEvent.Reset();


            Status = "Проверка наличия системных утилит";

            TryCheckAndInstallVdirUtil();

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// The attempt index selects the file set returned by UpdateUtilsOnController; null once
        /// none are left, which ends the install loop with a failure.
        /// </summary>
        private Melnoro.CfgFiles.Common.FileData GetVDirUtilData()
        {
            string script1, script2;
            var filesData = ModelConverterQnx.UpdateUtilsOnController(_stageAttempNumber, DestinationTmpFolderPath, out script1, out script2);
            if (!filesData.IsNullOrEmpty())
                return filesData.FirstOrDefault();
            return null;
        }

        /// <summary>
        /// The first script from UpdateUtilsOnController, for the current attempt and temp folder,
        /// is the vdir check command.
        /// </summary>
        private string GetVDirCheckScript()
        {
            string script;
            string script1, script2;
            var filesData = ModelConverterQnx.UpdateUtilsOnController(_stageAttempNumber, DestinationTmpFolderPath, out script1, out script2);
            script = script1;
            return script;
        }

        /// <summary>
        /// The second script, built for the current temp folder, starts vdir for that folder.
        /// </summary>
        private string GetVDirInstallTmpScript()
        {
            string script;
            string script1, script2;
            var filesData = ModelConverterQnx.UpdateUtilsOnController(_stageAttempNumber, DestinationTmpFolderPath, out script1, out script2);
            script = script2;
            return script;
        }

        /// <summary>
        /// The same second script, but built for the script folder instead of the temp folder.
        /// </summary>
        private string GetVDirInstallScriptPathScript()
        {
            string script;
            string script1, script2;
            var filesData = ModelConverterQnx.UpdateUtilsOnController(_stageAttempNumber, DestinationScriptPath, out script1, out script2);
            script = script2;
            return script;
        }

        private void TryCheckAndInstallVdirUtil()
        {
            RunCommandLine(GetVDirCheckScript(), OnCheckVdirUtil);
        }

        /// <summary>
        /// On a successful command, a vdir-missing message leads to writing the utility; otherwise
        /// the action runs, or the stage passes when no action is set. A failed command fails the
        /// stage.
        /// </summary>
        private void OnCheckVdirUtil(object sender, ObjectCommandCompleteEventArgs e)
        {
            string actionName = "Проверка системных утилит, необходимых для обновления ПО";
            if (e.Command.Result == CommandResult.Successed)
            {
                var resultData = e.Command.ResultData == null ? string.Empty : e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
                _logger.Info(actionName + "...Результат:" + resultData);
                var regex = new Regex(VDIRNotExistPattern);
                // Result is already known to be Successed here, so only the pattern match decides.
                if (!(e.Command.Result == CommandResult.Successed && !regex.Match(resultData).Success))
                {
                    TryWriteVDirUtil();
                    return;
                }

                // The action finishes the stage through its own command callback.
                if (ActionAfterVdirInstall == null)
                {
                    _stageIsPassed = true;
                    _stageCompletedEvent.Set();
                    return;
                }

                ActionAfterVdirInstall();
                return;
            }
            var info = _kp.Agent.GetConnectionString(_hotReserveType.IsReserveController(), true, true);
            _logger.Error(actionName + "... " + Properties.StateFail + " " + info);
            NotifyFail(actionName + "... " + Properties.StateFail);
            _stageIsPassed = false;
            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// Serves both the script-folder and temp-folder starts. Success needs a successful command
        /// whose output has no vdir-missing message; otherwise the next attempt index is tried.
        /// </summary>
        private void OnStartTMPFolderFromVDirUtil(object sender, ObjectCommandCompleteEventArgs e)
        {
            string actionName = "Проверка запуска установленной утилиты";
            var regex = new Regex(VDIRNotExistPattern);
            var resultData = e.Command.ResultData == null ? string.Empty : e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
            if (e.Command.Result == CommandResult.Successed && !regex.Match(resultData).Success)
                {
                    _logger.Info(actionName + "...Результат:" + resultData);
                    _stageIsPassed = true;
                    _stageCompletedEvent.Set();
                    return;
                }

            _logger.Info(actionName + "... " + Properties.StateFail + " Результат:" + resultData);
            _stageAttempNumber++;
            TryWriteVDirUtil();
        }

        /// <summary>
        /// Takes the utility for the current attempt. If that file was the last one sent, it moves
        /// to the next attempt first; with no data left it fails the stage.
        /// </summary>
        private void TryWriteVDirUtil()
        {
            string actionName = "Установка системных утилит";
            var utilData = GetVDirUtilData();
            // Example: attempt 0's file was written, but the check still reports vdir missing; the
            // path matches _lastSendedFilePath, so attempt 1's file is used.
            if (utilData != null && _lastSendedFilePath == utilData.Name)
            {
                _stageAttempNumber++;
                utilData = GetVDirUtilData();
            }

            if (utilData == null)
            {
                var info = _kp.Agent.GetConnectionString(_hotReserveType.IsReserveController(), true, true);
                _logger.Error(actionName + "... " + Properties.StateFail + " " + info);
                NotifyFail(actionName + "... " + Properties.StateFail);
                _stageIsPassed = false;
                _stageCompletedEvent.Set();
                return;
            }
            Status = actionName;
            var attemptText = _stageAttempNumber > 0 ? $". Попытка №{_stageAttempNumber + 1}" : string.Empty;
            _logger.Info("Установка утилиты {0}{1}", utilData.Name, attemptText);
            SendFile(utilData.Name, utilData.Content, OnWriteVDirUtil);
        }

        /// <summary>
        /// Both start methods report through OnStartTMPFolderFromVDirUtil.
        /// </summary>
        private void TryStartScriptFolderFromVDirUtil()
        {
            Status = "Запуск системных утилит";

            RunCommandLine(GetVDirInstallScriptPathScript(), OnStartTMPFolderFromVDirUtil);
        }
        private void TryStartTMPFolderFromVDirUtil()
        {
            Status = "Запуск системных утилит";

            RunCommandLine(GetVDirInstallTmpScript(), OnStartTMPFolderFromVDirUtil);
        }

        /// <summary>
        /// Each part has its own size requirement, looked up by part number before df runs.
        /// </summary>
        private bool CheckFreeSpaceForPart(int numPart, int count)
        {
            _stageCompletedEvent.Reset();

            Status = String.Format(PartsStateFormat, numPart, count, "Проверка свободного места для пакета обновления");

            // Stored in a field because the df callback has no other way to reach it.
            _firmwarePartFullSizeKB = _firmwareParts.GetPartFullSizeKB(numPart);

            RunCommandLine(SpaceUsageCommandLine, OnGetFreeSpaceCommandCompletedForPart);

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// Identifies the device over IEC; OnIdentificationKPReaded then checks that the firmware's
        /// device type is supported.
        /// </summary>
        private void IdentificationKP()
        {
            if (!_kp.OnLinuxWithDirectChannel() && !_kp.OnLinuxWithOPCChannel())
            {
                NotifyFail(string.Empty);
                return;
            }

            var info = _kp.Agent.GetConnectionString(_hotReserveType.IsReserveController(), true, true);
            _logger.Trace("Запуск идентификации для " + info);

            var service = new ConfigReaderWriter(_kp.Agent, ConfigOperationType.IdentificateCP, Locator(), null, null, _hotReserveType, null);
            service.SetCancellation(GetCancellationTokenSource().Token);
            service.SetIecConnection(_iecConnection);

            RunSubservice(service, OnIdentificationKPReaded);
        }

        /// <summary>
        /// The read starts on another task, because its retries sleep and recurse from the
        /// callbacks.
        /// </summary>
        private bool VersionIsCorrect(int fileNum)
        {
            _stageCompletedEvent.Reset();

            Task.Factory.StartNew(() => ReadAndCheckVersionSoftware(fileNum));
            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// On success it compares the first trimmed line of the command result with
        /// _firmware.Version. On failure it retries after 500 ms while attempts remain: starting
        /// from 3 that makes four reads in all before the stage fails.
        /// </summary>
        private void OnReadedVersionSoftwareByCommand(object sender, EventArgs e, int fileNum, int numberAttempts)
        {
            var service = sender as ConfigReaderWriter;
            if (service == null)
            {
                NotifyFail("Сервис по выполнению команд не найден");
                return;
            }
            // Returns without setting the stage event.
            if (service.IsCancelled())
            {
                _stageIsPassed = false;
                _logger.Info("Отмена операции: Чтение версии ПО");
                return;
            }

            var succedString = service.Succeded ? Properties.Successfully : Properties.Unsuccessfully;
            _logger.Trace("Чтение файла с версией ПО завершилось " + succedString);
            if (service.Succeded)
            {
                var version = string.Empty;
                var resultdata = service.ResultCommand;
                if (!string.IsNullOrWhiteSpace(resultdata))
                {
                    // An empty result leaves version empty, which matches only an empty
                    // _firmware.Version.
                    version = new StringReader(resultdata).ReadLine().Trim();
                }

                var firmwareName = System.IO.Path.GetFileName(_firmwarePath);
                this._logger.Trace("Версия ПО из файла " + firmwareName + DetailDelimeter + _firmware.Version);
                this._logger.Trace("Версия ПО из контроллера: " + version);
                
                _stageIsPassed = version == _firmware.Version;
                _stageCompletedEvent.Set();
            }
            else
            {
                // Each retry decrements the count: 3, 2, 1, then 0 fails.
                if (numberAttempts > 0)
                {
                    System.Threading.Thread.Sleep(DefaultTimeoutBetweenAttempsMs);
                    ReadAndCheckVersionSoftware(fileNum, --numberAttempts);
                    return;
                }
                HandleErrorOnIECConnection(Properties.FailedSoftwareVersionCheck);
                _stageIsPassed = false;
                _stageCompletedEvent.Set();
            }
        }

        /// <summary>
        /// Builds a copy command that places file n's version into the command result file, and
        /// runs it through RunCommand.
        /// </summary>
        private void ReadAndCheckVersionSoftware(int fileNum, int numberAttempts = 3)
        {
            string msgAction = $"Проверяем версию установленного ПО №{fileNum}";
            Status = msgAction;
            // The command is built per file number, so each part's version is read separately.
            string resultCmdFileCopyin = CMD_Kpr01m.CopyVersionSoftwareToResultCmdFile(fileNum, true);
            RunCommand(resultCmdFileCopyin, (sender, ev) => OnReadedVersionSoftwareByCommand(sender, ev, fileNum, numberAttempts));
        }

        /// <summary>
        /// Appends the connection's error text after ": " when there is one. Example: "Сбой" with
        /// connection error "timeout" gives "Сбой: timeout".
        /// </summary>
        private string GetErrorMessageFromIecConnection(string message)
        {
            var errorIECMessage = _iecConnection?.ErrorMessage();
            if (string.IsNullOrWhiteSpace(errorIECMessage))
                return message;
            var result = new StringBuilder(message);
            result.Append(DetailDelimeter);
            result.Append(errorIECMessage);
            return result.ToString();
        }

        /// <summary>
        /// Only changes Status; the caller still sets _stageIsPassed and the event.
        /// </summary>
        private void HandleErrorOnIECConnection(string message)
        {
            var errorMessage = GetErrorMessageFromIecConnection(message);
            if (string.IsNullOrWhiteSpace(errorMessage))
                return;

            Status = errorMessage;
        }

        private bool IdentificationKPSuccess()
        {
            _stageCompletedEvent.Reset();

            IdentificationKP();
            _stageCompletedEvent.WaitOne();
            return _stageIsPassed;
        }

        /// <summary>
        /// Each part is written to /tmp/update.tgz on the controller, with a local cache copy named
        /// under OutCachePath.
        /// </summary>
        private bool SendFirmwareIECParts(int numPart, int count, byte[] partData)
        {
            _stageCompletedEvent.Reset();

            var status = String.Format(PartsStateFormat, numPart, count, Properties.FirmwareSending);
            Status = status;
            _sendFilesMode = true;

            // CombineWin joins the controller path onto the local cache folder.
            var destinationPath = FileCache.OutCachePath(_kp).CombineWin("/tmp/update.tgz");
            var files = new List<FileData> { new FileData
            {
                Name = "/tmp/update.tgz",
                CacheName = destinationPath,
                Content = partData,
            } };
            SendFilesByIEC(files);

            _stageCompletedEvent.WaitOne();
            return _stageIsPassed;
        }

        /// <summary>
        /// Reads the whole firmware file into memory and sends it as /tmp/update.tgz.
        /// </summary>
        private bool SendFirmwareIEC()
        {
            _stageCompletedEvent.Reset();

            Status = Properties.FirmwareSending;
            _sendFilesMode = true;

            byte[] firmwareData = null;
            try
            {
                firmwareData = System.IO.File.ReadAllBytes(_firmwarePath);
            }
            catch (Exception)
            {
                _stageIsPassed = false;
                _stageCompletedEvent.Set();
            }

            var destinationPath = FileCache.OutCachePath(_kp).CombineWin("/tmp/update.tgz");
            var files = new List<FileData> { new FileData
            {
                Name = "/tmp/update.tgz",
                CacheName = destinationPath,
                Content = firmwareData,
            } };
            SendFilesByIEC(files);


            _stageCompletedEvent.WaitOne();
            return _stageIsPassed;
        }

        /// <summary>
        /// Requires a direct or OPC channel. The byte total sizes the writer's progress, and
        /// RunSubservice routes the writer's state into Status, Progress and TextProgress.
        /// </summary>
        private void SendFilesByIEC(IEnumerable<FileData> files)
        {
            if (!_kp.OnLinuxWithDirectChannel() && !_kp.OnLinuxWithOPCChannel())
            {
                NotifyFail(string.Empty);
                return;
            }

            // Null content counts as 0 bytes.
            int allBytes = 0;
            foreach (var file in files)
                allBytes += file.Content == null ? 0 : file.Content.Length;

            var writeFilesoService = new FileWriter(this._iecConnection, _kp.Agent, _hotReserveType, this.Locator(), files, allBytes, Status, false, false, true);

            writeFilesoService.SetCancellation(GetCancellationTokenSource().Token);

            RunSubservice(writeFilesoService, OnFirmwareSendByIECCompleted);
        }

        /// <summary>
        /// Uploads the ziproot archive with the file-send command instead of the IEC writer.
        /// </summary>
        private bool SendFirmware()
        {
            _stageCompletedEvent.Reset();

            Status = Properties.FirmwareSending;

            SendFile(PathQnxFirmwareTGZ, _firmware.Content, OnFirmwareSendCompleted, OnCommandStateChanged);

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// Builds the unpack script for part numPart of the total part count.
        /// </summary>
        private bool SendUpdateScriptPart(int numPart, int count)
        {
            _stageCompletedEvent.Reset();

            Status = String.Format(PartsStateFormat, numPart, count, Properties.FirmwareSendingUpdateScript);

            SendFile(DestinationBackgroundScriptFilePath, GenerateUpdateScriptPart(DestinationTmpFolderPath, numPart, _firmwareParts.CountParts), OnUpdateScriptSendCompleted, null);

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// Uploads the install-from-parts script; WaitUpdateEnd follows it.
        /// </summary>
        private bool SendUpdateFromPartsScript()
        {
            _stageCompletedEvent.Reset();

            Status = Properties.FirmwareSendingUpdateScript;

            SendFile(DestinationBackgroundScriptFilePath, GenerateUpdateFromPartsScript(), OnUpdateScriptSendCompleted, null);

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// Repeats MainStart's test on the file name after the last backslash to pick the script
        /// variant.
        /// </summary>
        private bool SendUpdateScript()
        {
            _stageCompletedEvent.Reset();

            Status = Properties.FirmwareSendingUpdateScript;

            if (_firmwarePath.Substring(_firmwarePath.LastIndexOf("\\") + 1).StartsWith("ziproot"))
            {
                SendFile(DestinationBackgroundScriptFilePath, GenerateUpdateScript_ziproot(PathQnxFirmwareTGZ), OnUpdateScriptSendCompleted, null);
            }
            else
            {
                SendFile(DestinationBackgroundScriptFilePath, GenerateUpdateScript(PathQnxFirmwareTGZ), OnUpdateScriptSendCompleted, null);
            }

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// The command's own progress counts as a fraction of one stage.
        /// </summary>
        private void OnCommandStateChanged(object sender, ObjectCommandStateChangedEventArgs e)
        {
            Progress = CalcProgress(e.Command);
        }

        /// <summary>
        /// Example: 5 of 21 stages done and a send at 0.4 give 5/21 + 0.4/21, about 0.257.
        /// </summary>
        private double CalcProgress(IObjectCommand command)
        {
            if (_stagesCompleted >= StagesCount())
                return 1;

            double result = _stagesCompleted / (double)StagesCount();
            if (command != null)
            {
                result += command.Progress / StagesCount();
            }
            return result;
        }

        /// <summary>
        /// Retries while attempts remain, but sets the event only on success or on the last
        /// attempt. On cancellation the event is set only when this call was already the last
        /// attempt.
        /// </summary>
        private void OnWritedParameters(object sender, EventArgs args, IDictionary<int, lib60870.ParamVariant> parameters, int numberAttempts)
        {
            int paramCount = parameters.IsNullOrEmpty() ? 0 : parameters.Count;
            bool isLast = numberAttempts <= 1;
            try
            {
                var token = GetCancellationTokenSource()?.Token;
                if (token.Value.IsCancellationRequested)
                {
                    this._logger.Info("Отмена операции: Запись параметров");
                    return;
                }

                var subService = sender as ControllerServiceBase;
                _stageIsPassed = subService.Succeded;
                var succedString = _stageIsPassed ? Properties.Successfully : Properties.Unsuccessfully;
                _logger.Info("Параметры в количестве {0} шт записаны: {1}", paramCount, succedString);
                // Example: starting with 2, a failure calls WriteIECParameters with 1, and that
                // call's callback is the last attempt.
                if (!_stageIsPassed && numberAttempts > 1)
                {
                    this._logger.Info("Повторяем попытку записи параметров в количестве {0} шт", paramCount);
                    this.WriteIECParameters(parameters, --numberAttempts);
                    return;
                }

                if (!_stageIsPassed)
                {
                    HandleErrorOnIECConnection(Properties.FailureToWriteValueToIECAddress);
                }
            }
            finally
            {
                // Earlier failed attempts must not wake the stage, or it would read a result
                // before the retry finishes.
                if (_stageIsPassed || isLast)
                    _stageCompletedEvent.Set();
            }

        }

        /// <summary>
        /// Decides the poll outcome. A value equal to base + n passes, -(base + n) keeps polling,
        /// and any other value fails with that code. A failed or missing read keeps polling unless
        /// cancelled.
        /// </summary>
        private void OnReadedFileNumberUpdateParameter(object sender, EventArgs args, AgentController agent, IDictionary<int, TypeSurvey> addrs, int fileNum, int numberUpdate)
        {
            var success = (sender as ControllerServiceBase).Succeded;
            var service = sender as ConfigReaderWriter;
            if (service == null)
            {
                this.WaitIECOptionPartOfFile(agent, addrs, fileNum, numberUpdate);
                return;
            }
            ParamVariant fileStatus;
            // A read that succeeded but lacks parameter 4431 is treated like a failed read.
            if (!success || !service.CustomParameters.TryGetValue(4431, out fileStatus))
            {
                if (service != null && service.IsCancelled())
                {
                    _stageIsPassed = false;
                    this._stageCompletedEvent.Set();
                    this._logger.Info("Отмена операции: Чтение параметров");
                    return;
                }
                this.WaitIECOptionPartOfFile(agent, addrs, fileNum, numberUpdate);
                return;
            }
            int updateStatus = fileStatus.ToInt();
            _logger.Trace($"Статус обновления: {updateStatus}");
            // Example: base 1000 and file 2 pass on 1002.
            if (updateStatus == numberUpdate)
            {
                _stageIsPassed = true;
                this._stageCompletedEvent.Set();
                return;
            }
            // Example: -1002 keeps polling, while 5 fails with "Пакет обновления 2, Код ошибки 5".
            int errorStatus = -1 * numberUpdate;
            if (updateStatus != errorStatus)
            {
                _stageIsPassed = false;
                var subMessage = String.Format(StatusErrorUpdatePartExtensionCodeTemplate, fileNum, updateStatus);
                var message = String.Format(StatusErrorUpdatePartTemplate, subMessage);
                this._logger.Error(message);
                this.Status = message;
                this._stageCompletedEvent.Set();
                return;
            }
            else
            {
                this.WaitIECOptionPartOfFile(agent, addrs, fileNum, numberUpdate);
                return;
            }
        }

        /// <summary>
        /// Passes when identification succeeds and the firmware's device type is either undefined
        /// or supported by the controller. The finally block wakes the stage even on cancellation.
        /// </summary>
        private void OnIdentificationKPReaded(object sender, EventArgs args)
        {
            try
            {
                if ((sender as ControllerServiceBase).Succeded)
                {
                    // An undefined device type is not checked against the controller.
                    if (_firmware != null && _firmware.DeviceType != UpdateDeviceType.Undefined)
                    {
                        _stageIsPassed = _kp.IsSupportUpdateType(_firmware.DeviceType);
                        if (!_stageIsPassed)
                        {
                            var msg = "Обнаружено несоответствие между типом прошивки и исполнением контроллера";
                            Status = msg;
                            this._logger.Warn(msg);
                        }
                    }
                    else
                    {
                        _stageIsPassed = true;
                    }
                }
                else
                {
                    this._stageIsPassed = false;
                    var token = GetCancellationTokenSource()?.Token;
                    if (token.Value.IsCancellationRequested)
                    {
                        this._logger.Info("Отмена операции: Идентификация устройства");
                        return;
                    }
                    HandleErrorOnIECConnection(Properties.FaildeDeviceIdentification);
                }
            }
            finally
            {
                _stageCompletedEvent.Set();
            }
        }

        /// <summary>
        /// Reached only on success through RunSubservice; a failed send goes to NotifyFail instead.
        /// </summary>
        private void OnFirmwareSendByIECCompleted(object sender, EventArgs args)
        {
            _stageIsPassed = (sender as ControllerServiceBase).Succeded;

            if (!_stageIsPassed)
            {
                HandleErrorOnIECConnection(Properties.FirmwareSendFail);
            }

            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// Used for both the ziproot archive and the parts; the part numbers in the failure text
        /// are those of the last SendFirmwarePart call.
        /// </summary>
        private void OnFirmwareSendCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            _stageIsPassed = e.Command.Result == CommandResult.Successed;

            if (!_stageIsPassed)
            {
                Status = String.Format(PartsStateFormat, _lastSendingPart, _lastSendingCountParts, Properties.FirmwareSendFail);
            }
            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// A successful write goes back to the vdir check, so the utility's presence is confirmed
        /// before use. A failed write moves to the next attempt's file.
        /// </summary>
        private void OnWriteVDirUtil(object sender, ObjectCommandCompleteEventArgs e)
        {
            var utilData = GetVDirUtilData();
            var utilName = utilData != null ? utilData.Name : "vdir";
            if (e.Command.Result == CommandResult.Successed)
            {
                _logger.Info("Утилита {0} успешно установлена", utilName);
                TryCheckAndInstallVdirUtil();
                return;
            }
            _logger.Info("Утилита {0} не была установлена. Пробуем установить по другому пути", utilName);
            _stageAttempNumber++;
            TryWriteVDirUtil();
        }

        /// <summary>
        /// Shared by every script upload; it confirms the upload only, not the script's run.
        /// </summary>
        private void OnUpdateScriptSendCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            _stageIsPassed = e.Command.Result == CommandResult.Successed;

            if (!_stageIsPassed)
            {
                Status = Properties.FirmwareUpdateScriptSendFail;
            }
            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// Builds a shell script with LF line endings in code page 1251. It logs to the status
        /// file, clears the folder, then deletes itself with "rm $0", which WaitScriptEnd detects
        /// as completion.
        /// </summary>
        private byte[] GenerateClearDir(string firmwareDestinationPath)
        {
            var sb = new StringBuilder();
            sb.Append("#!/bin/sh\n");
            sb.Append(string.Format("echo 'Start clear {1}' >> {0}\n", PathQnxStatusUpdateRes, firmwareDestinationPath));
            if (firmwareDestinationPath == "/tmp_update/")
            {
                sb.Append(String.Format("rm -rf {1} > {0}\n", PathQnxStatusUpdateRes, firmwareDestinationPath));
            }
            else
            {
                sb.Append(String.Format("rm -r {1}* > {0}\n", PathQnxStatusUpdateRes, firmwareDestinationPath));
            }
            sb.Append(string.Format("echo 'Cleared {1}' >> {0}\n", PathQnxStatusUpdateRes, firmwareDestinationPath));
            sb.Append("rm $0 >> " + PathQnxStatusUpdateRes + "\n");
            sb.Append(string.Format("echo 'Script execution is complited' >> {0}\n", PathQnxStatusUpdateRes));
            return Encoding.GetEncoding(1251).GetBytes(sb.ToString());
        }

        /// <summary>
        /// Unpacks one part inside SWParts and then deletes the part's files and the script itself.
        /// Its status lines use "&gt;" for the first line and "&gt;&gt;" after it, so the file
        /// holds the whole run for the failure log.
        /// </summary>
        private byte[] GenerateUpdateScriptPart(string firmwareDestinationPath, int numPart, int allPartsCount)
        {
            var sb = new StringBuilder();
            sb.Append("#!/bin/sh\n");

            // раскладываем архив
            sb.Append("mkdir " + PathQnxSoftwarePartsDestFolder + "\n");
            sb.Append("cd " + PathQnxSoftwarePartsDestFolder + "\n");
            // Example: part 2 of 5 runs "gzip -fd P2.tar.gz", then "tar -xf P2.tar", then "rm
            // P2.tar.gz P2.tar".
            var pname = "P" + numPart.ToString() + ".tar";
            var tgzname = pname + ".gz";
            sb.Append(string.Format("echo 'Extract parts {2}/{3}: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageUnpack1, numPart, allPartsCount));
            sb.Append(string.Format("gzip -fd {0} >> {1}\n", tgzname, PathQnxStatusUpdateRes));
            sb.Append(string.Format("echo 'Extract parts {2}/{3}: {1}' >> {0}\n", PathQnxStatusUpdateRes, ApplyStageUnpack2, numPart, allPartsCount));
            sb.Append(string.Format("tar -xf {0} >> {1}\n", pname, PathQnxStatusUpdateRes));
            sb.Append(string.Format("rm {0} {1} >> {2}\n", tgzname, pname, PathQnxStatusUpdateRes));
            sb.Append("rm $0 >> " + PathQnxStatusUpdateRes + "\n");
            sb.Append(string.Format("echo 'Script execution is complited' >> {0}\n", PathQnxStatusUpdateRes));
            return Encoding.GetEncoding(1251).GetBytes(sb.ToString());
        }

        /// <summary>
        /// Installs the tree unpacked from the parts. The status lines use "&gt;", so
        /// OnStatusFileReaded always sees the latest step. The script ends by deleting the status
        /// file and itself, which ends WaitUpdateEnd's loop.
        /// </summary>
        private byte[] GenerateUpdateFromPartsScript()
        {
            var partPath = PathQnxSoftwarePartsDestFolder + "/";
            var originTMPFolder = partPath + "NS";

            var sb = new StringBuilder();
            sb.Append("#!/bin/sh\n");

            // Example: "1/5: BAK" in the status file shows the rescue text at one fifth of the
            // current stage.
            sb.Append(string.Format("echo '1/5: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageRescue));
            sb.Append("rm /TM/fscn /Rescue/fscn\n");
            sb.Append("slay -f fscn\n");
            sb.Append("cp -cf " + originTMPFolder + "/TM/info.* /TM\n");
            sb.Append("rm -r /Rescue\n");


            sb.Append(String.Format("echo '2/5: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageCopy));

            sb.Append("cp -cfr " + originTMPFolder + " /\n");


            sb.Append(String.Format("echo '3/5: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageClean));
            sb.Append("rm -r " + originTMPFolder + "\n");

            sb.Append(String.Format("echo '4/5: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageFinal));

            sb.Append("chmod -R 0777 /home/*\n");
            sb.Append("rm -R /TM/god /TM/sbor\n");
            sb.Append("ln -f -s /TM/ipse144 /TM/god\n");
            sb.Append("ln -f -s /TM/sbor_detect /TM/sbor\n");
            sb.Append("mv -f " + partPath + "ver /TM\n");
            sb.Append("rm /bin/iu_*\n");
            // Moving ver into /TM before these removals is what OnVersionTypeChecked later reads.
            sb.Append("rm " + partPath + "\n");
            sb.Append(String.Format("rm {0}\n", PathQnxStatusUpdateRes));
            sb.Append("rm $0\n");

            return Encoding.GetEncoding(1251).GetBytes(sb.ToString());
        }
        /// <summary>
        /// Unpacks the uploaded .tar.gz in the temp folder, copies the unpacked NS tree to the
        /// root, adjusts permissions and links, and moves ver into /TM. Status lines "0/6" to "5/6"
        /// feed OnStatusFileReaded.
        /// </summary>
        private byte[] GenerateUpdateScript(string firmwareDestinationPath)
        {
            var originTMPFolder = DestinationTmpFolderPath + "NS";
            var origintgzFirmware = DestinationTmpFolderPath + "OS";

            var sb = new StringBuilder();
            sb.Append("#!/bin/sh\n");
            sb.Append("cd " + DestinationTmpFolderPath + "\n");
            // Removes leftovers of an earlier run before unpacking.
            sb.Append("rm -r " + originTMPFolder + " " + origintgzFirmware + "\n");


            var fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(firmwareDestinationPath);
            sb.Append(String.Format("rm {0}\n", fileNameWithoutExtension));

            // Example: the archive /tmp/ph_firmware.tar.gz unpacks with "gzip -fd
            // ph_firmware.tar.gz", then "tar -xf ph_firmware.tar".
            sb.Append(String.Format("echo '0/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageUnpack1));
            sb.Append("sleep 5\n");
            sb.Append(String.Format("gzip -fd {0}\n", System.IO.Path.GetFileName(firmwareDestinationPath)));

            sb.Append(String.Format("echo '1/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageUnpack2));
            sb.Append(String.Format("tar -xf {0}\n", fileNameWithoutExtension));

            // The first name is the absolute path of the archive, the second the relative name of
            // the unpacked tar file.
            sb.Append(String.Format("rm {0} {1}\n", firmwareDestinationPath, fileNameWithoutExtension));


            sb.Append(String.Format("echo '2/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageRescue));
            sb.Append("rm /TM/fscn /Rescue/fscn\n");
            sb.Append("slay -f fscn\n");
            sb.Append("cp -cf " + originTMPFolder + "/TM/info.* /TM\n");
            sb.Append("rm -r /Rescue\n");


            sb.Append(String.Format("echo '3/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageCopy));

            sb.Append("cp -cfr " + originTMPFolder + " /\n");


            sb.Append(String.Format("echo '4/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageClean));
            sb.Append("rm -r " + originTMPFolder + " " + origintgzFirmware + "\n");

            sb.Append(String.Format("echo '5/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageFinal));
            sb.Append("chmod -R 0666 /home/www/html/*\n");
            sb.Append("chmod 0777 /home /home/www /home/www/cgi /home/www/html /home/www/html/img /home/www/html/img/mp1 /home/www/html/img/mp2 /home/www/html/_ssi\n");
            sb.Append("rm -R /TM/god /TM/sbor\n");
            sb.Append("ln -f -s /TM/ipse144 /TM/god\n");
            sb.Append("ln -f -s /TM/sbor_detect /TM/sbor\n");
            sb.Append("mv -f " + DestinationTmpFolderPath + "ver /TM\n");
            sb.Append("rm /bin/iu_*\n");
            sb.Append("rm $0\n");
            sb.Append(String.Format("rm {0}\n", PathQnxStatusUpdateRes));

            return Encoding.GetEncoding(1251).GetBytes(sb.ToString());
        }

        /// <summary>
        /// Moves the archive into NS and unpacks it there, so the archive's own contents become the
        /// tree copied to the root. It has no permission step and no move of ver.
        /// </summary>
        private byte[] GenerateUpdateScript_ziproot(string firmwareDestinationPath)
        {
            var originTMPFolder = DestinationTmpFolderPath + "NS";
            var origintgzFirmware = DestinationTmpFolderPath + "OS";

            var sb = new StringBuilder();
            sb.Append("#!/bin/sh\n");
            sb.Append("cd " + DestinationTmpFolderPath + "\n");
            sb.Append("rm -r " + originTMPFolder + " " + origintgzFirmware + "\n");


            var fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(firmwareDestinationPath);
            sb.Append(String.Format("rm {0}\n", fileNameWithoutExtension));

            sb.Append(String.Format("echo '0/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageUnpack1));
            sb.Append("sleep 5\n");

            // NS and OS are created fresh after the removal above, and the archive is then moved
            // into NS.
            sb.Append("mkdir " + originTMPFolder + "\n");
            sb.Append("mkdir " + origintgzFirmware + "\n");
            sb.Append("mv " + firmwareDestinationPath + " " + originTMPFolder + "\n");

            sb.Append("cd " + originTMPFolder + "\n");
            sb.Append(String.Format("gzip -fd {0}\n", System.IO.Path.GetFileName(firmwareDestinationPath)));

            sb.Append(String.Format("echo '1/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageUnpack2));
            sb.Append(String.Format("tar -xf {0}\n", fileNameWithoutExtension));
            firmwareDestinationPath = firmwareDestinationPath.Insert(firmwareDestinationPath.Substring(1).IndexOf("/") + 1, "/NS");
            sb.Append(String.Format("rm {0}\n", fileNameWithoutExtension));


            sb.Append(String.Format("echo '2/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageRescue));
            sb.Append("rm /TM/fscn /Rescue/fscn\n");
            sb.Append("slay -f fscn\n");
            sb.Append("cp -cf " + originTMPFolder + "/TM/info.* /TM/\n");
            sb.Append("rm -r /Rescue\n");


            sb.Append(String.Format("echo '3/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageCopy));

            sb.Append("cp -cfr " + originTMPFolder + " /\n");


            sb.Append(String.Format("echo '4/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageClean));
            sb.Append("rm -r " + originTMPFolder + " " + origintgzFirmware + "\n");

            sb.Append(String.Format("echo '5/6: {1}' > {0}\n", PathQnxStatusUpdateRes, ApplyStageFinal));
            sb.Append("rm -R /TM/god /TM/sbor\n");
            sb.Append("ln -f -s /TM/ipse144 /TM/god\n");
            sb.Append("ln -f -s /TM/sbor_detect /TM/sbor\n");
            sb.Append("rm /bin/iu_*\n");
            sb.Append("rm $0\n");
            sb.Append(String.Format("rm {0}\n", PathQnxStatusUpdateRes));

            return Encoding.GetEncoding(1251).GetBytes(sb.ToString());
        }

        /// <summary>
        /// Runs the Preparer sub-service for the controller-side service that the update depends
        /// on, and waits for its result.
        /// </summary>
        private bool InstallIfNeedServices()
        {
            _stageCompletedEvent.Reset();
            _stageIsPassed = false;

            Status = Properties.GetVersionMelnoroService;

            // Uses ServiceLocator.Current directly, the same locator that Locator() returns.
            Preparer subService = new Preparer(_kp.Agent, ServiceLocator.Current, _hotReserveType, PrepareType.PrepareMelnoroService);

            RunSubservice(subService, OnControllerPrepared);

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// Passes only when the sender is a Preparer that succeeded. The stage event is set on
        /// every path, so the worker never waits on it forever.
        /// </summary>
        private void OnControllerPrepared(object sender, EventArgs args)
        {
            var prepared = sender as Preparer;
            if (prepared == null)
            {
                Status = "Не удалось обновить сервис для обновления ПО";
                _stageCompletedEvent.Set();
                return;
            }

            if (prepared.Succeded)
            {
                _stageIsPassed = true;
                _stageCompletedEvent.Set();
                return;
            }

            Status = "Не удалось обновить сервис для обновления ПО";
            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// Always passes.
        /// </summary>
        private bool PrepareFirmware()
        {
            return true;
        }

        /// <summary>
        /// Builds the part set from the local firmware file. A false result sets no Status, so the
        /// stage fails with the previous message still shown.
        /// </summary>
        private bool PrepareFirmwareParts()
        {
            _firmwareParts = new FirmwareParts(_firmwarePath);
            
            if (!_firmwareParts.IsPrepared)
                return false;

            _logger.Info($"Обновление ПО: Для отправки на контроллер подготовлено {_firmwareParts.CountFilesInParts()} файлов");

            return true;
        }

        /// <summary>
        /// df plus an ls of /bin/safe in one command; the callback uses the ls outcome to decide
        /// whether space is checked at all.
        /// </summary>
        private bool CheckFreeSpace()
        {
            _stageCompletedEvent.Reset();

            Status = Properties.FirmwareCheckingFreeSpace;
            RunCommandLine(SpaceUsageCommandLine + "; ls /bin/safe", OnGetFreeSpaceCommandCompleted);

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// Filters out echoed "ls " lines, maps each listed file name, minus the SWParts prefix, to
        /// its size, and asks _firmwareParts to verify the map. An empty listing or a failed
        /// command fails the stage.
        /// </summary>
        private void OnGetCountFilesCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            _stageIsPassed = false;
            // проверяем
            if (e.Command.Result == CommandResult.Successed)
            {
                var resultdata = e.Command.ResultData == null ? string.Empty : e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
                // Echoed command lines would otherwise be parsed as file entries.
                var strings = resultdata.Split(new[] { '\n' }).Select(l => l.TrimEnd('\r')).Where(l => !l.StartsWith("ls "));
                resultdata = strings != null ? string.Join("\n", strings) : string.Empty;

                if (!string.IsNullOrWhiteSpace(resultdata))
                {
                    var strArray = resultdata.Split(new[] { '\n' });
                    var results = new Dictionary<string, int>();
                    foreach (var str in strArray)
                    {
                        var match = FileInfoWithSize.Match(str);
                        if (match.Success && match.Groups.Count >= 3)
                        {
                            var sizeStr = match.Groups[1].ToString().Trim();
                            var nameStr = match.Groups[2].ToString().Trim();
                            try
                            {
                                // Leaves names relative to SWParts, the form CheckFilesInParts
                                // receives.
                                nameStr = nameStr.Replace(PathQnxSoftwarePartsDestFolder, string.Empty);
                            }
                            catch (ArgumentException exc)
                            {
                                this._logger.Error("Обработка результата выполнения команды: {0}", exc.Message);
                                this.NotifyFail("Сбой при проверке количества отправленных файлов");
                                break;
                            }
                            int size;
                            if (int.TryParse(sizeStr, out size))
                            {
                                // A duplicate name keeps the last size seen.
                                results[nameStr] = size;
                            }
                        }

                    }
                    _logger.Info("Найдены следующие файлы обновления на контроллере и их размеры:");
                    foreach (var result in results)
                    {
                        _logger.Info("\t{0} - {1} байт", result.Key, result.Value);
                    }
                    {
                        IList<string> errors;
                        // Each reported error is logged before the stage fails through NotifyFail.
                        if (!_firmwareParts.CheckFilesInParts(results, out errors))
                        {
                            _logger.Error("Ошибка в передаче некоторых файлов обновления:");
                            foreach (var error in errors)
                            {
                                _logger.Error("\t{0}", error);
                            }
                            NotifyFail("Ошибка в передаче некоторых файлов обновления");
                        }
                        else
                        {
                            _stageIsPassed = true;
                        }
                    }
                }
                else
                {
                    NotifyFail("Сбой при проверке количества отправленных файлов");
                }
            }
            else
            {
                NotifyFail("Сбой при проверке количества отправленных файлов");
            }

            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// Passes when DecodingCommands.FindedDiskInfo recognises a disk in the df output. When it
        /// does not, the output is logged line by line and the stage fails through NotifyFail.
        /// </summary>
        private void OnGetDiskInfo(object sender, ObjectCommandCompleteEventArgs e)
        {
            _stageIsPassed = false;
            if (e.Command.Result == CommandResult.Successed)
            {
                var resultdata = e.Command.ResultData == null ? string.Empty : e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
                var strings = resultdata.Split(new[] { '\n' })?.Select(l => l.TrimEnd('\r'));
                bool isOldController;
                // isOldController is meaningful only when the disk was recognised.
                bool removableDiskData = DecodingCommands.FindedDiskInfo(strings, out isOldController);


                if (!removableDiskData)
                {
                    NotifyFail("Не удалось определить жесткий диск контроллера");
                    _logger.Error("Не найден диск контроллера:");

                    if (!strings.IsNullOrEmpty())
                    {
                        foreach (var str in strings)
                        {
                            _logger.Error("\t{0}", str);
                        }
                    }
                }
                else {
                    _stageIsPassed = true;
                }
                // True only for a recognised disk of the older kind (the one with partitions). The
                // caller reads this as isOld, so that disk selects /tmp_update/.
                _param1Success = removableDiskData && isOldController;
            }
            else
            {
                NotifyFail("Ошибка при проверке диска контроллера");
            }

            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// The command's success is enough to pass; the regex result only tells the caller whether
        /// vdir already serves the script folder.
        /// </summary>
        private void OnCheckInstalledScriptFolder(object sender, ObjectCommandCompleteEventArgs e)
        {
            _stageIsPassed = false;
            // проверяем
            if (e.Command.Result == CommandResult.Successed)
            {
                _stageIsPassed = true;
                var resultdata = e.Command.ResultData == null ? string.Empty : e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
                // Example: a process line containing "vdir ... -n /tmp " followed by a newline
                // matches.
                var regex = new Regex(CreatedScriptPathWithVDIRPattern);
                _param1Success = regex.Match(resultdata).Success;
            }
            else
            {
                NotifyFail("Ошибка при проверке запущенных процессов");
            }

            _stageCompletedEvent.Set();
        }

        private void OnCheckInstalledTmpFolder(object sender, ObjectCommandCompleteEventArgs e)
        {
            _stageIsPassed = false;
            // проверяем
            if (e.Command.Result == CommandResult.Successed)
            {
                _stageIsPassed = true;
                var resultdata = e.Command.ResultData == null ? string.Empty : e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
                var regex = new Regex(CreatedTMPWithVDIRPattern);
                _param1Success = regex.Match(resultdata).Success;
            }
            else
            {
                NotifyFail("Ошибка при проверке запущенных процессов");
            }

            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// Needs a df line ending in "/". Without one the stage fails with no new Status. A
        /// free-space value of -1 fails through NotifyFail, and too little space fails with a
        /// message that also sets Failed only through the worker.
        /// </summary>
        private void OnGetFreeSpaceCommandCompletedForPart(object sender, ObjectCommandCompleteEventArgs e)
        {
            _stageIsPassed = false;

            if (e.Command.Result == CommandResult.Successed)
            {
                var resultdata = e.Command.ResultData == null ? string.Empty : e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
                var strings = resultdata.Split(new[] { '\n' })?.Select(l => l.TrimEnd('\r'));
                // Only the presence of this line is checked; the size is parsed from all lines by
                // DecodingCommands.
                resultdata = strings != null && strings.Count() > 0 ? strings.FirstOrDefault(l => l.EndsWith("/")) : string.Empty;

                if (!string.IsNullOrWhiteSpace(resultdata))
                {
                    bool parseCompleted;
                    // Returns -1 when no free-space value can be parsed.
                    var size = DecodingCommands.FindFreeSpaceKBInCommandResults(strings, out parseCompleted);
                    if (size != -1)
                    {
                        // Example: a part needing 2048 KB fails against 1000 KB free, and the
                        // status shows both values.
                        if (size >= _firmwarePartFullSizeKB)
                        {
                            _stageIsPassed = true;
                        }
                        else
                        {
                            Status = global::Common.Strings.Properties.Resources.Error + ": " + String.Format(Properties.FirmwareCheckingFreeSpaceNeedMore, _firmwarePartFullSizeKB, size);
                        }
                    }
                    else
                    {
                        NotifyFail(Properties.FirmwareCheckingFreeSpaceFailure);
                    }
                }
            }
            else
            {
                NotifyFail(Properties.FirmwareCheckingFreeSpaceFailure);
            }

            _stageCompletedEvent.Set();

        }

        /// <summary>
        /// Passes without checking size when no line starts with "ls: No such file", that is, when
        /// /bin/safe exists. Otherwise it parses the root line and compares its free value with the
        /// required space divided by 1024.
        /// </summary>
        private void OnGetFreeSpaceCommandCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            _stageIsPassed = false;

            if (e.Command.Result == CommandResult.Successed)
            {
                var resultdata = e.Command.ResultData == null ? string.Empty : e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
                var strings = resultdata.Split(new[] { '\n' })?.Select(l => l.TrimEnd('\r'));
                resultdata = strings != null && strings.Count() > 0 ? strings.FirstOrDefault(l => l.EndsWith("/")) : string.Empty;

                if (!string.IsNullOrWhiteSpace(resultdata))
                {
                    // The ls error line stands for a missing /bin/safe; only then is free space
                    // compared.
                    if (!strings.Any(a => a.StartsWith("ls: No such file")))
                    {
                        _stageIsPassed = true;
                    }
                    else
                    {
                        var match = FreeSpaceRegEx.Match(resultdata);
                        if (match.Success)
                        {
                            long blocks = long.Parse(match.Groups[1].Value);
                            // Integer division in bytes: 10485760 required gives 10240, so a df
                            // value of 8000 fails with both numbers shown.
                            if (blocks >= _firmware.RequiredFreeSpace / 1024)
                            {
                                _stageIsPassed = true;
                            }
                            else
                            {
                                Status = global::Common.Strings.Properties.Resources.Error + ": " + string.Format(Properties.FirmwareCheckingFreeSpaceNeedMore, _firmware.RequiredFreeSpace / 1024, blocks);
                            }
                        }
                        else
                        {
                            Status = Properties.FirmwareCheckingFreeSpaceFailure;
                        }
                    }
                }
            }
            else
            {
                Status = Properties.FirmwareCheckingFreeSpaceFailure;
            }

            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// The combined ls output decides compatibility with the loaded firmware.
        /// </summary>
        private bool CheckSoftwareStructure()
        {
            _stageCompletedEvent.Reset();

            Status = Properties.FirmwareDetectingSoftwareStructure;

            _containsAuth = false;
            _containsMsgdt = false;
            RunCommandLine(CheckInstalledFirmwareStructureCommandLine, OnCheckFirmwareStructureCommandLine);

            _stageCompletedEvent.WaitOne();

            return _stageIsPassed;
        }

        /// <summary>
        /// On success, compatibility decides the result and an incompatible controller gets an
        /// error status; a failed command fails with its own status.
        /// </summary>
        private void OnCheckFirmwareStructureCommandLine(object sender, ObjectCommandCompleteEventArgs e)
        {
            if (e.Command.Result == CommandResult.Successed)
            {
                string result = e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
                // Removes the echoed command and the "path)" fragments, so each path counts only
                // where it appears in another form.
                result = result.Replace(CheckInstalledFirmwareStructureCommandLine, string.Empty).Replace("/TM/auth)", string.Empty).Replace("/TM/msgdt)", string.Empty).Replace("/bin/safe)", string.Empty);
                _containsAuth = result.Contains("/auth");
                _containsMsgdt = result.Contains("/msgdt");
                _containsSafe = result.Contains("/bin/safe");
                _stageIsPassed = IsFirmwareCompatible();

                if (!_stageIsPassed)
                {
                    Status = global::Common.Strings.Properties.Resources.Error + ": " + Properties.FirmwareKPHaveIncompatibleSoftware;
                }
            }
            else
            {
                _stageIsPassed = false;
                Status = Properties.FirmwareCheckKpSoftwareStructureFail;
            }

            _stageCompletedEvent.Set();
        }

        /// <summary>
        /// New firmware passes in every case. Undefined firmware passes only with auth present. Any
        /// other type passes with safe, msgdt or auth present. Example: a controller with none of
        /// the three accepts only New.
        /// </summary>
        private bool IsFirmwareCompatible()
        {
            bool Compatible = false;

            if (_containsSafe && _firmware.Type != FirmwareType.Undefined)
            {
                Compatible = true;
            }
            else if (_containsMsgdt && _firmware.Type != FirmwareType.Undefined)
            {
                Compatible = true;
            }
            else if (_containsAuth && _firmware.Type != FirmwareType.New)
            {
                Compatible = true;
            }
            else if (_firmware.Type == FirmwareType.New)
            {
                Compatible = true;
            }

            return Compatible;
        }

        /// <summary>
        /// A constructor exception becomes an error status; no other checks of the firmware happen
        /// here.
        /// </summary>
        private bool LoadAndCheckFirmware()
        {
            try
            {
                Status = Properties.CheckingFirmware;

                _firmware = new Firmware(_firmwarePath);
            }
            catch (Exception e)
            {
                Status = global::Common.Strings.Properties.Resources.Error + DetailDelimeter + e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Progress is recomputed from the stage count alone, which drops any in-stage fraction.
        /// </summary>
        private void NextStage()
        {
            _stagesCompleted += 1;
            Progress = CalcProgress(null);
        }

        /// <summary>
        /// Recomputed on every progress update from the current type and parts.
        /// </summary>
        private int StagesCount()
        {
            switch (_typeUpdate)
            {
                default:
                case TypeUpdate.QNX_ZROOT:
                    return StagesCountQNX;
                case TypeUpdate.QNX_PARTS:
                    // Uses 20 parts until _firmwareParts exists with a positive count: 9 + 20 * 4
                    // = 89 at first, then for example 9 + 3 * 4 = 21 once three parts are known.
                    return StagesCountQNXParts + (_firmwareParts == null || _firmwareParts.CountParts <= 0 ? 20 : _firmwareParts.CountParts) * StagesCountQNXItemPart;
                case TypeUpdate.LINUX_IEC:
                    return StagesCountLinux;
                case TypeUpdate.LINUX_IEC_PARTS:
                    return StagesCountLinux + (_firmwarePath == null ? 0 : _firmware.CountParts) * StagesCountLinuxItemPart;
                case TypeUpdate.LINUX_IEC_PARTS_OPTION_CHECK:
                    return StagesCountLinuxWithOptionCheck + (_firmwarePath == null ? 0 : _firmware.CountParts) * StagesCountLinuxWithOptionCheckItemPart;
            }
        }

        /// <summary>
        /// False when no controller was resolved.
        /// </summary>
        private bool SupportSoftwareUpdateWithCheck()
        {
            return _kp != null && _kp.SupportSoftwareUpdateWithCheck();
        }

        /// <summary>
        /// Opens the connection, attaches the current cancellation token, then checks it; the
        /// service's own error is used when the check reports none.
        /// </summary>
        private void InitIECConnection(AgentControllerIEC agent, out string errorMessage)
        {
            errorMessage = string.Empty;
            var info = agent.GetConnectionString(_hotReserveType.IsReserveController(), true, true);
            string errorService;
            _iecConnection = IECConnectionService.ConnectTo(agent, this._hotReserveType, out errorService, false, 2);
            var token = GetCancellationTokenSource()?.Token;
            if (_iecConnection != null)
                _iecConnection.SetCancellation(token.Value);
            bool connected = IsIECConnectedAndTryConnect(agent, out errorMessage);
            if (string.IsNullOrWhiteSpace(errorMessage))
                errorMessage = errorService;
            var result = connected ? Properties.Successfully : Properties.Unsuccessfully;
            _logger.Trace("Подключение прошло " + result);

        }

        /// <summary>
        /// Delegates to the connection's own connect-if-needed check and discards its message.
        /// </summary>
        private bool IsIECConnectedAndTryConnect()
        {
            return _iecConnection != null && _iecConnection.IsConnectedAndTryConnect(out _);
        }

        /// <summary>
        /// Non-OPC channels report true without any check.
        /// </summary>
        private bool IsIECConnected()
        {
            if (!_kp.OnLinuxWithOPCChannel())
                return true;
            if (!_kp.OnLinux(out AgentControllerIEC agent))
                return false;
            bool result = IsIECConnectedAndTryConnect(agent, out string errorMessage);
            if (!result) _logger.Error(errorMessage);
            return result;
        }

        /// <summary>
        /// Builds the failure text from the connection string and the connection's error message.
        /// </summary>
        private bool IsIECConnectedAndTryConnect(AgentControllerIEC agent, out string errorMessage)
        {
            errorMessage = string.Empty;
            var info = agent.GetConnectionString(_hotReserveType.IsReserveController(), true, true);

            bool connected = IsIECConnectedAndTryConnect();
            if (!connected)
            {
                var error = _iecConnection != null ? _iecConnection.ErrorMessage() : string.Empty;
                errorMessage = Strings.PermamentTemplates.GetTextWithExplanation("Не удалось подключиться к " + info, error);
            }
            return connected;
        }

        /// <summary>
        /// Reuses an existing connection and creates one only when none is held. On cancellation it
        /// disconnects and returns false. A failure logs the reason and, unless silent, fails the
        /// stage through NotifyFail.
        /// </summary>
        private bool TryIECConnect(bool silent = false)
        {
            // OPC channels need no IEC connection here.
            if (_kp.OnLinuxWithOPCChannel())
                return true;

            if (!_kp.OnLinux(out AgentControllerIEC agent) || agent == null)
            {
                DisconnectIEC();
                return false;
            }

            string errMsg = string.Empty;
            // After DisconnectIEC this is null again, so the retry loop in
            // OnWaitingCommandIECCompleted gets a new connection.
            if (_iecConnection == null)
            {
                InitIECConnection(agent, out errMsg);
            }

            var token = GetCancellationTokenSource()?.Token;
            if (token.Value.IsCancellationRequested)
            {
                this._logger.Info("Отмена операции: Подключение к устройству");
                Disconnect();
                return false;
            }

            bool connected = _iecConnection != null && _iecConnection.IsConnected();
            if (!connected)
            {
                var info = agent.GetConnectionString(_hotReserveType.IsReserveController(), true, true);
                if (_iecConnection != null && string.IsNullOrWhiteSpace(errMsg))
                    errMsg = _iecConnection.ErrorMessage();
                var connestionErrorMessage = Strings.PermamentTemplates.GetTextWithExplanation("Не удалось подключиться к " + info, errMsg);
                _logger.Error(connestionErrorMessage);
                // Silent retries from the connection wait must not set Failed; the wait's own
                // 4-minute limit ends that loop.
                if (!silent)
                    NotifyFail(connestionErrorMessage);
            }
            return connected;
        }

        /// <summary>
        /// The single disconnect point used by the flows and the retry loop.
        /// </summary>
        private void Disconnect()
        {
            DisconnectIEC();
        }

        /// <summary>
        /// Nulling the field lets the next TryIECConnect create a new connection.
        /// </summary>
        private void DisconnectIEC()
        {
            if (_iecConnection == null)
                return;

            _iecConnection.Disconnect();
            _iecConnection = null;
        }

        /// <summary>
        /// All sub-services here resolve their services through ServiceLocator.Current, not through
        /// the locator passed to the constructor.
        /// </summary>
        private IServiceLocator Locator() { return ServiceLocator.Current; }
    }
}
