/*
 * Turns a raw or nullable integer into a CEE_LAddrSize, keeping it only when it equals a declared
 * member and otherwise falling back to Value4, which null also gets.
 */
using System;

namespace Melnoro.IKPBasis.CEE
{
    public static class CEE_LAddrSizeExtensions
    {
        public static bool IsLAddrSize(int address)
        {
            return Enum.IsDefined(typeof(CEE_LAddrSize), address);
        }

        public static CEE_LAddrSize GetLAddrSize(this int address)
        {
            return IsLAddrSize(address)
                        ? (CEE_LAddrSize)address
                        : CEE_LAddrSize.Value4;
        }

        public static CEE_LAddrSize GetLAddrSize(this int? address)
        {
            return address != null 
                ? GetLAddrSize(address.Value)
                : CEE_LAddrSize.Value4;
        }
    }
}
