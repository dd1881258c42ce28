using Grid;

namespace Melnoro.Model.KP.Interfaces
{
    /// <summary>
    /// Коды свойств объектов интерфейсов КП под именами контроллера; каждое имя - код Grid.PropertyType.
    /// </summary>
    public static class IPrId
    {
        public const PropertyType IP_ADDRESS = PropertyType.IPAddress;
        public const PropertyType RSBAUD_ID = PropertyType.BaudRate;
        public const PropertyType RPARITY_ID = PropertyType.Parity;
        public const PropertyType DATABITS_ID = PropertyType.DataBits;
        public const PropertyType BITS_ID = PropertyType.StopBits;
        public const PropertyType InRoute_ID = PropertyType.ListMeteringDevicesInRoute;
        public const PropertyType PORTTYPE_ID = PropertyType.PROP_CompPortType;
        public const PropertyType TYPE_RACK = PropertyType.TypeRack;
    }
}
