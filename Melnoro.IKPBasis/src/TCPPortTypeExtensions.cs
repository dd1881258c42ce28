using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Расширение для элементов перечисляемого типа
    /// "<see cref="TCPPortType"/>",
    /// </summary>
    public static class TCPPortTypeExtensions
    {
        #region Константы  минимально/максимально возможных портов TCP/IP
        /// <summary>
        /// Минимальный номер TCP/IP порта
        /// </summary>
        public const int MinTCPPort = 1;
        /// <summary>
        /// Максимальный номер TCP/IP порта
        /// </summary>
        public const int MaxTCPPort = 65535;
        #endregion

        //Костанты не локализуются как англ. назв. портов
        private const string TcpIpPorts4Template = "{{{0}, {1}, {2}, {3}}}";
        private const string TcpIpPorts3Template = "{{{0}, {1}, {2}}}";
        private const string TcpIpPorts2Template = "{{{0}, {1}}}";
        private const string TcpIpPortTemplate = "{{{0}}}";

        /// <summary>
        /// Расширение метода для перечисляемого типа <see cref="TCPPortType"/> 
        /// Проверяет корректность номера порта
        /// </summary>
        /// <param name="portType">Номер порта</param>
        /// <returns>true - если <paramref name="portType"/> входит в допустимый диапазон
        /// false - если <paramref name="portType"/> не входит в минимально/максимально возможный диапазон 
        /// </returns>
        public static bool IsValid(this TCPPortType portType)
        {
            // Goes through the enum's underlying int, so the enum value must itself be a port
            // number.
            return IsValidTCPPort((Int32)portType);
        }

        /// <summary>
        /// Возвращает корректный порт <para/>
        /// Если входной <paramref name="tcpPort"/> - корректен, то возвращает его, иначе возвращает <paramref name="defTcpPort" />
        /// </summary>
        /// <param name="tcpPort">Проверяемый TCP/IP порт</param>
        /// <param name="defTcpPort">Корректное значение для случая, если <paramref name="tcpPort"/> не корректен</param>
        /// <returns></returns>
        public static int GetValidTCPPort(this int tcpPort, int defTcpPort)
        {
            return (IsValidTCPPort(tcpPort) ? tcpPort : defTcpPort);
        }

        /// <summary>
        /// Проверяет корректность номера порта
        /// </summary>
        /// <param name="tcpPort">TCP/IP порт</param>
        /// <returns>true - если <paramref name="tcpPort"/> входит в допустимый диапазон
        /// false - если <paramref name="tcpPort"/> не входит в минимально/максимально возможный диапазон 
        /// </returns>
        public static bool IsValidTCPPort(this int tcpPort)
        {
            // Inclusive range 1..65535; 0 and negatives are invalid.
            return !(tcpPort < MinTCPPort || tcpPort > MaxTCPPort);
        }

        /// <summary>
        /// Возвращает полностью корректный диапазон для заданного стартового порта и количества дополнительных портов
        /// </summary>
        /// <param name="startTcpPort">Начало диапазона</param>
        /// <param name="countTcpPorts">Количество добавочных портов</param>
        /// <returns></returns>
        public static int[] GetValidTCPPortRangeFor(int startTcpPort, int countTcpPorts)
        {
            // Starts as an empty array so invalid input returns empty rather than null.
            int[] result = new List<int>().ToArray();
            // The second test cannot be true once the first passes; the first alone sets the
            // bounds.
            if (!IsValidTCPPort(startTcpPort) || (startTcpPort > MaxTCPPort))
            {
                return result;
            }
            var ports = new List<int>();
            // countTcpPorts is how many ports to return, starting with startTcpPort itself, and
            // the run stops at 65535. Example: start 65534, count 4 gives {65534, 65535}. A count
            // of zero or less gives an empty array.
            for (int i = startTcpPort; i < startTcpPort + countTcpPorts && i <= MaxTCPPort; i++)
            {
                ports.Add(i);
            }
            result = ports.ToArray();
            return result;
        }

        /// <summary>
        /// Возвращает корректный конечный порт
        /// </summary>
        /// <param name="startTcpPort">Начальный порт TCP/IP</param>
        /// <param name="additionalPortsCount">Количество добавочных портов</param>
        /// <param name="notExistPortsCount">Количество не валидных портов</param>
        /// <returns>Корректный конечный порт TCP/IP для указанного начального порта</returns>
        public static int GetValidEndTCPPortFor(int startTcpPort, int additionalPortsCount, out int notExistPortsCount)
        {
            notExistPortsCount = 0;
            if (!IsValidTCPPort(startTcpPort))
            {
                // An invalid start returns 1 with no shortfall, so callers cannot tell it from a
                // real start of 1.
                return MinTCPPort;
            }
            if (additionalPortsCount <= 0)
            {
                // A count of zero or less means the range is only the start port.
                return startTcpPort;
            }
            // Here additionalPortsCount is added on top of the start, unlike the range method,
            // where the count includes the start. A very large count can overflow int and slip
            // past the check below.
            int endTcpPort = startTcpPort + additionalPortsCount;
            if (endTcpPort > MaxTCPPort)
            {
                // Example: start 65530 plus 10 gives 65540, so the end is 65535 with 5 ports
                // missing.
                notExistPortsCount = endTcpPort - MaxTCPPort;
                return MaxTCPPort;
            }
            return endTcpPort;
        }

        /// <summary>
        /// Возвращает название диапазона портов для визуального вывода в случае, когда начальный и конечный порт могут не входить в множество корректных значений
        /// </summary>
        /// <param name="tcpPort">Номер стартового порта в диапазоне</param>
        /// <param name="countTcpPorts">Количество добавочных портов</param>
        /// <returns>Строку диапазона</returns>
        public static string GetTCPIpPortRangeTitle(this int tcpPort, int countTcpPorts)
        {
            // The title shows at most four ports; with five or more valid ports the result is an
            // empty string.
            int[] portRange = GetValidTCPPortRangeFor(tcpPort, countTcpPorts);
            switch (portRange.Count())
            {
                case 4:
                    return String.Format(TcpIpPorts4Template, portRange[0], portRange[1], portRange[2], portRange[3]);
                case 3:
                    return String.Format(TcpIpPorts3Template, portRange[0], portRange[1], portRange[2]);
                case 2:
                    return String.Format(TcpIpPorts2Template, portRange[0], portRange[1]);
                case 1:
                    return String.Format(TcpIpPortTemplate, portRange[0]);
            }
            // Reached for an invalid start, an empty range, or more than four ports.
            return String.Empty;
        }
    }
}
