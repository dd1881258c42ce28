/*
 * Reads channel counts from a controller type string, which is looked up by serial number only for
 * KPR01M controllers; any other controller gets an empty string, so both counts come back -1. The
 * type string holds a '-' followed by an optional RS-485 count ending in 'R' and an optional LAN
 * count ending in 'E'. Both count methods return -1 for a missing marker, a non-numeric text or a
 * count that is not positive, and 1 when the marker directly follows the delimiter.
 */
using System;
using System.Linq;
using Grid;
using Melnoro.IKPBasis.Identification;

namespace Melnoro.Model.KP
{
    internal static class ExtensionVersionController
    {
        private static readonly string _rs485Symbol = "R";

        private static readonly string _lanSymbol = "E";

        private static readonly string _delimeter = "-";

        /// <summary>
        /// Parses the digits between the delimiter and 'E', or between 'R' and 'E' when an RS-485
        /// count comes first. For "X-2R4E", 'R' is at 3, 'E' at 5 and the last '-' before 'E' at 1,
        /// so parsing starts at 4 and "4" gives 4; "X-E" gives 1.
        /// </summary>
        internal static int GetCountLANChannel(string serial, Controller kp)
        {
            int result = -1;
            string controllerType = GetControllerTypeString(serial, kp);
            if (controllerType.IsNullOrEmpty())
            {
                return result;
            }
            if (!controllerType.Contains(_lanSymbol) || !controllerType.Contains(_delimeter))
            {
                return result;
            }
            try
            {
                int rs485Index = 0;
                if (controllerType.Contains(_rs485Symbol))
                {
                    rs485Index = controllerType.IndexOf(_rs485Symbol);
                }
                int lanIndex = controllerType.IndexOf(_lanSymbol);
                // Only a '-' that comes before the first 'E' counts; the result is -1 when there
                // is none.
                int delimeterIndex = controllerType.Substring(0, lanIndex).LastIndexOf(_delimeter);
                if (delimeterIndex >= lanIndex)
                {
                    return result;
                }
                if ((delimeterIndex + 1) == lanIndex)
                {
                    result = 1;
                }
                else
                {
                    int startIndex = delimeterIndex + 1;
                    if (rs485Index > delimeterIndex && rs485Index < lanIndex)
                    {
                        startIndex = rs485Index + 1;
                    }
                    // Non-numeric text throws FormatException, which is caught below.
                    int count = Convert.ToInt32(controllerType.Substring(startIndex, lanIndex - startIndex));
                    // A parsed count of zero or less leaves the result at -1.
                    if (count > 0)
                    {
                        result = count;
                    }
                }
            }
            catch (FormatException)
            {
                return result;
            }
            catch (ArgumentNullException)
            {
                return result;
            }
            catch (ArgumentOutOfRangeException)
            {
                return result;
            }
            return result;
        }

        /// <summary>
        /// Parses the digits between the last '-' before the first 'R' and that 'R'. For example,
        /// "X-2R" gives 2, "X-R" gives 1 and "X-0R" gives -1.
        /// </summary>
        internal static int GetCountRS485Channel(string serial, Controller kp)
        {
            int result = -1;
            string controllerType = GetControllerTypeString(serial, kp);
            if (controllerType.IsNullOrEmpty())
            {
                return result;
            }
            if (!controllerType.Contains(_rs485Symbol) || !controllerType.Contains(_delimeter))
            {
                return result;
            }
            try
            {
                int rs485Index = controllerType.IndexOf(_rs485Symbol);
                int delimeterIndex = controllerType.Substring(0, rs485Index).LastIndexOf(_delimeter);
                if (delimeterIndex >= rs485Index)
                {
                    return result;
                }
                if ((delimeterIndex + 1) == rs485Index)
                {
                    result = 1;
                }
                else
                {
                    int count = Convert.ToInt32(controllerType.Substring(delimeterIndex + 1, rs485Index - delimeterIndex - 1));
                    if (count > 0)
                    {
                        result = count;
                    }
                }
            }
            catch (FormatException)
            {
                return result;
            }
            catch (ArgumentNullException)
            {
                return result;
            }
            catch (ArgumentOutOfRangeException)
            {
                return result;
            }
            return result;
        }

        /// <summary>
        /// Returns String.Empty for every controller that is not a ControllerKPR01M; the callers
        /// treat that as "no channel information".
        /// </summary>
        internal static string GetControllerTypeString(string serial, Controller kp)
        {
            if (kp is ControllerKPR01M)
            {
                return KPR01M_Versions.GetTypeBySerial(serial);
            }
            return String.Empty;
        }
    }
}
