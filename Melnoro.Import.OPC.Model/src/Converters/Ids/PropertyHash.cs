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
        public const PropertyType Tip = PropertyType.TypeBMRZ;
        public const PropertyType NoImp = (PropertyType)9032;
        public const PropertyType Used = PropertyType.UseAccounting;
        public const PropertyType PinNumUchet = PropertyType.NumberInputAccounting;
        public const PropertyType Place = (PropertyType)9035;
        public const PropertyType PickupNum = PropertyType.PASSWORD;
        public const PropertyType Iminld = PropertyType.KI_Numerator;
        public const PropertyType Uminld = PropertyType.KI_Denominator;
        public const PropertyType I = PropertyType.KU_Numerator;
        public const PropertyType U = PropertyType.KU_Denominator;
    }
}
