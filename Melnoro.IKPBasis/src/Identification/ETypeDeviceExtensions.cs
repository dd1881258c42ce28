namespace Melnoro.IKPBasis.Identification
{
	public static class ETypeDeviceExtensions
	{
		/// <summary>
		/// Проверить, является ли устройство КПР
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static bool IsKPR(this ETypeDevice type)
		{
			// Relies on all KPR device types being declared consecutively between KPR_01M_v5 and
			// KPR_01MB_PRU in the enum.
			return ETypeDevice.KPR_01M_v5 <= type && type <= ETypeDevice.KPR_01MB_PRU;
		}
	}
}
