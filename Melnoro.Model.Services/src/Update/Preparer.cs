/*
 * Prepares a controller before a service operation. For devices without an OPC connection it
 * optionally changes the IP, then reads the installed service version with one shell command, and
 * uploads and makes executable the local service binary unless the installed version is already at
 * least as new. It then dispatches on PrepareType to identification, hot-standby status or role,
 * service mode or a status poll. Each step is a device command whose completion callback starts
 * the next step, and most routes end in NotifyComplete or NotifyFail. The StateReservedClienSrv
 * flag on Agent.Physical decides whether identification must still run, and successful
 * identification clears it.
 */
namespace Melnoro.Model.Services.Update
{
  using CfgFiles.Common.Wrappers.Ini;
  using CfgFiles.ConfigIni;
  using CfgFiles.RAY.ConfigJson;
  using Dictionary;
  using Grid;
  using Grid.Commands;
  using IKPBasis.ASUTP;
  using IKPBasis.KP;
  using KP.Controllers;
  using Logic.KP;
  using Logic.KP.Commands;
  using lib60870;
  using CommonServiceLocator;
  using NLog;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text.RegularExpressions;
  using Thread.Utils;
  using Utils;
  using global::Common.Strings;
  using KP;
  using CfgFiles.Etc;
  using Strings;
  using File = System.IO.File;

  /// <summary>
  /// Event data that carries one FirmwareUpdater instance to its handlers.
  /// </summary>
  public class FirmwareUpdaterEventArgs : EventArgs
  {
    public readonly FirmwareUpdater Updater;

    public FirmwareUpdaterEventArgs(FirmwareUpdater updater)
    {
      Updater = updater;
    }
  }

  public class Preparer : ControllerServiceBase
  {
    /// <summary>
    /// Stage count for every type except IdentificationKP. It matches the three NextStage calls
    /// made by the version check, whether the upload is skipped or performed.
    /// </summary>
    private const int PrepareMelnoroServiceCoutOperations = 3;
    /// <summary>
    /// Stage count handed to the base class when the type is IdentificationKP; CountOperations
    /// makes the choice.
    /// </summary>
    private const int IdentificationKPCoutOperations = 5;
    /// <summary>
    /// An installed version below this one sets FileSrv.IsOldServiceRuncmd in OnGetVersionMelnoro.
    /// </summary>
    private const string MelnoroServiceCurrentVersion = "4.8.2";
    /// <summary>
    /// Group 1 captures the dotted number after "Version:", so "Version: 4.8.2 (build)" yields
    /// "4.8.2". The same pattern is applied both to device stdout and to the decoded local binary.
    /// </summary>
    private const string VersionRegExp = @".*Version:\s*(\d+.\d+.\d+|\d+.\d+.\d+.\d+).*";
    private const string EndlWin = "\r\n";

    private readonly Logger _logger;
    private readonly Regex _versionRegExp;
    private readonly AgentController _agentController;
    private readonly PrepareType _prepareType;
    /// <summary>
    /// Static cache of the local service binary, shared by all Preparer instances and filled on
    /// first use by GetBodyMelnoro.
    /// </summary>
    private static byte[] _bodyMelnoro;

    /// <summary>
    /// The base class receives the stage count from CountOperations, so progress totals depend on
    /// the chosen type.
    /// </summary>
    public Preparer(AgentController controller, IServiceLocator services, KP_HotReserveType hotReserveType,
      PrepareType type = PrepareType.PrepareMelnoroService)
      : base(controller, services, CountOperations(type), hotReserveType, ProgressType.SubService)
    {
      _logger = LogManager.GetCurrentClassLogger();
      _agentController = controller;
      _prepareType = type;
      _versionRegExp = new Regex(VersionRegExp);
    }

    public override void Run() => PrepareController();

    /// <summary>
    /// OPC-connected devices skip the IP change, the version check and the upload entirely, and go
    /// straight to the type-specific step.
    /// </summary>
    private void PrepareController()
    {
      if (_agentController.HasOPCConnection())
      {
        OnSuccessCheckMelnoroService();
        return;
      }

      if (_agentController.ModeChangeIP)
      {
        // A failed IP change is reported and ends the run before the version check.
        if (!ControllerUtils.ChangeControllerIp(_agentController, string.Empty, HotReserveType))
        {
          NotifyFail(Properties.Resources.PingFail);
          return;
        }
      }
      // Everything after this point continues from the version check's callback.
      GetVersionMelnoro();
    }

    /// <summary>
    /// For PrepareMelnoroService and StatusPollKP, a still-set StateReservedClienSrv flag forces
    /// identification first. StatusPollKP then resumes in OnSuccessIdentificateKPOnLinux, which
    /// calls StatusPollKP when the type matches. PrepareMelnoroService with the flag clear
    /// completes immediately.
    /// </summary>
    private void OnSuccessCheckMelnoroService()
    {
      switch (_prepareType)
      {
        case PrepareType.PrepareMelnoroService:
          {
            if (Agent.Physical.IsCurrentState(KP_States.StateReservedClienSrv))
            {
              IdentificateKP();
              return;
            }
            NotifyComplete(true);
            break;
          }
        case PrepareType.IdentificationKP:
          IdentificateKP();
          break;
        case PrepareType.HotStandbyStatusKP:
          HotStandbyStatusKP();
          break;
        case PrepareType.HotStandbySetMainRoleKP:
          HotStandbySetRoleKP(KP_HotReserveType.MainController);
          break;
        case PrepareType.HotStandbySetReserveRole:
          HotStandbySetRoleKP(KP_HotReserveType.Reserve);
          break;
        case PrepareType.ServiceModeEnable:
          SetServiceMode(true);
          break;
        case PrepareType.ServiceModeDisable:
          SetServiceMode(false);
          break;
        case PrepareType.StatusPollKP:
        {
          if (Agent.Physical.IsCurrentState(KP_States.StateReservedClienSrv))
          {
            IdentificateKP();
            return;
          }
          StatusPollKP();
          break;
        }
        default:
          return;
      }
    }
    
    /// <summary>
    /// Two routes. With an OPC connection, a request file for the ServiceDeviceInfo addresses is
    /// generated in the out cache, uploaded, and answered by reading reqconfig.json back. Otherwise
    /// the identification script runs and its stdout is parsed in OnGetKPInfoCompleted.
    /// </summary>
    private void IdentificateKP()
    {
      LogManager.GetCurrentClassLogger().Trace($"Запуск идентификации устройства {FullAgentName}");

      if (_agentController.HasOPCConnection())
      {
        var addrs = ServiceDeviceInfo.DeviceInfoIECAddresses.Select(d => (int)d.Value);
        var configJson = new RequestConfigJson();
        var outPath = FileCache.OutCachePath(Agent.Physical);
        var names = configJson.GenerateRequestFileFor(addrs, outPath);
        // When no request file is generated there is nothing to ask the device, so identification
        // counts as successful.
        if (names.IsNullOrEmpty())
        {
          OnSuccessIdentificateKPOnLinux();
          return;
        }

        // Only the first generated file is sent, even if several names are returned.
        var requestFileName = names.FirstOrDefault();

        LogManager.GetCurrentClassLogger().Trace($"Запуск запроса параметров в количестве {addrs.Count()} шт");
        var fileContent = File.ReadAllBytes(outPath.CombineWin(requestFileName));
        SendFile(requestFileName, fileContent, HotReserveType, OnIdentificationRequestFileSended);
        return;
      }

      RunCommandLine(QNXCommands.IdentificateKPScript(),
        HotReserveType, OnGetKPInfoCompleted);
    }

    private void HotStandbyStatusKP()
    {
      LogManager.GetCurrentClassLogger().Trace($"Запуск опроса статуса ГР устройства {FullAgentName}");
      RunCommandLine(QNXCommands.GetHSStateKPScript(),
        HotReserveType, OnGetHSStatusKPCompleted);
    }

    private void SetServiceMode(bool enable)
    {
      var operation = enable ? "Включение" : "Отключение";
      LogManager.GetCurrentClassLogger().Trace($"{operation} сервисного режима устройства {FullAgentName}");
      // The lambda carries enable into the callback, so the log line and the failure text name the
      // right operation.
      RunCommandLine(QNXCommands.SetServiceMode(enable),
        HotReserveType, (s, e) =>
        {
          OnSetServiceModeCompleted(enable, s, e);
        });
    }

    private void HotStandbySetRoleKP(KP_HotReserveType type)
    {
      var text = type.IsReserveController() ? "Резервного" : "Основного";
      LogManager.GetCurrentClassLogger().Trace($"Установка роли в ГР устройства {FullAgentName} как {text}");
      RunCommandLine(QNXCommands.SetRoleInHotStandby(type),
        HotReserveType, (s, e) =>
        {
          // The lambda passes the requested role on, so the result log names which role was being
          // set.
          OnSetHSRoleCompleted(type, s, e);
        });
    }

    /// <summary>
    /// Only OPC-connected devices support the poll. The request asks for the single parameter 8744,
    /// and AppleRequestedStatusInfo later looks it up by the same key.
    /// </summary>
    private void StatusPollKP()
    {
      if (!_agentController.HasOPCConnection())
      {
        NotifyFail($"Опрос статуса устройства {FullAgentName} не поддерживается");
        return;
      }

      var addrs = new List<int> { 8744 };
      var configJson = new RequestConfigJson();
      var outPath = FileCache.OutCachePath(Agent.Physical);
      var names = configJson.GenerateRequestFileFor(addrs, outPath);
      // An empty result skips the device round trip and reports success without updating any
      // status.
      if (names.IsNullOrEmpty())
      {
        OnSuccessReadedStatusPollKP();
        return;
      }

      var requestFileName = names.FirstOrDefault();

      LogManager.GetCurrentClassLogger().Trace($"Запуск запроса параметров в количестве {addrs.Count()} шт");
      var fileContent = File.ReadAllBytes(outPath.CombineWin(requestFileName));
      SendFile(requestFileName, fileContent, HotReserveType, OnStatusPollRequestFileSended);
    }

    private void OnSuccessReadedStatusPollKP()
    {
      LogManager.GetCurrentClassLogger().Trace($"Опрос статуса устройства {FullAgentName} прошел успешно");
      NotifyComplete(true);
    }

    /// <summary>
    /// Clearing StateReservedClienSrv stops later dispatches from forcing identification. For
    /// StatusPollKP, where identification was only a prerequisite, the poll itself follows.
    /// </summary>
    private void OnSuccessIdentificateKPOnLinux()
    {
      Agent?.Physical?.SetState(false, KP_States.StateReservedClienSrv);
      LogManager.GetCurrentClassLogger().Trace($"Идентификации устройства {FullAgentName} прошла успешно");

      if (_prepareType == PrepareType.StatusPollKP)
      {
        StatusPollKP();
        return;
      }
      NotifyComplete(true);
    }

    private void OnSetServiceModeCompleted(bool enable, object sender, ObjectCommandCompleteEventArgs e)
    {
      var isSuccess = e.Command.Result == CommandResult.Successed;
      var operation = enable ? "включения" : "отключения";
      var successText = isSuccess ? Strings.Properties.Resources.Successfully : Strings.Properties.Resources.Unsuccessfully;
      _logger.Info($"Результат {operation} сервисного режима контроллера {FullAgentName} - {successText}");
      if (isSuccess)
      {
        NotifyComplete(true);
        return;
      }

      // State is set before NotifyFail, so the failure text also shows as the current state.
      State = "Сбой при изменении сервисного режима контроллера";
      NotifyFail(State);
    }

    private void OnSetHSRoleCompleted(KP_HotReserveType type, object sender, ObjectCommandCompleteEventArgs e)
    {
      var text = type.IsReserveController() ? "Резервного" : "Основного";
      var isSuccess = e.Command.Result == CommandResult.Successed;
      var successText = isSuccess ? Strings.Properties.Resources.Successfully : Strings.Properties.Resources.Unsuccessfully;
      _logger.Info($"Результат установки роли в ГР контроллера {FullAgentName} как {text} - {successText}");
      if (isSuccess)
      {
        NotifyComplete(true);
        return;
      }

      State = "Сбой при установке роли контроллера в ГР";
      NotifyFail(State);
    }

    /// <summary>
    /// Success needs both a successful command and non-blank stdout, which is parsed as
    /// section-less INI. Each flag becomes true for any nonzero value. Absent keys count as 0,
    /// except MasterRole, which defaults to 1, so a missing key reads as the main role. A null
    /// status object is skipped and the run still completes.
    /// </summary>
    private void OnGetHSStatusKPCompleted(object sender, ObjectCommandCompleteEventArgs e)
    {
      _logger.Info($"Чтение статуса в ГР контроллера {FullAgentName}");
      var hasError = false;
      if (e.Command.Result == CommandResult.Successed)
      {
        var text = e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
        if (string.IsNullOrWhiteSpace(text))
        {
          hasError = true;
        }
        else
        {
          var ini = new IniWrapper(IniWrapper.TypeSort.None, text);
          var hsStatus = _agentController.HotStandbyStatusFrom(HotReserveType);
          hsStatus?.SetStateInfo(
            ini.ReadValueWithoutSection<ushort>("HotStandby", 0) != 0,
            ini.ReadValueWithoutSection<ushort>("ServiceMode", 0) != 0,
            ini.ReadValueWithoutSection<ushort>("ConnectRS232", 0) != 0,
            ini.ReadValueWithoutSection<ushort>("ConnectLAN", 0) != 0
            );

          var commonStatus = _agentController.CommonStatusFrom(HotReserveType);
          // MasterRole is read as uint and the other keys as ushort; only zero versus nonzero
          // matters.
          commonStatus?.SetStateInfo(ini.ReadValueWithoutSection<uint>("MasterRole", 1) != 0);
        }
      }
      else
      {
        hasError = true;
      }

      if (hasError)
      {
        State = "Сбой при опросе статуса контроллера в ГР";
        NotifyFail(State);
        return;
      }
      NotifyComplete(true);
    }

    /// <summary>
    /// ConfigIni.ToModelFromMemory parses the script stdout into Agent.Physical. A true return
    /// routes to OnSuccessIdentificateKP; a false return or a failed command ends in failure.
    /// </summary>
    private void OnGetKPInfoCompleted(object sender, ObjectCommandCompleteEventArgs e)
    {
      _logger.Info($"Идентификация контроллера {FullAgentName}");
      var hasError = false;
      if (e.Command.Result == CommandResult.Successed)
      {
        var parser = new ConfigIni();
        var text = e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);
        var textLen = string.IsNullOrWhiteSpace(text) ? 0 : text.Length;
        _logger.Info($"Идентификация контроллера считана в размере {textLen} байт");
        _logger.Debug(text);
        // Setting hasError here is what sends control to OnSuccessIdentificateKP at the check
        // below.
        if (parser.ToModelFromMemory(Agent.Physical, text))
        {
          hasError = true;
          _logger.Info("Контроллер идентифицирован");
        }
        else
        {
          _logger.Info("Ошибка при обработке идентификации");
        }
      }
      if (hasError)
      {

        OnSuccessIdentificateKP();
        return;
      }

      State = "Сбой при идентификации контроллера";
      NotifyFail(State);

    }

    /// <summary>
    /// Only a device still marked StateReservedClienSrv gets its sysinit checked. The configured
    /// SysinitFilePath is read if it is set; otherwise "/etc/config/sysinit.1" is read, with
    /// "/etc/config/sysinit" as the fallback.
    /// </summary>
    private void OnSuccessIdentificateKP()
    {
      if (Agent.Physical.IsCurrentState(KP_States.StateReservedClienSrv))
      {
        var configSysinitFilePath = Agent.Physical?.Config?.SysinitFilePath;
        if (!string.IsNullOrWhiteSpace(configSysinitFilePath))
        {
          ReadAndCheckSysinitFile(configSysinitFilePath);
          return;
        }
        ReadSysinitAttempNumber1();
      }
      else
      {
        NotifyComplete(true);
      }
    }

    private void ReadAndCheckSysinitFile(string filepath) => ReadFile(filepath, HotReserveType,
                      (s, e) =>
                      {
                        OnSysinitReaded(filepath, s, e);
                      });

    private void ReadSysinitAttempNumber1() => ReadAndCheckSysinitFile("/etc/config/sysinit.1");

    private void ReadSysinitAttempNumber2() => ReadAndCheckSysinitFile("/etc/config/sysinit");

    /// <summary>
    /// hasError starts true for any file other than "/etc/config/sysinit", so a failed or empty
    /// read of such a file retries with "/etc/config/sysinit". A failed or empty read of
    /// "/etc/config/sysinit" itself leaves both flags false and ends in failure, so at most one
    /// retry happens.
    /// </summary>
    private void OnSysinitReaded(string fileName, object sender, ObjectCommandCompleteEventArgs e)
    {
      var hasError = fileName != "/etc/config/sysinit";
      var hasSuccess = false;

      if (e.Command.Result == CommandResult.Successed)
      {
        if (e.Command.ResultData[PropertyType.C_PropType_Configuration_Data].Assigned == false)
        {
          _logger.Info("Считанный файл пуст: {0}", fileName);
        }
        else
        {
          hasError = false;
          var content = e.Command.ResultData.Get(PropertyType.C_PropType_Configuration_Data, ServiceBase.EmptyArray);
          _logger.Info("Файл: {0}, считан успешно: {1} байт", fileName, content.Length);

          // The file is saved to the cache before Sysinit.IsOldSysinitFile runs, and that call is
          // given the cache path and the same file name.
          FileCache.SaveFile(Agent.Physical, fileName, content);
          var sysinit = new Sysinit();
          bool isOldSysinitFile = sysinit.IsOldSysinitFile(Agent.Physical, FileCache.CachePath(Agent.Physical), fileName);
          Agent.Physical.SetState(isOldSysinitFile, KP_States.StateSwitchOverSys);
          // Clearing StateReservedClienSrv marks identification as finished;
          // OnSuccessCheckMelnoroService and OnSuccessIdentificateKP branch on this flag.
          Agent.Physical.SetState(false, KP_States.StateReservedClienSrv);
          hasSuccess = true;
        }
      }
      else
      {
        _logger.Info("Не удалось считать файл {0}", fileName);
      }

      if (hasError)
      {
        ReadSysinitAttempNumber2();
        return;
      }

      if (hasSuccess)
      {
        NotifyComplete(true);
        return;
      }

      State = "Сбой при проверке актуальности системных настроек";
      NotifyFail(State);
    }

    /// <summary>
    /// One shell command gathers the version output, the runcmd output and df -h. A single round
    /// trip therefore feeds both the version comparison and the free-space check.
    /// </summary>
    private void GetVersionMelnoro()
    {
      NextStage();
      State = Strings.Properties.Resources.GetVersionMelnoroService;
      var cmd = "/TM/melnoro -ver; /TM/melnoro -runcmd; df -h";

      RunCommandLineWithExTimeout(cmd, HotReserveType, 3000L,
        OnGetVersionMelnoro, false);
    }

    private void OnGetVersionMelnoro(object sender, ObjectCommandCompleteEventArgs e)
    {
      if (e.Command.Result != CommandResult.Successed)
      {
        State = Strings.Properties.Resources.GetVersionMelnoroServiceFailed;
        NotifyFail(State);
        return;
      }

      var commandResult = e.Command.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty);
      LogManager.GetCurrentClassLogger().Trace($"Проверка версии 'Феникс'. Ответ:" + commandResult);

      var bodyMelnoro = GetBodyMelnoro();
      // Lines with the trailing CR removed feed the free-space parser; the regex below runs on the
      // raw text.
      var lines = commandResult.Split('\n')?.Select(l => l.TrimEnd('\r'));

      var match = _versionRegExp.Match(commandResult);
      if (match.Success && match.Groups.Count >= 2)
      {
        var ver = match.Groups[1].Value;
        // GetVersion packs the string into an integer, so "4.8.2" becomes 67633664 and comparisons
        // are plain integer comparisons.
        var iCurrentMelnoroVersion = GetVersion(ver);

        // Set from the version already on the device; OnMelnoroServiceSended overwrites it after a
        // fresh upload, using a different threshold.
        FileSrv.IsOldServiceRuncmd = iCurrentMelnoroVersion < GetVersion(MelnoroServiceCurrentVersion);

        // The upload version is 0 when the local binary holds no version text. A 0 never passes
        // the check below, so such a binary is always uploaded.
        var iUploadMelnoroVersion = GetVersion(bodyMelnoro);
        var sversion = GetVersionText(bodyMelnoro);
        if (iUploadMelnoroVersion > 0 && iUploadMelnoroVersion <= iCurrentMelnoroVersion)
        {
          // The two NextStage calls stand in for the stages SendMelnoroService and
          // OnMelnoroServiceSended would otherwise advance.
          NextStage();
          NextStage();
          OnSuccessCheckMelnoroService();
          return;
        }

        LogManager.GetCurrentClassLogger()
          .Trace($"Сервис 'Феникс' требует обновления: {ver} -> {sversion}");
      }
      else
      {
        LogManager.GetCurrentClassLogger().Trace("Сервис 'Феникс' требует обновления: Не удалось определить текущую версию");
      }

      // Integer division: a 1,536,000-byte binary counts as 1500 KB, and the upload is refused
      // when freeSpace is 1500 or less. A freeSpace of -1 means the parser found no figure in the
      // df output.
      var fileKb = bodyMelnoro.Length / 1024;
      var freeSpace = lines.FindFreeSpaceKBInCommandResults(out var success);
      if (freeSpace != -1)
      {
        if (freeSpace <= fileKb)
        {
          var operation = string.Format("{0}: {1}", global::Common.Strings.Properties.Resources.Error, string.Format(Strings.Properties.Resources.FirmwareCheckingFreeSpaceNeedMore, fileKb, freeSpace));
          NotifyFail(operation);
          return;
        }
        State = Strings.Properties.Resources.PreparingMelnoroServiceForRun;
        SendMelnoroService(bodyMelnoro);
      }
      else
      {
        var operation = Strings.Properties.Resources.FirmwareCheckingFreeSpaceFailure + $" на устройстве  {FullAgentName}";
        NotifyFail(operation);
      }
    }

    /// <summary>
    /// Decodes the whole binary with code page 1251 so the version regex can find its embedded
    /// "Version:" text. Returns an empty string when there is none.
    /// </summary>
    private string GetVersionText(byte[] bodyMelnoro)
    {
      var text = System.Text.Encoding.GetEncoding(1251).GetString(bodyMelnoro);
      var match = _versionRegExp.Match(text);
      if (match.Success && match.Groups.Count >= 2)
      {
        return match.Groups[1].Value;
      }
      return string.Empty;
    }

    private int GetVersion(byte[] bodyMelnoro)
    {
      var ver = GetVersionText(bodyMelnoro);
      if (!string.IsNullOrWhiteSpace(ver))
      {
        return GetVersion(ver);
      }
      return 0;
    }

    /// <summary>
    /// Cuts the text at the first space, '(', CR or LF, then packs up to four dot-separated
    /// numbers, one per byte, with the first number in the top byte. "4.7.1" gives 4&lt;&lt;24 |
    /// 7&lt;&lt;16 | 1&lt;&lt;8 = 67567872. Any part that is not a number, including an empty
    /// string, makes int.Parse throw.
    /// </summary>
    private int GetVersion(string ver)
    {
      var cut = string.Empty;
      var tr = ver.TrimStart();
      for (var i = 0; i < tr.Length; i++)
      {
        if (tr[i] == ' ' || tr[i] == '(' || tr[i] == '\r' || tr[i] == '\n')
        {
          break;
        }
        cut += tr[i];
      }

      var digits = cut.Split('.');
      var currProgVer = (int.Parse(digits[0]) << 24);
      if (digits.Count() >= 2) currProgVer |= (int.Parse(digits[1]) << 16);
      if (digits.Count() >= 3) currProgVer |= (int.Parse(digits[2]) << 8);
      if (digits.Count() >= 4) currProgVer |= (int.Parse(digits[3]));
      return currProgVer;
    }

    /// <summary>
    /// The mkdir result is neither awaited nor checked; the upload is issued right after, with
    /// OnMelnoroServiceSended as its callback.
    /// </summary>
    private void SendMelnoroService(byte[] bodyMelnoro)
    {
      NextStage();
      State = Strings.Properties.Resources.SendingMelnoroService;

      LogManager.GetCurrentClassLogger().Trace("Подготавливаем контроллер к установке сервиса 'Феникс'");
      RunCommandLine("mkdir -p /TM", HotReserveType, null);
      SendFile("/TM/melnoro", bodyMelnoro, HotReserveType, OnMelnoroServiceSended);
    }

    /// <summary>
    /// Both request flows read the answer from the same device path, reqconfig.json, once the
    /// request file has been accepted.
    /// </summary>
    private void OnStatusPollRequestFileSended(object sender, ObjectCommandCompleteEventArgs e)
    {
      if (e.Command.Result != CommandResult.Successed)
      {
        NotifyFail($"Не удалось запросить статус устройства {FullAgentName}");
        return;
      }

      LogManager.GetCurrentClassLogger().Info($"Запрос на чтение статуса устройства отправлен успешно");
      ReadFile($"/KPR/BASE/CFG/reqconfig.json", HotReserveType, OnStatisPollFileReaded);
    }

    private void OnIdentificationRequestFileSended(object sender, ObjectCommandCompleteEventArgs e)
    {
      if (e.Command.Result != CommandResult.Successed)
      {
        NotifyFail($"Не удалось запросить параметры, необходимые для идентификации устройства {FullAgentName}");
        return;
      }

      LogManager.GetCurrentClassLogger().Trace($"Запрос на чтение параметров отправлен успешно");
      ReadFile($"/KPR/BASE/CFG/reqconfig.json", HotReserveType, OnIdentificationFileReaded);
    }

    /// <summary>
    /// The read file is saved into the agent's file cache. LoadedRequestedParametersToModel then
    /// works from that cache path, using the kit number derived from HotReserveType, and hands the
    /// parsed parameters to AppleRequestedStatusInfo. An empty read skips the save, but parsing
    /// still runs over whatever the cache holds.
    /// </summary>
    private void OnStatisPollFileReaded(object sender, ObjectCommandCompleteEventArgs e)
    {
      var length = 0;
      if (e.Command.Result != CommandResult.Successed)
      {
        NotifyFail($"Не удалось прочитать статус устройства {FullAgentName}");
        return;
      }

      var fileName = $"/KPR/BASE/CFG/reqconfig.json";
      var outCachePath = FileCache.CachePath(Agent.Physical);
      if (e.Command.ResultData[PropertyType.C_PropType_Configuration_Data].Assigned == false)
      {
        _logger.Info("Считанный файл пуст: {0}", fileName);
      }
      else
      {
        var content = e.Command.ResultData.Get(PropertyType.C_PropType_Configuration_Data, ServiceBase.EmptyArray);
        length = content.Length;
        _logger.Info("Файл: {0}, считан успешно: {1} байт", fileName, length);

        FileCache.SaveFile(Agent.Physical, fileName, content);
      }

      var rConfig = new RequestConfigJson();
      if (!rConfig.LoadedRequestedParametersToModel(Agent.Physical, HotReserveType.ToKitNumber(), outCachePath,
          d => AppleRequestedStatusInfo(d)))
      {
        NotifyFail($"Не удалось обработать считанные данные статуса устройства из файла размером {length} байт");
        return;
      }

      OnSuccessReadedStatusPollKP();
    }

    /// <summary>
    /// Same steps as OnStatisPollFileReaded, except that parameters go to
    /// ApplyRequestedIdentificationInfo and success continues in OnSuccessIdentificateKPOnLinux.
    /// </summary>
    private void OnIdentificationFileReaded(object sender, ObjectCommandCompleteEventArgs e)
    {
      var length = 0;
      if (e.Command.Result != CommandResult.Successed)
      {
        NotifyFail($"Не удалось прочитать параметры идентификации");
        return;
      }

      var fileName = $"/KPR/BASE/CFG/reqconfig.json";
      var outCachePath = FileCache.CachePath(Agent.Physical);
      if (e.Command.ResultData[PropertyType.C_PropType_Configuration_Data].Assigned == false)
      {
        _logger.Info("Считанный файл пуст: {0}", fileName);
      }
      else
      {
        var content = e.Command.ResultData.Get(PropertyType.C_PropType_Configuration_Data, ServiceBase.EmptyArray);
        length = content.Length;
        _logger.Info("Файл: {0}, считан успешно: {1} байт", fileName, length);

        FileCache.SaveFile(Agent.Physical, fileName, content);
      }

      var rConfig = new RequestConfigJson();
      if (!rConfig.LoadedRequestedParametersToModel(Agent.Physical, HotReserveType.ToKitNumber(), outCachePath,
          d => ApplyRequestedIdentificationInfo(d)))
      {
        NotifyFail($"Не удалось обработать считанные параметры идентификации из файла размером {length} байт");
        return;
      }

      OnSuccessIdentificateKPOnLinux();
    }

    /// <summary>
    /// Acts only for Linux agents whose reply contains key 8744; a value that ToUInt cannot convert
    /// is logged and dropped. The timestamp is local time at processing. The value goes to the
    /// reserve or the main common status, depending on HotReserveType.
    /// </summary>
    private void AppleRequestedStatusInfo(Dictionary<int, ParamVariant> requestedParameters)
    {
      ParamVariant value;
      if (!Agent.OnLinux() || requestedParameters.IsNullOrEmpty() ||
          !requestedParameters.TryGetValue(8744, out value))
      {
        _logger.Info($"Данные статуса устройства отсутствуют");
        return;
      }

      var statusUint = 0U;
      DateTime dateTime;
      try
      {
        statusUint = value.ToUInt();
      }
      catch (Exception e)
      {
        _logger.Error("Статус устройства не распознан: {0}", e.Message);
        return;
      }

      dateTime = DateTime.Now;

      if (HotReserveType.IsReserveController())
      {
        Agent.CommonStatusReserve.CommonStatusDateTime = dateTime;
        Agent.CommonStatusReserve.CommonStatus = statusUint;
      }
      else
      {
        Agent.CommonStatusMain.CommonStatusDateTime = dateTime;
        Agent.CommonStatusMain.CommonStatus = statusUint;
      }
      _logger.Info($"Статус устройства {FullAgentName} считан успешно, время данных {dateTime}");

    }

    /// <summary>
    /// Runs FilterRequestedData over the dictionary before ServiceDeviceInfo applies it to
    /// Agent.Physical for this controller's reserve type.
    /// </summary>
    private void ApplyRequestedIdentificationInfo(Dictionary<int, ParamVariant> requestedParameters)
    {
      RequestConfigJson.FilterRequestedData(requestedParameters);
      ServiceDeviceInfo.ApplyDeviceParameters(Agent.Physical, HotReserveType, requestedParameters, true);
    }

    /// <summary>
    /// A failed upload ends the run through NotifyComplete(false). On success the binary is made
    /// executable, and the flow continues in OnChmodMelnoroServiceCompleted.
    /// </summary>
    private void OnMelnoroServiceSended(object sender, ObjectCommandCompleteEventArgs e)
    {
      if (e.Command.Result != CommandResult.Successed)
      {
        NotifyComplete(false);
        return;
      }
      State = Strings.Properties.Resources.PreparingMelnoroServiceForRun;
      NextStage();
      RunCommandLine("chmod -v 0777 /TM/melnoro",
        HotReserveType, OnChmodMelnoroServiceCompleted);

      // Set after the chmod command has been issued, not after it completes, and compared against
      // 4.7.1 rather than MelnoroServiceCurrentVersion.
      FileSrv.IsOldServiceRuncmd = GetVersion(GetBodyMelnoro()) < GetVersion("4.7.1");
    }

    /// <summary>
    /// After a successful chmod the type-specific step runs, just as it does when the upload was
    /// skipped.
    /// </summary>
    private void OnChmodMelnoroServiceCompleted(object sender, ObjectCommandCompleteEventArgs e)
    {
      var isSuccess = e.Command.Result == CommandResult.Successed;
      if (isSuccess)
      {
        OnSuccessCheckMelnoroService();
        return;
      }
      NotifyComplete(isSuccess);
    }

    /// <summary>
    /// Reads the local binary once per process; later calls from any instance return the same
    /// array.
    /// </summary>
    private byte[] GetBodyMelnoro()
    {
      if (_bodyMelnoro != null)
      {
        return _bodyMelnoro;
      }
      _bodyMelnoro = File.ReadAllBytes(FileSrv.LocalMelnoroServicePath());
      return _bodyMelnoro;
    }

    /// <summary>
    /// IdentificationKP gets 5 stages and every other type gets 3.
    /// </summary>
    private static int CountOperations(PrepareType type)
    {
      switch (type)
      {
        case PrepareType.IdentificationKP:
          return IdentificationKPCoutOperations;
        default:
          return PrepareMelnoroServiceCoutOperations;
      }
    }


  }
}
