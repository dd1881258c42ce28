using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CfgFilesCommon = Melnoro.CfgFiles.Common;
using Grid;
using Grid.Commands;
using CommonServiceLocator;
using lib60870;

using Melnoro.CfgFiles.RAY;
using Melnoro.CfgFiles.RAY.ConfigJson;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers;

using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.KP;
using IKPBasisKP = Melnoro.IKPBasis.KP;

using Melnoro.Dictionary;
using Melnoro.Logic.KP;
using Melnoro.Strings;

using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;

using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.FileTransfer;
using Melnoro.Model.Services.IEC60870;

namespace Melnoro.Model.Services.ConfigurationController
{
	/// <summary>
	/// Сервис записи или чтения конфигурации устройства выбранного типа
	/// </summary>
	public class ConfigReaderWriter : ControllerIECServiceBase
	{
		#region Fields
		/// <summary>
		/// Failure text used by ReadControllerInfoByIEC when GetDeviceInfo returns no value at all,
		/// meaning the device did not answer.
		/// </summary>
		private const string FailReadController = "Не удалось получить дополнительную информацию по контроллеру";

		/// <summary>
		/// Операция чтения или записи конфигурации
		/// </summary>
		readonly ConfigOperationType _configOperationType;

		/// <summary>
		/// Действия с определення типа устройств
		/// </summary>
		readonly Action<IEnumerable<DeviceDescriptor>> _detectDeviceTypeHandler;

		/// <summary>
		/// Пользовательские параметры
		/// </summary>
		IDictionary<int, ParamVariant> _customParameters;

		/// <summary>
		/// Адреса для запроса определенных параметров
		/// </summary>
		IDictionary<int, TypeSurvey> _addresses;

		/// <summary>
		/// Файлы с конфигурацией, которые нужно записать без подтверждения
		/// </summary>
		IEnumerable<FileData> _settingFilesWithoutConfitmation;

		/// <summary>
		/// Команда, которую необходимо выполнить
		/// </summary>
		string _command;

		/// <summary>
		/// Результат выполнения команды
		/// </summary>
		string _resultCommand;
		/// <summary>
		/// Признак необходимости подтвержения применения уставок
		/// </summary>
		bool _needConfirmSettings;

		/// <summary>
		/// Признак включения сервисного режима для выполнения операции для "старого" формата конфигурации
		/// </summary>
		bool _serviceModeActivity;

		/// <summary>
		/// Создание файла с конфигурацией было прервано отсутствием связи
		/// </summary>
		bool _lostConnectionAfterWriteSettings;

		/// <summary>
		/// Started by IdentificateCP and stopped when that method returns.
		/// OnSuccessIdentificateKPOnLinux reads its ElapsedMilliseconds for the trace log, so that
		/// handler must only run after IdentificateCP has created the stopwatch.
		/// </summary>
		Stopwatch _swIdentification;
		#endregion

		#region .ctor

		/// <summary>
		/// Создать экземпляр
		/// </summary>
		public ConfigReaderWriter(AgentController controllerAgent, ConfigOperationType operationType, IServiceLocator services, Action<IEnumerable<DeviceDescriptor>> detectDeviceTypeHandler, IDictionary<int, ParamVariant> customParameters = null, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController, IDictionary<int, TypeSurvey> addresses = null)
			: base(controllerAgent, services, StagesCountBy(operationType), hotReserveType)
		{
			// The stage count for the base comes from StagesCountBy. For example, ReadConfig gives
			// 2 and WriteNetworkConfig gives 3.
			this._configOperationType = operationType;
			// Only this constructor stores a device-type handler. The other constructors leave it
			// null, and LoadReadedData passes whatever is stored here on to ToModelPhase2.
			this._detectDeviceTypeHandler = detectDeviceTypeHandler;
			// Caller-owned dictionary. Read operations clear it or replace it, and write
			// operations send its contents, so the caller sees read results through
			// CustomParameters.
			this._customParameters = customParameters;
			this._addresses = addresses;
		}

		/// <summary>
		/// Command constructor: the operation is fixed to RunCommand, which falls into the default
		/// branch of StagesCountBy and so gets 0 stages. The parameter and address fields stay
		/// null.
		/// </summary>
		public ConfigReaderWriter(AgentController controllerAgent, IServiceLocator services, string command, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
			: base(controllerAgent, services, StagesCountBy(ConfigOperationType.RunCommand), hotReserveType)
		{
			this._configOperationType = ConfigOperationType.RunCommand;
			// Checked by RunCommand; a null, empty or whitespace-only command fails before
			// anything is sent.
			this._command = command;
		}

		/// <summary>
		/// Создать экземпляр
		/// </summary>
		public ConfigReaderWriter( AgentController agent, KP_HotReserveType hotReserveType, 
			int deviceAddress, string ipAddress, int tcpPort, string settingsFolderPath, IServiceLocator services,
			ConfigOperationType operationType, IDictionary<int, ParamVariant> customParameters = null, IDictionary<int, TypeSurvey> addresses = null)
			: base(agent, hotReserveType, deviceAddress, ipAddress, tcpPort, settingsFolderPath, services, StagesCountBy(operationType))
		{
			// Variant with explicit device address, IP address, TCP port and settings folder. The
			// device-type handler stays null here, so LoadReadedData runs phase 2 without one.
			this._configOperationType = operationType;
			this._customParameters = customParameters;
			this._addresses = addresses;
		}

		/// <summary>
		/// Создать экземпляр
		/// </summary>
		public ConfigReaderWriter(int deviceAddress, string ipAddress, int tcpPort, string settingsFolderPath, IServiceLocator services, 
			ConfigOperationType operationType, IDictionary<int, ParamVariant> customParameters = null, IDictionary<int, TypeSurvey> addresses = null)
			: base(deviceAddress, ipAddress, tcpPort, settingsFolderPath, services, StagesCountBy(operationType))
		{
			// Variant without an agent or hot-reserve argument; everything else matches the
			// previous constructor.
			this._configOperationType = operationType;
			this._customParameters = customParameters;
			this._addresses = addresses;
		}

		/// <summary>
		/// Признак сообщения об обрыве связи КП со спец. ПО после отправки файла настроек
		/// </summary>
		public bool LostConnectionAfterWriteSettings { get { return _lostConnectionAfterWriteSettings; } }
		#endregion

		#region Base

		/// <summary>
		/// Запустить работу сервиса, код выполняется не в интерфейсном потоке
		/// </summary>
		public override void Run()
		{
			// The base run happens before the confirmation flag is reset. Resetting it here keeps
			// an acknowledgement requested by an earlier run from being sent again by this run's
			// completion handlers.
			base.Run();

			this._needConfirmSettings = false;
			try
			{
				// Some cases do not map one to one: WriteConfigToAllDevices reuses
				// WriteConfig(true), WriteHotStandbyConfigToAllDevices reuses
				// WriteHotStandbyConfig(true), and ReadCommonInfoWithNetworkConfig runs
				// ReadNetworkConfig.
				switch (this._configOperationType)
				{
					case ConfigOperationType.IdentificateCP:
						IdentificateCP();
						break;

					case ConfigOperationType.StatusPoll:
						StatusPoll();
						break;

					case ConfigOperationType.ReadConfig:
						ReadConfig();
						break;

					case ConfigOperationType.ReadOnlyHotStandbyConfig:
						ReadOnlyHotStandbyConfig();
						break;

					case ConfigOperationType.ReadOnlyNetworkConfig:
						ReadOnlyNetworkConfig();
						break;

					case ConfigOperationType.ReadCommonInfoWithNetworkConfig:
						ReadNetworkConfig();
						break;

					case ConfigOperationType.WriteConfig:
						WriteConfig();
						break;

					case ConfigOperationType.WriteConfigDirectly:
						WriteConfigDirectly();
						break;

					case ConfigOperationType.WriteConfigToAllDevices:
						WriteConfig(true);
						break;

					case ConfigOperationType.WriteHotStandbyConfig:
						WriteHotStandbyConfig();
						break;

					case ConfigOperationType.WriteHotStandbyConfigDirectly:
						WriteHotStandbyConfigDirectly();
						break;

					case ConfigOperationType.WriteHotStandbyConfigToAllDevices:
						WriteHotStandbyConfig(true);
						break;

					case ConfigOperationType.WriteNetworkConfig:
						WriteNetworkConfig();
						break;

					case ConfigOperationType.WriteAccountingConfig:
						WriteAccountingConfig();
						break;

					case ConfigOperationType.WriteCustomParameters:
						WriteParameters();
						break;

					case ConfigOperationType.ReadCustomParameters:
						ReadParameters();
						break;

					case ConfigOperationType.RunCommand:
						RunCommand();
						break;

					default:
						// Reached for any operation value not listed above. The operation is
						// reported as failed without touching the device.
						var message = string.Format("Неизвестная операция {0} контроллер {1}", _configOperationType, FullAgentName);
						Logger.Error(message);
						NotifyFail(message);
						break;
				}
			}
			finally
			{
				// Disconnect runs even if the dispatched routine throws, so the connection opened
				// by that routine is always released when Run leaves.
				Disconnect();
			}
		}

		public string Command { get { return _command; } }

		/// <summary>
		/// Empty from the start of RunCommand until OnReadedCommandResult decodes the result file.
		/// It stays empty when that file is empty.
		/// </summary>
		public string ResultCommand { get { return _resultCommand; } }

		/// <summary>
		/// After ReadCustomParameters this holds the values read from the device. The reference may
		/// differ from the dictionary passed in, because the IEC read replaces it through an out
		/// argument.
		/// </summary>
		public IDictionary<int, ParamVariant> CustomParameters { get { return _customParameters; } }

		/// <summary>
		/// Действия после первого соединения
		/// </summary>
		protected override void AfterFirstConnection()
		{
			// Adds nothing to the base behaviour on first connection.
			base.AfterFirstConnection();
		}

		/// <summary>
		/// Действия перед отсоединением
		/// </summary>
		protected override void BeforeDisconnect()
		{
			// Adds nothing to the base behaviour before disconnecting.
			base.BeforeDisconnect();
		}
		#endregion
		
		#region Common

        #region ServiceMode

		/// <summary>
		/// Попробовать установить сервисный режим кп (на серверах резерва и дальнем ип), если процесс для контроллера CfgFileServer активен и контроллер не Hot-Swap.
		/// (Включить/выключить сервисный режим на контроллере резерва и дальнем ИП/СОТИ, если приложение RayControllerCore активно на основном контроллере)
		/// </summary>
		bool SetServiceMode(bool enable)
		{
			// Acts only when every condition holds: the agent has a physical object, the channel
			// is not OPC, hot reserve on Linux is supported and active, this is the main
			// controller type, and the main status reports the main role. In every other case the
			// method returns true without writing anything.
			var physical = Agent?.Physical;
			if (physical != null && !physical.OnLinuxWithOPCChannel() && physical.SupportHotReserveOnLinux() && physical.HotReserveActive
				&& HotReserveType.IsMainController() && ((AgentController)AgentIEC).CommonStatusMain.IsMainRole)
			{
				// Writes only on a change of state. For example, enabling twice in a row sends a
				// single write, because the second call finds _serviceModeActivity already true.
				if (enable != this._serviceModeActivity)
				{
					var message = enable ? "Включение сервисного режима" : "Отключение сервисного режима";
					this.State = message;
					Logger.Info(message + " для " + this.FullAgentName);

					var variantWithValue = new ParamVariant();
					variantWithValue.SetValue(enable);
					// The requested state goes to the device as a single boolean parameter at
					// address 8749.
					var dictionary = new Dictionary<int, ParamVariant> { { 8749, variantWithValue } };
					// On failure the error goes through HandleErrorWithConnection and false is
					// returned. _serviceModeActivity keeps its old value, so a later call tries
					// the write again.
					if (!IECConnectionService.WriteParametersSafety(GetConnection(), dictionary, GetCancellationToken(), 2))
					{
						HandleErrorWithConnection("Не удалось выполнить операцию: " + message + " для " + this.FullAgentName);
						return false;
					}
					this._serviceModeActivity = enable;

					Logger.Info("Операция: " + message + " - выполнена успешно");
				}
			}
			return true;
		}
        #endregion

		/// <summary>
		/// Выполнение проверки статуса
		/// <remarks>
		/// В процессе проверки статуса будет проверяться только связь с управляющим контроллером
		/// <para>Дополнительной проверки наличия и корректной работы дистанта не производится</para>
		/// </remarks>
		/// </summary>
		void StatusPoll()
		{
			// The poll succeeds exactly when the connection can be established; nothing is read
			// from the device.
			var success = TryConnect(true, false);
			NotifyComplete(success);
		}

		void IdentificateCP()
		{
			// The stopwatch is restarted on every identification, including the ones that
			// PrepareController triggers inside read and write operations.
			_swIdentification = Stopwatch.StartNew();

			var logger = NLog.LogManager.GetCurrentClassLogger();
			logger.Info("Идентификация контроллера: {0}", FullAgentName);
			// The channel type decides the route. A direct channel reads device info over IEC, an
			// OPC channel exchanges request and answer files, and any other agent fails. Only the
			// IdentificateCP operation itself ends with NotifyComplete(true) on success; see
			// OnSuccessIdentificateKPOnLinux.
			if (Agent.OnLinuxWithDirectChannel())
			{
				IdentificateCPOnIEC();
			}
			else if (Agent.OnLinuxWithOPCChannel())
			{
				IdentificateCPOnOPC();
			}
			else
			{
				NotifyFail("Выбранный контроллер " + FullAgentName + " не поддерживает функционал идентификации");
			}

			// On the OPC route the file exchange continues in subservice callbacks, so stopping
			// here measures only the synchronous part of that route.
			_swIdentification.Stop();
		}

		/// <summary>
		/// Идентифицировать контроллер по каналу OPC
		/// </summary>
		void IdentificateCPOnOPC()
		{
			//Источник данных
			IEnumerable<int> requestAddresses = ServiceDeviceInfo.DeviceInfoIECAddresses.Select(d => (int)d.Value);
			// Builds a request JSON for every IEC address in
			// ServiceDeviceInfo.DeviceInfoIECAddresses and writes it into the agent's out cache.
			var jsonGenerator = new RequestConfigJson();
			var outCachePath = FileCache.OutCachePath(Agent.Physical);
			var outFileNames = jsonGenerator.GenerateRequestFileFor(requestAddresses, outCachePath);
			// If the generator produced no file, identification counts as successful without any
			// exchange with the device.
			if (outFileNames.IsNullOrEmpty())
			{
				OnSuccessIdentificateKPOnLinux();
				return;
			}
			// Only the first generated file is sent, read back from the out cache as raw bytes.
			var outFilename = outFileNames.FirstOrDefault();
			var logger = NLog.LogManager.GetCurrentClassLogger();
			logger.Trace("Запуск запроса параметров в количестве {0} шт", requestAddresses.Count());
			var outFileData = File.ReadAllBytes(ExtensionsPath.CombineWin(outCachePath, outFilename));
			var fileData = new List<FileData>
			{
				new FileData{Name = outFilename, Content = outFileData},
			};
			// Total number of bytes to send, where null content counts as 0. With this single file
			// it equals the file's byte length.
			int sendedDataLength = 0;
			foreach (var item in fileData)
			{
				sendedDataLength += item.Content == null ? 0 : item.Content.Length;
			}
			var fileWriter = new FileWriter(GetConnection(), Agent, fz, Services, fileData, sendedDataLength, State);
			fileWriter.SetCancellation(GetCancellationToken());
			// When the upload finishes, OnIdentificationRequestFileSended reads the device's
			// answer file.
			RunSubservice(fileWriter, OnIdentificationRequestFileSended, false);
		}

		void IdentificateCPOnIEC()
		{
			// Connects only if no connection exists yet. The method is also reached through
			// PrepareController after the caller has already connected.
			if (!IsConnected() && !TryConnect(false, false))
			{
				NotifyComplete(false);
				return;
			}

			State = Melnoro.Strings.Properties.Resources.Identification;
			var success = ReadControllerInfoByIEC();
			// Success needs both a successful device-info read and no stop request. Otherwise the
			// whole service completes as failed.
			if (!IsStopRequested() & success)
			{
				OnSuccessIdentificateKPOnLinux();
			}
			else
			{
				NotifyComplete(false);
			}
		}

		/// <summary>
		/// Загрузить конфигурацию с устройства выбранного типа
		/// </summary>
		void ReadConfig()
		{
			// With hot reserve active, the pair logic picks the device that currently has the main
			// role. On an OPC channel no connection is opened at all in either branch.
			if (Agent.IsHotReserveActive())
			{
				Logger.Trace("Начинаем чтение конфигурации с устройства в ГР - " + FullAgentName);
				bool needWriteToAll;
				if(!Agent.OnLinuxWithOPCChannel() && !TryConnectToHotStandbyPair(out needWriteToAll))
				{
					NotifyComplete(false);
					return;
				}
			}
			else
			{
				Logger.Trace("Начинаем чтение конфигурации с устройства - " + FullAgentName);
				if (!Agent.OnLinuxWithOPCChannel() && !TryConnect(true, false))
				{
					NotifyComplete(false);
					return;
				}
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			//Адрес передачи данных подключенного контроллера
			if (!PrepareController(false))
			{
				NotifyComplete(false);
				return;
			}

			// Advances the progress stage only after identification in PrepareController has
			// succeeded.
			NextStage();

			if (IsStopRequestedNotify())
			{
				return;
			}

			// An OPC channel always counts as the main device. Otherwise the selected side (main
			// or reserve) must report the main role in its own status.
			bool isMainDevice = (Agent.OnLinuxWithOPCChannel()
									  || (HotReserveType.IsMainController() && AgentIEC.CommonStatusMain.IsMainRole)
									  || (HotReserveType.IsReserveController() && AgentIEC.CommonStatusReserve.IsMainRole));
			var hotReserveTypeNumber = HotReserveType.ToKitNumber();
			//Для случая работы ГВ-ДВ или ДИП-РС-РД определяем какое именно устройство передает конфигурацию
			var strConfigSendBy = !Agent.OnLinuxWithOPCChannel() && Agent.IsHotReserveActive()
								  ?
								  (isMainDevice
								   ? string.Format(" основного устройства под номером {0}", (int)hotReserveTypeNumber)
								   : string.Format(" резервного устройства под номером {0}", (int)hotReserveTypeNumber))
								  : string.Empty;

			// For example, with hot reserve active, the reserve side selected and that side not in
			// the main role, the text reads "reserve device number N", where N is the integer
			// value of HotReserveType.ToKitNumber(). Without hot reserve the suffix is empty.
			this.State = "Чтение конфигурации" + strConfigSendBy;
			Logger.Trace("Запуск чтения конфигурации с" + strConfigSendBy + " " + FullAgentName);
			var converter = new ModelConverterLinux();
			var cachePath = FileCache.CachePath(Agent.Physical);
			// Phase 1 only lists the files to fetch into the cache. The files are parsed into the
			// model later, in OnComplete, by LoadReadedData(true, QuickFilters.Full()).
			var readingList = converter.ToModelPhase1(Agent.Physical, cachePath, true, false);
			if (readingList == null || !readingList.Any())
			{
				HandleErrorWithConnection("Список файлов для чтения конфигурации контроллера "
								+ FullAgentName + " не сформирован");
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			// Stop requests are checked before and after the reader is created, so a cancelled
			// service never starts the transfer.
			var fsrv = new FileReader(GetConnection(), Agent, HotReserveType, Services, readingList, false);
			fsrv.SetCancellation(GetCancellationToken());

			if (IsStopRequestedNotify())
			{
				return;
			}

			RunSubservice(fsrv, OnComplete, OnFail);
		}

		/// <summary>
		/// Прочитать основную конфигурацию важную для ГР
		/// </summary>
		void ReadOnlyHotStandbyConfig()
		{
			// Same flow as ReadConfig, but the file list comes from ToModelHotStandbyPhase1.
			// OnComplete then loads it with the HotStandby filter and fullyData false.
			if (Agent.IsHotReserveActive())
			{
				Logger.Trace("Начинаем чтение конфигурации ГР с устройства в ГР - " + FullAgentName);
				bool needWriteToAll;
				if (!Agent.OnLinuxWithOPCChannel() && !TryConnectToHotStandbyPair(out needWriteToAll))
				{
					NotifyComplete(false);
					return;
				}
			}
			else
			{
				Logger.Trace("Начинаем чтение конфигурации ГР с устройства - " + FullAgentName);
				if (!Agent.OnLinuxWithOPCChannel() && !TryConnect(true, false))
				{
					NotifyComplete(false);
					return;
				}
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			//Адрес передачи данных подключенного контроллера
			if (!PrepareController(false))
			{
				NotifyComplete(false);
				return;
			}

			NextStage();

			if (IsStopRequestedNotify())
			{
				return;
			}

			bool isMainDevice = (Agent.OnLinuxWithOPCChannel()
									  || (HotReserveType.IsMainController() && AgentIEC.CommonStatusMain.IsMainRole)
									  || (HotReserveType.IsReserveController() && AgentIEC.CommonStatusReserve.IsMainRole));
			var hotReserveTypeNumber = HotReserveType.ToKitNumber();
			//Для случая работы ГВ-ДВ или ДИП-РС-РД определяем какое именно устройство передает конфигурацию
			var strConfigSendBy = !Agent.OnLinuxWithOPCChannel() && Agent.IsHotReserveActive()
								  ?
								  (isMainDevice
								   ? string.Format(" основного устройства под номером {0}", (int)hotReserveTypeNumber)
								   : string.Format(" резервного устройства под номером {0}", (int)hotReserveTypeNumber))
								  : string.Empty;

			this.State = "Чтение конфигурации ГР" + strConfigSendBy;
			Logger.Trace("Запуск чтения конфигурации ГР с" + strConfigSendBy + " " + FullAgentName);
			var converter = new ModelConverterLinux();
			var cachePath = FileCache.CachePath(Agent.Physical);
			var readingList = converter.ToModelHotStandbyPhase1(Agent.Physical, cachePath);
			if (readingList == null || !readingList.Any())
			{
				HandleErrorWithConnection("Список файлов для чтения конфигурации контроллера "
								+ FullAgentName + " не сформирован");
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			var fsrv = new FileReader(GetConnection(), Agent, HotReserveType, Services, readingList, false);
			fsrv.SetCancellation(GetCancellationToken());

			if (IsStopRequestedNotify())
			{
				return;
			}

			RunSubservice(fsrv, OnComplete, OnFail);
		}

		/// <summary>
		/// Прочитать основную сетевую конфигурацию
		/// </summary>
		void ReadOnlyNetworkConfig()
		{
			// Refused unless the agent is on Linux or there is a direct Ethernet connection.
			if (!Agent.OnLinux() && !HasDirectEthernetConnection)
			{
				NotifyFail("Не поддерживается");
				return;
			}
			if (!Agent.OnLinuxWithOPCChannel())
			{
				// Only the main controller type is identified through PrepareController; a reserve
				// controller is just connected.
				if (!TryConnect(false, false) ||
					(HotReserveType.IsMainController() && !PrepareController(false)))
				{
					NotifyComplete(false);
					return;
				}
			}

			NextStage();

			State = "Чтение сетевой конфигурации";
			if (IsStopRequestedNotify())
			{
				return;
			}

			var converter = new ModelConverterLinux();
			// A direct connection keeps files in the user's settings folder; otherwise the agent's
			// cache is used. LoadReadedData returns immediately for direct connections, so in that
			// case the files are left in the folder and not loaded into the model.
			var cachePath = HasDirectEthernetConnection
							? FileCache.DirectPath(this.SettingsFolderPath)
							: FileCache.CachePath(Agent.Physical);
			// The last argument tells the converter whether the connection is direct, and the two
			// flags before it differ from ReadConfig's call (false, true here instead of true,
			// false).
			var readingList = converter.ToModelPhase1(Agent?.Physical, cachePath, false, true, HasDirectEthernetConnection);

			Logger.Trace("Запуск чтения конфигурации с " + FullAgentName);
			if (readingList == null || !readingList.Any())
			{
				HandleErrorWithConnection("Список файлов для чтения конфигурации контроллера "
							+ FullAgentName + " не сформирован");
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			var fsrv = new FileReader(GetConnection(), Agent, HotReserveType, Services, readingList, false);
			fsrv.SetCancellation(GetCancellationToken());
			// Tells the reader where to store the received files when the connection is direct.
			fsrv.SetSettingsFolder(this.SettingsFolderPath, HasDirectEthernetConnection);
            if (IsStopRequestedNotify())
            {
                return;
            }

			RunSubservice(fsrv, OnComplete, OnFail);
		}

		/// <summary>
		/// Прочитать основную сетевую конфигурацию
		/// </summary>
		void ReadNetworkConfig()
		{
			AgentControllerIEC agentIEC;
			// agentIEC is captured here and reused below to decide the reader type and the
			// addressing mode.
			if (!Agent.OnLinux(out agentIEC) && !HasDirectEthernetConnection)
			{
				NotifyFail("Не поддерживается");
				return;
			}
			if (!Agent.OnLinuxWithOPCChannel())
			{
				if (!TryConnect(false, false) ||
					(HotReserveType.IsMainController() && !PrepareController(false)))
				{
					NotifyComplete(false);
					return;
				}
			}

			NextStage();

			State = "Чтение сетевой конфигурации";
			if (IsStopRequestedNotify())
			{
				return;
			}

			var converter = new ModelConverterLinux();
			var cachePath = HasDirectEthernetConnection
							? FileCache.DirectPath(this.SettingsFolderPath)
							: FileCache.CachePath(Agent.Physical);
			// All three flags are false, unlike the other reads. OnComplete loads the result with
			// QuickFilters.Full() but fullyData false.
			var readingList = converter.ToModelPhase1(Agent.Physical, cachePath, false, false, false);

			Logger.Trace("Запуск чтения конфигурации с " + FullAgentName);
			if (readingList == null || !readingList.Any())
			{
				HandleErrorWithConnection("Список файлов для чтения конфигурации контроллера "
							+ FullAgentName + " не сформирован");
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			// On an OPC channel a plain FileReader is used. Otherwise a FileReaderIEC on the
			// current IEC connection is used, with Modbus-style addressing only when the IEC agent
			// exists and is an MP controller type.
			ControllerServiceBase fsrv = null;
			if (Agent.OnLinuxWithOPCChannel())
			{
				var fileReader = new FileReader(Agent, Services, readingList, fz);
				fileReader.SetCancellation(GetCancellationToken());
				fsrv = fileReader;
			}
			else
			{
				var modbusAdresationMode = agentIEC != null && agentIEC.IsMPControllerType();
				var fileReaderIEC = new FileReaderIEC(agentIEC, Services,
					readingList, readingList.Count(), modbusAdresationMode, false);
				fileReaderIEC.SetIecConnection(GetConnection());
				fileReaderIEC.SetCancellation(GetCancellationToken());
				fsrv = fileReaderIEC;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			RunSubservice(fsrv, OnComplete, OnFail);
		}

		/// <summary>
		/// Действия по записи конфигурации (выполняется ГР запись для обоих устройств)
		/// </summary>
		void WriteHotStandbyConfig(bool needWriteToAll = false)
		{
			// Without active hot reserve, the pair logic is skipped and the single connected
			// controller is written directly.
			if (Agent.IsHotReserveActive())
			{
				if (needWriteToAll)
				{
					WriteHotStandbyConfigToAllDevices();
				}
				else
				{
					WriteHotStandbyConfigToMainDevice();
				}
			}
			else
			{
				WriteHotStandbyConfigDirectly();
			}
		}

		/// <summary>
		/// Connects to the pair, then always writes to both devices.
		/// </summary>
		void WriteHotStandbyConfigToAllDevices()
		{
			Logger.Trace("Начинаем запись основной конфигурации ГР на устройство в ГР - "
						+ FullAgentName);

			if (!TryConnectToHotStandbyPair())
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			var needDataTransferOnBothDevices = true;
			var strDeviceToWrite = "оба устройства";

			Logger.Trace("Запись основной конфигурации ГР будет произведена на " + strDeviceToWrite);
			// Passing false as isLastDevice sends the first completion to
			// OnCompleteRepeatForOther, which swaps to the other device and writes it too.
			StartWriteHotStandbyConfigToOneDeviceInPair(!needDataTransferOnBothDevices);
		}

		void WriteHotStandbyConfigToMainDevice()
		{
			Logger.Trace("Начинаем запись основной конфигурации ГР на устройство в ГР - "
							+ FullAgentName);

			bool needDataTransferOnBothDevices;
			// needDataTransferOnBothDevices comes from the pair logic: it is true when neither
			// device could be confirmed as active.
			if (!TryConnectToHotStandbyPair(out needDataTransferOnBothDevices))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			var strDeviceToWrite = needDataTransferOnBothDevices ? "оба устройства" : "одно устройство";
			Logger.Trace("Запись основной конфигурации ГР будет произведена на " + strDeviceToWrite);
			// For example, if the selected device is the active one, the flag is false,
			// isLastDevice is true, and the write ends after one device. If the flag is true, the
			// second device is written as well.
			StartWriteHotStandbyConfigToOneDeviceInPair(!needDataTransferOnBothDevices);
		}

		/// <summary>
		/// Действия по записи конфигурации (выполняется ГР запись для обоих устройств)
		/// </summary>
		void WriteConfig(bool needWriteToAll = false)
		{
			if (Agent.IsHotReserveActive())
			{
				if (needWriteToAll)
				{
					WriteConfigToAllDevices();
				}
				else
				{
					WriteConfigToMainDevice();
				}
			}
			else
			{
				WriteConfigDirectly();
			}
		}

		/// <summary>
		/// Mirror of WriteHotStandbyConfigToAllDevices for the common configuration: both devices
		/// are always written.
		/// </summary>
		void WriteConfigToAllDevices()
		{
			Logger.Trace("Начинаем запись основной конфигурации на устройство в ГР - "
						+ FullAgentName);

			if (!TryConnectToHotStandbyPair())
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			var needDataTransferOnBothDevices = true;
			var strDeviceToWrite = "оба устройства";

			Logger.Trace("Запись основной конфигурации будет произведена на " + strDeviceToWrite);
			StartWriteConfigToOneDeviceInPair(!needDataTransferOnBothDevices);
		}

		/// <summary>
		/// Mirror of WriteHotStandbyConfigToMainDevice for the common configuration.
		/// </summary>
		void WriteConfigToMainDevice()
		{
			Logger.Trace("Начинаем запись основной конфигурации на устройство в ГР - "
							+ FullAgentName);

			bool needDataTransferOnBothDevices;
			if (!TryConnectToHotStandbyPair(out needDataTransferOnBothDevices))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			var strDeviceToWrite = needDataTransferOnBothDevices ? "оба устройства" : "одно устройство";
			Logger.Trace("Запись основной конфигурации будет произведена на " + strDeviceToWrite);
			StartWriteConfigToOneDeviceInPair(!needDataTransferOnBothDevices);
		}

		bool TryConnectToHotStandbyPair()
		{
			bool NeedWriteToAll;
			// Overload for callers that only need the connection result and ignore the
			// both-devices flag.
			return TryConnectToHotStandbyPair(out NeedWriteToAll);
		}

		/// <summary>
		/// Получить связь с устройствами в ГР
		/// </summary>
		bool TryConnectToHotStandbyPair(out bool NeedWriteToAll)
		{
			// The flag starts as false, so every early false return leaves it false. Without
			// active hot reserve the pair cannot be used at all.
			NeedWriteToAll = false;
			if (!Agent.IsHotReserveActive())
			{
				return false;
			}

			// The result of this first attempt is not checked. What counts is the role evaluated
			// next from the agent's connection state and status.
			TryConnect(true, true);

			if (IsStopRequestedNotify())
			{
				return false;
			}

			// The selected side is active when its own device (first for main, second for reserve)
			// is connected and its status reports the main role.
			bool isActiveDeviceInPair = (HotReserveType.IsMainController()
										 && Agent.ThereIsConnectionFor(KitNumber.FirstDevice)
										 && AgentIEC.CommonStatusMain.IsMainRole
										 || HotReserveType.IsReserveController()
										 && Agent.ThereIsConnectionFor(KitNumber.SecondDevice)
										 && AgentIEC.CommonStatusReserve.IsMainRole);

			var strActiveDeviceInPair = (isActiveDeviceInPair ? "Основной" : "Резервный");
			Logger.Trace("Роль в ГР: <" + strActiveDeviceInPair + "> для " + FullAgentName);

			#region Определение обмена между устройствами ГР
			// Diagnostic only. For a write, it logs when neither side reports that the two
			// controllers work as a pair with the neighbour connected. It does not change the
			// result.
			if (IsWriteOperation()
				&& (!HotReserveType.IsMainController()
					|| !AgentIEC.CommonStatusMain.IsTwoControllersWorkInPairs || !AgentIEC.CommonStatusMain.ThereIsConnectedNeighboringController)
				&& (!HotReserveType.IsReserveController()
					|| !AgentIEC.CommonStatusReserve.IsTwoControllersWorkInPairs || !AgentIEC.CommonStatusReserve.ThereIsConnectedNeighboringController))
			{
				Logger.Trace("Обмен устройств в ГР: <!> - Обнаружена неполадка");
			}
			#endregion

			bool TriedOtherDevice = false;
			string strActiveDeviceInPair_Current = string.Empty;
			// If the selected device is not active, the code swaps to the other device and
			// connects. If that fails, it swaps back and tries the original. It returns false only
			// when both attempts fail.
			if (!isActiveDeviceInPair)
			{
				//Обмениваемся устройствами местами и проверяем на какое из двух устройств есть связь
				ChangeDeviceInPair();
				if (!TryConnect(true, true))
				{
					if (IsStopRequestedNotify())
					{
						return false;
					}

					ChangeDeviceInPair();
					if (!TryConnect(true, true))
					{
						//Не удалось установить связь ни с одним устройством ГР
						return false;
					}
					else //Получилось установить со вторым устройством в ГР
					{
						// After swapping back, the rule is relaxed: the device also counts as
						// active if it is connected and the other device of the pair is not.
						isActiveDeviceInPair = (HotReserveType.IsMainController()
													&& Agent.ThereIsConnectionFor(KitNumber.FirstDevice)
													&& (AgentIEC.CommonStatusMain.IsMainRole
														|| !Agent.ThereIsConnectionFor(KitNumber.SecondDevice))
												|| HotReserveType.IsReserveController()
													&& Agent.ThereIsConnectionFor(KitNumber.SecondDevice)
													&& (AgentIEC.CommonStatusReserve.IsMainRole
														|| !Agent.ThereIsConnectionFor(KitNumber.FirstDevice)));
					}
				}
				else
				{
					// The same relaxed rule is applied to the swapped-to device. A true value
					// means the swap found the device to write.
					TriedOtherDevice = (HotReserveType.IsMainController()
										&& Agent.ThereIsConnectionFor(KitNumber.FirstDevice)
										&& (AgentIEC.CommonStatusMain.IsMainRole
											|| !Agent.ThereIsConnectionFor(KitNumber.SecondDevice))
										|| HotReserveType.IsReserveController()
										&& Agent.ThereIsConnectionFor(KitNumber.SecondDevice)
										&& (AgentIEC.CommonStatusReserve.IsMainRole
											|| !Agent.ThereIsConnectionFor(KitNumber.FirstDevice)));

					strActiveDeviceInPair_Current = (TriedOtherDevice ? "Основной" : "Резервный");
					Logger.Trace("Роль в ГР:<" + strActiveDeviceInPair_Current + "> для " + FullAgentName);
				}
			}

			if (IsStopRequestedNotify())
			{
				return false;
			}

			// Examples: the selected device is active → false. The swapped device connects and
			// passes the relaxed rule → false. The swapped device connects but fails the rule →
			// true. After swapping back, the value is the inverse of the recomputed activity.
			NeedWriteToAll = !isActiveDeviceInPair && !TriedOtherDevice;
			return true;
		}

		/// <summary>
		/// Записать конфигурацию (Можно вызывать после выполнения TryConnectToHotStandbyPair)
		/// </summary>
		void WriteConfigToOtherDevice()
		{
			//Обмениваемся устройствами местами и проверяем на какое из двух устройств есть связь
			ChangeDeviceInPair();
			// Reached from OnCompleteRepeatForOther after the first device finished.
			// ChangeDeviceInPair closes the current connection before this reconnect.
			if (!TryConnect(true, false))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			// isLastDevice is true, so this device's completion goes to OnComplete. The chain
			// therefore stops after two devices.
			StartWriteConfigToOneDeviceInPair(true);
		}

		void StartWriteConfigToOneDeviceInPair(bool isLastDevice = false)
		{
			//Адрес передачи данных подключенного контроллера
			if (!PrepareController(false))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			// Stage advance happens after identification, before the file list is built.
			NextStage();

			//Информация о активном хоте
			var isMainControllerInPairNow = (HotReserveType.IsMainController() && AgentIEC.CommonStatusMain.IsMainRole
												|| HotReserveType.IsReserveController() && AgentIEC.CommonStatusReserve.IsMainRole);
			//Информация об указанном хоте
			var kitNumberInPairNow = HotReserveType.ToKitNumber();
			//Для случая работы ГВ-ДВ или ДИП-РС-РД определяем какое именно устройство передает конфигурацию
			var strConfigSendBy = Agent.IsHotReserveActive()
								  ?
								  (isMainControllerInPairNow
								   ? string.Format(" основное устройство {0}", (int)kitNumberInPairNow)
								   : string.Format(" резервное устройство {0}", (int)kitNumberInPairNow))
								  : string.Empty;

			State = "Запись конфигурации" + strConfigSendBy;
			Logger.Trace("Запуск записи конфигурации на" + strConfigSendBy + " " + FullAgentName);
			if (IsStopRequestedNotify())
			{
				return;
			}

			var convertToDevice = new ModelConverterLinux();
			var cachePath = FileCache.OutCachePath(Agent.Physical);
			// Generates the common-filter configuration files for that kit into the out cache. A
			// null or empty result aborts with an error.
			var writingList = convertToDevice.FromModel(Agent.Physical, cachePath, kitNumberInPairNow,
															QuickFilters.Common(), false);

			if (writingList == null || !writingList.Any())
			{
				HandleErrorWithConnection("Файлы для записи конфигурации контроллера "
								+ FullAgentName + " не сформированы");
				return;
			}

			// Set only after files exist, so the completion handler sends the acknowledgement
			// command after a successful upload.
			_needConfirmSettings = true;

			if (IsStopRequestedNotify())
			{
				return;
			}

			StartWriteFiles(writingList, isLastDevice);
		}

		/// <summary>
		/// Действия по записи конфигурации (выполняется только запись на контроллер с управляющим включением)
		/// </summary>
		void WriteConfigDirectly()
		{
			// Single-device write with no pair logic. Completion always goes to OnComplete,
			// because StartWriteFiles gets isLastDevice true.
			if (!TryConnect(true, false))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			//Адрес передачи данных подключенного контроллера
			if (!PrepareController(false))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			NextStage();

			// Taken from HotReserveType, with no role check, unlike the pair path.
			var kitNumberInPair = HotReserveType.ToKitNumber();

			State = Melnoro.Strings.Properties.Resources.ConfigurationRecording;
			Logger.Trace("Запуск записи конфигурации на " + FullAgentName);
			if (IsStopRequestedNotify())
			{
				return;
			}

			var convertToDevice = new ModelConverterLinux();
			var cachePath = FileCache.OutCachePath(Agent.Physical);
			var writingList = convertToDevice.FromModel(Agent.Physical, cachePath, kitNumberInPair,
															QuickFilters.Common(), false);

			if (writingList == null || !writingList.Any())
			{
				HandleErrorWithConnection("Файлы для записи конфигурации контроллера "
								+ FullAgentName + " не сформированы");
				return;
			}

			_needConfirmSettings = true;

			if (IsStopRequestedNotify())
			{
				return;
			}

			StartWriteFiles(writingList, true);
		}

		/// <summary>
		/// Записать конфигурацию (Можно вызывать после выполнения TryConnectToHotStandbyPair)
		/// </summary>
		void WriteHotStandbyConfigToOtherDevice()
		{
			//Обмениваемся устройствами местами и проверяем на какое из двух устройств есть связь
			ChangeDeviceInPair();
			if (!TryConnect(true, false))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			StartWriteHotStandbyConfigToOneDeviceInPair(true);
		}

		/// <summary>
		/// Same sequence as StartWriteConfigToOneDeviceInPair, but with QuickFilters.HotStandby().
		/// For these operations, OnComplete and OnCompleteRepeatForOther also write the pair number
		/// after the acknowledgement.
		/// </summary>
		void StartWriteHotStandbyConfigToOneDeviceInPair(bool isLastDevice = false)
		{
			//Адрес передачи данных подключенного контроллера
			if (!PrepareController(false))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			NextStage();

			//Информация о активном хоте
			var isMainControllerInPairNow = (HotReserveType.IsMainController() && AgentIEC.CommonStatusMain.IsMainRole
												|| HotReserveType.IsReserveController() && AgentIEC.CommonStatusReserve.IsMainRole);
			//Информация об указанном хоте
			var kitNumberInPairNow = HotReserveType.ToKitNumber();
			//Для случая работы ГВ-ДВ или ДИП-РС-РД определяем какое именно устройство передает конфигурацию
			var strConfigSendBy = Agent.IsHotReserveActive()
								  ?
								  (isMainControllerInPairNow
								   ? string.Format(" основное устройство {0}", (int)kitNumberInPairNow)
								   : string.Format(" резервное устройство {0}", (int)kitNumberInPairNow))
								  : string.Empty;

			State = "Запись конфигурации ГР" + strConfigSendBy;
			Logger.Trace("Запуск записи конфигурации ГР на" + strConfigSendBy + " " + FullAgentName);
			if (IsStopRequestedNotify())
			{
				return;
			}

			var convertToDevice = new ModelConverterLinux();
			var cachePath = FileCache.OutCachePath(Agent.Physical);
			var writingList = convertToDevice.FromModel(Agent.Physical, cachePath, kitNumberInPairNow, QuickFilters.HotStandby(), false);

			if (writingList == null || !writingList.Any())
			{
				HandleErrorWithConnection("Файлы для записи конфигурации ГР контроллера "
								+ FullAgentName + " не сформированы");
				return;
			}

			_needConfirmSettings = true;

			if (IsStopRequestedNotify())
			{
				return;
			}

			StartWriteFiles(writingList, isLastDevice);
		}

		/// <summary>
		/// Действия по записи конфигурации (выполняется только запись на контроллер с управляющим включением)
		/// </summary>
		void WriteHotStandbyConfigDirectly()
		{
			if (!TryConnect(true, false))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			//Адрес передачи данных подключенного контроллера
			if (!PrepareController(false))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			NextStage();

			var kitNumberInPair = HotReserveType.ToKitNumber();

			State = Melnoro.Strings.Properties.Resources.ConfigurationRecording + " ГР";
			Logger.Trace("Запуск записи конфигурации ГР на " + FullAgentName);
			if (IsStopRequestedNotify())
			{
				return;
			}

			var convertToDevice = new ModelConverterLinux();
			var cachePath = FileCache.OutCachePath(Agent.Physical);
			var writingList = convertToDevice.FromModel(Agent.Physical, cachePath, kitNumberInPair, QuickFilters.HotStandby(), false);

			if (writingList == null || !writingList.Any())
			{
				HandleErrorWithConnection("Файлы для записи конфигурации ГР контроллера "
								+ FullAgentName + " не сформированы");
				return;
			}

			_needConfirmSettings = true;

			if (IsStopRequestedNotify())
			{
				return;
			}

			// Default isLastDevice is true, so the write finishes on OnComplete.
			StartWriteFiles(writingList);
		}

		/// <summary>
		/// Записать сетевые настройки контроллера с управляющим включением
		/// </summary>
		void WriteNetworkConfig()
		{
			// Unlike the network read, PrepareController runs here for reserve controllers too.
			if (!TryConnect(false, false) ||
				!PrepareController(false))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			State = Melnoro.Strings.Properties.Resources.RecordingNetworkConfiguration;
			Logger.Trace("Запуск записи сетевой конфигурации на " + FullAgentName);
			var convertToDevice = new ModelConverterLinux();
			// A direct connection takes its files from the settings folder; otherwise they come
			// from the agent's out cache.
			var cachePath = HasDirectEthernetConnection ? FileCache.DirectPath(this.SettingsFolderPath) : FileCache.OutCachePath(Agent.Physical);
			var writingList = convertToDevice.FromModelNetwork(cachePath, Agent?.Physical, Kit);

			if (writingList == null || !writingList.Any())
			{
				HandleErrorWithConnection("Файлы для записи сетевой конфигурации контроллера "
								+ FullAgentName + " не сформированы");
				return;
			}

			if (Agent.OnLinux())
			{
				// On Linux the files are split by whether they can be applied without
				// confirmation. For example, with one file needing confirmation and one not, the
				// first is written and acknowledged in OnComplete, then the second is written, and
				// the second completion ends the service.
				var unconfirmFilesForWrite = writingList.Where(d => !ExtensionSettingsFiles.CanWritedWithoutConfirmation(d.CacheName));
				if (unconfirmFilesForWrite.IsNullOrEmpty())
				{
					// When every file can be applied without confirmation, all of them go in one
					// batch and no acknowledgement follows, because _needConfirmSettings stays
					// false.
					Logger.Trace("Старт записи только файлов, не требующих подтверждения для применения на " + FullAgentName);
					StartWriteFiles(writingList);
				}
				else
				{
					//Необходимо подтвердить применение уставок, файлы без подтверждения записываются после него
					_needConfirmSettings = true;
					// Kept as a deferred query; OnComplete materialises it with ToArray after the
					// acknowledgement and then sets the field to null.
					_settingFilesWithoutConfitmation = writingList.Where(d => ExtensionSettingsFiles.CanWritedWithoutConfirmation(d.CacheName));

					Logger.Trace("Старт записи файлов, требующих подтверждения для применения на " + FullAgentName);
					StartWriteFiles(unconfirmFilesForWrite.ToArray());
				}
			}
			else
			{
				// On other platforms everything is written at once and nothing is acknowledged.
				StartWriteFiles(writingList);
			}
		}

		void StartWriteFiles(FileData[] files, bool isLastDevice = true)
		{
			if (IsStopRequestedNotify())
			{
				return;
			}

			ControllerServiceBase FileWriter;
			AgentControllerIEC agentIEC;
			// The IEC writer is chosen when the agent is on Linux with an IEC agent, or when the
			// connection is direct. In the direct case agentIEC may be null.
			if (Agent.OnLinux(out agentIEC) && agentIEC != null || HasDirectEthernetConnection)
			{
				var iecFileWriter = new FileWriterIEC(agentIEC, Services, files, files.Length, false);
				iecFileWriter.SetIecConnection(GetConnection());
				if (HasDirectEthernetConnection)
				{
					iecFileWriter.SetDirectTypeConnection(HasDirectEthernetConnection);
				}
				FileWriter = iecFileWriter;
			}
			else
			{
				FileWriter = new FileWriter(Agent, HotReserveType, Services, files, null);
			}
			FileWriter.SetCancellation(GetCancellationToken());
			// isLastDevice decides the continuation: OnComplete finishes the operation, while
			// OnCompleteRepeatForOther acknowledges and then moves on to the other device of the
			// pair.
			if (isLastDevice)
			{
				RunSubservice(FileWriter, OnComplete, OnFail);
			}
			else
			{
				RunSubservice(FileWriter, OnCompleteRepeatForOther, OnFail);
			}
		}
		#endregion

		#region Accounting

		void WriteAccountingConfig()
		{
			// There is no to-all-devices variant for accounting. With hot reserve the pair logic
			// alone decides whether the second device is written.
			if (Agent.IsHotReserveActive())
			{
				WriteAccountingConfigToMainDevice();
			}
			else
			{
				WriteAccountingConfigDirectly();
			}
		}

		/// <summary>
		/// Записать конфигурацию учета
		/// </summary>
		void WriteAccountingConfigToMainDevice()
		{
			Logger.Trace("Начинаем запись конфигурации Учета на устройство в ГР - "
							+ FullAgentName);

			bool needDataTransferOnBothDevices;
			// See TryConnectToHotStandbyPair for when the flag is true.
			if (!TryConnectToHotStandbyPair(out needDataTransferOnBothDevices))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			var strDeviceToWrite = needDataTransferOnBothDevices ? "оба устройства" : "одно устройство";
			Logger.Trace("Запись конфигурации Учета будет произведена на " + strDeviceToWrite);
			StartWriteAccountingConfigToOneDeviceInPair(!needDataTransferOnBothDevices);
		}

		/// <summary>
		/// Записать конфигурацию (Можно вызывать после выполнения TryConnectToHotStandbyPair)
		/// </summary>
		void WriteAccountingConfigToOtherDevice()
		{
			//Обмениваемся устройствами местами и проверяем на какое из двух устройств есть связь
			ChangeDeviceInPair();
			if (!TryConnect(true, false))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			// Final device of the pair, so its completion goes to OnComplete.
			StartWriteAccountingConfigToOneDeviceInPair(true);
		}

		void StartWriteAccountingConfigToOneDeviceInPair(bool isLastDevice = false)
		{
			//Адрес передачи данных подключенного контроллера
			if (!PrepareController(false))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			NextStage();

			//Информация о активном хоте
			var isMainControllerInPairNow = (HotReserveType.IsMainController() && AgentIEC.CommonStatusMain.IsMainRole
												|| HotReserveType.IsReserveController() && AgentIEC.CommonStatusReserve.IsMainRole);
			//Информация об указанном хоте
			var kitNumberInPairNow = HotReserveType.ToKitNumber();
			//Для случая работы ГВ-ДВ или ДИП-РС-РД определяем какое именно устройство передает конфигурацию
			var strConfigSendBy = Agent.IsHotReserveActive()
								  ?
								  (isMainControllerInPairNow
								   ? string.Format(" основное устройство {0}", (int)kitNumberInPairNow)
								   : string.Format(" резервное устройство {0}", (int)kitNumberInPairNow))
								  : string.Empty;

			State = "Запись конфигурации Учета" + strConfigSendBy;
			Logger.Trace("Запуск записи конфигурации Учета на" + strConfigSendBy + " " + FullAgentName);
			if (IsStopRequestedNotify())
			{
				return;
			}

			var convertToDevice = new ModelConverterLinux();
			var cachePath = FileCache.OutCachePath(Agent.Physical);
			// Accounting files are generated for the kit number of the device connected now.
			var writingList = convertToDevice.FromModelAccounting(cachePath, Agent.Physical,
														kitNumberInPairNow);
			if (writingList == null || !writingList.Any())
			{
				HandleErrorWithConnection("Файлы для записи конфигурации Учета для контроллера "
								+ FullAgentName + " не сформированы");
				return;
			}

			// The acknowledgement is requested only on the pair path.
			// WriteAccountingConfigDirectly does not set this flag, so a direct accounting write
			// is not acknowledged.
			_needConfirmSettings = true;

			if (IsStopRequestedNotify())
			{
				return;
			}

			StartWriteFiles(writingList, isLastDevice);
		}

		/// <summary>
		/// Действия по записи конфигурации учета (выполняется только запись на контроллер с управляющим включением)
		/// </summary>
		void WriteAccountingConfigDirectly()
		{
			// PrepareController runs only for the main controller type.
			if (!TryConnect(false, false) ||
				(HotReserveType.IsMainController() && !PrepareController(false)))
			{
				NotifyComplete(false);
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			State = Melnoro.Strings.Properties.Resources.RecordingAccountingConfiguration;
			Logger.Trace("Запуск записи конфигурации Учета на " + FullAgentName);
			var convertToDevice = new ModelConverterLinux();
			var cachePath = FileCache.OutCachePath(Agent.Physical);
			// Uses Kit rather than the pair kit number used in
			// StartWriteAccountingConfigToOneDeviceInPair.
			var writingList = convertToDevice.FromModelAccounting(cachePath, Agent.Physical,
														Kit);
			if (writingList == null || !writingList.Any())
			{
				HandleErrorWithConnection("Файлы для записи конфигурации Учета для контроллера "
								+ FullAgentName + " не сформированы");
				return;
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			StartWriteFiles(writingList);
		}

		#endregion

		/// <summary>
		/// Загрузить признаки основных настроек для устройств платформы Linux
		/// </summary>
		/// <param name="canRead">Признак включения необходимости чтения</param>
		/// <param name="canWrite">Признак включения необходимости записи</param>
		/// <returns>Признаки основных настроек общие для выбранного типа устройства</returns>
		IEnumerable<IPropertyBase> GetAllProperties(bool canRead = true, bool canWrite = false)
		{
			// Non-IEC agents get an empty list.
			var properties = new List<IPropertyBase>();

			if (Agent is AgentControllerIEC)
			{
				var cp = (AgentControllerIEC) Agent;
				properties = IoaConverterLinux.GetAllPropertiesByProtocol(cp,
									ConstsDictionary.GetSpecificationByTypeConnect(cp.TypeProtocol));
				// An empty property set is reported through HandleErrorWithConnection, but the
				// method still filters the empty list and returns it.
				if (!properties.Any())
				{
					HandleErrorWithConnection("Не найдено параметров для опроса "
						+ FullAgentName + " по протоколу МЭК");
				}

				// Keeps only properties whose rights match the requested read and write flags.
				properties = properties.GetPropertiesByRights(canRead, canWrite).ToList();
			}

			return properties;
		}

		/// <summary>
		/// Загрузить признаки основных настроек для устройств платформы Linux
		/// </summary>
		/// <param name="onWrite">Признак включения необходимости записи</param>
		/// <returns>Признаки основных настроек общие для выбранного типа устройства</returns>
		IEnumerable<TagID> GetTypeSurveyTags(bool onWrite = false)
		{
			var tagsTSur = new List<TagID>();

			// A write needs only the first survey-type tag.
			if (onWrite)
			{
				tagsTSur.Add(TagID.DI_TYPE_SURVEY);
				return tagsTSur;
			}

			// Reading collects 18 consecutive tags, from DI_TYPE_SURVEY to DI_TYPE_SURVEY + 17
			// inclusive. This relies on the enum values being consecutive.
			for (var id = TagID.DI_TYPE_SURVEY; id <= TagID.DI_TYPE_SURVEY + 17; id++)
			{
				tagsTSur.Add(id);
			}

			return tagsTSur;
		}

		/// <summary>
		/// Выполнить команду из текстового поля приложения на устройстве
		/// </summary>
		void RunCommand()
		{
			// Cleared first, so a failed run never leaves a previous result visible through
			// ResultCommand.
			_resultCommand = string.Empty;
			var logger = NLog.LogManager.GetCurrentClassLogger();
			logger.Info("Подготовка для выполнения команды");
			if (string.IsNullOrWhiteSpace(_command))
			{
				NotifyFail("Обнаружена пустая команда");
				return;
			}

			//если нет поддержки типового сервиса
			if (Agent.OnLinuxWithDirectChannel() && !Agent.IsSupportKPCapability(KP_Capabilities.TypeServiceForController))
			{
				// A direct channel without the typical-service capability uses the file-based
				// route: the command text is written to a file on the device.
				RunCommandByOldFiles();
			}
			else if (Agent.OnLinuxWithDirectChannel() && Agent.IsSupportKPCapability(KP_Capabilities.TypeServiceForController)
				|| Agent.OnLinuxWithOPCChannel())
			{
				// A direct channel with the capability, or any OPC channel, maps the command to a
				// service number and writes it as a parameter.
				RunCommandByFiles();
			}
			else
			{
				NotifyFail("Выбранный контроллер " + FullAgentName + " не поддерживает выполнение команд");
			}
		}

		void OnServiceModeChanged(object sender, EventArgs e, bool enabled)
		{
			_ = (sender as ControllerServiceBase).Succeded;
		}

		/// <summary>
		/// Действия по завершении записи файла с выполняемой командой
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// <param name="resultFileName">Имя файла с результатом команды</param>
		void OnWritedCommand(object sender, EventArgs e, string resultFileName)
		{
			// The file to read back is bound by the caller's lambda: /tmp/cmd_result.txt for the
			// file route and /tmp/service_cmd_result.txt for the service route.
			var success = (sender as ControllerServiceBase).Succeded;
			if (!IsStopRequested() && success)
			{
				Logger.Info("Команда успешно выполнена");
				Logger.Info("Запуск запроса результата " + resultFileName);
				var readList = new List<string> { resultFileName };
				var fsrv = new FileReader(GetConnection(), Agent, HotReserveType, Services, readList, true);
				fsrv.SetCancellation(GetCancellationToken());

				// The lambda passes the same file name on, so the result handler reads that file
				// from the cache.
				RunSubservice(fsrv, (s, ea) => OnReadedCommandResult(s, ea, resultFileName), OnFail);
			}
			else
			{
				NotifyFail("Не удалось записать команду на устройство " + FullAgentName);
			}
		}

		/// <summary>
		/// Действия по завершении записи файла с выполняемой командой
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// <param name="resultCommandFilename">Имя файла с результатом команды</param>
		void OnReadedCommandResult(object sender, EventArgs e, string resultCommandFilename)
		{
			var success = (sender as ControllerServiceBase).Succeded;
			if (!IsStopRequested() && success)
			{
				// The file reader has already placed the result in the cache. It is decoded with
				// the same code page used to encode the command.
				var data = FileCache.ReadFile(Agent.Object, resultCommandFilename);
				if (!data.IsNullOrEmpty())
				{
					_resultCommand = Encoding().GetString(data);
				}
				// Completion is successful even when the result file is empty; in that case
				// ResultCommand stays empty.
				NotifyComplete(true);
			}
			else
			{
				NotifyFail("Не считать результат выполнения команды на устройстве " + FullAgentName);
			}
		}

		/// <summary>
		/// Выполнить команду для старого формата файлов конфигурации контроллера
		/// </summary>
		void RunCommandByOldFiles()
		{
			// The command text is encoded with Encoding() and sent as the content of /tmp/cmd.
			IList<FileData> filesForWrite = new List<FileData>
			{
				new FileData{Name = "/tmp/cmd", Content = Encoding().GetBytes(_command)},
			};
			// Byte count of the upload. With the single-byte code page, a 3-character command such
			// as "abc" gives 3.
			int sendedDataLength = 0;
			foreach (var item in filesForWrite)
			{
				sendedDataLength += item.Content == null ? 0 : item.Content.Length;
			}
			var fileWriter = new FileWriter(GetConnection(), Agent, fz, Services, filesForWrite, sendedDataLength, State);
			fileWriter.SetCancellation(GetCancellationToken());
			RunSubservice(fileWriter, (s, e) => OnWritedCommand(s, e, "/tmp/cmd_result.txt"), OnFail);
		}

		void RunCommandByFiles()
		{
			// -1 means the command text has no service number and is rejected before anything is
			// sent.
			int commandNumber = Melnoro.Model.Iec870.KPR.CMD_Kpr01m.ToCMDServiceNumber(_command);
			if (commandNumber == -1)
			{
				Logger.Error("Команда: \"{0}\", не поддерживается сервисом устройства {1}", _command, FullAgentName);
				NotifyFail("Обнаружена команда, неподдерживаемая сервисом устройства");
				return;
			}

			var paramVariant = new ParamVariant();
			paramVariant.SetValue(commandNumber);
			// The service number is written to parameter 1625 by a nested instance of this class
			// running WriteCustomParameters.
			var systemServiceParams = new Dictionary<int, ParamVariant> { { 1625, paramVariant } };
			// The nested instance has no device-type handler and no addresses. Only its custom
			// parameters matter, and it routes through WriteParameters to the IEC or OPC write.
			var fsrv = new ConfigReaderWriter(Agent, ConfigOperationType.WriteCustomParameters, this.Services, null, systemServiceParams, HotReserveType, null);

			// The nested service reuses this instance's connection and cancellation token instead
			// of opening its own.
			fsrv.SetIecConnection(GetConnection());

			fsrv.SetCancellation(GetCancellationToken());

			RunSubservice(fsrv, (s, e) => OnWritedCommand(s, e, "/tmp/service_cmd_result.txt"), OnFail);
		}
		#region Parameters

		/// <summary>
		/// Прочитать параметры по указанным адресам для формата бинов
		/// </summary>
		void ReadParametersOnIEC()
		{
			if (!TryConnect(false, false))
			{
				NotifyComplete(false);
				return;
			}

			// The dictionary is cleared or created before reading, so keys left from an earlier
			// run are never reported.
			if (this._customParameters == null)
			{
				this._customParameters = new Dictionary<int, ParamVariant>();
			}
			else
			{
				this._customParameters.Clear();
			}

			Logger.Trace("Чтение выбранных параметров с устройства " + this.FullAgentName);
			if (IsStopRequestedNotify())
			{
				return;
			}

			// The read returns its values through the out argument, which replaces the dictionary
			// cleared above. Any error text is appended to the failure message.
			var success = IECConnectionService.ReadParameters(GetConnection(), this._addresses,
				GetCancellationToken(), out this._customParameters, out var errors);
			if (!success)
			{
				var message = "Не удалось прочитать выбранные параметры с устройства " + this.FullAgentName;
				if (!string.IsNullOrWhiteSpace(errors))
				{
					message += ": " + errors;
				}
				HandleErrorWithConnection(message);
				return;
			}

			// Completion is reported as failed if a stop was requested during the read, even when
			// the read itself succeeded.
			NotifyComplete(!IsStopRequested() && success);
		}

		void ReadParametersOnOPC()
		{
			//инициализируем выходной словарь
			if (this._customParameters == null)
			{
				this._customParameters = new Dictionary<int, ParamVariant>();
			}
			else
			{
				this._customParameters.Clear();
			}

			//Источник данных
			var jsonGenerator = new RequestConfigJson();
			var outCachePath = FileCache.OutCachePath(Agent.Physical);
			// Only the address keys are used on this route; the TypeSurvey values are ignored.
			var outFileNames = jsonGenerator.GenerateRequestFileFor(_addresses.Keys, outCachePath);
			// With no request file to send, the read completes as successful with zero parameters
			// read.
			if (outFileNames.IsNullOrEmpty())
			{
				OnSuccessReadedParametersOnLinux();
				return;
			}
			var outFilename = outFileNames.FirstOrDefault();
			var logger = NLog.LogManager.GetCurrentClassLogger();
			logger.Trace("Запуск запроса параметров в количестве {0} шт", _addresses.Count());
			var outFileData = File.ReadAllBytes(ExtensionsPath.CombineWin(outCachePath, outFilename));
			var fileData = new List<FileData>
			{
				new FileData{Name = outFilename, Content = outFileData},
			};
			int sendedDataLength = 0;
			foreach (var item in fileData)
			{
				sendedDataLength += item.Content == null ? 0 : item.Content.Length;
			}
			var fileWriter = new FileWriter(GetConnection(), Agent, fz, Services, fileData, sendedDataLength, State);
			fileWriter.SetCancellation(GetCancellationToken());
			// The device answers into a JSON file, which OnReadedParametersByFileSended then
			// fetches.
			RunSubservice(fileWriter, OnReadedParametersByFileSended, false);
		}

		void OnReadedParametersByFileSended(object sender, EventArgs e)
		{
			var success = (sender as ControllerServiceBase).Succeded;
			if (!success)
			{
				NotifyFail("Не удалось запросить параметры из устройства " + FullAgentName);
				return;
			}

			NLog.LogManager.GetCurrentClassLogger().Trace("Запрос на чтение параметров отправлен успешно");
			// The answer path is the same one used by identification, so the two flows use the
			// same file on the device.
			var readList = new List<string> { "/KPR/BASE/CFG/reqconfig.json" };
			var fsrv = new FileReader(GetConnection(), Agent, HotReserveType, Services, readList, true);
			
			fsrv.SetCancellation(GetCancellationToken());
			RunSubservice(fsrv, OnParametersFromFileReaded, false);
		}

		void OnIdentificationRequestFileSended(object sender, EventArgs e)
		{
			var success = (sender as ControllerServiceBase).Succeded;
			if (!success)
			{
				NotifyFail("Не удалось запросить параметры, необходимые для идентификации устройства " + FullAgentName);
				return;
			}

			NLog.LogManager.GetCurrentClassLogger().Trace("Запрос на чтение параметров отправлен успешно");
			var readList = new List<string> { "/KPR/BASE/CFG/reqconfig.json" };
			var fsrv = new FileReader(GetConnection(), Agent, HotReserveType, Services, readList, true);
			fsrv.SetCancellation(GetCancellationToken());
			RunSubservice(fsrv, OnIdentificationFileReaded, false);
		}

		void OnParametersFromFileReaded(object sender, EventArgs e)
		{
			// length is used only in log and failure messages; it stays 0 when the cached file is
			// empty.
			var length = 0;
			var success = (sender as ControllerServiceBase).Succeded;
			if (!success)
			{
				NotifyFail("Не удалось прочитать параметры");
				return;
			}
			string fileName = "/KPR/BASE/CFG/reqconfig.json";
			var data = FileCache.ReadFile(Agent.Object, fileName);
			var cachePath = FileCache.CachePath(Agent.Physical);
			if (data.IsNullOrEmpty())
			{
				NLog.LogManager.GetCurrentClassLogger().Info("Считанный файл пуст: {0}", fileName);
			}
			else
			{
				length = data.Length;
				NLog.LogManager.GetCurrentClassLogger().Info("Файл: {0}, считан успешно: {1} байт", fileName, length);
			}

			var jsonReader = new RequestConfigJson();
			// The cached answer is parsed and passed to ApplyRequestedParameters, which refills
			// _customParameters.
			success = jsonReader.LoadedRequestedParametersToModel(Agent.Physical, HotReserveType.ToKitNumber(), cachePath, ApplyRequestedParameters);

			if (!success)
			{
				NotifyFail(string.Format("Не удалось обработать считанные параметры идентификации из файла размером {0} байт", length));
				return;
			}
			OnSuccessReadedParametersOnLinux();
		}

		void OnIdentificationFileReaded(object sender, EventArgs e)
		{
			var length = 0;
			var success = (sender as ControllerServiceBase).Succeded;
			if (!success)
			{
				NotifyFail("Не удалось прочитать параметры идентификации");
				return;
			}
			string fileName = "/KPR/BASE/CFG/reqconfig.json";
			// Same steps as OnParametersFromFileReaded, but the parsed values are applied as
			// device identification data.
			var data = FileCache.ReadFile(Agent.Object, fileName);
			var cachePath = FileCache.CachePath(Agent.Physical);
			if (data.IsNullOrEmpty())
			{
				NLog.LogManager.GetCurrentClassLogger().Info("Считанный файл пуст: {0}", fileName);
			}
			else
			{
				length = data.Length;
				NLog.LogManager.GetCurrentClassLogger().Info("Файл: {0}, считан успешно: {1} байт", fileName, length);
			}

			var jsonReader = new RequestConfigJson();
			success = jsonReader.LoadedRequestedParametersToModel(Agent.Physical, HotReserveType.ToKitNumber(), cachePath, ApplyRequestedIdentificationInfo);
			if (!success)
			{
				NotifyFail(string.Format("Не удалось обработать считанные параметры идентификации из файла размером {0} байт", length));
				return;
			}
			OnSuccessIdentificateKPOnLinux();
		}

		void OnSuccessReadedParametersOnLinux()
		{
			// For example, 5 addresses requested and 3 values returned give "3 of 5" in the trace.
			// Completion is still successful.
			var countRequested = _addresses.IsNullOrEmpty() ? 0 : _addresses.Count;
			var countReaded = _customParameters.IsNullOrEmpty() ? 0 : _customParameters.Count;
			NLog.LogManager.GetCurrentClassLogger().Trace(string.Format("Для устройства {0} успешно вычинаны параметры: {1} из {2} шт", FullAgentName, countReaded, countRequested));

			NotifyComplete(true);
		}

		void ApplyRequestedParameters(Dictionary<int, ParamVariant> requestedParameters)
		{
			//инициализируем выходной словарь
			if (this._customParameters == null)
			{
				// Cleared before copying, so the keys are the answer's keys only. The source is a
				// dictionary, so Add cannot meet a duplicate key.
				this._customParameters = new Dictionary<int, ParamVariant>();
			}
			else
			{
				this._customParameters.Clear();
			}
			if (requestedParameters.IsNullOrEmpty())
			{
				return;
			}

			foreach (var pair in requestedParameters)
			{
				this._customParameters.Add(pair.Key, pair.Value);
			}

		}

		/// <summary>
		/// Прочитать параметры с выбранные параметры
		/// </summary>
		bool ReadParameters()
		{
			// No addresses means nothing to read, and that counts as success. The method returns
			// true on every path; failures are reported only through the notifications.
			if (_addresses.IsNullOrEmpty())
			{
				NotifyComplete(true);
				return true;
			}

			NLog.LogManager.GetCurrentClassLogger().Info(string.Format("Подготовка для чтения параметров в количестве {0} шт", _addresses.Count()));

			// A direct Ethernet connection or direct channel reads over IEC; an OPC channel reads
			// through request and answer files.
			if (HasDirectEthernetConnection || Agent.OnLinuxWithDirectChannel())
			{
				ReadParametersOnIEC();
			}
			else if (Agent.OnLinuxWithOPCChannel())
			{
				ReadParametersOnOPC();
			}
			else
			{
				NotifyFail("Выбранный контроллер " + FullAgentName + " не поддерживает запись параметров");
			}

			return true;
		}

		/// <summary>
		/// Записать параметры
		/// </summary>
		void WriteParametersOnIEC()
		{
			if (!TryConnect(false, false))
			{
				NotifyComplete(false);
				return;
			}

			if (!_customParameters.IsNullOrEmpty())
			{
				Logger.Trace("Запись выбранных параметров на устройство " + FullAgentName);
			}

			if (IsStopRequestedNotify())
			{
				return;
			}

			// A null dictionary is replaced by an empty one so the write call always gets a
			// non-null argument.
			var parameters = _customParameters.IsNullOrEmpty() ?
				new Dictionary<int, ParamVariant>()
				: _customParameters;
			if (IsStopRequestedNotify())
			{
				return;
			}

			// On failure the error goes through HandleErrorWithConnection, and the method returns
			// without its own completion call.
			var success = IECConnectionService.WriteParametersSafety(GetConnection(), parameters,
				GetCancellationToken());
			if (!success)
			{
				HandleErrorWithConnection("Не удалось записать конфигурацию на устройство "
						+ FullAgentName);
				return;
			}

			NotifyComplete(!IsStopRequested() && success);
		}

		void WriteParametersOnOPC()
		{
			var jsonGenerator = new WriteConfigJson();
			string cachePath = FileCache.OutCachePath(Agent.Physical);
			// Writes the parameters as a JSON file in the out cache. If no file is produced, the
			// write completes as successful.
			var outFileNames = jsonGenerator.GenerateWriteConfig(_customParameters, cachePath);
			if (outFileNames.IsNullOrEmpty())
			{
				NotifyComplete(true);
				return;
			}

			var outFilename = outFileNames.FirstOrDefault();
			var outFileData = File.ReadAllBytes(ExtensionsPath.CombineWin(cachePath, outFilename));
			var fileData = new List<FileData>
			{
				new FileData{Name = outFilename, Content = outFileData},
			};

			// The file is turned into file-send commands for the agent's address space and run as
			// one CommandQueue.
			var fileSendCommands = fileData.CreateFileSendCommands(AddressSpace, Agent.Object).ToArray();

			var queue = new CommandQueue(Agent, HotReserveType, Services,
				fileSendCommands.Select((Func<FileSendData, IObjectCommand>) (f => f.Command)).ToArray(), true);
			queue.SetCancellation(GetCancellationToken());
			RunSubservice(queue, OnWritedParametersByFile, false);
		}

		void OnWritedParametersByFile(object sender, EventArgs args)
		{
			var success = (sender as ControllerServiceBase).Succeded;
			if (!IsStopRequested() && success)
			{
				//Есть файл с результатом созданием прочтения код команды
				var commandResultFile = new List<string> { "/KPR/BASE/CFG/writeconfig.json" };
				// The device reports per-parameter results in this JSON file, which is read back
				// through ReadFiles.
				ReadFiles(commandResultFile, OnReadedWritedParametersByFile);
			}
			else
			{
				NotifyFail("Не удалось записать параметры на устройство " + FullAgentName);
			}
		}

		void OnReadedWritedParametersByFile(ControllerServiceBase service)
		{
			// A missing service object counts as failure.
			var success = service != null && service.Succeded;
			if (!success)
			{
				NotifyFail("Не удалось прочитать результат записи параметров");
				return;
			}

			var jsonReader = new WriteConfigJson();
			var cachePath = FileCache.CachePath(Agent.Physical);
			var writedParameters = jsonReader.GetResultWritedConfig(cachePath);
			// Every written key must appear in the result with spec_result.ok. For example, keys
			// 10 and 20 written but only 10 reported as ok gives false; an empty result also gives
			// false.
			success = !writedParameters.IsNullOrEmpty() && !_customParameters.Any(p => !writedParameters.TryGetValue(p.Key, out var pv) || pv != IKPBasisKP.spec_result.ok);
			NotifyComplete(success);
		}

		/// <summary>
		/// Записать параметры по указанным адресам для формата бинов
		/// </summary>
		void WriteParameters()
		{
			// Nothing to write counts as success.
			if (_customParameters.IsNullOrEmpty())
			{
				NotifyComplete(true);
				return;
			}

			NLog.LogManager.GetCurrentClassLogger().Info(string.Format("Подготовка для записи параметров в количестве {0} шт", _customParameters.Count()));

			if (HasDirectEthernetConnection || Agent.OnLinuxWithDirectChannel())
			{
				WriteParametersOnIEC();
			}
			else if (Agent.OnLinuxWithOPCChannel())
			{
				WriteParametersOnOPC();
			}
			else
			{
				NotifyFail("Выбранный контроллер " + FullAgentName + " не поддерживает запись параметров");
			}
		}
		#endregion

		#region Additional Operation
		/// <summary>
		/// Выполнить запись команды ResetEventsQueue на устройства выбранного типа
		/// </summary>
		bool ResetEventsQueue()
		{
			AgentControllerIEC agentIEC;
			// Skipped with true when the application setting is off, the agent is not a Linux IEC
			// agent, or the configuration channel is selected.
			if (!CfgFilesCommon.Extensions.Settings().AppConfig_TuClearEvents
				|| !Agent.OnLinux(out agentIEC) || agentIEC == null || Agent.IsSelectedConfigurationChannel())
			{
				return true;
			}

			Logger.Trace("Выполняем запуск команды по очистке очереди событий <ResetEventsQueue> для "
				+ FullAgentName);
			if (IsStopRequestedNotify())
			{
				return false;
			}

			// Sends telecontrol command 1601 with argument 2. The callers in this class do not
			// check the return value, so the outcome appears only in the trace log.
			var success = IECConnectionService.SendTUCommand(GetConnection(),
				1601, 2);
			Logger.Trace("Результат <ResetEventsQueue> = {0}", success);
			return success;
		}

		/// <summary>
		/// Выполнить запись номера устройства в ГР
		/// </summary>
		/// <returns></returns>
		bool WriteNumberHotStandby()
		{
			AgentControllerIEC agentIEC;
			// Non-Linux or non-IEC agents skip the write and report success.
			if (!Agent.OnLinux(out agentIEC) || agentIEC == null)
			{
				return true;
			}

			Logger.Trace("Выполняем установку номера устройства в ГР для " + FullAgentName);
			if (IsStopRequested())
			{
				return false;
			}

			var commandParams = new Dictionary<int, ParamVariant>();
			var valueParam = new ParamVariant();
			// The value written to parameter 3960 is fz.ToKitNumber() as ushort.
			// ChangeDeviceInPair flips fz between the devices of the pair.
			valueParam.SetValue((ushort)fz.ToKitNumber());
			commandParams.Add(3960, valueParam);
			var success = IECConnectionService.WriteParametersSafety(GetConnection(),
				commandParams, GetCancellationToken());
			if (!success)
			{
				HandleErrorWithConnection("Не удалось установить номер усройства в ГР на устройство "
					+ FullAgentName);
			}

			return success;
		}

		/// <summary>
		/// Подтвердить записанные настройки устройства
		/// </summary>
		bool AckSettingsWrite()
		{
			AgentControllerIEC agentIEC;
			// Without a Linux IEC agent there is no acknowledgement, and true is returned with the
			// flag left as it was.
			if (!Agent.OnLinux(out agentIEC) || agentIEC == null)
			{
				return true;
			}

			Logger.Trace("Выполняем запуск команды подтверждения записанных уставок <AckSettings> для "
				+ FullAgentName);
			if (IsStopRequestedNotify())
			{
				return false;
			}

			// Sends telecontrol command 1605 with argument 2.
			var success = IECConnectionService.SendTUCommand(GetConnection(),
				1605, 2);
			Logger.Trace("Результат <AckSettings> = {0}", success);
			if (!success)
			{
				HandleErrorWithConnection("Не удалось выполнить команду подтверждения записанных уставок для "
					+ FullAgentName);
				return false;
			}

			// Cleared only after a successful command, so a later completion in the same run does
			// not acknowledge again. For example, the deferred network files finish through
			// OnComplete without a second acknowledgement.
			this._needConfirmSettings = false;
			// The agent applies common changes only for WriteConfig; the ToAllDevices and Directly
			// variants do not trigger it.
			if (this._configOperationType == ConfigOperationType.WriteConfig)
			{
				agentIEC.OnApplyCommonChanges();
			}

			return success;
		}

		/// <summary>
		/// Прочитать информацию об устройстве
		/// </summary>
		bool ReadControllerInfoByIEC()
		{
			// Only IEC agents can be queried this way.
			var agentIEC = Agent as AgentControllerIEC;
			if (agentIEC == null)
			{
				return false;
			}

			Logger.Trace("Определение типа устройства " + FullAgentName);

			// The request uses the agent's connection type and intended addressing.
			var deviceInfo = IECConnectionService.GetDeviceInfo(GetConnection(), Agent.ConnectionType,
				Agent.IntendedAddressing(), GetCancellationToken());
			// No value means there was no answer from the device. An UnsuportedAddressMode code means the device
			// answered but rejects the addressing mode; the two get different messages.
			if (!deviceInfo.HasValue)
			{
				HandleErrorWithConnection(FailReadController);
				return false;
			}

			if (deviceInfo.Value.CodeResult == ServiceDeviceInfo.DeviceInfo.Result.UnsuportedAddressMode)
			{
				HandleErrorWithConnection("Режим адресации УСПД не поддерживается для контроллера "
					+ FullAgentName);
				return false;
			}

			//Если операция была отменена, то выходим
			if (IsStopRequestedNotify())
			{
				// Returns true on a stop request; IdentificateCPOnIEC then checks IsStopRequested
				// itself and fails the service.
				return true;
			}


			// The last argument is true for every non-write operation.
			ServiceDeviceInfo.ApplyDeviceInfo(Agent.Physical, fz, deviceInfo.Value, !IsWriteOperation());
			return true;
		}

		#endregion

		#region Prepare and Load Operations

		private bool CheckDiagnosticServicePackage(ref TgzPackage diagnosticServicePackage)
		{
			bool result = false;
			// The first check looks at the package's top-level files, then the V5 and V7 update
			// archives are loaded into the package and checked for their service files.
			result = diagnosticServicePackage.CheckFile("diagsrv_conf.xml") &&
					 diagnosticServicePackage.CheckFile("diag_srv.sh") &&
					 diagnosticServicePackage.CheckFile("V5/update.tgz") &&
					 diagnosticServicePackage.CheckFile("V7/update.tgz");

			if (!result)
			{
				Logger.Info("Формат файла не соответствует сервису диагностики");
				return result;
			}

			diagnosticServicePackage.LoadInPackage("V5/update.tgz");

			if (IsStopRequestedNotify())
			{
				return result;
			}

			diagnosticServicePackage.LoadInPackage("V7/update.tgz");

			if (IsStopRequestedNotify())
			{
				return result;
			}

			// The second check needs both platform variants to contain their init script and their
			// diag_srv binary.
			result = diagnosticServicePackage.CheckFile("V5/etc/rc.d/init.d/diagsrv") &&
				diagnosticServicePackage.CheckFile("V5/KPR/diag_srv") &&
				diagnosticServicePackage.CheckFile("V7/etc/init.d/S04diagsrv") &&
				diagnosticServicePackage.CheckFile("V7/KPR/diag_srv");

			if (!result)
			{
				Logger.Info("Сервис диагностики не содержит необходимых компонентов");
				return result;
			}
			return result;
		}

		/// <summary>
		/// Определить предвыделенные значения, которые нужно считывать для корректной записи уставок
		/// </summary>
		/// <returns></returns>
		bool PrepareController(bool installDiagnostic = false)
		{
			Logger.Info("Считываем расширенную информацию по контроллеру");
			// Identification runs before every read or write that calls this method. Its own
			// completion is reported only when the operation is IdentificateCP.
			IdentificateCP();
			if (IsStopRequestedNotify())
			{
				return false;
			}

			// Every call in this class passes false, so the diagnostic install branch below is
			// reached only when a caller passes true.
			if (!installDiagnostic)
			{
				//Установку сервиса диагностики пропускаем
				return true;
			}

			Logger.Info("Проверяем контроллер " + FullAgentName + " на наличие Сервиса диагностики");
			var diagnosticServPath = FileSrv.LocalDiagnosticServicePath();
			var diagnosticServicePackage = new TgzPackage(diagnosticServPath);
			// The package is loaded from the local diagnostic service path before it is checked.
			diagnosticServicePackage.LoadPackage(diagnosticServPath);
			AgentControllerIEC agentIEC;
			// The service is installed only if the device supports it and both package checks
			// pass.
			if (Agent.IsDeviceSupportLinuxDiagnosticService(out agentIEC)
				&& CheckDiagnosticServicePackage(ref diagnosticServicePackage))
			{
				IECConnectionService.InstallDiagnosticService(GetConnection(), agentIEC, diagnosticServicePackage, fz,
					GetCancellationToken());
			}
			else
			{
				Logger.Info("Данный контроллер не поддерживает Сервис диагностики");
			}

			return true;
		}

		/// <summary>
		/// Загрузить прочитанные настройки в виртуальную модель и обработать их
		/// </summary>
		/// <param name="fullyData">Признак того, что считались все данные</param>
		/// <param name="filter">Основной фильтр считываемых данных</param>
		void LoadReadedData(bool fullyData, Melnoro.Logic.KP.FilterConfigurationAddresses filter)
		{
			// Direct connections keep the files in the settings folder and do not load them into
			// the model.
			if (HasDirectEthernetConnection)
			{
				return;
			}
			var converter = new ModelConverterLinux();
			var cachePath = FileCache.CachePath(Agent.Physical);
			State = "Обработка конфигурации";
			// Phase 2 parses the cached files into the physical model with the given filter. The
			// result is only logged and does not change the service's success.
			var result = converter.ToModelPhase2(Agent.Physical, cachePath, _detectDeviceTypeHandler,
				HotReserveType.ToKitNumber(), fullyData, filter, false);
			var msg = string.Format("Загрузка уставок: {0}", result ? Strings.Properties.Resources.Successfully : Strings.Properties.Resources.Unsuccessfully);

			Logger.Info(msg);
		}

		/// <summary>
		/// Прочитать файлы запрошенные и выполнить указанное действие
		/// </summary>
		/// <param name="readingList">Список файлов для считываний</param>
		/// <param name="handler">Обработчик выполняемый после считывания файлов</param>
		void ReadFiles(IEnumerable<string> readingList, Action<ControllerServiceBase> handler)
		{
			if (IsStopRequestedNotify())
			{
				return;
			}

			// Each ReadFiles call advances one progress stage before starting the reader.
			NextStage();
			var fsrv = new FileReader(Agent, Services, readingList, fz);
			RunSubservice(fsrv, 
				(sender, e) =>
				{
					// The handler gets the finished reader, so it can check Succeded itself.
					handler(sender as ControllerServiceBase);
				},
				OnFail);
		}

		/// <summary>
		/// Определить, произошел ли обрыв связи после обработки файла с сетевыми настройками
		/// и зарегистрировать её
		/// </summary>
		/// <param name="networkSettingsWriter">Служба записи сетевых настроек</param>
		/// <returns>Признак рестарта сетевых настроек</returns>
		bool ConnectionLostAfterSendingNetworkSettingsProcessed(ControllerServiceBase networkSettingsWriter)
		{
			// Only a network-configuration write can end in an expected connection loss.
			if (this._configOperationType != ConfigOperationType.WriteNetworkConfig)
			{
				return false;
			}

			var fileWriterIEC = networkSettingsWriter as FileWriterIEC;
			if (fileWriterIEC == null)
			{
				return false;
			}

			// Checks whether the writer had already processed the file with number 61 before the
			// failure.
			return fileWriterIEC.IsWrited(61);//обработан файл с сетевыми настройками
		}
		#endregion
		#region Event Handlers

		#region Subservice's
		/// <summary>
		/// Завершено с ошибкой
		/// </summary>
		void OnFail(object sender, EventArgs args)
		{
			// The sender is the subservice that failed, and its error message is reported below.
			var s = (ControllerServiceBase) sender;
			if (ConnectionLostAfterSendingNetworkSettingsProcessed(s))
            {
				//Потеряна связь только в ходе отправки файла с сетевыми настройками
				this._lostConnectionAfterWriteSettings = true;
				// The connection loss is treated as the expected effect of applying network
				// settings. The flag is exposed through LostConnectionAfterWriteSettings, the
				// service completes as successful, and the Disconnect below is skipped.
				NotifyComplete(true);
				return;
            }

			// A stop request fails quietly; any other failure reports the subservice's error
			// message.
			if (IsStopRequested())
			{
				NotifyComplete(false);
			}
			else
			{
				HandleErrorWithConnection(s.ErrorMessage);
			}

			Disconnect();
		}

		/// <summary>
		/// Завершено успешно.
		/// Нужно запустить ещё раз.
		/// </summary>
		void OnCompleteRepeatForOther(object sender, EventArgs args)
		{
			// After the first device of a pair: acknowledge if required, write the pair number for
			// hot-standby writes, then continue on the other device.
			var success = (sender as ControllerServiceBase).Succeded;
			if (!IsStopRequested() && success && this._needConfirmSettings)
			{
				success = AckSettingsWrite();
			}

			if (!IsStopRequested() && success && IsWriteHotStandbyOperation())
			{
				success = WriteNumberHotStandby();
			}

			//Если успешно, то записываем на другое устройство тоже
			if (success)
			{
				// Example chain for WriteConfig on a pair: first device files, acknowledgement,
				// event-queue reset, swap and second upload, then OnComplete acknowledges and
				// resets again before completing. Any other operation type reaching this point
				// falls through to NotifyComplete.
				switch (this._configOperationType)
				{
					case ConfigOperationType.WriteConfig:
						ResetEventsQueue();
						WriteConfigToOtherDevice();
						return;

					case ConfigOperationType.WriteHotStandbyConfig:
						WriteHotStandbyConfigToOtherDevice();
						return;

					case ConfigOperationType.WriteAccountingConfig:
						WriteAccountingConfigToOtherDevice();
						return;
				}
			}
			NotifyComplete(!IsStopRequested() && success);

		}

		/// <summary>
		/// Завершено успешно
		/// </summary>
		void OnComplete(object sender, EventArgs args)
		{
			// Runs after reads, after the last write of a chain, and after direct writes.
			var success = (sender as ControllerServiceBase).Succeded;
			if (!IsStopRequested() && success)
			{
				// Read operations load their files into the model here; write operations skip this
				// switch.
				switch (this._configOperationType)
				{
					case ConfigOperationType.ReadOnlyNetworkConfig:
						LoadReadedData(false, QuickFilters.Network());
						break;

					case ConfigOperationType.ReadCommonInfoWithNetworkConfig:
						LoadReadedData(false, QuickFilters.Full());
						break;

					case ConfigOperationType.ReadOnlyHotStandbyConfig:
						LoadReadedData(false, QuickFilters.HotStandby());
						break;

					case ConfigOperationType.ReadConfig:
						LoadReadedData(true, QuickFilters.Full());
						break;
				}
			}

			// Everything inside is skipped once AckSettingsWrite has cleared the flag, so later
			// completions in the same run only notify.
			if (!IsStopRequested() && success && this._needConfirmSettings)
			{
				//подтверждение применения уставок 
				success = AckSettingsWrite();

				if (!IsStopRequested() && success && IsWriteHotStandbyOperation())
				{
					//запись номера устройства в ГР после применения уставок
					success = WriteNumberHotStandby();
				}

				// The event queue is reset only for WriteConfig, and only after a successful
				// acknowledgement.
				if (!IsStopRequested() && success && this._configOperationType == ConfigOperationType.WriteConfig)
				{
					ResetEventsQueue();
				}

				// Starts the deferred files of WriteNetworkConfig and returns without notifying.
				// Their completion comes back here and finishes the service, because the field is
				// null by then.
				if(!IsStopRequested() && success && this._configOperationType == ConfigOperationType.WriteNetworkConfig && !_settingFilesWithoutConfitmation.IsNullOrEmpty())
				{
					Logger.Trace("Старт записи файлов, не требующих подтверждения для применения на " + FullAgentName);
					StartWriteFiles(_settingFilesWithoutConfitmation.ToArray());
					_settingFilesWithoutConfitmation = null;
					return;
				}
			}
			NotifyComplete(!IsStopRequested() && success);
		}

		void OnSuccessIdentificateKPOnLinux()
		{
			// Clears the Hard_state_time_set state on the physical model.
			Agent?.Physical?.SetState(false, KP_States.Hard_state_time_set);
			var logger = NLog.LogManager.GetCurrentClassLogger();
			logger.Trace(string.Format("Идентификации устройства {0} прошла успешно за {1} мс", 
				FullAgentName, _swIdentification.ElapsedMilliseconds));
			// Inside other operations this method only logs. The caller in PrepareController
			// carries on with its own flow.
			if (_configOperationType == ConfigOperationType.IdentificateCP)
			{
				NotifyComplete(true);
			}
		}

		void ApplyRequestedIdentificationInfo(Dictionary<int, ParamVariant> requestedParameters)
		{
			// The answer is filtered first, then applied to the physical model for this side of
			// the pair.
			RequestConfigJson.FilterRequestedData(requestedParameters);
			ServiceDeviceInfo.ApplyDeviceParameters(Agent.Physical, HotReserveType, requestedParameters);
		}
		#endregion

		#endregion

		#region Static Helpers
		static int StagesCountBy(ConfigOperationType type)
		{
			// Unlisted operations, such as StatusPoll, RunCommand and the hot-standby operations,
			// return 0 stages.
			switch (type)
			{
				case ConfigOperationType.IdentificateCP:
					return 1;
				case ConfigOperationType.ReadConfig:
				case ConfigOperationType.ReadOnlyNetworkConfig:
				case ConfigOperationType.ReadCommonInfoWithNetworkConfig:
				case ConfigOperationType.WriteConfig:
				case ConfigOperationType.WriteCustomParameters:
				case ConfigOperationType.ReadCustomParameters:
					return 2;
				case ConfigOperationType.WriteAccountingConfig:
				case ConfigOperationType.WriteNetworkConfig:
					return 3;
				default:
					return 0;
			}
		}

		bool IsWriteHotStandbyOperation()
		{
			// Selects the operations after which WriteNumberHotStandby runs.
			return _configOperationType == ConfigOperationType.WriteHotStandbyConfig
					|| _configOperationType == ConfigOperationType.WriteHotStandbyConfigToAllDevices
					|| _configOperationType == ConfigOperationType.WriteHotStandbyConfigDirectly;
		}

		bool IsWriteOperation()
		{
			// Used to log pair exchange problems only for writes and to choose the last argument
			// of ApplyDeviceInfo. Reads, identification, status poll and RunCommand are not
			// writes.
			return (_configOperationType == ConfigOperationType.WriteConfig
				|| _configOperationType == ConfigOperationType.WriteConfigToAllDevices
				|| _configOperationType == ConfigOperationType.WriteConfigDirectly
				|| _configOperationType == ConfigOperationType.WriteHotStandbyConfig
				|| _configOperationType == ConfigOperationType.WriteHotStandbyConfigToAllDevices
				|| _configOperationType == ConfigOperationType.WriteHotStandbyConfigDirectly
				|| _configOperationType == ConfigOperationType.WriteNetworkConfig
				|| _configOperationType == ConfigOperationType.WriteAccountingConfig
				|| _configOperationType == ConfigOperationType.WriteCustomParameters);
		}

		void ChangeDeviceInPair()
		{
			// The current connection is closed before fz is replaced by fz.OtherType(); callers
			// then run TryConnect again.
			this.Disconnect();
			this.fz = this.fz.OtherType();
		}
		#endregion

		#region Encoding

		System.Text.Encoding Encoding()
		{
			// Windows code page 1251, used both to encode command text and to decode command
			// results.
			return System.Text.Encoding.GetEncoding(1251);
		}
		#endregion
	}
}
