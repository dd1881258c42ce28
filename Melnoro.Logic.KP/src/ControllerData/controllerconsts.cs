using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;

namespace Melnoro.Logic.KP.ControllerData
{
	public static class ControllerConsts
	{
		//Общий адрес КЭС по умолчанию на Linux-контроллерах
		private const int DefaultAddressIEC = 1;

		private const string DefaultUsernameForTelnet = "root";
		private const string DefaultPasswordForTelnet = "1";

		//Пароль по умолчанию на Linux контроллере
		private const string DefaultPasswordForIEC = "000000";

		/// <summary>
		/// Имя пользователя для Telnet, по умолчанию
		/// </summary>
		public static string DefaultUsername(this AgentController agent)
		{
			// Only QNX controllers have a default Telnet user; every other platform gets an empty
			// name.
			if (agent.OnQNX())
			{
				return DefaultUsernameForTelnet;
			}
			return string.Empty;
		}

		/// <summary>
		/// Общий адрес для КЭС, по умолчанию
		/// </summary>
		public static int AddressIEC(this AgentController agent)
		{
			AgentControllerIEC iecAgent;
			// When the controller is not on Linux, iecAgent comes from OnLinux's out parameter and
			// is dereferenced below without a null check.
			if (agent.OnLinux(out iecAgent))
			{
				//Если IEC-агент отсутствует либо у многопоточного контроллера задан TCP-порт 2400, устанавливаем адрес по умолчанию
				if (iecAgent == null || agent.IsMPControllerType() && iecAgent.TypeProtocol != KP_Connect.KP_SPAbonent &&
				    iecAgent.TCPIPPort == 2400)
				{
					return DefaultAddressIEC;
				}
			}
			// Reached both for non-Linux agents and for Linux agents whose own address is kept.
			return iecAgent.AddressIEC;
		}

		/// <summary>
		/// Получить пароль подключения, использующийся по умолчанию
		/// </summary>
		public static string DefaultConnectionPassword(this AgentController agent)
		{
			return agent.Physical.DefaultConnectionPassword();
		}

		/// <summary>
		/// Получить пароль подключения, использующийся по умолчанию
		/// </summary>
		public static string DefaultConnectionPassword(this Controller kp)
		{
			// QNX is checked first, so a controller for which both checks hold gets the Telnet
			// password.
			if (kp.OnQNX())
			{
				return DefaultPasswordForTelnet;
			}
			if (kp.OnLinux())
			{
				return DefaultPasswordForIEC;
			}
			return string.Empty;
		}
	}
}
