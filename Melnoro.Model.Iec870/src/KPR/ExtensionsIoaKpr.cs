/*
 * Helpers for IoaKpr addresses: converting between the enum and int, an inclusive range test, and
 * two fixed sets of channel addresses.
 */
using System;

namespace Melnoro.Model.Iec870.KPR
{
    static public class ExtensionsIoaKpr
    {
        /// <summary> Адрес IOA числом </summary>
        static public int AsInt32(this IoaKpr ioa) => (int)ioa;

        /// <summary>
        /// Each address here is exactly 3 above a matching address in IsRSInterfaceFromChannel.
        /// </summary>
        static public bool IsEthInterfaceFromChannel(int address)
        {
            switch (address)
            {
                case 4604:
                case 4624:
                case 4644:
                case 4664:
                case 4684:
                case 4724:
                case 4744:
                case 4764:
                    return true;
            }

            return false;
        }

        static public bool IsRSInterfaceFromChannel(int address)
        {
            switch (address)
            {
                case 4601:
                case 4621:
                case 4641:
                case 4661:
                case 4681:
                case 4721:
                case 4741:
                case 4761:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Integers that are not defined IoaKpr members become IoaKpr.Unknown instead of being cast
        /// unchecked.
        /// </summary>
        static public IoaKpr GetIoaKprValue(this int address)
        {
            IoaKpr returnIoa = IoaKpr.Unknown;

            if (Enum.IsDefined(typeof(IoaKpr), address))
            {
                returnIoa = (IoaKpr)address;
            }

            return returnIoa;
        }

        /// <summary>
        /// Both bounds are inclusive, and a begin greater than end always yields false.
        /// </summary>
        static public bool InInterval(this IoaKpr x, IoaKpr begin, IoaKpr end)
        {
            return x >= begin && x <= end;
        }
    }
}
