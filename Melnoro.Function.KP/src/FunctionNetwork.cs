using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Melnoro.IKPBasis.Interfaces.Network;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Function.KP
{
    /// <summary>
    /// Сетевые адреса контроллера: адрес с маской в виде «адрес/длина маски», маски, маршруты и шлюзы.
    /// </summary>
    public static class FunctionNetwork
    {
        /// <summary>Адрес шлюза, пока он не задан.</summary>
        public const string DefaultGateway = "0.0.0.0";

        /// <summary>Адреса интерфейсов LAN по умолчанию, по номеру интерфейса (0 - LAN1).</summary>
        public static readonly string[] DefaultIpByLAN = { "192.168.1.1", "192.168.2.1", "192.168.3.1" };

        /// <summary>Адрес по умолчанию интерфейса LAN; для прочих интерфейсов пусто.</summary>
        public static string DefaultIPBy(KP_Interface iface)
        {
            var index = iface.Number() - 1;
            return IsLanInterface(iface) && index >= 0 && index < DefaultIpByLAN.Length ? DefaultIpByLAN[index] : string.Empty;
        }

        /// <summary>Имя интерфейса LAN по его номеру.</summary>
        public static string NameLAN(int number)
        {
            return "LAN" + number;
        }

        public static bool IsLanInterface(this KP_Interface iface)
        {
            return iface.Group() == KP_InterfaceGroup.LAN;
        }

        /// <summary>Адрес горячего резерва в сети интерфейса (0 - LAN1): 10.n.0.10, маска /16.</summary>
        public static string GetHotReserveIp(int number)
        {
            return "10." + number + ".0.10";
        }

        public static bool IsHotReserveIp(string host)
        {
            var ip = GetOnlyIpAddress(host);
            return Enumerable.Range(0, DefaultIpByLAN.Length).Any(n => GetHotReserveIp(n) == ip);
        }

        /// <summary>Адрес не задан: пусто или 0.0.0.0.</summary>
        public static bool IsSkipIp(string host)
        {
            var ip = GetOnlyIpAddress(host);
            return string.IsNullOrWhiteSpace(ip) || ip == DefaultGateway;
        }

        /// <summary>Четыре десятичных числа 0..255 через точку.</summary>
        public static bool IsValidIPAddress(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip)) return false;
            var parts = ip.Trim().Split('.');
            return parts.Length == 4 && parts.All(p => p.Length > 0 && p.Length <= 3 && p.All(char.IsDigit) && int.Parse(p) <= 255);
        }

        /// <summary>Имя узла, а не адрес.</summary>
        public static bool HasHostName(string host)
        {
            var ip = GetOnlyIpAddress(host);
            return !string.IsNullOrWhiteSpace(ip) && !IsValidIPAddress(ip);
        }

        /// <summary>Адрес без маски.</summary>
        public static string GetOnlyIpAddress(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress)) return string.Empty;
            var slash = ipAddress.IndexOf('/');
            return (slash < 0 ? ipAddress : ipAddress.Substring(0, slash)).Trim();
        }

        /// <summary>Маска после «/», иначе <paramref name="defaultMask"/>.</summary>
        public static string GetOnlyMask(string ipAddress, string defaultMask)
        {
            if (string.IsNullOrEmpty(ipAddress)) return defaultMask;
            var slash = ipAddress.IndexOf('/');
            return slash < 0 || slash == ipAddress.Length - 1 ? defaultMask : ipAddress.Substring(slash + 1).Trim();
        }

        /// <summary>Адрес «адрес/длина» по длине маски.</summary>
        public static string CreateFullIpAddress(string ipAddress, byte mask, string defaultMask = "")
        {
            return CreateFullIpAddress(ipAddress, mask.ToString(), defaultMask);
        }

        /// <summary>
        /// Адрес с маской «адрес/длина»: маска задаётся длиной («24», «/24») или полной («255.255.255.0»); без
        /// маски добавляется <paramref name="defaultMask"/> (например «/24»).
        /// </summary>
        public static string CreateFullIpAddress(this string ipAddress, string mask, string defaultMask = "")
        {
            var ip = GetOnlyIpAddress(ipAddress);
            if (string.IsNullOrWhiteSpace(ip)) return string.Empty;
            var shortMask = ToShortNetmask(mask, string.Empty);
            if (string.IsNullOrEmpty(shortMask))
                return ip + (defaultMask ?? string.Empty);
            return ip + "/" + shortMask.TrimStart('/');
        }

        /// <summary>Длина маски («24») из «24», «/24» или «255.255.255.0»; иначе <paramref name="defaultMask"/>.</summary>
        public static string ToShortNetmask(string netmask, string defaultMask)
        {
            if (string.IsNullOrWhiteSpace(netmask)) return defaultMask;
            var m = netmask.Trim().TrimStart('/');
            if (int.TryParse(m, out var bits) && bits >= 0 && bits <= 32) return bits.ToString();
            if (!IsValidIPAddress(m)) return defaultMask;
            uint value = ToUInt(m);
            int count = 0;
            while (count < 32 && (value & (0x80000000u >> count)) != 0) count++;
            // only contiguous masks have a length
            return value == (count == 0 ? 0u : 0xFFFFFFFFu << (32 - count)) ? count.ToString() : defaultMask;
        }

        /// <summary>Полная маска из длины: 24 - «255.255.255.0».</summary>
        public static string ToLongNetmask(int shortMask)
        {
            if (shortMask < 0 || shortMask > 32) return string.Empty;
            uint value = shortMask == 0 ? 0u : 0xFFFFFFFFu << (32 - shortMask);
            return FromUInt(value);
        }

        /// <summary>Длина маски адреса «адрес/длина»; 0, если маски нет.</summary>
        public static byte ShortNetmaskValueFromFullIpAddress(string ipAddress)
        {
            return byte.TryParse(ToShortNetmask(GetOnlyMask(ipAddress, string.Empty), string.Empty), out var bits) ? bits : (byte)0;
        }

        public static string ShortNetmaskFromFullIpAddress(string ipAddress)
        {
            return ToShortNetmask(GetOnlyMask(ipAddress, string.Empty), string.Empty);
        }

        /// <summary>Полная маска адреса «адрес/длина»; без маски <paramref name="defaultMask"/>.</summary>
        public static string LongNetmaskFromFullIpAddress(string ipAddress, string defaultMask)
        {
            var shortMask = ShortNetmaskFromFullIpAddress(ipAddress);
            return string.IsNullOrEmpty(shortMask) ? defaultMask : ToLongNetmask(int.Parse(shortMask));
        }

        public static string ShortMaskToString(int shortMask)
        {
            return "/" + shortMask;
        }

        public static string ShortMaskToFullViewString(int shortMask)
        {
            return "/" + shortMask + " (" + ToLongNetmask(shortMask) + ")";
        }

        /// <summary>Длина маски по классу сети: A - 8, B - 16, C - 24.</summary>
        public static string CalculateShortNetmaskFromIpAddress(string network)
        {
            var ip = GetOnlyIpAddress(network);
            if (!IsValidIPAddress(ip)) return "24";
            int first = int.Parse(ip.Split('.')[0]);
            return first < 128 ? "8" : first < 192 ? "16" : "24";
        }

        /// <summary>Назначение маршрута по умолчанию «0.0.0.1» (так его заносит и разбор старого netstart).</summary>
        public static string GetDefaultRoute()
        {
            return "0.0.0.1";
        }

        /// <summary>
        /// Назначение маршрута вида: шлюз по умолчанию «0.0.0.1», шлюз интерфейса «0.0.0.0». Вид узнаётся по адресу
        /// без маски, так как его проверяют и по полному адресу маршрута, и по RouteSettings.Destination (без маски).
        /// </summary>
        public static string GetRoute(RouteType routeType)
        {
            return routeType == RouteType.Default ? GetDefaultRoute() : DefaultGateway;
        }

        public static bool CanIpFor(RouteType routeType, string destination)
        {
            return routeType == RouteType.Default ? CanIpForDefaultGateway(destination) : CanIpForGatewayByInterface(destination);
        }

        public static bool CanIpForDefaultGateway(string destination)
        {
            return GetOnlyIpAddress(destination) == GetDefaultRoute();
        }

        public static bool CanIpForGatewayByInterface(string destination)
        {
            return GetOnlyIpAddress(destination) == DefaultGateway;
        }

        /// <summary>
        /// Переносит в <paramref name="ips"/> адреса из <paramref name="find"/>, которых в нём ещё нет и которые
        /// <paramref name="skip"/> не отбрасывает, пока адресов меньше <paramref name="maxCountIps"/>; в
        /// <paramref name="find"/> остаются не взятые (вызывающий удаляет их из модели).
        /// </summary>
        public static void FilterHost(List<IIPConfig> ips, List<IIPConfig> find, int maxCountIps, Func<string, bool> skip)
        {
            foreach (var host in find.ToArray())
            {
                if (ips.Count >= maxCountIps) return;
                if (ips.Contains(host) || skip(host.IpAddressOnly)) continue;
                ips.Add(host);
                find.Remove(host);
            }
        }

        /// <summary>Адрес, полученный узлом с этим именем по DHCP; пусто, если имя не разрешается.</summary>
        public static string GetIPAddressFromDHCPName(string dhcpName)
        {
            if (string.IsNullOrWhiteSpace(dhcpName)) return string.Empty;
            try
            {
                var address = Dns.GetHostAddresses(dhcpName.Trim()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return address?.ToString() ?? string.Empty;
            }
            catch (SocketException)
            {
                return string.Empty;
            }
        }

        /// <summary>Адреса по возрастанию их числового значения; не адреса - в конце.</summary>
        public static IEnumerable<string> OrderedIp(IEnumerable<string> ips)
        {
            return ips.OrderBy(ip => IsValidIPAddress(GetOnlyIpAddress(ip)) ? ToUInt(GetOnlyIpAddress(ip)) : uint.MaxValue);
        }

        private static uint ToUInt(string ip)
        {
            var p = ip.Split('.').Select(uint.Parse).ToArray();
            return (p[0] << 24) | (p[1] << 16) | (p[2] << 8) | p[3];
        }

        private static string FromUInt(uint v)
        {
            return (v >> 24) + "." + ((v >> 16) & 0xff) + "." + ((v >> 8) & 0xff) + "." + (v & 0xff);
        }
    }
}
