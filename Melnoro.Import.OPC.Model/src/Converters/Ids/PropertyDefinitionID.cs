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
        public const PropertyType Address = PropertyType.IntAddrInOut; // "ex|main" of a measurement, as Melnoro.Dictionary DeviceInfoXmlReader stores it and LibXmlConverter matches it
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
        public const PropertyType Enabled = PropertyType.UseTelemechanics;
        public const PropertyType Item = (PropertyType)9007;
        public const PropertyType ItemName = (PropertyType)9008;
        public const PropertyType WinCCItem = PropertyType.IuOpcPrintName; // as LibXmlConverter names its device
        public const PropertyType WinCCNode = (PropertyType)9010;
        public const PropertyType OutputBranch = PropertyType.ChannelIU_ComId;
        public const PropertyType InterfaceSpeed = PropertyType.ChannelIU_Baudrate;
        public const PropertyType InterfaceParity = PropertyType.ChannelIU_Parity;
        public const PropertyType InterfaceDataBits = PropertyType.ChannelIU_DataBits;
        public const PropertyType InterfaceStopBits = PropertyType.ChannelIU_StopBits;
        public const PropertyType InterfaceProtocol = PropertyType.TypeProtocol;
        public const PropertyType ProtocolVariant = (PropertyType)9017;
        public const PropertyType InterfaceIecAddress = (PropertyType)9018;
        public const PropertyType Unit = (PropertyType)9019;
        public const PropertyType EC0 = PropertyType.AddressObjInf1; // EC0...EC7: AddressObjInf1...AddressObjInf8 (InputOutput.AddressByNumber)
    }
}
