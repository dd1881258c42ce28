/*
 * Turns meter and telesignal objects from the object model into CEE XML elements for a controller
 * configuration. Convert follows a device agent to its meter through template links and to its
 * channel through links, and accepts only channels in four interface groups. UpdateCEE then edits
 * the given template element in place: name and number, serial settings derived from the channel,
 * timeout, RS485 entries, id and type. ConvertTSTII instead builds a new CEE for an enabled
 * telesignal that reaches this center. Property edits go through helpers that look up a Property
 * child by DicID, so existing entries are updated rather than duplicated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Grid;
using Melnoro.ImportExport;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.KP;


namespace Melnoro.Import.OPC.Model.Converters.Accounting
{
    /// <summary>
    /// Данные о конфигурации 3-х фазных счетчиков в *.csv файлах готовится выгружать в таким образом, чтобы он им воспользовался
    /// Формат выгрузки для любого магистрального контроллера СПОДЭС
    /// </summary>
    class AccoutingTemplateConverter
        : ConverterXMLBase
    {
        private const string _ceeName = @"Счетчик_";


        /// <summary>
        /// Имя узла XML Property (устройств)
        /// </summary>
        private const string _nodeNameProperty = "Property";

        /// <summary>
        /// Имя XML-атрибута Name (объекта)
        /// </summary>
        private const string _attributeName = "Name";

        /// <summary>
        /// Описание XML-атрибута Description (объекта)
        /// </summary>
        private const string _attributeDescription = "Description";

        /// <summary>
        /// Номер XML-атрибута Number (объекта)
        /// </summary>
        private const string _attributeNumber = "Number";

        /// <summary>
        /// Словарный id XML-атрибута DicId (свойства)
        /// </summary>
        private const string _attributeDicID = "DicID";

        private const string _attributeValue = "Value";

        /// <summary>
        /// The same dictionary that is passed to the base class. GetChannel uses it to recognise
        /// channel objects by their definition type.
        /// </summary>
        public IDictionary Dictionary;

        /// <summary>
        /// Zero-pads the number to at least three digits: 7 gives the suffix 007, while 1234 stays
        /// 1234.
        /// </summary>
        const string _templateCEEName = "Счетчик_{0:d3}";
        /// <summary>
        /// Base for telesignal CEE ids; ConvertTSTII adds the telesignal number to it.
        /// </summary>
        const short uspdTSTIIStartCEEID = 300;

        /// <summary>
        /// Индекс нашего центра (из файла конфигурации СОПР)
        /// </summary>
        private int _centerIndex;

        private XElement _exist_group_cee;

        public AccoutingTemplateConverter(IDictionary dictionary, int centerIndex, XElement xGroupCEE)
            : base(dictionary)
        {
            Dictionary = dictionary;
            _centerIndex = centerIndex;
            _exist_group_cee = xGroupCEE;
        }

        /// <summary>
        /// Получить МТУ из связей агента
        /// </summary>
        public static SmallObject GetMeterDevice(SmallObject agentDevice)
        {
            // Returns the first template-link target that ConverterUtils recognises as an
            // accounting device, or null when there is none.
            foreach (SmallLink item in agentDevice.TemplateLinks)
                if (ConverterUtils.IsAccountingDevice(item.To))
                {
                    return item.To;
                }

            return null;
        }

        private SmallObject GetChannel(SmallObject srcDeviceAgent)
        {
            // A null Links list, or no link whose definition the dictionary reports as a channel,
            // yields null. Links with unknown definition ids are skipped.
            if (srcDeviceAgent.Links != null)
                foreach (SmallObject item in srcDeviceAgent.Links.Select(l => l.To))
                {
                    IObjectDefinition definition = Dictionary.GetObjectByID(item.DefinitionId);
                    if (definition != null && definition.Type == ObjectType.Channel)
                    {
                        return item;
                    }
                }
            return null;
        }

        private KP_Interface GetChannelType(SmallObject channel)
        {
            // A channel without an InterfaceType property is read as KP_Interface.Undefined.
            return channel.Get(PropertyType.InterfaceType, KP_Interface.Undefined);
        }

        private bool IsValidKPChannelForMeter(KP_Interface channelType)
        {
            // Tests the same four groups that GetChannelGroup maps, so a channel accepted here
            // maps to a specific group there.
            return KP_Interface.USMTUIRPComIB.IsInGroup(channelType)
                || KP_Interface.GroupIEC870RS.IsInGroup(channelType)
                || KP_Interface.USMTUIRPEthernetIB.IsInGroup(channelType)
                || KP_Interface.IEC870ClientEthernet.IsInGroup(channelType);
        }

        private KP_InterfaceGroup GetChannelGroup(SmallObject channel)
        {
            KP_Interface channelType = GetChannelType(channel);
            // Tested in the same order as IsValidKPChannelForMeter. If an interface falls in
            // several groups, the first match wins.
            if (KP_Interface.USMTUIRPComIB.IsInGroup(channelType)) return KP_InterfaceGroup.SPODESUSMTU;
            if (KP_Interface.GroupIEC870RS.IsInGroup(channelType)) return KP_InterfaceGroup.IEC870;
            if (KP_Interface.USMTUIRPEthernetIB.IsInGroup(channelType)) return KP_InterfaceGroup.USMTUEthernet;
            if (KP_Interface.IEC870ClientEthernet.IsInGroup(channelType)) return KP_InterfaceGroup.IEC870LAN;

            return KP_InterfaceGroup.Undefined;
        }

        public XElement ConvertTSTII(SmallObject tstii)
        {
            if (tstii == null) return null;
            SmallProperty boolProperty = tstii[PropertyType.TSTIIEnabled];
            SmallProperty numberProperty = tstii[PropertyType.TSTIINumber];
            // Bit _centerIndex of the TSTIIToModule mask says whether this telesignal goes to our
            // center; for example mask 5 (binary 101) reaches centers 0 and 2 but not 1. A missing
            // TSTIIToModule property means the telesignal does not go to our center.
            SmallProperty toModuleProperty = tstii[PropertyType.TSTIIToModule];
            bool availabilityCenterProperty = toModuleProperty != null
                && (toModuleProperty.GetValue<int>() >> _centerIndex & 1) != 0;

            // A missing telesignal, a disabled one, one without a number, or one whose mask
            // excludes this center yields null, and the caller adds nothing.
            if (boolProperty == null
                || !boolProperty.GetValue<bool>()
                || numberProperty == null
                || !availabilityCenterProperty
                )
            {
                return null;
            }

            // Telesignal number 5 gives CEE id 305. The same id is used as the object id and as
            // the CEEId property, and the sum is cast to short.
            short cee_id = (short)(uspdTSTIIStartCEEID + numberProperty.GetValue<int>(1));
            XElement xItemObject = CreateObject((int)ObjectType.CEE, cee_id);
            AddProperty(xItemObject, OPCBase.PropertyType.CEEType, TypeCEE.USPDTSTII);
            AddProperty(xItemObject, OPCBase.PropertyType.CEEId, cee_id);

            // Name and Description go to the two RS485 settings entries. Of the eight per-center
            // value properties, only the one for the current _centerIndex (0 to 7) is copied, and
            // only when its integer value is positive.
            foreach (var item in tstii.Properties)
            {
                switch (item.Type)
                {
                    case PropertyType.Name:
                        AddProperty(xItemObject, OPCBase.PropertyType.CEERS485Set2, item);
                        break;
                    case PropertyType.Description:
                        AddProperty(xItemObject, OPCBase.PropertyType.CEERS485Set1, item);
                        break;
                    case PropertyType.TSTIIModuleType:
                        AddProperty(xItemObject, OPCBase.PropertyType.CEE_TSTIISource, item);
                        break;
                    case PropertyType.TSTIIMeasurementAddress:
                        AddProperty(xItemObject, OPCBase.PropertyType.CEE_TSTIIMeasurementAddress, item);
                        break;
                    case PropertyType.TSTIIValueKT:
                        // Example: with _centerIndex 0, a TSTIIValueKT of 12 is copied as
                        // CEE_TSTII_Value, while a value of 0, or a value meant for another
                        // center, is skipped. A _centerIndex outside 0 to 7 copies no value.
                        bool converted = Int32.TryParse(item.IntValue.ToString(), out int retValue);
                        if (_centerIndex == 0 && converted && retValue > 0)
                            AddProperty(xItemObject, OPCBase.PropertyType.CEE_TSTII_Value, item);
                        break;
                    case PropertyType.TSTIIValueUT:
                        converted = Int32.TryParse(item.IntValue.ToString(), out retValue);
                        if (_centerIndex == 1 && converted && retValue > 0)
                            AddProperty(xItemObject, OPCBase.PropertyType.CEE_TSTII_Value, item);
                        break;
                    case PropertyType.TSTIIValue_sPKI:
                        converted = Int32.TryParse(item.IntValue.ToString(), out retValue);
                        if (_centerIndex == 2 && converted && retValue > 0)
                            AddProperty(xItemObject, OPCBase.PropertyType.CEE_TSTII_Value, item);
                        break;
                    case PropertyType.TSTIIValue_sbUNV:
                        converted = Int32.TryParse(item.IntValue.ToString(), out retValue);
                        if (_centerIndex == 3 && converted && retValue > 0)
                            AddProperty(xItemObject, OPCBase.PropertyType.CEE_TSTII_Value, item);
                        break;
                    case PropertyType.TSTIIValueST:
                        converted = Int32.TryParse(item.IntValue.ToString(), out retValue);
                        if (_centerIndex == 4 && converted && retValue > 0)
                            AddProperty(xItemObject, OPCBase.PropertyType.CEE_TSTII_Value, item);
                        break;
                    case PropertyType.TSTIIValueSNSK:
                        converted = Int32.TryParse(item.IntValue.ToString(), out retValue);
                        if (_centerIndex == 5 && converted && retValue > 0)
                            AddProperty(xItemObject, OPCBase.PropertyType.CEE_TSTII_Value, item);
                        break;
                    case PropertyType.TSTIIValueTU:
                        converted = Int32.TryParse(item.IntValue.ToString(), out retValue);
                        if (_centerIndex == 6 && converted && retValue > 0)
                            AddProperty(xItemObject, OPCBase.PropertyType.CEE_TSTII_Value, item);
                        break;
                    case PropertyType.TSTIIValueIPU:
                        converted = Int32.TryParse(item.IntValue.ToString(), out retValue);
                        if (_centerIndex == 7 && converted && retValue > 0)
                            AddProperty(xItemObject, OPCBase.PropertyType.CEE_TSTII_Value, item);
                        break;
                }
            }
            return xItemObject;
        }

        public IList<XElement> Convert(SmallObject controller, SmallObject srcAgentDevice, XElement xElement, ref int number)
        {
            // Any of the three checks failing makes the result null rather than an empty list, so
            // callers must test for null.
            SmallObject accountingDevice = GetMeterDevice(srcAgentDevice);
            if (accountingDevice == null)
                return null;

            SmallObject channel = GetChannel(srcAgentDevice);
            if (channel == null)
                return null;

            var interfaceType = GetChannelType(channel);
            if (!IsValidKPChannelForMeter(interfaceType))
            {
                return null;
            }

            // UpdateCEE returns the template element itself, edited in place, so the list holds
            // that same element.
            List<XElement> retList = new List<XElement>();
            XElement element;

            element = UpdateCEE(accountingDevice, channel, xElement, ref number);
            if (element != null) retList.Add(element);

            return retList;
        }

        public static XElement GetChildObjectByAttribute(XElement xElement, XName nameObject, XName attribute, object value)
        {
            // Scans only direct children in document order and returns the first element with the
            // given name whose attribute text equals value.ToString(). The scan stops at the first
            // child node that is not an element.
            var firstNode = xElement.FirstNode;

            while (firstNode != null && firstNode is XElement)
            {
                XElement xChild = (XElement)firstNode;

                if (xChild.Name == nameObject)
                {
                    XAttribute attributeName = xChild.Attribute(attribute);

                    if (attributeName != null && attributeName.Value == value.ToString())
                    {
                        return xChild;
                    }
                }

                firstNode = firstNode.NextNode;
            }

            return null;
        }


        protected XElement UpdateCEE(SmallObject srcDevice, SmallObject channel, XElement xElement, ref int number)
        {
            // A positive Number on the device replaces the running counter passed by ref, and the
            // caller continues from it. For example, a counter of 4 and a device Number of 20 name
            // the CEE with suffix 020, and the caller's next increment gives 21.
            int cee_number2 = srcDevice.Get<int>(PropertyType.Number, 0);
            if (cee_number2 > 0)
            {
                // номер счетчика задан в поле Number в свойстве устройства
                number = cee_number2;
            }

            string description = srcDevice.Get(PropertyType.Description, string.Empty);
            string name = srcDevice.Get(PropertyType.Name, string.Empty);
            xElement.SetAttributeValue(_attributeName, string.Format(_templateCEEName, number));

            // A blank description leaves any Description already in the template unchanged.
            if (!string.IsNullOrWhiteSpace(description))
                xElement.SetAttributeValue(_attributeDescription, description);

            xElement.SetAttributeValue(_attributeNumber, number);

            SetValueToOPCBaseProperty(xElement, name, OPCBase.PropertyType.CEEAlternativeName);


            KP_InterfaceGroup interf = GetChannelGroup(channel);
            // For IEC 870 serial channels the serial entries are only made to exist, and existing
            // values are kept. Other groups get values computed from the channel.
            if (interf == KP_InterfaceGroup.IEC870)
            {
                AddProperty(xElement, OPCBase.PropertyType.CEEInterface);
                AddProperty(xElement, OPCBase.PropertyType.CEENumberChannel);
                AddProperty(xElement, OPCBase.PropertyType.CEEBaudRate);
                AddProperty(xElement, OPCBase.PropertyType.CEECharBits);
                AddProperty(xElement, OPCBase.PropertyType.CEECharStopBit);
                AddProperty(xElement, OPCBase.PropertyType.CEECharParity);
            }
            else
            {
                SetValueToOPCBaseProperty(xElement, ConvertInterface(interf), OPCBase.PropertyType.CEEInterface);
                SetValueToOPCBaseProperty(xElement, ConvertNumberChannel(channel), OPCBase.PropertyType.CEENumberChannel);
                SetValueToOPCBaseProperty(xElement, ConvertBaudRate(channel), OPCBase.PropertyType.CEEBaudRate);
                // Stored as 8 minus the channel's LengtSymb: the default of 8 gives 0, and 7 gives
                // 1.
                int bits = 8 - channel.Get(PropertyType.LengtSymb, 8);
                SetValueToOPCBaseProperty(xElement, bits, OPCBase.PropertyType.CEECharBits);
                // One stop bit, the default, is stored as 0, and two as 1.
                var stopBit = channel.Get(PropertyType.StopBits, 1) - 1;
                SetValueToOPCBaseProperty(xElement, stopBit, OPCBase.PropertyType.CEECharStopBit);
                SetValueToOPCBaseProperty(xElement, ConvertParity(channel), OPCBase.PropertyType.CEECharParity);
            }

            // A channel without OBmenov gets a timeout of 100.
            Int32 timeout = channel.Get(PropertyType.OBmenov, 100);
            SetValueToOPCBaseProperty(xElement, timeout, OPCBase.PropertyType.CEETimeout);

            // Any IP port and address entries in the template are removed. RemoveProperty ignores
            // entries that are absent.
            RemoveProperty(xElement, OPCBase.PropertyType.CEEIPNumberPort);
            RemoveProperty(xElement, OPCBase.PropertyType.CEEIPAddress);

            // Makes sure both RS485 settings entries exist without touching values already there.
            AddProperty(xElement, OPCBase.PropertyType.CEERS485Set1);
            AddProperty(xElement, OPCBase.PropertyType.CEERS485Set2);

            Int32 cee_id = srcDevice.Get(PropertyType.CEEId, 1);

            // Stores the device's own Number, which is 0 when unset, not the running counter used
            // for the name and the Number attribute.
            SetValueToOPCBaseProperty(xElement, cee_number2, OPCBase.PropertyType.Number);

            SetValueToOPCBaseProperty(xElement, cee_id, OPCBase.PropertyType.CEEId);
            SetValueToOPCBaseProperty(xElement, (Int32)ConvertTypeMeter(srcDevice), OPCBase.PropertyType.CEEType);
            return xElement;
        }

        private TypeCEE ConvertTypeMeter(SmallObject srcDevice)
        {
            // A device without TemplateCsv passes an empty string to TypeCeeByTemplateCsv.
            return srcDevice.Get(PropertyType.TemplateCsv, string.Empty).TypeCeeByTemplateCsv();
        }
        private Int32 ConvertParity(SmallObject channel)
        {
            // E maps to 1, O to 2, and N (the default) or any other text to 0.
            string parity = channel.Get(PropertyType.Parity, "N");

            if (parity == "E")
            {
                return 1;
            }
            if (parity == "O")
            {
                return 2;
            }
            return 0;
        }

        private int ConvertNumberChannel(SmallObject channel)
        {
            KP_Interface interfType = GetChannelType(channel);
            KP_InterfaceGroup interf = GetChannelGroup(channel);
            // Returns the interface value minus the group value. For example, an interface valued
            // 12 in a group valued 10 gives channel 2.
            return (Int32)(interfType - (Int32)interf);
        }

        private int ConvertInterface(KP_InterfaceGroup interf)
        {
            // USMTUEthernet and Undefined are not listed, so like IEC870 they map to 0.
            switch (interf)
            {
                case KP_InterfaceGroup.IEC870LAN:
                    return 2;
                case KP_InterfaceGroup.IEC870:
                    return 0;
                case KP_InterfaceGroup.SPODESUSMTU:
                    return 1;
            }
            return 0;
        }

        private int ConvertBaudRate(SmallObject channel)
        {
            // Defaults to 9600 when the channel has no BaudRate.
            return channel.Get(PropertyType.BaudRate, 9600);
        }

        private void RemoveProperty(XElement xParent, OPCBase.PropertyType dicId)
        {
            // Only the first Property child with that DicID is removed.
            XElement xChild = GetChildObjectByAttribute(xParent, _nodeNameProperty, _attributeDicID, (int)dicId);
            if (xChild == null)
            {
                return;
            }

            xChild.Remove();
        }

        private void AddProperty(XElement xParent, OPCBase.PropertyType dicId)
        {
            XElement xChild = GetChildObjectByAttribute(xParent, _nodeNameProperty, _attributeDicID, (int)dicId);
            // An existing entry is left as it is, so repeated calls never add a duplicate
            // property.
            if (xChild != null)
            {
                return;
            }

            base.AddProperty(xParent, dicId, (SmallProperty)null);
        }

        private void SetValueToOPCBaseProperty(XElement xParent, object value, OPCBase.PropertyType dicId)
        {
            XElement xChild = GetChildObjectByAttribute(xParent, _nodeNameProperty, _attributeDicID, (int)dicId);
            if (xChild != null)
            {
                // An existing entry gets its Value attribute overwritten. Otherwise a new entry
                // with this value is added through the base class.
                xChild.SetAttributeValue(_attributeValue, value);
                return;
            }

            AddProperty(xParent, dicId, value);
        }
    }
}
