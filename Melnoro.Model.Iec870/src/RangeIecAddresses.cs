/*
 * Holds a start and an end address, set only by the constructors. The constructors accept ints or
 * IoaKpr/IoaUspd values cast to int. The struct itself does not fix whether the end is inclusive:
 * in_range excludes EndAddress and in_interval includes it.
 */
using Melnoro.Model.Iec870.KPR;
using Melnoro.Model.Iec870.USPD;

namespace Melnoro.Model.Iec870
{
	public struct RangeIecAddresses
	{
		public RangeIecAddresses(int startAddress, int endAddress)
		{
			StartAddress = startAddress;
			EndAddress = endAddress;
		}

		public RangeIecAddresses(IoaKpr startAddress, IoaKpr endAddress)
		{
			StartAddress = (int)startAddress;
			EndAddress = (int)endAddress;
		}

		public RangeIecAddresses(IoaUspd startAddress, IoaUspd endAddress)
		{
			StartAddress = (int)startAddress;
			EndAddress = (int)endAddress;
		}

		public int StartAddress { get; private set; }
		public int EndAddress { get; private set; }
	}
}
