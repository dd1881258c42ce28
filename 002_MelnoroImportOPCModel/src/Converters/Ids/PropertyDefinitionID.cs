using Grid;

namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Свойства объектов конфигурации (Grid.PropertyType), которые читают конвертеры устройств.
    /// Где в словаре есть свойство, значение берется оттуда; остальные идентификаторы словарь не поставляет.
    /// EC0...EC7 идут подряд: индекс центра прибавляется к EC0.
    /// </summary>
    internal static class PropertyDefinitionID
    {
        public const PropertyType Address = PropertyType.Address;
        public const PropertyType CurrentRange = PropertyType.CurrentRange;
        public const PropertyType CurrentRange2 = PropertyType.CurrentRange2;
        public const PropertyType DataType = PropertyType.DataType;
        public const PropertyType DecimalPoint = PropertyType.DecimalPoint;
        public const PropertyType FileName = PropertyType.FileName;
        public const PropertyType HourShift = PropertyType.HourShift;
        public const PropertyType VoltageRange = PropertyType.VoltageRange;
        public const PropertyType VoltageRange2 = PropertyType.VoltageRange2;
        public const PropertyType UserID = PropertyType.IuOpcUserId;
        public const PropertyType ExchangeStation = PropertyType.TypeStation;

        public const PropertyType ActivePower = (PropertyType)9001;
        public const PropertyType ReactivePower = (PropertyType)9002;
        public const PropertyType ApparentPower = (PropertyType)9003;
        public const PropertyType CosPhi = (PropertyType)9004;
        public const PropertyType StepValue = (PropertyType)9005;
        public const PropertyType Enabled = (PropertyType)9006;
        public const PropertyType Item = (PropertyType)9007;
        public const PropertyType ItemName = (PropertyType)9008;
        public const PropertyType WinCCItem = (PropertyType)9009;
        public const PropertyType WinCCNode = (PropertyType)9010;
        public const PropertyType OutputBranch = (PropertyType)9011;
        public const PropertyType InterfaceSpeed = (PropertyType)9012;
        public const PropertyType InterfaceParity = (PropertyType)9013;
        public const PropertyType InterfaceDataBits = (PropertyType)9014;
        public const PropertyType InterfaceStopBits = (PropertyType)9015;
        public const PropertyType InterfaceProtocol = (PropertyType)9016;
        public const PropertyType ProtocolVariant = (PropertyType)9017;
        public const PropertyType InterfaceIecAddress = (PropertyType)9018;
        public const PropertyType Unit = (PropertyType)9019;
        public const PropertyType EC0 = (PropertyType)9020; // EC0...EC7: 9020...9027
    }
}
