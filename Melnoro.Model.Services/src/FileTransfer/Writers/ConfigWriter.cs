/*
 * Writes controller configuration and settings files by running a chain of sub-services, each
 * started through RunSubservice with a completion callback that leads to the next step. On a Linux
 * device with an OPC channel, ModelConverterLinux generates the files and they are sent directly;
 * otherwise a Preparer runs first and OnControllerPrepared branches on the operation type. System
 * and network settings first read the device's sysinit file, trying the configured path or
 * sysinit.1 and then /etc/config/sysinit, and rebuild it with the model's settings. Hot standby
 * writes first read the device's reserve number and, once written, may re-read network files and
 * rewrite network settings. Generation failures are logged and give null, which SendFiles reports
 * as a failure, while a FileWriter sub-service carries out every send.
 */
using System;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Common.Strings;
using Grid;
using Grid.Commands;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles;
using Melnoro.CfgFiles.Etc;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.RAY;
using Melnoro.Channel.Direct;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.Logic.KP;
using Melnoro.Logic.KP.Commands;
using Melnoro.Model.KP;
using Melnoro.Model.Services.CommandLine;
using Melnoro.Model.Services.ConfigurationController;
using System.Collections.Generic;
using System.Linq;
using Melnoro.Model.Services.Update;

namespace Melnoro.Model.Services.FileTransfer.Writers
{
    public class ConfigWriter : ControllerServiceBase
    {
        /// <summary>
        /// Reserve type derived from the number the device reported; null until read, and it stays
        /// null when no command result is returned.
        /// </summary>
        private KP_HotReserveType? _readedHotReserveType;

        /// <summary>
        /// Set when a network write starts and never cleared until the next Run; it also stops
        /// OnHotStandbyWritedSuccessfully from starting a second network update.
        /// </summary>
        private bool _startedWriteNetworkSettings;

        private readonly ConfigOperationType _operationType;

        private readonly Logger _logger;

        public ConfigWriter(AgentController controllerAgent, IServiceLocator services, ConfigOperationType operationType, KP_HotReserveType hotReserveType)
            : base(controllerAgent, services, 2, hotReserveType, ProgressType.SubService)
        {
            _logger = LogManager.GetCurrentClassLogger();
            _operationType = operationType;
        }

        public override void Run()
        {
            base.Run();
            // Clears per-run state, so a writer that is run again does not keep the previous flag
            // or reserve type.
            Init();

            // The Linux path skips the Preparer and handles only three operation types; converter
            // exceptions on it are not caught here.
            if (Agent.OnLinuxWithOPCChannel())
                WriteConfigLinux();
            else
                WriteConfigQNX();
        }

        //Отправлена ли конфигурация сетевых настроек (TCP/IP конфигурации и NTP уставки)
        public bool NetworkSettingsWrited
        {
            get { return _startedWriteNetworkSettings; }
        }

        private void Init()
        {
            _startedWriteNetworkSettings = false;
            _readedHotReserveType = null;
        }

        private void WriteConfigLinux()
        {
            IEnumerable<FileData> newData = null;
            var converter = new ModelConverterLinux();

            var outPath = FileCache.OutCachePath(Agent.Physical);
            switch (_operationType)
            {
                case ConfigOperationType.WriteConfig:
                    {
                        State = Strings.Properties.Resources.ConfigurationRecording;
                        _logger.Trace("Запуск записи конфигурации на " + FullAgentName);
                        newData = converter.FromModel(Agent.Physical, outPath, Kit, QuickFilters.Common(), false);
                    }
                    break;
                case ConfigOperationType.WriteAccountingConfig:
                    {
                        State = Strings.Properties.Resources.RecordingAccountingConfiguration;
                        _logger.Trace("Запуск записи конфигурации Учета на " + FullAgentName);
                        // On this path the accounting write uses the same network generation as
                        // WriteNetworkConfig, but does not set the network-settings flag.
                        newData = converter.FromModelNetwork(outPath, Agent.Physical, Kit);
                    }
                    break;
                case ConfigOperationType.WriteNetworkConfig:
                    _startedWriteNetworkSettings = true;
                    State = Strings.Properties.Resources.RecordingNetworkConfiguration;
                    _logger.Trace("Запуск записи сетевой конфигурации на " + FullAgentName);
                    newData = converter.FromModelNetwork(outPath, Agent.Physical, Kit);
                    break;
                default:
                    // After NotifyFail, the method returns without sending anything.
                    NotifyFail(string.Format(Melnoro.Strings.Properties.Resources.WriteSettingsThisFunctionalityIsNotSupportedCOTTemplate, _operationType));
                    return;
            }
            // A null result from the converter reaches SendFiles, which reports it as a generation
            // failure.
            SendFiles(newData);
        }

        private void WriteConfigQNX()
        {
            var preparer = new Update.Preparer(Agent, Services, fz, PrepareType.PrepareMelnoroService);
            // Continues in OnControllerPrepared when the preparer finishes.
            RunSubservice(preparer, OnControllerPrepared, false);
        }

        /// <summary>
        /// Only these two operations mark the controller's state after a successful write.
        /// </summary>
        private bool IsOperationWithSystemSettingsUpdate()
        {
            return _operationType == ConfigOperationType.UpdateSystemSettings ||
                   _operationType == ConfigOperationType.WriteNetworkConfig;
        }

        private void OnControllerPrepared(object sender, EventArgs args)
        {
            IEnumerable<FileData> newData = null;
            FileData endFile = null;
            FileData postScript = null;
            FileData crcScript = null;

            // Operations that need a read from the device first (system settings, hot standby,
            // network) start that read and return; the rest generate files here and send them.
            switch (_operationType)
            {
                case ConfigOperationType.UpdateSystemSettings:
                    UpdateSystemSettings();
                    return;
                case ConfigOperationType.WriteConfig:
                    newData = GenerateConfig(Agent.Physical, CreateOutSettingsPath(Agent.Physical), out endFile, out postScript, out crcScript);
                    break;
                case ConfigOperationType.WriteAccountingConfig:
                    newData = GenerateAccountingConfig(Agent.Physical, CreateOutSettingsPath(Agent.Physical), out endFile, out postScript, out crcScript);
                    break;
                case ConfigOperationType.WriteHotStandbyConfig:
                    WriteHotStandbySettings();
                    return;
                case ConfigOperationType.WriteNetworkConfig:
                    WriteNetworkConfigAndUpdateSystemSettings();
                    return;
                case ConfigOperationType.WriteRDULog:
                    newData = GenerateLogRDUConfig(Agent.Physical, CreateOutSettingsPath(Agent.Physical));
                    break;
                case ConfigOperationType.WriteConfigDirectly:
                case ConfigOperationType.WriteConfigToAllDevices:
                case ConfigOperationType.WriteHotStandbyConfigDirectly:
                case ConfigOperationType.WriteHotStandbyConfigToAllDevices:
                    // The direct and all-devices variants are not handled by this writer and throw
                    // just like an unknown type.
                    throw new ArgumentException("Неизвестный тип параметра", "_operationType");
                default:
                    throw new ArgumentException("Неизвестный тип параметра", "_operationType");
            }

            var isWriteAccountingConfiguration = _operationType == ConfigOperationType.WriteAccountingConfig;

            // The post-script is built by the FileWriter through this callback, which passes in
            // whether this is an accounting write; the postScript produced by generation is not
            // passed on.
            SendFiles(newData, endFile,
                (kp, data) => ConfigurationExtensions.GenerateScriptAfterWriteConfiguration(kp, data, isWriteAccountingConfiguration), crcScript);
        }

        private void OnSysinitReaded(string fileName, bool writeNetworkConfig, object sender, ObjectCommandCompleteEventArgs e)
        {
            // Only a read of /etc/config/sysinit is final; after a failed or empty read of any
            // other path, that file is tried next. For example, if sysinit.1 reads empty,
            // /etc/config/sysinit is read, and if that also fails the service reports
            // FailedToUpdateSystemSettings. A configured path equal to /etc/config/sysinit gets no
            // second try.
            bool nextAttempt = fileName != "/etc/config/sysinit";
            bool success = false;
            if (e.Command.Result == CommandResult.Successed)
            {
                if (!e.Command.ResultData[PropertyType.C_PropType_Configuration_Data].Assigned)
                {
                    _logger.Info("Считанный файл пуст: {0}", fileName);
                }
                else
                {
                    nextAttempt = false;
                    var fileContent = e.Command.ResultData.Get<byte[]>(PropertyType.C_PropType_Configuration_Data, EmptyArray);
                    _logger.Info("Файл: {0}, считан успешно: {1} байт", fileName, fileContent.Length);
                    // The raw file is saved in the agent's cache, and the conversion reads it from
                    // there by name.
                    FileCache.SaveFile(Agent.Physical, fileName, fileContent);
                    var sysinit = new Sysinit();
                    FileData preScript = null;
                    FileData crcScript = null;
                    var sysFile = sysinit.ConvertToCurrentFormat(Agent.Physical, FileCache.CachePath(Agent.Physical), fileName);

                    // The same sysinit content feeds either the network or the system-settings
                    // generator, depending on which operation started the read.
                    var newData = writeNetworkConfig ?
                        GenerateNetworkConfig(Agent.Physical, CreateOutSettingsPath(Agent.Physical), sysFile, out preScript, out crcScript) :
                        GenerateSystemSettings(Agent.Physical, CreateOutSettingsPath(Agent.Physical), sysFile, out preScript, out crcScript);

                    // An empty result counts as success: nothing needs changing, and the service
                    // completes without sending anything. A generation that threw (the exception
                    // is logged in the Generate methods) gives null, which SendFiles fails.
                    if (newData != null && !newData.Any())
                    {
                        ConfigWritedSuccessfully();
                    }
                    else if (writeNetworkConfig)
                    {
                        // The post-script generator is told whether a converted sysinit exists.
                        SendFiles(newData, preScript, (kp, data) => ConfigurationExtensions.GenerateScriptAfterWriteNetworkConfiguration(kp, data, sysFile != null));
                    }
                    else
                    {
                        SendFiles(newData, preScript, (kp, data) => ConfigurationExtensions.GenerateScriptAfterWriteSystemSettings(kp, data, sysFile != null));
                    }
                    // Once the read has succeeded, this stays true even if the send that follows
                    // fails; SendFiles reports that outcome (through OnFilesSended once it sends).
                    success = true;
                }
            }
            else
            {
                _logger.Info("Не удалось считать файл {0}", fileName);
            }
            if (nextAttempt)
            {
                ReadAndUpdateSysinitFileAttempNumber2(writeNetworkConfig);
            }
            else if (!success)
            {
                State = Strings.Properties.Resources.FailedToUpdateSystemSettings;
                NotifyFail(State);
            }
        }

        private void ReadAndUpdateSysinitFile(string filepath, bool writeNetworkConfig = false)
        {
            // The closure carries the path and mode into OnSysinitReaded, which needs both to pick
            // the next attempt.
            ReadFile(filepath, HotReserveType, (s, e) => OnSysinitReaded(filepath, writeNetworkConfig, s, e));
        }

        private void ReadAndUpdateSysinitFileAttempNumber1(bool writeNetworkConfig = false)
        {
            ReadAndUpdateSysinitFile("/etc/config/sysinit.1", writeNetworkConfig);
        }

        private void ReadAndUpdateSysinitFileAttempNumber2(bool writeNetworkConfig = false)
        {
            ReadAndUpdateSysinitFile("/etc/config/sysinit", writeNetworkConfig);
        }

        private void UpdateNetworkSettings()
        {
            // Reads the device's current network files into the cache, then continues in
            // OnReadedNetworkSettings.
            var filesList = new List<string> { "/etc/netstart", "/etc/netstartOptions", "/TM/config.ini" };
            ReadFiles(filesList, OnReadedNetworkSettings);
        }

        private void OnReadedNetworkSettings(ControllerServiceBase service)
        {
            // A null service counts as a failed read.
            if (!(service?.Succeded ?? false))
            {
                NotifyFail("Не удалось прочитать настройки сети");
                return;
            }

            var cachePath = FileCache.CachePath(Agent.Physical);
            var converter = new ModelConverterQnx();
            // Loads the cached network files into the model for this kit, so the network write
            // that follows starts from what the device currently holds.
            converter.ToModelNetworkFor(cachePath, HotReserveType.ToKitNumber(), Agent.Physical);

            WriteNetworkConfigAndUpdateSystemSettings();
        }

        private void WriteNetworkConfigAndUpdateSystemSettings()
        {
            // Set before the read starts, so NetworkSettingsWrited reports true even when the read
            // fails later.
            _startedWriteNetworkSettings = true;
            if (Agent?.Physical?.Config != null && !string.IsNullOrWhiteSpace(Agent.Physical.Config.SysinitFilePath))
                ReadAndUpdateSysinitFile(Agent.Physical.Config.SysinitFilePath, true);
            else
                ReadAndUpdateSysinitFileAttempNumber1(true);
        }

        private void UpdateSystemSettings()
        {
            State = Strings.Properties.Resources.UpdatingSystemSettings;
            if (Agent?.Physical?.Config != null && !string.IsNullOrWhiteSpace(Agent.Physical.Config.SysinitFilePath))
                ReadAndUpdateSysinitFile(Agent.Physical.Config.SysinitFilePath);
            else
                ReadAndUpdateSysinitFileAttempNumber1();
        }

        private void ConfigWritedSuccessfully()
        {
            // Completion is reported before the controller state is changed, and the state changes
            // only for the two operations named in IsOperationWithSystemSettingsUpdate.
            NotifyComplete(true);
            if (IsOperationWithSystemSettingsUpdate())
                Agent.Physical.SetState(false, KP_States.RESET);
        }

        private void WriteHotStandbySettings()
        {
            //Вычитывание номера ГР, для итогового сравнения
            _readedHotReserveType = null;

            State = "Чтение номера ГР устройства";
            // Runs a command on the controller to read its hot standby number before anything is
            // written.
            var service = new ControllerCommandLineService(Agent, new[] { QNXCommands.GetContentMPInHotStandbyNumber() }, Services, fz);
            RunSubservice(service, OnHotStandbyNumberReaded, false);
        }

        private void ReadedNumberHotStandbySuccessfully()
        {
            FileData postScript;
            State = "Запись уставок ГР на устройство";

            var newData = GenerateHotStandbyConfig(Agent.Physical, CreateOutSettingsPath(Agent.Physical), out var preScript, out postScript, out var crcScript);
            // The captured postScript is returned for every call the FileWriter makes, whatever
            // arguments it passes.
            SendFiles(newData, preScript, (kp, data) => postScript, crcScript);
        }

        private void OnHotStandbyNumberReaded(object sender, EventArgs args)
        {
            var service = sender as ControllerCommandLineService;
            if (service != null)
            {
                _logger.Info("<Результаты чтения номера ГР>");
                // With no results the write still goes ahead, and _readedHotReserveType stays
                // null.
                if (!service.Results.IsNullOrEmpty())
                {
                    foreach (CommandLineResult result in service.Results)
                    {
                        var success = result.Success ? Strings.Properties.Resources.Successfully : Strings.Properties.Resources.Unsuccessfully;
                        var commandLine = result.ComandLine.Trim('\r', '\n');
                        _logger.Info("Команда:");
                        _logger.Info(">> " + result.ComandLine);
                        _logger.Info("Выполнена " + success + ". Результат выполнения:");
                        _logger.Info("<< " + result.ResultCommand);

                        var resultNumberHotReserve = string.Empty;
                        if (!string.IsNullOrWhiteSpace(result.ResultCommand))
                        {
                            // Takes the first non-empty output line that differs from the echoed
                            // command; for output lines [echoed command, "2"] the number is 2.
                            foreach (var s in result.ResultCommand.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                if (s == commandLine)
                                {
                                    continue;
                                }
                                resultNumberHotReserve = s;
                                break;
                            }
                        }

                        //Secondary не посылает ничего. Но он не должен защёлкнуть запись уставок
                        var hotReserveNumber = 0;
                        // Error text or output that does not parse leaves the number at 0, as when
                        // nothing was returned.
                        if (!resultNumberHotReserve.Contains("No such file or directory"))
                        {
                            if (Int32.TryParse(resultNumberHotReserve, out var number))
                            {
                                hotReserveNumber = number;
                            }
                        }

                        string kitNumberStr = hotReserveNumber == 0 ? "Не задан" : string.Format("{0}-й", hotReserveNumber);
                        // With several results, the last one sets the reserve type.
                        _readedHotReserveType = hotReserveNumber.GetKitNumber().ToReserveType();
                        _logger.Info("Номер в ГР для " + FullAgentName + ": " + kitNumberStr);
                    }
                }
                _logger.Info("</Результаты чтения номера ГР>");

                ReadedNumberHotStandbySuccessfully();
            }
            else
            {
                // A sender of any other type ends the service as failed without writing.
                NotifyComplete(false);
            }
        }

        /// <summary>
        /// Попытка записи уставок ГР изменила состояние реального устройства относительно того, какой номер в ГР (Primary/Secondary) сконфигурирован
        /// Данное условие должно вызывать обновление сетевых уставок во всех устройствах, объеденных в ГР
        /// </summary>
        private bool IsHotStandbyNumberChanged()
        {
            var statebool = Agent.IsHotReserveActive() ? "Включен" : "Отключен";
            var readedHotReserveStr = _readedHotReserveType == null || !_readedHotReserveType.HasValue ? "Неизвестно" : ((Int32)_readedHotReserveType.Value.ToKitNumber()).ToString();
            Int32 hotReserveType = (Int32)HotReserveType.ToKitNumber();
            _logger.Info("Горячий резерв(ГР): " + statebool + ", Номер в ГР(Устройство): " + readedHotReserveStr + ", Номер в ГР(Уставки): " + hotReserveType);

            //Компьютер или КСПД объявлен сервером, а контроллер иначе
            return (_readedHotReserveType == null || !_readedHotReserveType.HasValue || !_readedHotReserveType.Value.IsReserveController()) && HotReserveType.IsReserveController() ||
                   //...или наоборот
                   (_readedHotReserveType != null && _readedHotReserveType.HasValue && _readedHotReserveType.Value.IsReserveController() && (!HotReserveType.IsReserveController() || !Agent.IsHotReserveActive()));
        }

        private void OnHotStandbyWritedSuccessfully()
        {
            // The network update ends in another send whose completion calls this again as a hot
            // standby write; the flag, set by WriteNetworkConfigAndUpdateSystemSettings, then
            // sends it to completion instead of starting another update.
            if (IsHotStandbyNumberChanged() && !_startedWriteNetworkSettings)
            {
                State = "Обновление сетевых уставок, объединенных для ГР";
                UpdateNetworkSettings();
            }
            else
            {
                ConfigWritedSuccessfully();
            }
        }

        private void OnFilesSended(object sender, EventArgs args)
        {
            var fileWriter = sender as FileWriter;
            // A sender that is not a FileWriter, or a write that did not succeed, ends the service
            // as failed.
            if (fileWriter != null && fileWriter.Succeded)
            {
                if (_operationType == ConfigOperationType.WriteHotStandbyConfig)
                    OnHotStandbyWritedSuccessfully();
                else
                    ConfigWritedSuccessfully();
            }
            else
            {
                NotifyComplete(false);
            }
        }

        private void SendFiles(IEnumerable<FileData> files, FileData preScript = null, FileWriter.GetPostScript getPostScript = null, FileData crcScript = null)
        {
            // No files (null) come from a generation that threw: the write fails, nothing is sent.
            if (files == null)
            {
                NotifyFail(Melnoro.Strings.Properties.Resources.ConfigGenerationFailed);
                return;
            }
            // Progress advances once for each send that is actually attempted.
            NextStage();

            FileWriter fileWriter;
            // Accounting writes over an OPC connection send the files without pre-, post- or CRC
            // scripts.
            if (Agent.HasOPCConnection() && _operationType == ConfigOperationType.WriteAccountingConfig)
                fileWriter = new FileWriter(Agent, HotReserveType, Services, files, null, null, null, true);
            else
                fileWriter = new FileWriter(Agent, HotReserveType, Services, files, preScript, getPostScript, crcScript, true);

            // The result of the send arrives in OnFilesSended.
            RunSubservice(fileWriter, OnFilesSended, false);
        }

        private IEnumerable<FileData> GenerateSystemSettings(Controller kp, string outPath, FileData sysFile, out FileData predScript, out FileData postScript)
        {
            try
            {
                var converter = new ModelConverterQnx();
                // System settings are generated differently for the primary of a hot-reserve pair;
                // a controller not under remote control gets none (null), which is nothing to send.
                return converter.FromModelSystemSettings(outPath, kp, sysFile, out predScript, out postScript, (HotReserveType == KP_HotReserveType.MainController)) ?? new FileData[0];
            }
            catch (Exception e)
            {
                _logger.Error(e, "Сбой при формировании системных файлов");
                predScript = null;
                postScript = null;
                // Failures return null rather than throwing, which SendFiles fails in place of
                // taking it for nothing to send.
                return null;
            }
        }

        private IEnumerable<FileData> GenerateNetworkConfig(Controller kp, string outPath, FileData sysFile, out FileData predScript, out FileData postScript)
        {
            try
            {
                var converter = new ModelConverterQnx();
                // A null from this converter is passed through, so SendFiles reports it as a
                // failure rather than as nothing to send.
                return converter.FromModelNetwork(outPath, kp, HotReserveType, sysFile, out predScript, out postScript);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Сбой при формировании конфигурации");
                predScript = null;
                postScript = null;
                return null;
            }
        }

        /// <summary>
        /// This method and GenerateHotStandbyConfig make the same converter call and differ only in
        /// the quick filter: Common here, HotStandby there.
        /// </summary>
        private IEnumerable<FileData> GenerateConfig(Controller kp, string outPath, out FileData predScript, out FileData postScript, out FileData crcScript)
        {
            try
            {
                var converter = new ModelConverterQnx();
                return converter.FromModelWithCheckCRC(outPath, kp, fz, QuickFilters.Common(), out predScript, out postScript, out crcScript);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Сбой при формировании конфигурации");
                predScript = null;
                postScript = null;
                crcScript = null;
                return null;
            }
        }

        private IEnumerable<FileData> GenerateHotStandbyConfig(Controller kp, string outPath, out FileData predScript, out FileData postScript, out FileData crcScript)
        {
            try
            {
                var converter = new ModelConverterQnx();
                return converter.FromModelWithCheckCRC(outPath, kp, fz, QuickFilters.HotStandby(), out predScript, out postScript, out crcScript);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Сбой при формировании конфигурации");
                predScript = null;
                postScript = null;
                crcScript = null;
                return null;
            }
        }

        private IEnumerable<FileData> GenerateAccountingConfig(Controller kp, string outPath, out FileData predScript, out FileData postScript, out FileData crcScript)
        {
            const bool checkKkCrc = true;

            FileData[] filesData = null;
            // The out values are set before the try so that the OPC branch, which produces no
            // scripts, returns them as null.
            predScript = null;
            postScript = null;
            crcScript = null;
            try
            {
                var converter = new ModelConverterQnx();

                if (kp.Agent.HasOPCConnection())
                {
                    // OPC-connected controllers get the accounting files without scripts.
                    filesData = converter.FromModelAccountingLight(outPath, kp);
                }
                else
                {
                    //Старое направление, не пропало
                    filesData = converter.FromModelAccountingWithCheckCRC(outPath, kp, out predScript, out postScript, out crcScript);
                }

                return filesData;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Сбой при формировании конфигурации Учета");
                predScript = null;
                postScript = null;
                crcScript = null;
                return null;
            }
        }

        /// <summary>
        /// Being static, it gets its own logger rather than using the instance field.
        /// </summary>
        private static IEnumerable<FileData> GenerateLogRDUConfig(Controller kp, string outPath)
        {
            try
            {
                var converter = new ModelConverterQnx();
                return converter.FromModelRDU(outPath, kp);
            }
            catch (Exception e)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(e, "Сбой при формировании конфигурации");
                return null;
            }
        }

        private string CreateOutSettingsPath(Controller kp)
        {
            // A backslash is appended, and the directory is created when missing, so the
            // converters can write into it directly.
            var outpath = FileCache.OutCachePath(kp) + "\\";
            if (!System.IO.Directory.Exists(outpath))
                System.IO.Directory.CreateDirectory(outpath);

            return outpath;
        }
    }
}
