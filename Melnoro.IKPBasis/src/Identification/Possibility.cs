/*
 * Chooses a controller's operating system from its modification and, for some modifications, from
 * its firmware version.
 */
namespace Melnoro.IKPBasis.Identification
{
	public class Possibility
	{
		/// <summary>
		/// Получить тип системы контроллера по его модификации и прошивке
		/// </summary>
		/// <param name="controller"></param>
		/// <param name="software"></param>
		/// <returns></returns>
		public static KP.KP_System GetSystem(KP.KP_Modif controller, KP.KP_Software software = KP.KP_Software.NoSoftware)
		{
			switch (controller)
			{
				case (KP.KP_Modif.KPR_01M_v5):
					return KP.KP_System.Linux2_6;

				case (KP.KP_Modif.KPR_01M_v7):
				case (KP.KP_Modif.KPR_Q_v4):
				case (KP.KP_Modif.KPR_QB_v4):
					return KP.KP_System.Linux4_xx;

				// These modifications run Linux 4.x only with firmware Version_2xx_3xx_15xx; any
				// other firmware, including the default NoSoftware, gives QNX 4.25.
				case (KP.KP_Modif.FIXATOR_v2):
				case (KP.KP_Modif.FIXATOR_v3):
				case (KP.KP_Modif.KPR_QI_v4):
				case (KP.KP_Modif.KPR_QIB_v4):
					switch (software)
					{
						case (KP.KP_Software.Version_2xx_3xx_15xx):
							return KP.KP_System.Linux4_xx;

						default:
							return KP.KP_System.QNX425;
					}

				// Modifications not listed follow the same firmware rule, but with Linux 2.6 in
				// place of Linux 4.x.
				default:
					switch (software)
					{
						case (KP.KP_Software.Version_2xx_3xx_15xx):
							return KP.KP_System.Linux2_6;

						default:
							return KP.KP_System.QNX425;
					}
			}
		}

	}
}
