/*
 * Supplies an IEC 60870 connection to the controller services derived from it, and manages that
 * connection's lifetime. A connection can come from three places: one handed in through
 * SetIecConnection, which takes priority; a direct IEC 104 link when a non-blank IP address was
 * given; or a link built from the agent when Agent.OnLinux yields a controller. GetConnection
 * opens the owned connection lazily through TryConnect. TryConnect attaches cancellation, reports
 * failures and runs the AfterFirstConnection hook. Disconnect runs BeforeDisconnect and then
 * closes only the owned connection, and both NotifyComplete and a stop request end up calling it.
 */
using System.Linq;
using System.Text;
using System.Threading;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.KP;
using Melnoro.IecLibrary;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Strings;

namespace Melnoro.Model.Services.IEC60870
{
	public class ControllerIECServiceBase : ControllerServiceBase
	{
		protected NLog.Logger Logger;

		/// <summary>
		/// Separator placed between a message and the connection's error text in
		/// GetErrorMessageFromConnection.
		/// </summary>
		private const string DetailDelimeter = ": ";

		private AgentControllerIEC _agentIEC;

		/// <summary>
		/// Set only through SetIecConnection. While it is non-null, GetConnection and TryConnect
		/// use it instead of the owned connection, and Disconnect never closes it.
		/// </summary>
		private Iec10X _externalIecConnection;
		/// <summary>
		/// Owned connection, created in TryConnect and set back to null in Disconnect. Null means
		/// no connection attempt has succeeded yet or the connection was closed.
		/// </summary>
		private Iec10X _iecConnection;

		/// <summary>
		/// Direct-connection parameters; a non-blank _directIPAddress is what switches the service
		/// into direct IEC 104 mode.
		/// </summary>
		private int _directDeviceAddress;
		private string _directIPAddress;
		private int _directTCPPort;
		private string _settingsFolderPath;

		public ControllerIECServiceBase(AgentController controllerAgent, IServiceLocator services, int stagesCount, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
			: base(controllerAgent, services, stagesCount, hotReserveType, ProgressType.SubService)
		{
			Logger = LogManager.GetCurrentClassLogger(); 
			// _agentIEC keeps whatever OnLinux writes to it; the direct constructors leave it
			// null.
			Agent.OnLinux(out _agentIEC);

			// Without a physical description the settings folder stays null.
			if (Agent?.Physical != null)
				_settingsFolderPath = Agent.Physical.SettingsFolder;
		}

		public ControllerIECServiceBase(AgentController agent, KP_HotReserveType hotReserveType, int deviceAddress, string ipAddress, int tcpPort, string settingsFolderPath,
			IServiceLocator services, int stagesCount)
			: base(agent, services, stagesCount, hotReserveType, ProgressType.SubService)
		{
			Logger = LogManager.GetCurrentClassLogger(); 
			_directDeviceAddress = deviceAddress;
			_directIPAddress = ipAddress;
			_directTCPPort = tcpPort;
			_settingsFolderPath = settingsFolderPath;
		}

		/// <summary>
		/// Конструктор для ipAddress
		/// </summary>
		public ControllerIECServiceBase(int deviceAddress, string ipAddress, int tcpPort, string settingsFolderPath,
			IServiceLocator services, int stagesCount)
			: base(null, services, stagesCount, KP_HotReserveType.MainController, ProgressType.SubService)
		{
			// The base receives a null agent, so this instance can only connect through the direct
			// IP address and port.
			Logger = LogManager.GetCurrentClassLogger(); 
			_directDeviceAddress = deviceAddress;
			_directIPAddress = ipAddress;
			_directTCPPort = tcpPort;
			_settingsFolderPath = settingsFolderPath;
		}
		#region Properties
		public AgentControllerIEC AgentIEC { get { return _agentIEC; } }

		public override string FullAgentName
		{
			get
			{
				// In direct mode the displayed name is the connection string built from the IP
				// address and port, not the agent's name.
				if (!HasDirectEthernetConnection) 
					return base.FullAgentName;

				return ExtensionsAgent.GetEthernetConnectionString(_directIPAddress, _directTCPPort);
			}
		}

		public string SettingsFolderPath 
		{
			get { return _settingsFolderPath; }
		}

		public bool HasDirectEthernetConnection
		{
			get { return !string.IsNullOrWhiteSpace(_directIPAddress); }
		}
		#endregion Properties



		/// <summary>
		/// Can be called at any time, because GetConnection and TryConnect check the external
		/// connection first on every call. An owned connection that is already open is not closed
		/// by this.
		/// </summary>
		public void SetIecConnection(Iec10X connection)
		{
			_externalIecConnection = connection;
		}

		/// <summary>
		/// With no external connection, the first call runs TryConnect with defaults, which are not
		/// silent, so a failure is already reported when null is returned. Once an owned connection
		/// exists, it is returned without rechecking whether it is still connected.
		/// </summary>
		protected Iec10X GetConnection()
		{
			if (_externalIecConnection == null)
			{
				var isNeedConnect = _iecConnection == null;
				if (isNeedConnect && !TryConnect())
					return null;

				return _iecConnection;
			}

			return _externalIecConnection;
		}

		protected bool IsConnected()
		{
			var connection = GetConnection();
			return connection != null && connection.IsConnected();
		}

		#region Override
		/// <summary>
		/// Every completion, successful or not, also closes the owned connection.
		/// </summary>
		protected override void NotifyComplete(bool succeded)
		{
			base.NotifyComplete(succeded);
			Disconnect();
		}

		/// <summary>
		/// Hook run by TryConnect only when a connection succeeds and no owned connection existed
		/// before the attempt.
		/// </summary>
		protected virtual void AfterFirstConnection()
		{

		}

		/// <summary>
		/// Hook run by Disconnect only when an owned connection exists, just before it is closed.
		/// </summary>
		protected virtual void BeforeDisconnect()
		{

		}

		protected override bool TryConnect(bool generalStatusSurveyRequired = false, bool silent = false)
		{
			// An external connection is only tested; it is never reopened here.
			if (_externalIecConnection != null)
				return _externalIecConnection.IsConnected();

			AgentControllerIEC controller;
			// With neither an agent controller nor a direct address, there is nothing to connect
			// to.
			if (!Agent.OnLinux(out controller) && !HasDirectEthernetConnection)
				return false;

			// Captured before _iecConnection is replaced, so reconnecting over an existing owned
			// connection does not run AfterFirstConnection again.
			var isConnectFirst = _iecConnection == null;

			var failCause = string.Empty;
			if (HasDirectEthernetConnection)
				_iecConnection = IECConnectionService.ConnectToIEC104(_directDeviceAddress, _directIPAddress, _directTCPPort,out failCause, generalStatusSurveyRequired);
			else
				_iecConnection = IECConnectionService.ConnectTo(controller, fz, out failCause, generalStatusSurveyRequired);

			if (_iecConnection != null)
			{
				// The service's cancellation token is passed on, so IEC operations can be stopped
				// when the service is stopped.
				_iecConnection.SetCancellation(GetCancellationToken());
				_iecConnection.SetSafetyConnection(true);
			}
			// A stop request completes the service as failed and disconnects, so the result is
			// false even if the link came up.
			if (IsStopRequestedNotify())
				return false;

			var isConnected = _iecConnection != null && _iecConnection.IsConnected();
			if (!isConnected)
			{
				// When the connect call gave no reason, the connection's own error text is used
				// instead.
				if (_iecConnection != null && string.IsNullOrWhiteSpace(failCause))
				{
					failCause = _iecConnection.ErrorMessage();
				}

				var message = PermamentTemplates.GetTextWithExplanation("Не удалось подключиться к " + FullAgentName, failCause);
				// Only agent-based connections report the loss back to the agent.
				if (!HasDirectEthernetConnection)
				{
					Agent?.OnConnectionLost();
				}

				Logger.Error(message);
				// In silent mode the failure is logged but not reported through NotifyFail; both
				// branches still return false.
				if (!silent)
				{
					NotifyFail(message);
					return isConnected;
				}
			}
			else
			{
				_iecConnection.SetSafetyConnection(true);
				ClearErrors();
				if (isConnectFirst)
					AfterFirstConnection();
			}

			return isConnected;
		}

		/// <summary>
		/// Example: message "Read failed" with connection error "timeout" gives "Read failed:
		/// timeout". GetConnection may itself attempt to connect if there is no connection yet.
		/// </summary>
		protected override string GetErrorMessageFromConnection(string message)
		{
			var connection = GetConnection();
			var failCause = connection?.ErrorMessage();
			if (string.IsNullOrWhiteSpace(failCause))
				return message;

			var messageBuilder = new StringBuilder(message);
			messageBuilder.Append(DetailDelimeter);
			messageBuilder.Append(failCause);

			return messageBuilder.ToString();
		}

		protected override void HandleErrorWithConnection(string message, bool notifyOnFail = true)
		{
			var messageWithDetail = GetErrorMessageFromConnection(message);

			Logger.Error(messageWithDetail);

			if (notifyOnFail)
			{
				NotifyFail(messageWithDetail);
			}
		}

		/// <summary>
		/// NotifyComplete already disconnects, so the Disconnect that follows returns at once
		/// because _iecConnection is already null.
		/// </summary>
		protected override bool IsStopRequestedNotify()
		{
			if (IsStopRequested())
			{
				NotifyComplete(false);
				Disconnect();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Leaves any external connection open.
		/// </summary>
		protected override void Disconnect()
		{
			if (_iecConnection == null)
				return;

			BeforeDisconnect();
			_iecConnection.Disconnect();
			_iecConnection = null;
			// Each close of an owned connection blocks the calling thread for 200 ms before
			// returning.
			System.Threading.Thread.Sleep(200);
		}
		#endregion Override
	}
}
