using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Melnoro.CfgFiles;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.RAY;
using Melnoro.IecLibrary;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.CommandLine;
using Melnoro.Strings.Properties;
using CommonServiceLocator;
using NLog;

namespace Melnoro.Model.Services.FileTransfer
{
    /// <summary>
    /// Класс считывает конфигурацию с удаленного контроллера и выполняет ее обработку
    /// </summary>
    public class ConfigReader : ControllerServiceBase
    {
        #region Поля

        /// <summary>
        /// Selects which branch of the reading chain runs: full, accounting or hot standby.
        /// </summary>
        private readonly ConfigSet _configSet;
        /// <summary>Делегат, вызываемый при обработке полученных csv-файлов с информацией об устройствах</summary>
        private readonly Action<IEnumerable<DeviceDescriptor>> _detectDeviceTypeHandler;
        /// <summary>Экземпляр класса конверции данных QNX Neutrino</summary>
        private ModelConverterQnx _interpreterQNX;
        /// <summary>Экземпляр класса конверции данных Linux</summary>
        private ModelConverterLinux _interpreterLinux;
        private string _cachePath;
        private readonly Action<Action> _uiInvoker;

        /// <summary>Логгер</summary>
        private Logger _logger;

        #endregion Поля

        /// <summary>
        /// Конструктор класса ConfigReader для QNX Neutrino
        /// </summary>
        /// <param name="controllerAgent">ControllerAgent, с которым работает служба</param>
        /// <param name="services">Сервисы доступные для службы</param>
        /// <param name="configSet">Набор данных которые необходимо получить с контроллера</param>
        /// <param name="detectDeviceTypeHandler">Список делегатов, определяющих тип устройства</param>
        /// <param name="uiInvoker">Делегат UI-потока приложения</param>
        /// <param name="hotReserveType">Горячий резерв, с которым работает служба</param>
        public ConfigReader(AgentController controllerAgent,
            IServiceLocator services,
            ConfigSet configSet,
            Action<IEnumerable<DeviceDescriptor>> detectDeviceTypeHandler,
            Action<Action> uiInvoker,
            KP_HotReserveType hotReserveType)
            : base(controllerAgent, services, CountStages(controllerAgent), hotReserveType, ProgressType.SubService)
        {
            _configSet = configSet;
            _detectDeviceTypeHandler = detectDeviceTypeHandler;
            _uiInvoker = uiInvoker;
            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Получает количество стадий работы с даннным КП
        /// </summary>
        /// <param name="agent">agent</param>
        /// <returns>Количество стадий работы</returns>
        private static int CountStages(AgentController agent)
        {
            // The Linux path with an OPC channel uses a longer stage count (8) than the QNX path
            // (4). This must stay in step with the NextStage calls made along each chain.
            return agent.OnLinuxWithOPCChannel() ? 8 : 4;
        }

        /// <summary>
        /// Запуск действий, в ходе которых запускается таймер Timeout для действий службы
        /// </summary>
        public override void Run()
        {
            base.Run();

            _logger.Info(String.Format(Resources.StartReadingControllerConfigurationTemplate, Agent.Physical.Name));

            // Stored before branching because every later handler parses files from this cache
            // directory.
            _cachePath = FileCache.CachePath(Agent.Physical);

            if (Agent.OnLinuxWithOPCChannel())
            {
                ReadLinuxConfiguration();
                return;
            }

            ReadQNXConfiguration();
        }

        /// <summary>
        /// Запускает процесс чтения конфигурации с Linux
        /// </summary>
        private void ReadLinuxConfiguration()
        {
            _interpreterLinux = new ModelConverterLinux();
            if (_configSet == ConfigSet.HotStandby)
            {
                ReadHotStandbyLinux();
                return;
            }

            ReadFirstPartLinux();
        }

        /// <summary>
        /// Запускает процесс чтения конфигурации с QNX
        /// </summary>
        private void ReadQNXConfiguration()
        {
            _interpreterQNX = new ModelConverterQnx();

            // && binds tighter than ||. The preparation script is skipped only for Accounting or
            // HotStandby when an OPC connection exists; every other case goes through the
            // preparation script first.
            if (_configSet != ConfigSet.Accounting &&
                _configSet != ConfigSet.HotStandby ||
                !Agent.HasOPCConnection())
            {
                var preScript = _interpreterQNX.ToModelPrepare(false);
                if (preScript != null)
                {
                    SendAndRunScript(preScript, OnPreScriptSended, true);
                    return;
                }

                ReadConfig();
            }
            else
            {
                // In the accounting and hot-standby cases with OPC, the controller is read
                // directly without any preparation script.
                ReadConfig();
            }
        }

        /// <summary>
        /// Выбор набора файлов для чтения с контроллера
        /// </summary>
        private void ReadConfig()
        {
            switch (_configSet)
            {
                case ConfigSet.HotStandby:
                    ReadHotStandbyFirstPart();
                    break;
                case ConfigSet.Accounting:
                    ReadAccountingFirstPart();
                    break;
                default:
                    ReadFirstPartQNX();
                    break;
            }
        }

        /// <summary>
        /// Чтение первой порции файлов при считывании конфигурации ГР
        /// </summary>
        private void ReadHotStandbyFirstPart()
        {
            if (StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            string cachePath = FileCache.CachePath(Agent.Physical);

            _logger.Info("Формирование списка для чтения уставок ГР");

            // The phase-1 list is materialized here so the file reader gets a fixed set of names.
            var readingList = _interpreterQNX.ToModelHotStandbyPhase1(cachePath, Agent.Physical).ToArray();
            ReadFiles(readingList, OnHotStandbyFirstPartLightReaded);
        }

        /// <summary>
        /// Чтение первой порции файлов учета потребляемой энергии
        /// </summary>
        private void ReadAccountingFirstPart()
        {
            if (StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            string cachePath = FileCache.CachePath(Agent.Physical);

            _logger.Info(Resources.CreatingListForReadingMeteringSettings);

            // With an OPC connection, a light two-step chain is used; without one, a three-step
            // chain reads a second batch of files.
            if (Agent.HasOPCConnection())
            {
                var readingList = _interpreterQNX.ToModelAccountingLightPhase1(cachePath, Agent.Physical).ToArray();

                ReadFiles(readingList, OnAccountingFirstPartLightReaded);
            }
            else
            {
                var readingList = _interpreterQNX.ToModelAccountingPhase1(cachePath, Agent.Physical).ToArray();
                ReadFiles(readingList, OnAccountingFirstPartReaded);
            }
        }

        /// <summary>
        /// Обработчик окончания чтения первой порции дополнительных файлов 
        /// </summary>
        /// <param name="service">Служба-диспетчер разделения файлов по устройствам при чтении ГР</param>
        private void OnHotStandbyFirstPartLightReaded(ControllerServiceBase service)
        {
            _logger.Info(Resources.ProcessingListFiles);

            if (!service.Succeded)
            {
                NotifyComplete(false);
                return;
            }

            State = Resources.ParseConfigPhase2;
            // Model updates are made through the UI invoker, so the model is only changed on the
            // UI thread.
            _uiInvoker(() =>
            {
                _interpreterQNX.ToModelHotStandbyPhase2(_cachePath, Agent.Physical, _detectDeviceTypeHandler);
            });

            _logger.Info(Resources.ReadingConfigurationFinished);

            NotifyComplete(true);
        }

        /// <summary>
        /// Обработчик окончания чтения первой порции дополнительных файлов 
        /// </summary>
        /// <param name="service">Служба-диспетчер разделения файлов по устройствам при чтении КУЭ</param>
        private void OnAccountingFirstPartLightReaded(ControllerServiceBase service)
        {
            _logger.Info(Resources.ProcessingListFiles);

            if (!service.Succeded)
            {
                NotifyComplete(false);
                return;
            }

            State = Resources.ParseConfigPhase2;
            _uiInvoker(() =>
            {
                _interpreterQNX.ToModelAccountingLightPhase2(_cachePath, Agent.Physical, _detectDeviceTypeHandler);
            });

            _logger.Info(Resources.ReadingConfigurationFinished);

            NotifyComplete(true);
        }

        /// <summary>
        /// Обработчик окончания чтения первой порции дополнительных
        /// файлов при считывании конфигурации учета потребляемой энергии
        /// </summary>
        /// <param name="service">Служба-диспетчер разделения файлов по устройствам при чтении ГР</param>
        private void OnAccountingFirstPartReaded(ControllerServiceBase service)
        {
            _logger.Info(Resources.ProcessingFilesOfFirstListAndGeneratingSecondList);

            if (!service.Succeded)
            {
                NotifyComplete(false);
                return;
            }

            State = Resources.ParseConfigPhase2;
            // Assigned inside the invoked lambda. The code after it relies on the invoker running
            // the lambda before it returns.
            string[] readingList = null;
            try
            {
                _uiInvoker(() =>
                {
                    readingList = _interpreterQNX.ToModelAccountingPhase2(_cachePath, Agent.Physical).ToArray();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, Resources.Phase2ProcessingFailed);
                NotifyFail(ex.Message);
                return;
            }

            // An empty second list means there is nothing more to read, and the run ends as
            // successful.
            if (readingList.Length == 0)
            {
                NotifyComplete(true);
                return;
            }

            // The stop check comes after parsing, so a stop request still lets the parsed phase
            // finish before further reading is refused.
            if (StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            ReadFiles(readingList, OnAccountingSecondPartReaded);
        }

        /// <summary>
        /// Обработчик окончания чтения второй порции дополнительных
        /// файлов при считывании конфигурации учета потребляемой энергии
        /// </summary>
        /// <param name="service">Служба-диспетчер разделения файлов по устройствам при чтении ГР</param>
        private void OnAccountingSecondPartReaded(ControllerServiceBase service)
        {
            _logger.Info(Resources.ProcessingFilesOfSecondListAndGeneratingThirdList);

            if (!service.Succeded)
            {
                NotifyComplete(false);
                return;
            }

            State = Resources.ParseConfigPhase3;

            _uiInvoker(() =>
            {
                _interpreterQNX.ToModelAccountingPhase3(_cachePath, Agent.Physical, _detectDeviceTypeHandler);

            });

            _logger.Info(Resources.ReadingConfigurationFinished);
            NotifyComplete(true);
        }

        /// <summary>
        /// Чтение первой порции файлов с Linux для считывания конфигурации ГР
        /// </summary>
        private void ReadHotStandbyLinux()
        {
            if (StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            _logger.Info("Формирование списка для чтения ГР");

            var readingList = _interpreterLinux.ToModelHotStandbyPhase1(Agent.Physical, _cachePath).ToArray();
            // On Linux, the file reader is built directly and given this service's cancellation
            // token, so a stop aborts the sub-read too.
            var service = new FileReader(null, Agent, HotReserveType, Services, readingList);

            service.SetCancellation(GetCancellationToken());

            RunSubservice(service, OnHotStandbyLinuxReaded, true);
        }

        /// <summary>
        /// Чтение первой порции файлов при считывании конфигурации с Linux
        /// </summary>
        private void ReadFirstPartLinux()
        {
            if (StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            _logger.Info(Resources.CreatingFirstReadingList);

            // The meaning of the flags comes from ModelConverterLinux. Only the first list is read
            // on Linux; one handler then completes the whole model.
            var readingList = _interpreterLinux.ToModelPhase1(Agent.Physical, _cachePath, true, false, false).ToArray();
            var service = new FileReader(null, Agent, HotReserveType, Services, readingList);

            service.SetCancellation(GetCancellationToken());

            RunSubservice(service, OnFirstPartLinuxReaded, true);
        }

        /// <summary>
        /// Чтение первой порции файлов при считывании конфигурации с QNX
        /// </summary>
        private void ReadFirstPartQNX()
        {
            if (StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            _logger.Info(Resources.CreatingFirstReadingList);

            // Any set other than Full asks the converter for a reduced first list.
            var readingList = _interpreterQNX.ToModelPhase1(Agent.Physical, _configSet != ConfigSet.Full).ToArray();

            ReadFiles(readingList, OnFirstPartReaded);
        }

        /// <summary>
        /// Чтение порции файлов при считывании конфигурации с QNX
        /// </summary>
        /// <param name="readingList">Список файлом для дочтения</param>
        /// <param name="handler">Делегат, который вызывается по окончанию дочтения файлов</param>
        private void ReadFiles(IEnumerable<string> readingList, Action<ControllerServiceBase> handler)
        {
            if (StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            // Each batch read advances one progress stage.
            NextStage();

            var service = new FileReader(Agent, Services, readingList, fz);

            RunSubservice(service, (sender, e) => handler((ControllerServiceBase)sender), false);
        }

        /// <summary>
        /// Обработчик считывания первой порции файлов при считывании конфигурации ГР с Linux
        /// </summary>
        private void OnHotStandbyLinuxReaded(object sender, EventArgs e)
        {
            _logger.Info("Обработка файлов ГР");

            // The sender is expected to be a ControllerServiceBase; any other sender makes the
            // cast yield null.
            var service = sender as ControllerServiceBase;
            if (!service.Succeded)
            {
                NotifyComplete(false);
                return;
            }

            State = "Обработка конфигурации";

            // The converter's boolean result becomes the service result directly, so a parsing
            // failure is reported without an exception.
            bool result = _interpreterLinux.ToModelHotStandbyPhase2(Agent.Physical, _cachePath, Kit, true);

            var message = String.Format("Загрузка уставок ГР: {0}", result ? Resources.Successfully : Resources.Unsuccessfully);

            _logger.Info(message);

            NotifyComplete(result);
        }
        /// <summary>
        /// Обработчик окончания чтения первой порции основных файлов для считывания конфигурации с Linux
        /// </summary>
        private void OnFirstPartLinuxReaded(object sender, EventArgs e)
        {
            _logger.Info("Обработка файлов первого списка");

            var service = sender as ControllerServiceBase;
            if (!service.Succeded)
            {
                NotifyComplete(false);
                return;
            }

            State = "Обработка конфигурации";

            bool result = _interpreterLinux.ToModelPhase2(Agent.Physical, _cachePath, _detectDeviceTypeHandler, Kit, true, FilterConfigurationAddresses.All, true);

            var message = String.Format("Загрузка уставок: {0}", result ? Resources.Successfully : Resources.Unsuccessfully);

            _logger.Info(message);

            NotifyComplete(result);
        }

        /// <summary>
        /// Обработчик окончания чтения первой порции основных файлов для считывания конфигурации с Qnx
        /// </summary>
        /// <param name="service">Служба-диспетчер разделения файлов по устройствам при чтении ГР</param>
        private void OnFirstPartReaded(ControllerServiceBase service)
        {
            _logger.Info(Resources.ProcessingFilesOfFirstListAndGeneratingSecondList);

            if (!service.Succeded)
            {
                NotifyComplete(false);
                return;
            }

            State = Resources.ParseConfigPhase2;

            string[] readingList = null;

            try
            {
                _uiInvoker(() =>
                {
                  readingList = _interpreterQNX.ToModelPhase2(_cachePath, Agent.Physical, _configSet != ConfigSet.Full).ToArray();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, Resources.Phase2ProcessingFailed);
                NotifyFail(ex.Message);
                return;
            }
            
            if (readingList.Length == 0)
            {
                NotifyComplete(true);
                return;
            }

            if (StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            ReadFiles(readingList, OnSecondPartReaded);
        }


        /// <summary>
        /// Обработчик окончания чтения второй порции основных файлов для считывания конфигурации с Qnx
        /// </summary>
        /// <param name="service">Служба-диспетчер разделения файлов по устройствам при чтении ГР</param>
        private void OnSecondPartReaded(ControllerServiceBase service)
        {
            _logger.Info(Resources.RequestingAdditionalInformationBeforeProcessingThirdList);

            if (!service.Succeded)
            {
                NotifyComplete(false);
                return;
            }

            State = Resources.RequestMoreInformation;

            var filedata = ControllerScripts.GetScriptsFileData(
                Encoding.GetEncoding(1251),
                "/tmp/check_tm_1csv",
                ControllerCommands.CheckTM1CsvFiles());

            SendAndRunCommandLines(new[] {ControllerCommands.CheckTM1CsvFiles()}, OnSecondPartReadedAfterCustomInfo);
        }

        /// <summary>
        /// Обработчик доопределения состава блоков УСО КП ASUTP
        /// </summary>
        /// <param name="sender">Служба-диспетчер выдачи команд на контроллере и обработки результатов</param>
        /// <param name="e">Набор данных события</param>
        private void OnSecondPartReadedAfterCustomInfo(object sender, EventArgs e)
        {
            _logger.Info(Resources.ProcessingFilesOfSecondListAndGeneratingThirdList);

            if (!((ControllerServiceBase)sender).Succeded)
            {
                NotifyComplete(false);
                return;
            }

            var result = ((ControllerCommandLineService) sender).Results.FirstOrDefault();
            if (result != null && result.Success)
            {
                List<string> files = new List<string>();
                // Command output is split into lines and stripped of trailing CR, so both LF and
                // CRLF output are handled.
                foreach (var line in result.ResultCommand.Split('\n').Select(l => l.TrimEnd('\r')))
                {
                    foreach (var word in Regex.Split(line, @"\s+"))
                    {
                        var word1 = word.Trim();
                        // Keeps only tokens ending like "12iu_3.1.csv", meaning digits, "iu_",
                        // digits, then ".1.csv".
                        if(Regex.IsMatch(word1, @"\d+iu_\d+\.1\.csv$"))
                            files.Add(word1);
                    }
                }

                // Set before phase 3, so ToModelPhase3 builds its list with knowledge of these
                // separate CSV files.
                _interpreterQNX.SetSeparateCsvAsutp(files);
            }

            State = Resources.ParseConfigPhase3;

            string[] readingList = null;
            _uiInvoker(() =>
            {
                // Unlike phase 2, exceptions from phase 3 parsing are not caught here.
                readingList = _interpreterQNX.ToModelPhase3(_cachePath, Agent.Physical).ToArray();
            });

            if (StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            ReadFiles(readingList, OnThirdPartReaded);
        }

        /// <summary>
        /// Обработчик окончания чтения третьей порции основных файлов для считывания конфигурации с Qnx
        /// </summary>
        /// <param name="service">Служба-диспетчер разделения файлов по устройствам при чтении ГР</param>
        private void OnThirdPartReaded(ControllerServiceBase service)
        {
            _logger.Info(Resources.ProcessingThirdListFiles);

            if (!service.Succeded)
            {
                NotifyComplete(false);
                return;
            }

            State = Resources.ParseConfigPhase4;

            _uiInvoker(() =>
            {
                _interpreterQNX.ToModelPhase4(_cachePath, Agent.Physical, _detectDeviceTypeHandler);
            });

            _logger.Info(Resources.ReadingConfigurationFinished);

            NotifyComplete(true);
        }

        /// <summary>
        /// Обработчик окончания выдачи скрипта предварительных действий, инициализирующего чтение конфигурации (Qnx)
        /// </summary>
        /// <param name="sender">Служба-диспетчер выдачи команд на контроллере и обработки результатов</param>
        /// <param name="e">Набор данных события</param>
        private void OnPreScriptSended(object sender, EventArgs e)
        {
            var service = (ControllerServiceBase) sender;
            if (!service.Succeded)
            {
                // Matches a "/tmp: Read-only" or "/tmp: read-only" error. In that case the
                // preparation is retried with ToModelPrepare(true) instead of failing.
                var regex = new Regex(@"/tmp:\s+(R|r){1}ead-only");
                // && binds tighter than ||. A state that mentions /tmp/ triggers the retry even
                // without an error message.
                if (service.ErrorMessage != null && regex.IsMatch(service.ErrorMessage) || service.State.Contains("/tmp/"))
                {
                    var preScript = _interpreterQNX.ToModelPrepare(true);
                    if (preScript != null)
                    {
                        // Re-enters this same handler. If the retry also fails with a /tmp error,
                        // it is attempted again.
                        SendAndRunScript(preScript, OnPreScriptSended, true);
                        return;
                    }
                }

                NotifyComplete(false);
                return;
            }

            var preScriptNotSafe = _interpreterQNX.ToModelPrepareNotSafe();
            if (preScriptNotSafe != null)
            {
                // The not-safe script runs with stopOnFail false, so the queue goes on past
                // individual command failures.
                SendAndRunScript(preScriptNotSafe, OnNotSafePreScriptSended, false);
                return;
            }

            ReadConfig();
        }

        /// <summary>
        /// Обработчик окончания выдачи скрипта не безопасных предварительных действий, инициализирующего чтение конфигурации (Qnx)
        /// </summary>
        /// <param name="sender">Служба-диспетчер выдачи команд на контроллере и обработки результатов</param>
        /// <param name="e">Набор данных события</param>
        private void OnNotSafePreScriptSended(object sender, EventArgs e)
        {
            var service = (ControllerServiceBase) sender;
            if (!service.Succeded)
            {
                NotifyComplete(false);
                return;
            }

            ReadConfig();
        }

        /// <summary>
        /// Запускает на контроллере скрипт из определенной строки (QNX)
        /// </summary>
        /// <param name="script">Строку скрипта</param>
        /// <param name="onCompleteHandler">Обработчик окончания отправки и запуска</param>
        /// <param name="stopOnFail">Признак остановки выполнения последующих действий при ошибке в выполнении скрипта</param>
        private void SendAndRunScript(FileData script, Action<object, EventArgs> onCompleteHandler, bool stopOnFail = true)
        {
            if (StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            _logger.Info(Resources.SendingAndRunningPreLaunchScript);

            // The script is turned into a sequence of controller commands, and only their Command
            // parts are queued.
            var queue = FileTransferUtils.ScriptCommands(script, AddressSpace, Agent.Object, false).ToArray();
            var commandsQueue = new CommandQueue(
                Agent,
                HotReserveType,
                Services,
                queue.Select(s => s.Command).ToArray(),
                stopOnFail);

            RunSubservice(commandsQueue, onCompleteHandler, true);
        }

        /// <summary>
        /// Выполняет на контроллере набор командных строк
        /// </summary>
        /// <param name="commandLines">Строки с командами, которые требуется выполнить</param>
        /// <param name="onCompleteHandler">Обработчик окончания отправки и запуска</param>
        private void SendAndRunCommandLines(IEnumerable<string> commandLines, Action<object, EventArgs> onCompleteHandler)
        {
            if (StopRequested)
            {
                NotifyComplete(false);
                return;
            }

            _logger.Info(Resources.SendingAndRunningListOfCommands);

            var service = new ControllerCommandLineService(Agent, commandLines, Services, HotReserveType);
            // The command line service is not stopped on failure at this level. The handler checks
            // Succeded itself.
            RunSubservice(service, onCompleteHandler, false);
        }
    }
}
