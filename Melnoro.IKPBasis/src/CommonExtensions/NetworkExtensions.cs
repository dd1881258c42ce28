/*
 * Helpers for host:port strings and IPv4 addresses held as 32-bit numbers. GetIPData packs the
 * first address byte into the top bits, InversedIPData swaps the byte order, and GetIPString hands
 * the decimal number to IPAddress.TryParse, which reads it as one whole address, top byte first.
 * Round trips need matching inverseBytes flags, whose defaults differ: false for GetIPData and
 * true for GetIPString.
 */
using System;
using System.Linq;
using System.Net;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.IKPBasis.CommonExtensions
{
    /// <summary>
    /// Работа с сетевыми данными
    /// </summary>
    public static class NetworkExtensions
    {
        /// <summary>
        /// разделитель в строковом представлении сетевого подключения
        /// </summary>
        public const char TCPIPAddressDelimeter = ':';

        /// <summary>
        /// Разделение строки подключения на адрес и сетевой порт по протоколу tcp/ip
        /// </summary>
        public static void ParseHostString(string hostString, ref string hostName, ref int port)
        {
            // Without a colon the whole string is the host, and port keeps its incoming value.
            hostName = hostString;

            if (hostString.Contains(TCPIPAddressDelimeter))
            {
                var parts = hostString.Split(new[] { TCPIPAddressDelimeter });
                if (parts.Length >= 2)
                {
                    hostName = parts[0];
                    // Only the first two parts count, so a:1:2 gives host a and port 1; a
                    // non-numeric port becomes 0 because the out argument is always overwritten.
                    Int32.TryParse(parts[1], out port);
                }
            }
        }

        /// <summary>
        /// Проверка строки на соответствие адресу ip
        /// </summary>
        public static bool IsValidIP(this string ipAddress)
        {
            IPAddress address;
            // TryParse also accepts IPv6 text and short numeric forms such as a lone number, so
            // this check is wider than dotted IPv4.
            return IPAddress.TryParse(ipAddress, out address) && address != null;
        }

        /// <summary>
        /// Преобразовать целое в 4-х байтовом представление ip-а
        /// </summary>
        /// <param name="ipData">данные об ip-е</param>
        public static uint InversedIPData(this uint ipData)
        {
            return (
                (ipData << 24 & 0xFF000000) |
                (ipData << 8 & 0x00FF0000) |
                (ipData >> 8 & 0x0000FF00) |
                (ipData >> 24 & 0x000000FF)
            );
        }

        /// <summary>
        /// Получить данные об ip-е по классу IPAddress
        /// </summary>
        /// <param name="IP">данные об ip-е</param>
        /// <returns>целое число в 4-х байтовом размере</returns>
        public static UInt32 GetIPData(this IPAddress IP)
        {
            var ipAddressBytes = IP.GetAddressBytes();
            if (ipAddressBytes.IsNullOrEmpty())
            {
                return 0;
            }

            //ip.Address = получить 4-х байт значение  byte[0].byte[1].byte[2].byte[3]
            uint ipAddress = (uint) ipAddressBytes[0] << 24;

            if (ipAddressBytes.Count() > 1)
                ipAddress += (uint) ipAddressBytes[1] << 16;

            if (ipAddressBytes.Count() > 2)
                ipAddress += (uint) ipAddressBytes[2] << 8;

            if (ipAddressBytes.Count() > 3)
                ipAddress += ipAddressBytes[3];

            return ipAddress;
        }

        /// <summary>
        /// Получить данные об ip-е по строчному значению ip
        /// </summary>
        /// <param name="ipAddress">Строчное значение ip-а</param>
        /// <param name="inverseBytes">инвертировать порядок байт ip</param>
        public static uint GetIPData(this string ipAddress, bool inverseBytes = false)
        {
            // Unparseable text leaves 0, and inverting 0 keeps 0, so the result cannot tell
            // failure apart from 0.0.0.0.
            uint data = 0;

            IPAddress ip;
            if (IPAddress.TryParse(ipAddress, out ip) && ip != null)
            {
                data = GetIPData(ip);
            }

            if (inverseBytes)
            {
                data = InversedIPData(data);
            }

            return data;
        }

        /// <summary>
        /// Получить строчное значение ip-а по данным ip-а 
        /// </summary>
        /// <param name="data">данные об ip-е</param>
        /// <param name="inverseBytes">инвертировать порядок байт ip</param>
        /// <returns>строка формата 255.255.255.255</returns>
        public static string GetIPString(this uint data, bool inverseBytes = true)
        {
            var ipData = data;

            // Example: 16885952 (0x0101A8C0) is inverted to 3232235777, which parses as
            // 192.168.1.1.
            if (inverseBytes)
                ipData = InversedIPData(ipData);

            var result = string.Empty;

            IPAddress ip;
            if (IPAddress.TryParse(ipData.ToString(), out ip) && ip != null)
                result = ip.ToString();

            return result;
        }
    }
}
