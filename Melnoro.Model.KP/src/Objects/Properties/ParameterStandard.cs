using Grid;

namespace Melnoro.Model.KP.Objects.Properties
{
    /// <summary>
    /// Общие параметры агента КП (адрес подключения, MAC-адрес, адрес МЭК); каждое имя - код Grid.PropertyType.
    /// </summary>
    public static class ParameterStandard
    {
        public const PropertyType Host = PropertyType.Host;
        public const PropertyType MAC_Address = PropertyType.MACAddress;
        public const PropertyType AddressIEC = ParameterIEC104.AddressIEC;
    }
}
