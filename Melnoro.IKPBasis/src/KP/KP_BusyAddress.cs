/*
 * Describes one occupied address block of a given signal range type.
 */
namespace Melnoro.IKPBasis.KP
{
    public class KP_BusyAddress
    {
        public enum TypeRange
        {
            AI = 0,
            TS = 1,
            TU = 2
        }

        public TypeRange Range;
        public int Address;
        public int Pinnums;
        public int AllocatedAddresses;

        public int LastAllocatedAddress()
        {
            // Returns the start address plus the block length, e.g. 100 + 5 = 105.
            return Address + AllocatedAddresses;
        }
    }
}
