using Grid;

namespace Melnoro.Model.KP.Objects.Properties
{
    /// <summary>
    /// Параметры агента КП для подключения по МЭК 104; каждое имя - код Grid.PropertyType.
    /// Второй адрес - адрес второго комплекта горячего резерва (тот же код, что AgentController.HostMP2Prop).
    /// </summary>
    public static class ParameterIEC104
    {
        public const PropertyType Host = PropertyType.Host;
        public const PropertyType SecondHost = PropertyType.HOST_MP2;
        public const PropertyType TCPIPPort = PropertyType.TCPIPPort;
        /// <summary> Адрес КП (ASDU), тот же код, что ChannelPU.ASDU </summary>
        public const PropertyType AddressIEC = PropertyType.ASDU;
    }
}
