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
			// Relies on all KPR device types being declared consecutively between KPR and KPR_Qi
			// in the enum.
			return ETypeDevice.KPR <= type && type <= ETypeDevice.KPR_Qi;
		}
	}
}
