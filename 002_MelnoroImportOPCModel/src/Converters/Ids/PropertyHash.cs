using Grid;

namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Свойства приборов учета (Grid.PropertyType), которые читает конвертер учета.
    /// </summary>
    internal static class PropertyHash
    {
        public const PropertyType Addr = PropertyType.Addr;
        public const PropertyType Capabilities = PropertyType.Capabilities;
        public const PropertyType Typestation = PropertyType.TypeStation;
        public const PropertyType SerialNum = PropertyType.SerialNumber;

        public const PropertyType Nonprod = (PropertyType)9030;
        public const PropertyType Tip = (PropertyType)9031;
        public const PropertyType NoImp = (PropertyType)9032;
        public const PropertyType Used = (PropertyType)9033;
        public const PropertyType PinNumUchet = (PropertyType)9034;
        public const PropertyType Place = (PropertyType)9035;
        public const PropertyType PickupNum = (PropertyType)9036;
        public const PropertyType Iminld = (PropertyType)9037;
        public const PropertyType Uminld = (PropertyType)9038;
        public const PropertyType I = (PropertyType)9039;
        public const PropertyType U = (PropertyType)9040;
    }
}
