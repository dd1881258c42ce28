/*
 * Builds display names for the controller's communication interfaces and finds which meter agents
 * under an interface use the ИУ task. GetName formats a localized template per interface family
 * (CAN, RS232, RS485, LAN, virtual channel) with the channel number. The two
 * ThereAreDevicesInTaskIU overloads share one check; the one without an out parameter discards the
 * list of matching agents.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Task;
using Grid;
using Melnoro.Function.KP;
using NLog;

namespace Melnoro.Model.KP
{
	/// <summary>
	/// Расширения для интерфейсов КП
	/// </summary>
	public static class ExtensionsInterface
	{
		/// <summary>
		/// Отображаемое имя интерфейса КП
		/// </summary>
		public static string GetName(this KP_Interface @interface)
		{
			// Each case passes the channel number as a literal argument to its family's template;
			// for example, RS485_7 formats RS485TemplateName with 7. An enum member added later
			// gets a formatted name only if a case is added here.
			switch (@interface)
			{
				case KP_Interface.CAN1:
					return string.Format(Melnoro.Strings.Properties.Resources.CANTemplateName, 1);
				case KP_Interface.CAN2:
					return string.Format(Melnoro.Strings.Properties.Resources.CANTemplateName, 2);
				case KP_Interface.RS232_1:
					return string.Format(Melnoro.Strings.Properties.Resources.RS232TemplateName, 1);
				case KP_Interface.RS232_2:
					return string.Format(Melnoro.Strings.Properties.Resources.RS232TemplateName, 2);
				case KP_Interface.RS232_3:
					return string.Format(Melnoro.Strings.Properties.Resources.RS232TemplateName, 3);
				case KP_Interface.RS485_1:
					return string.Format(Melnoro.Strings.Properties.Resources.RS485TemplateName, 1);
				case KP_Interface.RS485_2:
					return string.Format(Melnoro.Strings.Properties.Resources.RS485TemplateName, 2);
				case KP_Interface.RS485_3:
					return string.Format(Melnoro.Strings.Properties.Resources.RS485TemplateName, 3);
				case KP_Interface.RS485_4:
					return string.Format(Melnoro.Strings.Properties.Resources.RS485TemplateName, 4);
				case KP_Interface.RS485_5:
					return string.Format(Melnoro.Strings.Properties.Resources.RS485TemplateName, 5);
				case KP_Interface.RS485_6:
					return string.Format(Melnoro.Strings.Properties.Resources.RS485TemplateName, 6);
				case KP_Interface.RS485_7:
					return string.Format(Melnoro.Strings.Properties.Resources.RS485TemplateName, 7);
				case KP_Interface.RS485_8:
					return string.Format(Melnoro.Strings.Properties.Resources.RS485TemplateName, 8);
				case KP_Interface.RS485_9:
					return string.Format(Melnoro.Strings.Properties.Resources.RS485TemplateName, 9);
				case KP_Interface.RS485_10:
					return string.Format(Melnoro.Strings.Properties.Resources.RS485TemplateName, 10);
				case KP_Interface.LAN1:
					return string.Format(Melnoro.Strings.Properties.Resources.LANTemplateName, 1);
				case KP_Interface.LAN2:
					return string.Format(Melnoro.Strings.Properties.Resources.LANTemplateName, 2);
				case KP_Interface.LAN3:
					return string.Format(Melnoro.Strings.Properties.Resources.LANTemplateName, 3);
				case KP_Interface.LAN4:
					return string.Format(Melnoro.Strings.Properties.Resources.LANTemplateName, 4);
				case KP_Interface.VirtualChannel_1:
					return string.Format(Melnoro.Strings.Properties.Resources.VirtualChannelTemplateName, 1);
				case KP_Interface.VirtualChannel_2:
					return string.Format(Melnoro.Strings.Properties.Resources.VirtualChannelTemplateName, 2);
				case KP_Interface.VirtualChannel_3:
					return string.Format(Melnoro.Strings.Properties.Resources.VirtualChannelTemplateName, 3);
				case KP_Interface.VirtualChannel_4:
					return string.Format(Melnoro.Strings.Properties.Resources.VirtualChannelTemplateName, 4);
				case KP_Interface.VirtualChannel_5:
					return string.Format(Melnoro.Strings.Properties.Resources.VirtualChannelTemplateName, 5);
				case KP_Interface.VirtualChannel_6:
					return string.Format(Melnoro.Strings.Properties.Resources.VirtualChannelTemplateName, 6);
				case KP_Interface.VirtualChannel_7:
					return string.Format(Melnoro.Strings.Properties.Resources.VirtualChannelTemplateName, 7);
				case KP_Interface.VirtualChannel_8:
					return string.Format(Melnoro.Strings.Properties.Resources.VirtualChannelTemplateName, 8);
				// Interfaces with no case fall back to the enum identifier, so they still get a
				// name instead of an exception or an empty string.
				default:
					return @interface.ToString();
			}
		}

		/// <summary>
		/// Проверяет, что в Interface есть задачи типа 'ИУ'
		/// </summary>
		/// <param name="interfaceKP">КП прямого доступа</param>
		/// <returns>true - в абонентах найдена хотя бы одна задача типа 'ИУ'</returns>
		public static bool ThereAreDevicesInTaskIU(this InterfaceKP interfaceKP)
		{
			// Holds the out value only because the overload below needs it; the agent list is
			// thrown away.
			IEnumerable<AgentMeter> agentMeters;
			return interfaceKP.ThereAreDevicesInTaskIU(out agentMeters);
		}

		/// <summary>
		/// Проверяет, что в Interface есть задачи типа 'ИУ'
		/// </summary>
		/// <param name="interfaceKP">КП прямого доступа</param>
		/// <param name="agentsInTaskIU">Перечень агентов</param>
		/// <returns>true - в абонентах найдена хотя бы одна задача типа 'ИУ'</returns>
		public static bool ThereAreDevicesInTaskIU(this InterfaceKP interfaceKP, out IEnumerable<AgentMeter> agentsInTaskIU)
		{
			// The out parameter is set first so that it has a value on every return path,
			// including the early return for a null interface.
			agentsInTaskIU = null;
			if (interfaceKP == null)
				return false;
			// Only direct or nested children of type AgentMeter are examined, as ChildrenOfType
			// yields them; other child types are ignored.
			IEnumerable<AgentMeter> agents = interfaceKP.ChildrenOfType<AgentMeter>();
			// Devices that are not a Meter give null through the ?. operator, and null == true is
			// false, so they are excluded. The Where query is deferred: the filter runs each time
			// the result is enumerated, by the check below and again by any caller. When there are
			// no agents, agentsInTaskIU is left null rather than an empty sequence.
			if (!agents.IsNullOrEmpty())
				agentsInTaskIU = agents.Where(ag => (ag.Device as Meter)?.UseTaskIU(true) == true);
			// The result is computed from the same filtered sequence that is handed back, so a
			// true result and the caller's list come from one condition.
			return !agentsInTaskIU.IsNullOrEmpty();
		}
	}
}
