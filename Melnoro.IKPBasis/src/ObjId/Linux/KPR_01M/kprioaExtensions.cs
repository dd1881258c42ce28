/*
 * Checks whether an integer address lies in the 8232 to 9000 interval.
 */
namespace Melnoro.IKPBasis.ObjId.Linux.KPR_01M
{
	public static class kprioaExtensions
	{
		public static bool IsAddressQnx(this int address)
		{
			return address.in_interval(8232, 9000);
		}

	}
}
