/*
 * Runs one configuration or hot-standby operation against an IEC 60870 controller, chosen by the
 * ConfigOperationType given at construction. Run dispatches to one handler. The config and
 * custom-parameter reads collect the agent's protocol properties, turn them into an
 * address-to-survey-type map, read those addresses through IECConnectionService and push the
 * values back into the properties. WriteConfig instead gathers address-to-value pairs and writes
 * them in one call. The hot-standby handlers first confirm that the firmware reports the
 * HOT_STANDBY function, then read or write fixed parameter addresses and record the result in
 * KPHotReserveState. Progress moves with NextStage, outcomes are reported through NotifyComplete
 * or NotifyFail, and _configFailed carries a failure from the inner config read or write back to
 * its caller.
 */
using GalaSoft.MvvmLight;
using Grid;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.RAY;
using Melnoro.Model.Services.ConfigurationController;
using Melnoro.Dictionary;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.Identification;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using AgentController = Melnoro.Model.KP.AgentController;
using FilterConfigurationAddresses = Melnoro.Logic.KP.FilterConfigurationAddresses;
using Res = Melnoro.Strings.Properties.Resources;

namespace Melnoro.Model.Services.IEC60870
{
	public class ConfigReaderWriter : ControllerIECServiceBase
	{
		private readonly Logger _logger;
		/// <summary>
		/// Fixed for the lifetime of the instance: Run picks the handler from it, and StagesCountBy
		/// turns it into the stage count given to the base constructor.
		/// </summary>
		private readonly ConfigOperationType _configOperationType;

		/// <summary>
		/// Tag sets used when building read surveys and write lists (see GetTypeSurveyTags); each
		/// constructor computes both once.
		/// </summary>
		private readonly IEnumerable<TagID> _typeSurveyTags;
		private readonly IEnumerable<TagID> _typeSurveyOnWriteTags;
		/// <summary>
		/// Set only by ReadControllerConfig and WriteControllerConfig, after they have already
		/// called NotifyFail, so ReadConfig and WriteConfig can stop before NotifyComplete. Nothing
		/// in this class clears it.
		/// </summary>
		private bool _configFailed;
		/// <summary>
		/// Builds the service around an existing agent and passes the hot-standby type to the base,
		/// defaulting to MainController; the hot-standby state starts as Unknown.
		/// </summary>
		public ConfigReaderWriter(AgentController controllerAgent, ConfigOperationType operationType,
			IServiceLocator services,KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
			: base(controllerAgent, services, StagesCountBy(operationType),hotReserveType)
		{
			_logger = LogManager.GetCurrentClassLogger();
			_configOperationType = operationType;

			_typeSurveyTags = GetTypeSurveyTags();
			_typeSurveyOnWriteTags = GetTypeSurveyTags(true);
			KPHotReserveState = HotReserveState.Unknown;
		}
		/// <summary>
		/// Builds the service from a bare device address, IP address, TCP port and settings folder
		/// instead of an agent; no hot-standby type is passed to the base here.
		/// </summary>
		public ConfigReaderWriter(int deviceAddress, string ipAddress, int tcpPort, string settingsFolderPath,
			IServiceLocator services, ConfigOperationType operationType) : base(deviceAddress, ipAddress, tcpPort, settingsFolderPath, services, StagesCountBy(operationType))
		{
			_logger = LogManager.GetCurrentClassLogger();
			_configOperationType = operationType;

			_typeSurveyTags = GetTypeSurveyTags();
			_typeSurveyOnWriteTags = GetTypeSurveyTags(true);
		}

		public string KPSerialNumber { get; private set; }
		/// <summary>
		/// Written by IsSupportHotReserve, HotReserveInfo and HotReserveActivityWrited.
		/// </summary>
		public HotReserveState KPHotReserveState { get; private set; }
		// Вполняет операцию чтения/записи конфигурации
		public override void Run()
		{
			// The base run is called before dispatching, and every case returns, so one call runs
			// exactly one handler.
			base.Run();
			switch (_configOperationType)
			{
				case ConfigOperationType.ReadConfig: ReadConfig(); return;
				case ConfigOperationType.ReadControllerInfo: ReadControllerInfo(); return;
				case ConfigOperationType.ReadControllerTimeInfo: ReadControllerTimeInfo(); return;
				case ConfigOperationType.ReadControllerAccountingInfo: ReadControllerAccountingInfo(); return;
				case ConfigOperationType.HotReserveDisable: HotReserveDisable(); return;
				case ConfigOperationType.HotReserveEnable: HotReserveEnable(); return;
				case ConfigOperationType.HotReserveInfo: HotReserveInfo(); return;
				case ConfigOperationType.WriteConfig: WriteConfig(); return;
				// Any operation type not listed above ends in a logged error and NotifyFail rather
				// than an exception.
				default:
					var message = String.Format("Неизвестная операция {0} контроллер {1}", _configOperationType, FullAgentName);
					_logger.Error(message);
					NotifyFail(message);
					return;
			}
		}

		/// <summary>
		/// Checks platform support, then the connection, then the firmware function flags, in that
		/// order, and returns true only when the HOT_STANDBY flag is set. On false, err holds the
		/// reason; every caller passes it to NotifyFail and stops.
		/// </summary>
		private bool IsSupportHotReserve(out string err)
		{
			err = String.Empty;
			// The state is reset to Unknown on every check, so a failed connection or read never
			// leaves the previous Enabled or Disabled result visible.
			KPHotReserveState = HotReserveState.Unknown;
			// Devices that neither support hot standby on Linux nor have a direct Ethernet
			// connection are rejected before any connection is attempted.
			if (!Agent.SupportHotReserveOnLinux() && !HasDirectEthernetConnection)
			{
				err = Res.HotStandbyFunctionalityIsNotSupportedOnThisDevice;
				return false;
			}
			if (!TryConnect(false, false))
			{
				// GetConnectionString only builds the kit's display text (name and address) and
				// connects nowhere; its result is discarded. TryConnect has already tried the
				// service's connection and notified its failure, and the method returns
				// Res.ConnectionError.
				Agent.GetConnectionString(fz == KP_HotReserveType.MainController, true, true);
				err = Res.ConnectionError;
				return false;
			}
			// A direct Ethernet connection uses DefaultProtoAddresing.All, otherwise the agent's
			// intended addressing. The same choice is made again when decoding, so the addresses
			// requested and the decoding agree.
			var flags = new Dictionary<int, TypeSurvey>();
			if (HasDirectEthernetConnection)
			{
				flags = ServiceDeviceInfo.GetFirmwareFunctionsAddresses(DefaultProtoAddresing.All);
			}
			else
			{
				flags = ServiceDeviceInfo.GetFirmwareFunctionsAddresses(Agent.IntendedAddressing());
			}
			IDictionary<int, lib60870.ParamVariant> values;
			// This read goes through the service's own connection from GetConnection, unlike the
			// config reads, which pass the agent and fz to ReadParameters.
			if (!IECConnectionService.ReadParameters(GetConnection(), flags, GetCancellationToken(), out values, out err))
				return false;
			ESWFunctions state;
			if (HasDirectEthernetConnection)
			{
				state = ServiceDeviceInfo.GetFirmwareFunctions(values, DefaultProtoAddresing.All);
			}
			else
			{
				state = ServiceDeviceInfo.GetFirmwareFunctions(values, Agent.IntendedAddressing());
			}
			// A decode result of Unknown returns false without setting NotAvailable, so
			// KPHotReserveState stays Unknown.
			if (state == ESWFunctions.Unknown) return false;
			if (!state.HasFlag(ESWFunctions.HOT_STANDBY))
			{
				KPHotReserveState = HotReserveState.NotAvailable;
				err = Res.HotStandbyFunctionalityIsNotSupportedOnThisDevice;
				return false;
			}
			return true;
		}
		private void HotReserveInfo()
		{
			string err;
			if (!IsSupportHotReserve(out err))
			{
				NotifyFail(err);
				return;
			}
			// A stop request that arrives after the support check ends the operation before the
			// parameter is read.
			if (IsStopRequestedNotify())
				return;
			var flags = new Dictionary<int, TypeSurvey> { { 3961, TypeSurvey.F104RequestCommonData } };
			IDictionary<int, lib60870.ParamVariant> values;
			lib60870.ParamVariant value;
			if (!IECConnectionService.ReadParameters(GetConnection(), flags, GetCancellationToken(), out values, out err) ||
			    !values.TryGetValue(3961, out value))
			{
				NotifyFail(err);
				return;
			}
			// Parameter 3961 is the same one HotReserveActivityWrited writes: a true value reads
			// as Enabled, false as Disabled.
			KPHotReserveState = value.ToBool() ? HotReserveState.Enabled : HotReserveState.Disabled;
			NotifyComplete(true);
		}
		private void HotReserveDisable()
		{
			string err;
			if (!IsSupportHotReserve(out err))
			{
				NotifyFail(err);
				return;
			}
			if (IsStopRequestedNotify())
				return;
			// HotReserveActivityWrited reports its own failure through HandleErrorWithConnection,
			// so on false this method only returns.
			if (!HotReserveActivityWrited(false))
				return;
			NotifyComplete(true);
		}

		private void HotReserveEnable()
		{
			string err;
			if (!IsSupportHotReserve(out err))
			{
				NotifyFail(err);
				return;
			}
			if (IsStopRequestedNotify())
				return;
			if (!HotReserveActivityWrited(true))
				return;
			NotifyComplete(true);
		}

		/// <summary>
		/// Writes the activity flag at address 3961 as a ushort 1 or 0; enabling also writes
		/// fz.ToKitNumber() at 3960. Example: enable sends two entries, {3961: 1, 3960: kit
		/// number}, while disable sends one, {3961: 0}.
		/// </summary>
		private bool HotReserveActivityWrited(bool enable)
		{
			var val = (ushort)(enable ? 1 : 0);
			var flags = new Dictionary<int, lib60870.ParamVariant>();
			var activity = new lib60870.ParamVariant();
			activity.SetValue(val);
			flags.Add(3961, activity);
			if (enable)
			{
				var kitNumber = new lib60870.ParamVariant();
				kitNumber.SetValue((ushort)fz.ToKitNumber());
				flags.Add(3960, kitNumber);
			}
			// The write uses the service connection and cancellation token; on failure the state
			// drops back to Unknown, because the device side is then not known.
			if (!IECConnectionService.WriteParametersSafety(GetConnection(), flags,GetCancellationToken(),2))
			{
				KPHotReserveState = HotReserveState.Unknown;
				HandleErrorWithConnection(String.Format("Не удалось произвести запись активости ({0}) горячего резерва {1}", val, FullAgentName), true);
				return false;
			}
			// Writing the enable flag marks this controller as Enabled and writing the disable flag
			// marks it as Disabled, without reading the value back.
			KPHotReserveState = enable ? HotReserveState.Enabled : HotReserveState.Disabled;
			return true;
		}

		/// <summary>
		/// Возвращает все параметры, для которых возможно чтение и может потребоваться запись на устройство
		/// </summary>
		private IEnumerable<IPropertyBase> GetAllProperties(bool canRead = true, bool canWrite = true)
		{
			// The result is an empty list, with no notification, when the agent is not an
			// AgentControllerIEC.
			var allProperties = new List<IPropertyBase>();
			if (!(Agent is AgentControllerIEC))
				return allProperties;

			var agent104 = Agent as AgentControllerIEC;
			allProperties = agent104.GetAllPropertiesByProtocol(ConstsDictionary.GetSpecificationByTypeConnect(agent104.TypeProtocol));
			// A protocol that yields no properties is reported with NotifyFail, but the method
			// still returns the empty filtered list, so callers that see an empty result simply
			// return.
			if (!allProperties.Any())
			{
				var err = "Не найдено параметров для опроса " + FullAgentName + " по протоколу МЭК";
				_logger.Error(err);
				NotifyFail(err);
			}
			// Keeps the properties that match the canRead/canWrite rights; both default to true,
			// and no caller in this class passes other values.
			allProperties = allProperties.GetPropertiesByRights(canRead, canWrite).ToList();

			return allProperties;
		}

		/// <summary>
		/// Чтение параметров учета (объема)
		/// </summary>
		private void ReadControllerAccountingInfo()
		{
			// Both volume types are read in a single survey through ReadCustomParameters.
			ReadCustomParameters(new List<PropertyType> { PropertyType.RTU_Volume_Accounted, PropertyType.RTU_Volume_Counted }, "Параметры Учета");
		}
		/// <summary>
		/// Чтение параметров СОЕВ
		/// </summary>
		private void ReadControllerTimeInfo()
		{
			ReadCustomParameters(new List<PropertyType> { PropertyType.RTU_TIME }, "Параметры СОЕВ");
		}
		#region КП_Чтение информации об устройстве
		/// <summary>
		/// Обнуляет информацию об устройстве
		/// </summary>
		private void ClearControllerInfo()
		{
			KPSerialNumber = String.Empty;
		}

		/// <summary>
		/// Заполняет информацию об устройстве
		/// </summary>
		private void ReadControllerInfo()
		{
			// Cleared first so that a failed read leaves KPSerialNumber empty rather than holding
			// an older serial number.
			ClearControllerInfo();
			string nameOperation = Res.BasicInformationOnController;
			var agent104 = Agent as AgentControllerIEC;
			_logger.Trace("Считываем с устройства " + FullAgentName + ": " + nameOperation);
			// Two fixed addresses are read as common data; the values at 1425 and 1408 become the
			// low and high arguments to GetSerialNumber.
			var survey = new Dictionary<int, TypeSurvey>
			{
				{ 1425, TypeSurvey.F104RequestCommonData },
				{ 1408, TypeSurvey.F104RequestCommonData },
			};
			IDictionary<int, lib60870.ParamVariant> readedMeasurements;
			string err;
			lib60870.ParamVariant modelCodeLow, modelCodeHi;
			// Failure covers both a failed read and a successful read that lacks either address;
			// err is appended to the message only when it has text.
			if (!IECConnectionService.ReadParameters(agent104, fz, survey, out readedMeasurements, out err)
			|| !readedMeasurements.TryGetValue(1425, out modelCodeLow)
			|| !readedMeasurements.TryGetValue(1408, out modelCodeHi))
			{
				string message = "Не удалось считать с устройства " + FullAgentName + ": " + nameOperation;
				if (err.Length > 0)
					message += ": " + err;
				_logger.Error(message);
				NotifyFail(message);
				return;
			}
			KPSerialNumber = ServiceDeviceInfo.GetSerialNumber(modelCodeLow.ToUInt(), modelCodeHi.ToUInt());

			NotifyComplete(true);
		}

		private void ReadCustomParameters(IEnumerable<PropertyType> requestedTypes, string nameOperation)
		{
			// State is set before GetAllProperties, so the progress text names the operation even
			// when the lookup fails.
			State = Res.ReadingConfig + ": " + nameOperation;
			var allProperties = GetAllProperties();
			// On the success path three NextStage calls follow: after collecting the properties,
			// after building the survey and after the read.
			if (allProperties == null || !allProperties.Any() || !(Agent is AgentControllerIEC))
				return;
			NextStage();

			var agent104 = Agent as AgentControllerIEC;
			_logger.Trace("Считываем с устройства " + FullAgentName + ": " + nameOperation);
			// Keeps only properties whose definition type is in requestedTypes; the survey is
			// built from this subset, and only this subset is updated afterwards.
			var properties = allProperties.Where(p => requestedTypes.Contains(p.Definition.Type));
			var survey = agent104.GetAllAddrAndTypeSurveyByProtocolAndTags(properties, ConstsDictionary.GetSpecificationByTypeConnect(agent104.TypeProtocol), _typeSurveyTags);
			NextStage();

			string err = String.Empty;
			IDictionary<int, lib60870.ParamVariant> readedMeasurements;
			if (!IECConnectionService.ReadParameters(agent104, fz, survey, out readedMeasurements, out err))
			{
				string message = "Не удалось считать с устройства " + FullAgentName + ": " + nameOperation;
				if (err.Length > 0)
					message += ": " + err;
				_logger.Error(message);
				NotifyFail(message);
				return;
			}
			NextStage();
			agent104.UpdateAllProperties(properties, readedMeasurements, GetCancellationToken());
			NotifyComplete(true);
		}
		/// <summary>
		/// Чтение информации об устройстве из конфигурации
		/// </summary>
		/// <param name="allProperties">Параметры конфигурации</param>
		private void ReadControllerInfo(IEnumerable<IPropertyBase> allProperties)
		{
			if (!(Agent is AgentControllerIEC))
				return;

			var agent104 = Agent as AgentControllerIEC;
			if (allProperties == null || !allProperties.Any())
				allProperties = GetAllProperties();

			_logger.Trace("Определение типа устройства " + FullAgentName);
			var versionParameterId = allProperties.Where(x => x.Definition.Type == PropertyType.DEVICE_TYPE);
			if (versionParameterId.Any())
			{
				var version = versionParameterId.First();
				var onlyParametersForVersion = new List<IPropertyBase> { version };
				var survey = new Dictionary<int, TypeSurvey>
				{
					{4606, TypeSurvey.F104RequestCommonData},
					{4626, TypeSurvey.F104RequestCommonData},
					{4646, TypeSurvey.F104RequestCommonData},
					{4666, TypeSurvey.F104RequestCommonData},
				};
				var versionSurvey =
					agent104.GetAllAddrAndTypeSurveyByProtocolAndTags(onlyParametersForVersion, 
					ConstsDictionary.GetSpecificationByTypeConnect(agent104.TypeProtocol), _typeSurveyTags);
				// The fixed addresses are appended to the survey built for the device-type
				// property, so a single ReadParameters call covers all of them.
				foreach (KeyValuePair<int, TypeSurvey> pair in survey)
					versionSurvey.Add(pair);
				string err = String.Empty;
				IDictionary<int, lib60870.ParamVariant> readedMeasurements;
				if (!IECConnectionService.ReadParameters(agent104, fz, versionSurvey, out readedMeasurements, out err))
				{
					string message = "Не удалось прочитать конфигурацию с устройства " + FullAgentName;
					if (err.Length > 0)
						message += ": " + err;
					_logger.Error(message);
					NotifyFail(message);
					return;
				}
				// Only the device-type property is passed for update.
				agent104.UpdateAllProperties(onlyParametersForVersion, readedMeasurements, GetCancellationToken());
			}
		}

		/// <summary>
		/// Чтение конфигурации устройства
		/// </summary>
		/// <param name="withoutInfo">Если true - без информации об устройстве</param>
		private void ReadControllerConfig(bool withoutInfo = false)
		{
			if (!(Agent is AgentControllerIEC))
				return;

			var agent104 = Agent as AgentControllerIEC;
			var allProperties = GetAllProperties();
			
			_logger.Trace("Запуск чтения конфигурации с " + FullAgentName);

			// withoutInfo drops DEVICE_TYPE properties from both the survey and the update;
			// ReadConfig always passes true.
			if (withoutInfo)
				allProperties = allProperties.Where(p => p.Definition.Type != PropertyType.DEVICE_TYPE);
			var survey = agent104.GetAllAddrAndTypeSurveyByProtocolAndTags(allProperties, ConstsDictionary.GetSpecificationByTypeConnect(agent104.TypeProtocol), _typeSurveyTags,true);

			string err = String.Empty;
			IDictionary<int, lib60870.ParamVariant> readedMeasurements;
			if (!IECConnectionService.ReadParameters(agent104, fz, survey, out readedMeasurements, out err))
			{
				string message = "Не удалось прочитать конфигурацию с устройства " + FullAgentName;
				if (err.Length > 0)
					message += ": " + err;
				_logger.Error(message);
				NotifyFail(message);
				// Set after NotifyFail so that ReadConfig returns instead of also reporting
				// completion.
				_configFailed = true;
				return;
			}
			agent104.UpdateAllProperties(allProperties, readedMeasurements, GetCancellationToken());
		}

		/// <summary>
		/// Записывает конфигурацию на контроллер
		/// </summary>
		private void WriteControllerConfig()
		{
			var agent104 = Agent as AgentControllerIEC;
			if (agent104 == null)
				return;
			var allProperties = GetAllProperties();
			_logger.Trace("Запуск записи конфигурации на " + Agent.Name);

			var dictValues = new Dictionary<int, lib60870.ParamVariant>();

			// Any exception while building the values is caught, turned into NotifyFail and
			// flagged through _configFailed.
			try
			{
				// Получение параметров для записи
				var filter = FilterConfigurationAddresses.All;
				var protocolSpec = ConstsDictionary.GetSpecificationByTypeConnect(agent104.TypeProtocol);
				IDictionary<int, lib60870.ParamVariant> allParams = agent104.GetAllAddrAndValuesByProtocolAndTags(allProperties, protocolSpec, _typeSurveyOnWriteTags, filter,false);

				if (allParams == null || allParams.Count == 0)
				{
					_logger.Trace("Не найдено параметров для записи на " + FullAgentName);
					return;
				}

				foreach (KeyValuePair<int, lib60870.ParamVariant> param in allParams)
					dictValues[param.Key] = param.Value;
			}
			catch (Exception)
			{
				string message = "Не удалось подготовить конфигурацию изменений для записи на устройство " + FullAgentName;
				_configFailed = true;
				_logger.Error(message);
				NotifyFail(message);
				return;
			}

			// A failed write is reported here and marked, so WriteConfig does not report
			// completion after this method returns.
			if (!IECConnectionService.WriteParameters(agent104, fz, dictValues))
			{
				string message = "Не удалось записать конфигурацию на устройство " + FullAgentName;
				_configFailed = true;
				_logger.Error(message);
				NotifyFail(message);
				return;
			}
		}

		#endregion КП_Чтение информации об устройстве

		/// <summary>
		/// Чтение конфигурации КП
		/// </summary>
		private void ReadConfig()
		{
			State = Res.ReadingConfig;
			// GetAllProperties serves only as a guard here; ReadControllerConfig fetches the
			// properties again itself.
			var allProperties = GetAllProperties();
			if (allProperties == null || !allProperties.Any())
				return;
			// Two stages are advanced before the read, for a total of 3, matching StagesCountBy. A
			// failure inside ReadControllerConfig is reported there and ends the operation.
			NextStage();
			NextStage();
			ReadControllerConfig(true);
			if (_configFailed)
				return;
			NextStage();
			NotifyComplete(true);
		}

		/// <summary>
		/// Запись конфигурации КП
		/// </summary>
		private void WriteConfig()
		{
			// Follows the same stage pattern as ReadConfig: two stages before the write and a
			// third after it.
			State = Res.StepWriteFullConfig;
			var allProperties = GetAllProperties();
			if (allProperties == null || !allProperties.Any())
				return;
			NextStage();
			NextStage();
			WriteControllerConfig();
			if (_configFailed)
				return;
			NextStage();
			NotifyComplete(true);
		}
		#region ПОЛЕЗНЯКИ

		/// <summary>
		/// Возвращает теги определения типа опроса параметра для заданной операции
		/// </summary>
		/// <param name="onWrite">Чтение или запись</param>
		private IEnumerable<TagID> GetTypeSurveyTags(bool onWrite = false)
		{
			var allTags = new List<TagID>();
			if (onWrite)
			{
				allTags.Add(TagID.TSurvey104SetCommonData);
				return allTags;
			}
			for (TagID tag = TagID.TSurvey104SetCommonData; tag <= TagID.TSurvey104SetValueCommonData; tag++)
				allTags.Add(tag);
			return allTags;
		}
		#endregion ПОЛЕЗНЯКИ
		/// <summary>
		/// Stage count given to the base constructor: 3 for ReadConfig, ReadControllerTimeInfo,
		/// HotReserveEnable and HotReserveDisable, and 0 for every other operation.
		/// </summary>
		private static int StagesCountBy(ConfigOperationType type)
		{
			switch (type)
			{
				case ConfigOperationType.ReadConfig: return 3;
				case ConfigOperationType.ReadControllerTimeInfo:
				case ConfigOperationType.HotReserveEnable:
				case ConfigOperationType.HotReserveDisable:
					return 3;
				default: return 0;
			}
		}
	}
}
