/*
 * Extension helpers over agents and controllers. They check whether a meter's loaded template
 * differs from its configured one, whether an agent qualifies for accounting tasks or counts as
 * registered, and whether a controller runs on Linux. They also find the meter that matches device
 * info and build display strings. A connection string is a quoted name part, then " | ", then a
 * connection part whose host comes from an explicit name, the main or reserve host, or a
 * placeholder. Every method except OnConnectionLost only reads state; OnConnectionLost resets an
 * agent's Ethernet connection type, which changes how GetConnectionString later formats the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Grid;

using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task;

namespace Melnoro.Model.KP
{
	public static class ExtensionsAgent
	{
		/// <summary>
		/// Each template begins with a space because it is appended straight after the name part or
		/// its delimiter.
		/// </summary>
		private const string OPC3TagTemplate = " OPC3:{0}";
		private const string OPC5TagTemplate = " OPC5:{0}";
		private const string IPAddressPortTemplate = " {0}:{1}";
		private const string ComPortBaudRateTemplate = " COM{0}:{1}";

		private const string LocalNameTemplate = " ({0})";
		private const string DefinitionNameTemplate = " [{0}]";

		/// <summary>
		/// The quotes wrap the whole name part; GetNameString drops them again when nothing was
		/// written between them.
		/// </summary>
		private const string LeftQuote = "«"; // U+00AB
		private const string RightQuote = "»"; // U+00BB

		private const string DelimeterNameConnectionStrings = " | ";

		/// <summary>
		/// Together these form the hot-reserve suffix " #1" for the main set or " #2" for the
		/// reserve set.
		/// </summary>
		private const string HotReserveTitleExtended = " #";
		private const string HotReserveNumFirst = "1";
		private const string HotReserveNumSecond = "2";

		/// <summary>
		/// Placeholder used when neither an explicit host nor the agent's own host is set.
		/// </summary>
		private const string IPAddressNotSpecified = "(IP-адрес не задан)";

		/// <summary>
		/// Only meters can carry a user-loaded template, so any other kind of device yields false.
		/// </summary>
		public static bool IsUserLoadedTemplateIu(this AgentDevice device)
		{
			if (device is AgentMeter)
				return IsUserLoadedTemplateIu((AgentMeter)device);
			return false;
		}

		public static bool IsUserLoadedTemplateIu(this AgentMeter meter)
		{
			// The comparison uses the upper-cased forms, so a loaded template that differs only in
			// letter case from the configured one does not count as user-loaded.
			return meter.TemplateCsvUpper != meter.LoadedTemplateCsvUpper;
		}


		/// <summary>
		/// Clearing is offered only when a non-blank loaded template exists and differs from the
		/// configured one; a blank LoadedTemplateCsv gives false even if the upper-cased forms
		/// differ.
		/// </summary>
		public static bool CanClearUserLoadedTemplateIu(this AgentMeter meter)
		{
			return !string.IsNullOrWhiteSpace(meter.LoadedTemplateCsv) && meter.IsUserLoadedTemplateIu();
		}


		/// <summary>
		/// Case-insensitive match made by upper-casing the argument; a null templateCsv throws when
		/// ToUpper is called.
		/// </summary>
		public static bool IsTemplateIu(this AgentMeter meter, string templateCsv)
		{
			return meter.TemplateCsvUpper == templateCsv.ToUpper();
		}


		public static bool IsTemplateIu(this Meter meter, string templateCsv)
		{
			return meter.TemplateCsvUpper == templateCsv.ToUpper();
		}


		/// <summary>
		/// The out values are filled whenever the device is a Meter and the channel a ChannelIU,
		/// even if the method then returns false. True also needs the meter to use task accounting
		/// or not use the IU task, and the channel to be the RS or LAN variant.
		/// </summary>
		public static bool IsValidAgentForAccountingTask(this AgentMeter agentMeter, out Meter device, out ChannelIU channel)
		{
			device = null;
			channel = null;

			Meter whoMeter = agentMeter.Device as Meter;
			ChannelIU whoChannel = agentMeter.Channel as ChannelIU;

			if (whoMeter == null || whoChannel == null)
			{
				return false;
			}

			device = whoMeter;
			channel = whoChannel;

			return (device.UseTaskAccounting() || !device.UseTaskIU(false))
				&& (agentMeter.Channel is ChannelIU_RS || agentMeter.Channel is ChannelIU_LAN);
		}


		/// <summary>
		/// Server, radio clock, operator panel and module agents count as registered regardless of
		/// their device; any other agent needs a device that is itself registered.
		/// </summary>
		public static bool IsRegisteredAgentDevice(this AgentDevice agent)
		{
			return agent != null && (agent is AgentServer
				|| agent is AgentRadioClock || agent is AgentPanelOperator || agent is AgentModule
				|| (agent.Device != null && agent.Device.IsRegistered));
		}


		/// <summary>
		/// The host is chosen in order: a non-blank currentHostName, then HostMP2 for the reserve
		/// set or Host for the main set, then defaultValue.
		/// </summary>
		public static string GetActualHostString(AgentController agent, string currentHostName, string defaultValue, bool isReserve = false )
		{
			if (!String.IsNullOrWhiteSpace(currentHostName))
				return currentHostName;

			string host = isReserve ? agent.HostMP2 : agent.Host;

			if (!String.IsNullOrWhiteSpace(host))
				return host;

			return defaultValue;
		}


		/// <summary>
		/// Parent and its Object are dereferenced without checks, so both must be set.
		/// </summary>
		public static bool HasOPCConnection(this AgentController agent)
		{
			return agent.Parent.Object.Is(ObjectConsts.OPCServer) || agent.Parent.Object.Is(ObjectConsts.PetrusOPCServer);
		}


		/// <summary>
		/// Builds «Name (LocalName) [Definition] #n», with each optional part present only when its
		/// data exists and its flag is on; a null agent or Physical gives an empty string.
		/// </summary>
		public static string GetNameString(this AgentController agent, bool isReserve = false, bool withDesignation = true, bool withHotReserveNum = true)
		{
			StringBuilder sb = new StringBuilder();

			if (agent == null || agent.Physical == null)
				return sb.ToString();

			sb.Append(LeftQuote);
			sb.Append(agent.Physical.Name);

			if (withDesignation && agent.Physical.HaveLocalName)
			{
				sb.Append(String.Format(LocalNameTemplate, agent.Physical.LocalName));
			}

			if (agent.Physical.Object != null)
			{
				sb.Append(String.Format(DefinitionNameTemplate, agent.Physical.Object.Definition.Name));
			}


			if (withHotReserveNum && agent.Physical.HotReserveActive)
			{
				sb.Append(HotReserveTitleExtended);

				sb.Append(isReserve ? HotReserveNumSecond : HotReserveNumFirst);
			}

			// When only the left quote was written, the builder is cleared so the caller gets an
			// empty string rather than a lone quote.
			if (sb.Length == LeftQuote.Length)
				sb.Clear();
			else
				sb.Append(RightQuote);


			return sb.ToString();
		}


		public static string GetActualHostString(AgentController agent, bool isReserve = false)
		{
			return GetActualHostString(agent, String.Empty, IPAddressNotSpecified, isReserve);
		}


		public static string GetEthernetConnectionString(this string ipAddres, int tcpPort)
		{
			return String.Format(IPAddressPortTemplate, ipAddres, tcpPort);
		}


		/// <summary>
		/// The result is the name part, then " | " if that part is not empty, then a connection
		/// part chosen by the parent object type and, for IEC agents, by protocol.
		/// </summary>
		public static string GetConnectionString(this AgentController agent, string currentHostName, bool isReserve = false, bool withName = true, bool withDesignation = true, bool withHotReserveNum = true)
		{
			StringBuilder sb = new StringBuilder();

			if (agent == null || agent.Physical == null)
				return sb.ToString();

			if (withName)
			{
				sb.Append(GetNameString(agent, isReserve, withDesignation, withHotReserveNum));
			}

			// With withName false or an empty name part, no delimiter is written and the result
			// starts with the connection part's leading space.
			if (sb.Length != 0)
			{
				sb.Append(DelimeterNameConnectionStrings);
			}


			string ipAddressString = GetActualHostString(agent, currentHostName, IPAddressNotSpecified, isReserve);

			//MP-02
			if (agent.Parent.Object.Is(ObjectConsts.OPCServer))
			{
				sb.Append(String.Format(OPC3TagTemplate, agent.OpcTag)); // имя внешней переменной для OPC-clientа (для dll ХМД НЕТ, для MP-02 opc_tag)
			}
			//КП-СК / МП-04(2)
			else if (agent.Parent.Object.Is(ObjectConsts.PetrusOPCServer))
			{
				sb.Append(String.Format(OPC5TagTemplate, agent.OpcTag)); // имя внешней переменной для OPC-clientа (для dll ХМД НЕТ, для MP-02 opc_tag)
			}
			else if (agent is AgentControllerIEC c)
			{
				// COM shows the port number and baud rate; Ethernet shows the TCP port only when
				// the connection type is neither None nor OverLan; any other protocol shows the
				// bare host.
				switch (c.TypeProtocol)
				{
					case KP_Connect.COM:
						{
							sb.Append(String.Format(ComPortBaudRateTemplate, c.SerialPortNumber.Value, c.BaudRate.Value));
						}
						break;
					case KP_Connect.Ethernet:
						{
							if (agent.ConnectionType == KP_EthernetConnectionType.None || agent.ConnectionType == KP_EthernetConnectionType.OverLan)
							{
								sb.Append(" " + ipAddressString);
							}
							else
							{
								sb.Append(String.Format(IPAddressPortTemplate, ipAddressString, c.TCPIPPort));
							}
						}
						break;
					default:
						sb.Append(" " + ipAddressString);
						break;
				}
			}
			else
			{
				sb.Append(" " + ipAddressString);
			}

			return sb.ToString();
		}


		/// <summary>
		/// A null agent yields null rather than an empty sequence; a non-null agent must have
		/// Physical set.
		/// </summary>
		public static IEnumerable<ChannelRCH> GetRadioWatchChannels(this AgentController agent)
		{
			// Каналы РЧП
			return agent?.Physical.ChannelsTotal.OfType<ChannelRCH>();
		}


		public static Meter GetDeviceByDeviceInfo(this AgentController agent, InfoDevice device)
		{
			// A meter matches when it supports IU, its IED id equals the device's, and its loaded
			// template equals device.TemplateCsv. A null device.Ied matches nothing.
			IEnumerable<Meter> found = agent.Physical.IU.AllDevices().OfType<Meter>()
				.Where(m => m.SupportIU && device.Ied != null && m.IED?.ID_IED == device.Ied?.ID_IED && m.IED?.LoadedTemplateCsv == device.TemplateCsv);

			if (found == null || found.Count() == 0)
			{
				return null;
			}

			// When several meters match, the first one in AllDevices order is returned.
			return found.FirstOrDefault();
		}


		/// <summary>
		/// Only MP-type controllers on Ethernet are affected; resetting the type to None makes
		/// GetConnectionString show the host without a port.
		/// </summary>
		public static void OnConnectionLost(this AgentController agent)
		{
			if (agent == null)
				return;

			if (ExtensionsModel.IsMPControllerType(agent))
			{
				if (agent.TypeProtocol == KP_Connect.Ethernet)
				{
					agent.ConnectionType = KP_EthernetConnectionType.None;
				}
			}
		}

		/// <summary>
		/// This overload passes withDesignation as false, so the local name is left out.
		/// GetFullInfo keeps it.
		/// </summary>
		public static string GetConnectionString(this AgentController agent, bool isReserve = false, bool withName = true, bool withHotReserveNum = true)
		{
			return GetConnectionString(agent, String.Empty, isReserve, withName, false, withHotReserveNum);
		}


		public static string GetFullInfo(this AgentController agent, bool isReserve = false)
		{
			return GetConnectionString(agent, String.Empty, isReserve);
		}


		/// <summary>
		/// The controller must first pass the Linux check, and its modification must be 04 or 05.
		/// </summary>
		public static bool IsDeviceSupportLinuxDiagnosticService(this AgentController agent, out AgentControllerIEC agentIEC)
		{
			agentIEC = null;

			if (!IsDeviceOnLinux(agent, out agentIEC))
			{
				return false;
			}

			KP_Modif modifType = agent.Physical.ModificationType;

			if (modifType == KP_Modif.McpuModif04 || modifType == KP_Modif.McpuModif05)
			{
				// Только МП-04(2) и Петрус-СК
				return true;
			}

			return false;
		}


		public static bool IsDeviceOnLinux(this Controller kp, out AgentControllerIEC agentIEC)
		{
			agentIEC = null;
			return kp != null && ExtensionsAgent.IsDeviceOnLinux(kp.Agent, out agentIEC);
		}


		/// <summary>
		/// agentIEC is set whenever the agent is an IEC agent with Physical, even if the result is
		/// false. Because &amp;&amp; binds tighter than ||, the type test reads as KPR type, or MP
		/// type whose ControllerMP04 has OnLinux.
		/// </summary>
		public static bool IsDeviceOnLinux(this AgentController agent, out AgentControllerIEC agentIEC)
		{
			if (agent != null && agent.Physical != null && agent is AgentControllerIEC)
			{
				agentIEC = (AgentControllerIEC)agent;
			}
			else
			{
				agentIEC = null;
			}

			return agent != null && ((agentIEC != null || agent.HasOPCConnection())
				&& (ExtensionsModel.IsKPRControllerType(agent) || ExtensionsModel.IsMPControllerType(agent, out ControllerMP04 _mp04) && _mp04.OnLinux));
		}


		/// <summary>
		/// NumberSection counts from zero while numberChannel counts from one, so section 0 matches
		/// channel 1.
		/// </summary>
		public static bool HaveChannelPU(this Controller controller, int numberChannel)
		{
			return controller.Centers.Where(c => c is ChannelPU).Any(c => c.NumberSection + 1 == numberChannel);
		}


		public static bool HaveAnyRadioClockChannel(this Controller controller)
		{
			return controller.Channels.ChannelsTotal.Any(c => c is ChannelRCH);
		}


		/// <summary>
		/// True at the first radio clock whose IsActive parameter reads true; with no radio clocks
		/// the result is false.
		/// </summary>
		public static bool HaveAnyActiveRadioClockChannel(this Controller controller)
		{
			IEnumerable<AgentDevice> radioClocks = controller?.GetRadioClockDevices();

			if (radioClocks.IsNullOrEmpty())
			{
				return false;
			}

			foreach (AgentDevice radioClock in radioClocks)
			{
				if (radioClock.GetParameter(PropertyType.IsActive, TypeTransformOfValue.Default).Get<bool>(false))
				{
					return true;
				}
			}

			return false;
		}


		public static string GetSoftwareTypeName(this AgentController agent)
		{
			if (agent == null || agent.Physical == null)
			{
				return String.Empty;
			}

			// A missing Software property is treated as None, which, like any unlisted value, maps
			// to an empty string.
			KP_Software kp_Software = agent.Physical.Software == null ? KP_Software.None : agent.Physical.Software.Get(KP_Software.None);

			switch (kp_Software)
			{
				case KP_Software.Version_07xx_09xx:
					return "V0.7-V0.9";

				case KP_Software.Version_14xx:
					return "V14.xx";

				case KP_Software.Version_2xx_3xx_15xx:
					return "V15.xx";

				default:
					return String.Empty;
			}
		}
	}
}
