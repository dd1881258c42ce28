using Grid;

namespace Melnoro.Model.KP.Objects.Properties
{
    /// <summary>
    /// Параметры агента КП для подключения по МЭК 101 (последовательный порт); каждое имя - код Grid.PropertyType.
    /// </summary>
    public static class ParameterIEC101
    {
        public const PropertyType AdvancedMode = PropertyType.AdvancedMode;
        public const PropertyType SerialPortNumber = PropertyType.SerialPortNumber;
        public const PropertyType BaudRate = PropertyType.BaudRate;
        public const PropertyType Parity = PropertyType.Parity;
    }
}
