/*
 * Converts IU devices from a source project model (SmallObject graphs resolved through an
 * IDictionary of definitions) into XML Object and Property elements for an OPC configuration.
 * Convert is the entry point. It checks that an agent is an IU device, resolves its linked device
 * and channel, and skips reserve duplicates. It then calls UpdateIU, which numbers and names the
 * element, merges the device's measures into its groups, lowers the device's base IEC addresses
 * and copies device-level properties. For serial and IEC 101/104 channels it emits one channel
 * element per distinct interface-settings key, kept in a static cache that each constructor
 * clears. Busy IU numbers, the reserve flags, MinIECAddress and NumberChannel live in instance
 * fields, so calls on one converter must run one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Thread.Utils;
using OPCBase;
using Grid;
using Melnoro.Channel.OPC;
using Melnoro.ImportExport;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Common.Maths;
using PropertyType = Grid.PropertyType;
using IDictionary = Grid.IDictionary;
using IObjectDefinition = Grid.IObjectDefinition;
using ObjectType = Grid.ObjectType;

namespace Melnoro.Import.OPC.Model.Converters.IU
{
	/// <summary>
	/// Builds on ConverterXMLBase, whose CreateObject, AddObject and AddProperty produce the XML
	/// elements. The static helpers here search only the direct children of an element, comparing
	/// attribute text with value.ToString().
	/// </summary>
	internal class TemplateConverter : ConverterXMLBase
	{
		/// <summary>
		/// Название атрибута с идентификатором объекта из MelnoroDictionary.xml (группа ИУ)
		/// </summary>
		private const string _groupIUAttributeName_DicUserId = "DicUserID";
		/// <summary>
		/// Название атрибута с идентификатором свойства из MelnoroDictionary.xml (группа ИУ)
		/// </summary>
		private const string _groupIUAttributeName_DicId = "DicID";
		/// <summary>
		/// Название атрибута со значением свойства (группа ИУ)
		/// </summary>
		private const string _groupIUAttributeName_Value = "Value";
		/// <summary>
		/// Значение атрибута с идентификатором объекта из MelnoroDictionary.xml (группа ИУ)
		/// </summary>
		private const string _groupIUAttributeValue_DicUserId = "157";
		/// <summary>
		/// Значение атрибута с идентификатором свойства из MelnoroDictionary.xml (группа ИУ)
		/// </summary>
		private const string _groupIUAttributeValue_DicPortId = "7501";
		/// <summary>
		/// Значение атрибута со значением Ethernet-порта (группы ИУ)
		/// </summary>
		private const string _groupIUAttributeValue_ValueEthernetPort = "1";

        /// <summary>
        /// The "{0:d3}" format pads to three digits, so 7 becomes "ИУ_007".
        /// </summary>
        private const string _iuName = "ИУ_";
        private const string _templateIUName = "ИУ_{0:d3}";

		/// <summary>
		/// Имя тега с именем устройства
		/// </summary>
		private const string _nodeNameObject = "Object";
		/// <summary>
		/// Имя тега со значением свойств
		/// </summary>
		private const string _nodeNameProperty = "Property";
		/// <summary>
		/// Имя атрибута с именем устройства
		/// </summary>
		private const string _attributeName = "Name";
		/// <summary>
		/// Имя атрибута с описанием устройства
		/// </summary>
		private const string _attributeDescription = "Description";
		/// <summary>
		/// Имя атрибута с именем
		/// </summary>
		private const string _attributeNumber = "Number";
		/// <summary>
		/// Имя атрибута с идентификатором устройства
		/// </summary>
		private const string _attributeDicID = "DicID";
		/// <summary>
		/// Имя атрибута с пользовательским идентификатором устройства
		/// </summary>
		private const string _attributeDicUserID = "DicUserID";
		/// <summary>
		/// Имя атрибута с пользовательским идентификатором родительского устройства
		/// </summary>
		private const string _attributeDicParentID = "DicParentID";
		/// <summary>
		/// Имя атрибута со значеним свойства
		/// </summary>
		private const string _attributeValue = "Value";
        /// <summary>
        /// Public copy of the dictionary passed to the constructor. Every definition lookup in this
        /// class (measure classification, GetChannel) goes through it.
        /// </summary>
        public IDictionary Dictionary;
        private const string DTS = "ДТС";
        private const string JornalFiles = "Журналы_файлами";
        private const string GroupDTS = "Группа_ДТС";
        private const string FormatDTS = "{0}_{1:D2}";
        /// <summary>
        /// Written as DicParentID on the group and DTS objects that UpdateDeviceMeasures creates.
        /// </summary>
        private const int GroupIUDicParentID = 3;
        /// <summary>
        /// Threshold and offset in SetIECAddressToOPCBaseProperty. Only addresses above 29 count
        /// toward MinIECAddress, which is stored as address minus 29.
        /// </summary>
        private const int CountDefaultIECAddresses = 29;
        /// <summary>
        /// IsAutoCreatedMeasurement compares the type part of a measure's defaultFullIECAddress
        /// with this number written as text, "65530".
        /// </summary>
        private const int DefaultAutoCreatedIUParamAddressEx = 65530;
        
        /// <summary>
        /// Признак проверки на уникальность для режима резервирования
        /// </summary>
        protected bool CheckingUniqueness = false;
        
        /// <summary>
        /// Признак режима резервирования
        /// </summary>
		protected bool CheckingReserv = false;
        
        #region Fields

        /// <summary>
        /// Устройства к которым присоединены каналы для ИУ (не ИУ устройства), загруженные из старого проекта файла));			
        /// Необходимо для импорта в новый проект, если в проекте существует устройство, то добавлять новое устройство мы будем в 
        /// него
        /// </summary>
		private readonly Dictionary<SmallObject, SmallObject> _storageDevices;

		/// <summary>
		/// При первом вхождении ИУ устройства заполняем таблицу устройство->канал.
		/// Необходимо, так как ИУ устройства вынесены в группу ИУ, туда же могут уходить и сообщения
		/// от устройства, которое включает в себя ИУ (и таких сообщений на порядок больше).
		/// Для оптимизации импорта просто сохраняем, какое устройство к какому каналу присоединено.
		/// </summary>
        protected readonly Dictionary<SmallObject, SmallObject> DeviceVsChannel;

		/// <summary>
		/// Хранить загруженные из старого проекта каналы для ИУ устройств.
		/// Ключ - уникальное имя интерфейса для опроса (например, прием данных с контроллера ТС).
		/// Если окажется, что для приема однотипных сообщений различные контроллеры ТС используют разные
		/// интерфейсы (например 3 разных контроллера ТС), то ключом будет являться название каждого интерфейса
		/// и для каждого отдельного ИУ устройства, разговаривающего с контроллером ТС, будет создан свой канал.
		/// </summary>
        private static readonly Dictionary<string, XElement> StorageChannel = new Dictionary<string, XElement>();

		/// <summary>
		/// Список занятых номеров ИУ объектов
		/// </summary>
		private List<int> _busyNumbersGroupIU;

        /// <summary>
        /// Номер канала связи
        /// </summary>
        private int NumberChannel;

        /// <summary>
        /// Центр управления ИУ устройства (ЦУС)
        /// </summary>
        private int _centerIndex;

        /// <summary>
        /// Существует ли объект "Группа ИУ"
        /// </summary>
		private XElement _exist_group_iu;
        /// <summary>
        /// Lowest value of (IEC address − 29) seen while the current device's measures are written,
        /// or 0 if none was above 29. UpdateIU resets it for each device, and UpdateBaseIECAddress
        /// reads it.
        /// </summary>
        private int MinIECAddress;
        private int lastIECAddress = 0;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// centerIndex selects which of the eight per-center IEC address properties apply. Only
        /// values 0 to 7 match anything. xGroupIU is the group element that UpdateGroupIUInfo and
        /// channel creation work on.
        /// </summary>
        public TemplateConverter(IDictionary dictionary, int centerIndex, XElement xGroupIU) : base(dictionary)
        {
            this.Dictionary = dictionary;
            _centerIndex = centerIndex;
            _storageDevices = new Dictionary<SmallObject, SmallObject>();  
            DeviceVsChannel = new Dictionary<SmallObject, SmallObject>();
            // StorageChannel is static, so every new converter empties the channel cache shared by
            // all instances. Channels are deduplicated only from one construction to the next.
            StorageChannel.Clear();
			_exist_group_iu = xGroupIU;
			_busyNumbersGroupIU = new List<int>();
        }
        #endregion Constructors

		#region Helpers

		#region Methods

		/// <summary>
		/// Returns the first TemplateLinks target that UsedIU accepts, or null when there are no
		/// links or none passes. Convert uses the out definition only after a non-null device.
		/// </summary>
		internal static SmallObject GetDevice(SmallObject @object, IDictionary dictionary, out IObjectDefinition deviceDefinition)
		{
			deviceDefinition = null;

            if (@object.TemplateLinks != null)
            {
                foreach (SmallObject device in @object.TemplateLinks.Select(l => l.To ))
                {
                    // UsedIU writes deviceDefinition on every call, so after a match it holds the
                    // returned device's definition.
                    if (UsedIU(device, dictionary, ref deviceDefinition))
                    {
                        return device;
                    }
                }
            }
			return null;
		}

        /// <summary>
        /// A device counts as a used IU when its definition is of type Device and carries the
        /// UnitInput tag. Its UseTelemechanics flag must also be true, and its TypeStation must be
        /// ASDU.
        /// </summary>
        private static bool UsedIU(SmallObject device, IDictionary dictionary, ref IObjectDefinition deviceDefinition)
        {
            deviceDefinition = dictionary.GetObjectByID(device.DefinitionId);
            // A missing definition, another object type or a missing UnitInput tag rejects the
            // device before its own properties are read. A missing UseTelemechanics counts as
            // false; a missing TypeStation counts as ASDU.
            if (deviceDefinition == null || deviceDefinition.Type != ObjectType.Device || !deviceDefinition.CheckTag(TagID.UnitInput))
            {
                return false;
            }

            // Устройства ИУ (TagID.UnitInput) как сейчас можно проверить, есть ли галочка "Свойство устройства <usedInput>" остальные TagID.UnitInput - это не входные и выходные ИУ, а другой сценарий
            return device.Get(PropertyType.UseTelemechanics, false) && device.Get(PropertyType.TypeStation, TypeStation.ASDU) == TypeStation.ASDU;

         }

        /// <summary>
        /// Linear search upward from number for the first value not in the busy list. Example: busy
        /// {1, 2, 4} and number 1 give 3; number 3 gives 3. Duplicates in the list do not change
        /// the result.
        /// </summary>
        public int GetFreeNumberGroupIU(int number)
        {
            int g_num = number;
            while (_busyNumbersGroupIU.Any(g => g == g_num))
            {
                g_num++;
            }
            return g_num;
        }
        /// <summary>
        /// Appends without checking for duplicates. This is harmless because the lookups only test
        /// membership with Any.
        /// </summary>
        public void UpdateGroupIUBusyNumbers(IEnumerable<int> busyNumbers)
        {
            _busyNumbersGroupIU.AddRange(busyNumbers);
        }
        /// <summary>
        /// Adds the number only if it is not already listed. UpdateIU calls it after choosing each
        /// device number.
        /// </summary>
        public void UpdateGroupIUBusyNumber(int busyNumber)
        {
            if (!_busyNumbersGroupIU.Any(g => g == busyNumber))
            {
                _busyNumbersGroupIU.Add(busyNumber);
            }
        }
        /// <summary>
        /// Sets the UsedInUsp property of the group element from the constructor to false, creating
        /// the property if it is missing.
        /// </summary>
        public void UpdateGroupIUInfo()
        {
            SetValueToOPCBaseProperty(_exist_group_iu, false, OPCBase.PropertyType.UsedInUsp);
        }

        /// <summary>
        /// Является ли ОИП ИУ устройством
        /// </summary>
        /// <param name="object"></param>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public static bool IsIuDevice(SmallObject @object, IDictionary dictionary)
        {
            // An IU agent must resolve to an AgentDevice definition of subtype ASDU_Module1 and
            // have TemplateLinks. The links are not inspected here; GetDevice does that.
            IObjectDefinition definition =
                dictionary.GetObjectByID(@object.DefinitionId);

            // Условия Документации
            if (definition == null || definition.Type != ObjectType.AgentDevice)
            {
                return false;
            }

            if (definition.SubType.ID != ObjectSubtype.ASDU_Module1)
            {
                return false;
            }

            // Only a non-null collection is required, so an empty TemplateLinks still returns
            // true.
            return (@object.TemplateLinks != null);
        }

        /// <summary>
        /// Является ли ОИП ИУ устройством, определение устройства
        /// </summary>
        /// <param name="object"></param>
        /// <param name="dictionary"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsIuDevice(SmallObject @object, IDictionary dictionary, out SmallObject device)
        {
            // Same checks as the other overload, plus resolving the linked device. The result can
            // be true while device stays null, when no linked device passes UsedIU.
            device = null;
            IObjectDefinition definition =
                dictionary.GetObjectByID(@object.DefinitionId);

            // Условия Документации
            if (definition == null || definition.Type != ObjectType.AgentDevice)
            {
                return false;
            }

            if (definition.SubType.ID != ObjectSubtype.ASDU_Module1)
            {
                return false;
            }

            bool f = @object.TemplateLinks != null;
            if(f)
            {
                IObjectDefinition _deviceDefinition;
                device = GetDevice(@object, dictionary, out _deviceDefinition);
            }
            return f;
        }

        /// <summary>
        /// Returns null when the agent is not an IU device or has no used device or channel. It
        /// returns an empty list when the device is a reserve copy already converted. Otherwise the
        /// list holds any new channel element, then the IU element. number is passed on to
        /// UpdateIU, which may change it.
        /// </summary>
        public IList<XElement> Convert(SmallObject controller, SmallObject srcDeviceAgent, XElement xElement, ref int number)
		{
			#region Проверки

			if (!IsIuDevice(srcDeviceAgent, Dictionary))
			{
				return null;
			}

			IObjectDefinition deviceDefinition;
			SmallObject srcDevice = GetDevice(srcDeviceAgent, Dictionary, out deviceDefinition);

			if (srcDevice == null)
			{
				return null;
			}

            SmallObject srcChannel = GetChannel(srcDeviceAgent);
			if (srcChannel == null)
			{
				return null;
			}
            // Overwritten on each call, so the device maps to the channel of its latest converted
            // agent.
            DeviceVsChannel[srcDevice] = srcChannel;
			#endregion
            // Looks at the controller's other linked objects whose DefinitionId is Obj.Rezerv. If
            // any of them links to the same device, the device is in reserve. Only the first such
            // sighting records it in _storageDevices and sets CheckingUniqueness, which lets the
            // conversion run.
            foreach (SmallLink l in controller.Links)
            {
                if (l.To != srcDeviceAgent && l.To.DefinitionId == Obj.Rezerv)
                {
                    foreach (SmallLink lr in l.To.Links)
                    {
                        if (srcDevice == lr.To)
                        {
                            CheckingReserv = true;
                            if (!_storageDevices.ContainsKey(srcDevice))    // По идее все равно сработает только с первым устройством, остальные не заходят из-за проверок в вызывающих методах
                            {
                                _storageDevices.Add(srcDevice, srcChannel);
                                CheckingUniqueness = true;
                            }
                        }
                    }
                }
            }
            IList<XElement> newElements = new List<XElement>(); 
            var g_interf = srcChannel.GroupInterface();
			// Conversion runs for devices not in reserve, and for a reserved device only on the
			// call that first stored it. Later reserve sightings of the same device produce an
			// empty list.
			if ((CheckingReserv && CheckingUniqueness) || (!CheckingReserv))
			{
                XElement iuElement = UpdateIU(srcDevice, deviceDefinition, srcChannel, xElement, ref number);
                // Looks for a Property child with DicID 7508. If there is none, UseOnUSP is added
                // with value 1 and the same DicID is searched again, so the later channel-number
                // write has an element to update.
                XElement childUseOnUspElement = GetChildObjectByAttribute(iuElement, _nodeNameProperty, _attributeDicID, 7508);
                if (childUseOnUspElement == null)
                {
                    AddProperty(iuElement, OPCBase.PropertyType.UseOnUSP, 1);
                    childUseOnUspElement = GetChildObjectByAttribute(iuElement, _nodeNameProperty, _attributeDicID, 7508);
                }
                
                if (childUseOnUspElement != null)
                {
                    // Only these four interface groups create or reuse a channel element. For any
                    // other group the IU element is returned without a channel, keeping the
                    // UseOnUSP value set so far.
                    switch (g_interf)
                    {
                        case KP_InterfaceGroup.eSerial:
                        case KP_InterfaceGroup.eIEC101Client:
                        case KP_InterfaceGroup.eIEC101Server:
                        case KP_InterfaceGroup.eIEC104:
                            {
                                // Devices whose channels have identical interface settings produce
                                // the same key. They share one channel element, and their UseOnUSP
                                // values all point to its Number.
                                string name = GetUnicalInterfaceName(srcChannel);
                                XElement channelElement;
                                // On a cache miss a channel element is built from the source
                                // channel. On a hit the cached element is not emitted again; only
                                // its Number is copied into this device's UseOnUSP.
                                if (!StorageChannel.TryGetValue(name, out channelElement))
                                {
                                    XElement channel = UpdateChannelConfigurationProperties(srcChannel,_exist_group_iu);
                                    var el = channel != null ? channel.Elements() : Enumerable.Empty<XElement>();
                                    bool flag = false;
                                    foreach (var at in el)
                                    {
                                        // The channel is dropped when any of its child properties
                                        // has DicID _groupIUAttributeValue_DicPortId and Value
                                        // _groupIUAttributeValue_ValueEthernetPort. A dropped
                                        // channel is not cached either, so the next device with
                                        // the same key builds and checks it again.
                                        if (at.Attribute(_groupIUAttributeName_DicId).Value == _groupIUAttributeValue_DicPortId &&
                                            at.Attribute(_groupIUAttributeName_Value).Value == _groupIUAttributeValue_ValueEthernetPort) { flag = true; break; }
                                    }
                                    // A channel that is kept is emitted once, cached under its
                                    // key, and its Number attribute, when present, overwrites the
                                    // value UpdateObjectProperties put into UseOnUSP.
                                    if (channel != null && flag == false)
                                    {
                                        newElements.Add(channel);

                                        StorageChannel[name] = channel;
                                        XAttribute channelNumberAttr = channel.Attribute(_attributeNumber);
                                        if (childUseOnUspElement != null && channelNumberAttr != null)
                                        {
                                            childUseOnUspElement.SetAttributeValue(_attributeValue, channelNumberAttr.Value);
                                        }
                                    }
                                }
                                else if (channelElement != null)
                                {
                                    XAttribute channelNumberAttr = channelElement.Attribute(_attributeNumber);
                                    if (childUseOnUspElement != null && channelNumberAttr != null)
                                    {
                                        childUseOnUspElement.SetAttributeValue(_attributeValue, channelNumberAttr.Value);
                                    }
                                }

                                // For IEC 104 the device element also gets the channel's address
                                // and port as separate properties, in addition to the combined
                                // "address:port" on the channel element.
                                if (g_interf == KP_InterfaceGroup.eIEC104)
                                {
                                    UpdateChannelConfigurationInDeviceProperties(srcChannel, iuElement);
                                }
                            }
                            break;
                    }
                }

                // Added after any channel element, so in the returned list a channel always comes
                // before the IU that refers to it.
                if (iuElement != null)
                {
                    newElements.Add(iuElement);
                }
			}
            // Both reserve flags are reset so the next Convert call judges its device from
            // scratch.
            CheckingReserv = false;
            CheckingUniqueness = false;       
            return newElements;
		}

		#endregion Methods

		#endregion Helpers

		#region Helpers

		#region Methods

		/// <summary>
		/// Найти дочерний объект по атрибуту с заданным значением
		/// </summary>
		/// <param name="xElement">Элемент формата XML</param>
		/// <param name="nameObject">Название объекта элемента XML</param>
		/// <param name="attribute">Искомый атрибут</param>
		/// <param name="value">Искомое значение</param>
		/// <returns></returns>
		public static XElement GetChildObjectByAttribute(XElement xElement, XName nameObject, XName attribute, object value)
		{
			// Walks the direct children of xElement only. Attribute text is compared with
			// value.ToString(), so passing the int 7508 matches the text "7508".
			XNode xnode = xElement.FirstNode;
			XElement xnodeElement;
			XAttribute xnodeAttr;

			do
			{
				if (xnode == null || !(xnode is XElement))
				{
					return null;
				}

				xnodeElement = xnode as XElement;
				// Найден нужный объект
				if (xnodeElement.Name == nameObject)
				{
					xnodeAttr = xnodeElement.Attribute(attribute);
					// The first child with the given name and attribute text wins. Later
					// duplicates are never returned.
					if (xnodeAttr != null && xnodeAttr.Value == value.ToString())
					{
						return xnodeElement;
					}
				}

				XNode nextNode = xnode.NextNode;
				xnode = nextNode;
			}
			while (xnode != null);

			return null;
		}

        /// <summary>
        /// Collects the Number values of the children with the given name and attribute value. It
        /// returns the smallest number from 1 upward that is not among them. Example: Numbers 1, 2
        /// and 5 give 3. Number attributes that do not parse as integers are ignored.
        /// </summary>
        public static int GetFreeObjectNumber(XElement xElement, XName nameObject, XName attribute, object value)
        {
            int num = 1;
            List<int> busyNumbers = new List<int>();

            XNode xnode_1 = xElement.FirstNode;
            while (true)
            {
                if (xnode_1 != null && xnode_1 is XElement)
                {
                    XElement xnodeElement = xnode_1 as XElement;
                    if (xnodeElement.Name == nameObject)
                    {
                        XAttribute xnodeAttr = xnodeElement.Attribute(attribute);
                        if (xnodeAttr != null && xnodeAttr.Value == value.ToString())
                        {
                            XAttribute numAttr = xnodeElement.Attribute(_attributeNumber);
                            int _num;
                            if (numAttr != null && int.TryParse(numAttr.Value, out _num))
                            {
                                busyNumbers.Add(_num);
                            }
                        }
                    }
                }
                XNode nextNode_1 = xnode_1.NextNode;
                xnode_1 = nextNode_1;
                if (nextNode_1 == null)
                {
                    // The search for a free number runs only once the last sibling has been
                    // visited.
                    while (busyNumbers.Any(n => n == num))
                    {
                        num++;
                    }
                    return num;
                }
            }
        }

		/// <summary>
        /// Найти дочерний объект по двум атрибутам с заданным значением
		/// </summary>
		/// <param name="xElement">Элемент формата XML</param>
		/// <param name="nameObject">Название объекта элемента XML</param>
        /// <param name="attribute1">Искомый атрибут 1</param>
        /// <param name="value1">Искомое значение 1</param>
        /// <param name="attribute2">Искомый атрибут 2</param>
        /// <param name="value2">Искомое значение 2</param>
		/// <returns></returns>
        public static XElement GetChildObjectByAttributes(XElement xElement, XName nameObject, XName attribute1, object value1, XName attribute2, object value2)
		{
			// Like GetChildObjectByAttribute, but both attribute pairs must match on the same
			// direct child. UpdateDeviceMeasures uses it to find group objects by Name plus
			// DicUserID, and DTS children by Number plus DicUserID.
			XNode xnode = xElement.FirstNode;
			XElement xnodeElement;
			XAttribute xnodeAttr1, xnodeAttr2;

			do
			{
				if (xnode != null)
				{
					if (xnode is XElement)
					{
						xnodeElement = xnode as XElement;
						// Найден нужный объект
						if (xnodeElement.Name == nameObject)
						{
							xnodeAttr1 = xnodeElement.Attribute(attribute1);
							if (xnodeAttr1 != null && xnodeAttr1.Value == value1.ToString())
							{
								xnodeAttr2 = xnodeElement.Attribute(attribute2);
								if(xnodeAttr2 != null && xnodeAttr2.Value == value2.ToString())
								{
									return xnodeElement;
								}
							}
						}
					}
				}
				XNode nextNode = xnode.NextNode;
				xnode = nextNode;
			}
			while (xnode != null);

			return null;
		}

		/// <summary>
		/// Найти дочерний объект по атрибуту с заданным значением и дочернему объекту с заданными свойствами
		/// </summary>
		/// <param name="xElement">Элемент формата XML</param>
		/// <param name="nameObject">Название объекта элемента XML</param>
		/// <param name="attribute">Искомый атрибут</param>
		/// <param name="value">Искомое значение</param>
		/// <returns></returns>
        public static XElement GetChildObjectByAttributeAndProperties(XElement xElement, XName nameObject, XName attribute, object value, XName propertyAttr1, object valueProperty1, XName propertyAttr2, object valueProperty2)
        {
            // Returns the first direct child with the given name and attribute value that itself
            // has a Property child matching both property attribute pairs. The outer child is
            // returned, not the Property.
            XNode xnode = xElement.FirstNode;

            do
            {
                if (xnode != null)
                {
                    if (xnode is XElement)
                    {
                        XElement xnodeElement = xnode as XElement;

                        // Найден нужный объект
                        if (xnodeElement.Name == nameObject)
                        {
                            XAttribute xnodeAttr = xnodeElement.Attribute(attribute);
                            if (xnodeAttr != null && xnodeAttr.Value == value.ToString())
                            {
                                // The inner scan always looks for Property elements by name,
                                // whatever nameObject is. Only the two property attributes are
                                // configurable.
                                XNode xnode2 = xnodeElement.FirstNode;
                                do
                                {
                                    if (xnode2 != null)
                                    {
                                        if (xnode2 is XElement)
                                        {
                                            XElement xnode2Element = xnode2 as XElement;
                                            // Найден нужный объект
                                            if (xnode2Element.Name == _nodeNameProperty)
                                            {
                                                XAttribute xnode2Attr = xnode2Element.Attribute(propertyAttr1);
                                                if (xnode2Attr != null && xnode2Attr.Value == valueProperty1.ToString())
                                                {
                                                    XAttribute xnode2Attr2 = xnode2Element.Attribute(propertyAttr2);
                                                    if (xnode2Attr2 != null && xnode2Attr2.Value == valueProperty2.ToString())
                                                    {
                                                        return xnodeElement;
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    XNode nextNode2 = xnode2.NextNode;
                                    xnode2 = nextNode2;
                                }
                                while (xnode2 != null);

                            }
                        }
                    }
                }
                XNode nextNode = xnode.NextNode;
                xnode = nextNode;
            }
            while (xnode != null);

            return null;
        }

		/// <summary>
		/// Reads the definition's portActivityControlTimeout, default 0, and casts it to short.
		/// Derived converters can override it to supply a different id.
		/// </summary>
		protected virtual short GetDeviceUserId(SmallObject srcDevice, IObjectDefinition deviceDefinition, SmallObject srcChannel)
		{
			return (short) deviceDefinition.Get(PropertyType.portActivityControlTimeout, 0);
		}

        /// <summary>
        /// Builds a text key from the selected interface's settings. Convert uses it to decide
        /// whether two channels can share one channel element. Missing numeric properties
        /// contribute 0 and missing text properties contribute an empty string, so they still form
        /// a key.
        /// </summary>
        private string GetUnicalInterfaceName(SmallObject channel)
        {
            var inter = channel.SelectedInterface();
            var ig = inter.Group();
            switch (ig)
            {
                case KP_InterfaceGroup.eSerial:
                    {
                        string serial_name = inter.GetName();
                        uint baudRate = 0;
                        uint fifoSize = 0;
                        SmallProperty pr_baudRate = channel[Grid.PropertyType.tsLength];
                        if (pr_baudRate != null)
                        {
                            baudRate = pr_baudRate.GetValue<uint>(baudRate);
                        }
                        SmallProperty pr_fifoSize = channel[Grid.PropertyType.portAddress];
                        if (pr_fifoSize != null)
                        {
                            fifoSize = pr_fifoSize.GetValue<uint>(fifoSize);
                        }
                        // Serial key is name;tsLength;portAddress. Example: interface "S1" with
                        // values 9600 and 16 gives "S1;9600;16".
                        return serial_name + ";" + baudRate.ToString() + ";" + fifoSize.ToString();
                    } 
                case KP_InterfaceGroup.eIEC101Client:
                case KP_InterfaceGroup.eIEC101Server:
                    {
                        string serial_name = inter.GetName();
                        uint baudRate = 0;
                        uint fifoSize = 0;
                        string parityString = string.Empty;
                        uint addressLinkLength = 0;
                        uint Amount = 0;
                        uint amountIECRecords = 0;
                        SmallProperty pr_baudRate = channel[Grid.PropertyType.communicationSpeed];
                        if (pr_baudRate != null)
                        {
                            baudRate = pr_baudRate.GetValue<uint>(baudRate);
                        }
                        SmallProperty pr_fifoSize = channel[Grid.PropertyType.RecAmount];
                        if (pr_fifoSize != null)
                        {
                            fifoSize = pr_fifoSize.GetValue<uint>(fifoSize);
                        }
                        SmallProperty pr_parityString = channel[Grid.PropertyType.Parity];
                        if (pr_parityString != null)
                        {
                            parityString = pr_parityString.StringValue;
                        }
                        SmallProperty pr_length = channel[Grid.PropertyType.SendingAmount];
                        if (pr_length != null)
                        {
                            addressLinkLength = pr_length.GetValue<uint>(addressLinkLength);
                        }
                        SmallProperty pr_Amount = channel[Grid.PropertyType.tsLength];
                        if (pr_Amount != null)
                        {
                            Amount = pr_Amount.GetValue<uint>(Amount);
                        }
                        SmallProperty pr_amountIECRecords = channel[Grid.PropertyType.portAddress];
                        if (pr_amountIECRecords != null)
                        {
                            amountIECRecords = pr_amountIECRecords.GetValue<uint>(amountIECRecords);
                        }
                        // Both IEC 101 roles share this seven-field key, so a client and a server
                        // with the same name and settings get the same key.
                        return serial_name + ";" + baudRate.ToString() + ";" + fifoSize.ToString() + ";" + parityString + ";" + addressLinkLength.ToString() + ";" + Amount.ToString() + ";" + amountIECRecords.ToString();
                    }
                case KP_InterfaceGroup.eIEC104:
                 {
                    string ipAddress = string.Empty;
                    uint portNumber = 0;
                    uint Amount = 0;
                    uint address = 0;
                    SmallProperty pr_ipAddress = channel[PropertyType.communicationAddress];
                    if (pr_ipAddress != null)
                    {
                        ipAddress = pr_ipAddress.StringValue;
                    }
                    SmallProperty pr_portNumber = channel[Grid.PropertyType.portNumber];
                    if (pr_portNumber != null)
                    {
                        portNumber = pr_portNumber.GetValue<uint>(portNumber);
                    }
                    SmallProperty pr_Amount = channel[Grid.PropertyType.tsLength];
                    if (pr_Amount != null)
                    {
                        Amount = pr_Amount.GetValue<uint>(Amount);
                    }
                    SmallProperty pr_address = channel[Grid.PropertyType.portAddress];
                    if (pr_address != null)
                    {
                        address = pr_address.GetValue<uint>(address);
                    }
                    // IEC 104 key is address:port;tsLength;portAddress. The interface name is not
                    // part of it, so two interfaces with equal address and settings collide.
                    return ipAddress + ":" + portNumber.ToString() + ";" + Amount.ToString() + ";" + address.ToString();
                 } 
            }
            // Any other interface group yields an empty key, and all such channels would share
            // that one key.
            return String.Empty;
        }

        /// <summary>
        /// Maps the interface group to the number written into ChannelConfiguration_WorkMethod.
        /// Groups other than these four are written as their own enum value.
        /// </summary>
        private int ConvertInterface(KP_InterfaceGroup interf)
        {
            switch (interf)
            {
                case KP_InterfaceGroup.eSerial:
                    return 3;
                case KP_InterfaceGroup.eIEC101Client:
                    return 2;
                case KP_InterfaceGroup.eIEC101Server:
                    return 4;
                case KP_InterfaceGroup.eIEC104:
                    return 1;
                default:
                    return (int)interf;
            }
        }

        /// <summary>
        /// Any speed not listed, including 0 from an unparsable value, falls to Speed9600 through
        /// the default label shared with case 9600. Example: 14400 becomes Speed9600.
        /// </summary>
        private ConverterXMLBase.CH_TransmissionSpeed ConvertTransmissionSpeed(int speed)
        {
            switch (speed)
            {
                case 110: return CH_TransmissionSpeed.Speed110;
                case 300: return CH_TransmissionSpeed.Speed300;
                case 600: return CH_TransmissionSpeed.Speed600;
                case 1200: return CH_TransmissionSpeed.Speed1200;
                case 2400: return CH_TransmissionSpeed.Speed2400;
                case 4800: return CH_TransmissionSpeed.Speed4800;
                default:
                case 9600: return CH_TransmissionSpeed.Speed9600;
                case 19200: return CH_TransmissionSpeed.Speed19200;
                case 38400: return CH_TransmissionSpeed.Speed38400;
                case 57600: return CH_TransmissionSpeed.Speed57600;
                case 115200: return CH_TransmissionSpeed.Speed115200;
            }
        }

        /// <summary>
        /// Only 2 gives Stop2; every other value, including 0, becomes Stop1.
        /// </summary>
        private ConverterXMLBase.CH_StopBits ConvertStopBits(int stopBits)
        {
            switch (stopBits)
            {
                default:
                case 1: return CH_StopBits.Stop1;
                case 2: return CH_StopBits.Stop2;
            }
        }

        /// <summary>
        /// 5, 6 and 7 map directly; any other value, including 0, becomes Bit8.
        /// </summary>
        private ConverterXMLBase.CH_DataBits ConvertDataBits(int dataBits)
        {
            switch (dataBits)
            {
                default:
                case 8: return CH_DataBits.Bit8;
                case 5: return CH_DataBits.Bit5;
                case 6: return CH_DataBits.Bit6;
                case 7: return CH_DataBits.Bit7;
            }

        }

        /// <summary>
        /// The match is exact and case-sensitive, so "e" or "Even" becomes None just like an empty
        /// string.
        /// </summary>
        private ConverterXMLBase.CH_Parity ConvertParity(string parity)
        {
            switch (parity)
            {
                default:
                case "N": return CH_Parity.None;
                case "E": return CH_Parity.Even;
                case "O": return CH_Parity.Odd;
            }
        }
        
        /// <summary>
        /// Copies the channel's communicationAddress and portNumber onto the device element as
        /// portAddress and portNumber. Properties with a null raw value are skipped. Nothing
        /// happens if either argument is null.
        /// </summary>
        protected void UpdateChannelConfigurationInDeviceProperties(SmallObject srcChannel, XElement xDeviceElement)
        {
            if (srcChannel == null
                || xDeviceElement == null)
            {
                return;
            }

            foreach (SmallProperty property in srcChannel.Properties)
            {
                object obj = property.GetRawValue();
                if (obj == null)
                {
                    continue;
                }
                switch (property.Type)
                {
                    case PropertyType.communicationAddress: SetValueToOPCBaseProperty(xDeviceElement, obj, OPCBase.PropertyType.portAddress); break;
                    case PropertyType.portNumber: SetValueToOPCBaseProperty(xDeviceElement, obj, OPCBase.PropertyType.portNumber); break;
                }
            }
        }

        /// <summary>
        /// Builds a new channel element with DicUserID 158, numbered by the channel's
        /// NumberCommunicationChannel. It returns null when the channel is null, its interface
        /// number is 0, or that channel number is missing or not positive. Convert treats null as
        /// "no channel element".
        /// </summary>
        protected XElement UpdateChannelConfigurationProperties(SmallObject srcChannel, XElement xGroupElement)
		{
			#region Проверки

			if (srcChannel == null)
			{
				return null;
			}

            int number = srcChannel.NumberInterface();
			if (number == 0)
			{
				return null;
			}
            
            // A missing property becomes -1, so the following check rejects it just like 0 or a
            // negative value.
            SmallProperty prop_NumberCommunicationChannel = srcChannel[PropertyType.NumberCommunicationChannel];
            int NumberCommunicationChannel = prop_NumberCommunicationChannel != null ? prop_NumberCommunicationChannel.GetValue<int>(-1) : -1;

            if (NumberCommunicationChannel <= 0)
            {
                return null;
            }

			XElement channelElement = CreateObject(158, (short)NumberCommunicationChannel);
			if (channelElement == null)
			{
				return null;
			}
			#endregion

            KP_InterfaceGroup g_interf = srcChannel.GroupInterface();

            // The channel Number property takes the communication channel number for IEC 104 and
            // the interface number for the other groups.
            SetValueToOPCBaseProperty(channelElement, (g_interf == KP_InterfaceGroup.eIEC104) ? NumberCommunicationChannel : number, OPCBase.PropertyType.ChannelConfiguration_Number);
            SetValueToOPCBaseProperty(channelElement, ConvertInterface(g_interf), OPCBase.PropertyType.ChannelConfiguration_WorkMethod);

            foreach (SmallProperty property in srcChannel.Properties)
            {
                object obj = property.GetRawValue();
                if (obj == null)
                {
                    continue;
                }

                // Values that are not integer text become 0. The converters then map 0 to
                // Speed9600, Bit8 or Stop1.
                int intValue = 0;
                if (!int.TryParse(obj.ToString(), out intValue))
                {
                    intValue = 0;
                }

                #region Parser
                switch (property.Type)
                {
                    // The speed goes to ChannelConfiguration_PortCount for the serial group and to
                    // ChannelConfiguration_PortSpeed for all others.
                    case PropertyType.communicationSpeed:
                        if (g_interf == KP_InterfaceGroup.eSerial)
                        {
                            SetValueToOPCBaseProperty(channelElement, (int)ConvertTransmissionSpeed(intValue), OPCBase.PropertyType.ChannelConfiguration_PortCount);
                        }
                        else
                        {
                             SetValueToOPCBaseProperty(channelElement, (int)ConvertTransmissionSpeed(intValue), OPCBase.PropertyType.ChannelConfiguration_PortSpeed);
                        }
                        break;
                    case PropertyType.RecAmount:
                         SetValueToOPCBaseProperty(channelElement, (int)ConvertDataBits(intValue), OPCBase.PropertyType.ChannelConfiguration_Portbit);
                        break;
                    case PropertyType.SendingAmount:
                         SetValueToOPCBaseProperty(channelElement, (int)ConvertStopBits(intValue), OPCBase.PropertyType.ChannelConfiguration_PortStopBits);
                        break;
                    case PropertyType.portAddress:
                        SetValueToOPCBaseProperty(channelElement, obj, OPCBase.PropertyType.ChannelConfiguration_ProtocolAddress);
                        break;
                    case PropertyType.tsLength:
                        SetValueToOPCBaseProperty(channelElement, obj, OPCBase.PropertyType.ChannelConfiguration_ProtocolAddressLength);
                        break;
                    case PropertyType.Parity:
                        SetValueToOPCBaseProperty(channelElement, (int)ConvertParity(obj.ToString()), OPCBase.PropertyType.ChannelConfiguration_PortParityEvenOddNone);
                        break;
                    case PropertyType.communicationAddress:
                        // The address is written with ":port" appended when the channel has a
                        // portNumber. Example: address A and port 2404 give "A:2404"; without a
                        // port just "A".
                        string _address = property.StringValue;
                        SmallProperty prop_portNumber = srcChannel[PropertyType.portNumber];
                        if(prop_portNumber != null)
                        {
                            _address += string.Format(":{0}" , prop_portNumber.UIntValue); 
                        }
                        SetValueToOPCBaseProperty(channelElement, _address, OPCBase.PropertyType.portAddress);
                        break;
                    case PropertyType.tsMultipointControllers:
                        SetValueToOPCBaseProperty(channelElement, obj, OPCBase.PropertyType.ChannelConfiguration_PortMultiDropChanel);
                        break;
                }
                #endregion
            }
			return channelElement;
		}

		/// <summary>
		/// Same as MaskToOpcString with offset 0, so set bit indexes are listed from 0 rather than
		/// from 1.
		/// </summary>
		protected string MaskGroupToOpcString(UInt32 mask)
		{
			return MaskToOpcString(mask, 0);
		}
		/// <summary>
		/// Lists, comma-separated and in ascending order, each index from 0 to 31 that
		/// GetBitValueByIndex reports as set, plus offset. Example: indexes 1 and 3 set give "2,4"
		/// with offset 1 and "1,3" with offset 0.
		/// </summary>
		protected string MaskToOpcString(UInt32 mask, int offset = 1)
		{
			// A zero mask gives "0" rather than an empty string.
			if (mask == 0)
			{
				return "0";
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < 32; i++)
			{
				if (BitOperations.GetBitValueByIndex(mask, i, 32))
				{
					if (sb.Length != 0)
					{
						sb.Append(',');
					}
					sb.Append(i + offset);
				}
			}
			return sb.ToString();
		}

        /// <summary>
        /// Обновить свойства объекта устройства
        /// </summary>
        /// <param name="srcDevice">Исходный объект устройства</param>
        /// <param name="xElement">Текущий объект устройства</param>
        protected void UpdateObjectConfigurationProperties(SmallObject srcDevice, XElement xElement)
        {
            // Device settings go into a child Object with DicUserID 44, which is created through
            // AddObject when missing. If it cannot be created, nothing is copied.
            XElement objectConfigurationElement = GetChildObjectByAttribute(xElement, _nodeNameObject, _attributeDicUserID, 44);
            if (objectConfigurationElement == null)
            {
                objectConfigurationElement = AddObject(xElement, 44, -1);
                if (objectConfigurationElement == null)
                {
                    return;
                }
            }
            // Month, day, hour and minute default to 1. Missing source properties therefore still
            // produce "1/1" in the two combined values written at the end.
            object valueMonth = 1;
            object valueDay = 1;
            object valueHours = 1;
            object valueMin = 1;

            foreach (SmallProperty property in srcDevice.Properties)
            {
                object obj = property.GetRawValue();
                if (obj == null)
                {
                    continue;
                }

                switch (property.Type)
                {
                    case PropertyType.basicAddressIECA: SetValueToOPCBaseProperty(objectConfigurationElement, obj, OPCBase.PropertyType.ObjectConfiguration_IECAddressA); break;
                    case PropertyType.basicAddressIECB: SetValueToOPCBaseProperty(objectConfigurationElement, obj, OPCBase.PropertyType.ObjectConfiguration_IECAddressB); break;
                    case PropertyType.ClockiInfoGeobindingSource: SetValueToOPCBaseProperty(objectConfigurationElement, obj, OPCBase.PropertyType.ObjectConfiguration_ClockiInfoGeobindingSource); break;
                    case PropertyType.basicAddressIECC: SetValueToOPCBaseProperty(objectConfigurationElement, obj, OPCBase.PropertyType.ObjectConfiguration_IECAddressC); break;
                    case PropertyType.TimeSeason: SetValueToOPCBaseProperty(objectConfigurationElement, obj, OPCBase.PropertyType.ObjectConfiguration_TimeSeason); break;
                    case PropertyType.ClockiInfoAltitude:
                        // Altitude values that do not parse as an unsigned integer are replaced by
                        // 10.
                        uint value = 10;
                        if (!uint.TryParse(obj.ToString(), out value))
                        {
                            value = 10;
                        }
                        SetValueToOPCBaseProperty(objectConfigurationElement, value, OPCBase.PropertyType.ObjectConfiguration_IpAddressAlt); break;
                    case PropertyType.Nomerstrochki: SetValueToOPCBaseProperty(objectConfigurationElement, obj, OPCBase.PropertyType.ObjectConfiguration_StatementString); break;
                    case PropertyType.Nomerstolbca:
                        // Only boxed int values are used here; any other type skips the property
                        // and continues with the next one.
                        if (!(obj is int))
                        {
                            continue;
                        }
                        // The number is added as minutes to the OLE Automation base date. Example:
                        // 90 gives that base date at 01:30.
                        Double hours = System.Convert.ToDouble(obj);
                        SetValueToOPCBaseProperty(objectConfigurationElement, DateTime.FromOADate(0).AddMinutes(hours), OPCBase.PropertyType.ObjectConfiguration_ColumnNumber);
                        break;
                    case PropertyType.poleIndex: valueDay = obj; break;
                    case PropertyType.LineIndex: valueMonth = obj; break;
                    case PropertyType.IndexADU: valueHours = obj; break;
                    case PropertyType.ArchivedPositionNumber: valueMin = obj; break;
                }
            }
            // Combined as month/day and hours/minutes. Example: LineIndex 3 and poleIndex 15 give
            // "3/15"; IndexADU 8 and ArchivedPositionNumber 5 give "8/5". Both are always written,
            // even when none of these properties exist.
            string day = valueMonth.ToString() + "/" + valueDay.ToString();
            string hourmin = valueHours.ToString() + "/" + valueMin.ToString();
            SetValueToOPCBaseProperty(objectConfigurationElement, day, OPCBase.PropertyType.ObjectConfiguration_Toolbar);
            SetValueToOPCBaseProperty(objectConfigurationElement, hourmin, OPCBase.PropertyType.ObjectConfiguration_DirectoryName);
        }       
        
		#region Измерения устройства

        /// <summary>
        /// Обновляет адрес iec, если найден "необычный" минимальный адрес
        /// </summary>
        /// <param name="device"></param>
        /// <param name="typeBaseIECAddress"></param>
        private void UpdateBaseIECAddress(SmallObject device, PropertyType typeBaseIECAddress)
        {
            // Nothing changes unless some measure address above 29 set MinIECAddress, the type is
            // one of the three base properties, the device has that property, and its current
            // value is positive.
            if(MinIECAddress <= 0
                || (typeBaseIECAddress != PropertyType.basicAddressIECA && typeBaseIECAddress != PropertyType.basicAddressIECB && typeBaseIECAddress != PropertyType.basicAddressIECC)
                || device[typeBaseIECAddress] == null )
            {
                return;
            }

            // Example: measure addresses 129 and 140 make MinIECAddress 100. A base of 120 is then
            // set to 100, while a base of 90 stays.
            int curAdr = device[typeBaseIECAddress].GetValue<int>(-1);
            if (curAdr <= 0)
            {
                return;
            }
            // A base above the one the device's measures imply (MinIECAddress) is lowered to it.
            if (MinIECAddress < curAdr)
            {
                device[typeBaseIECAddress].SetValue(MinIECAddress);
            }           
        } 

        /// <summary>
        /// Обновить базовые адреса МЭК устройства
        /// </summary>
        /// <param name="device"></param>
        private void UpdateBaseIECAddresses(SmallObject device)
        {
            // Changes the source SmallObject, not the XML. UpdateObjectConfigurationProperties
            // later copies the adjusted bases into the element.
            UpdateBaseIECAddress(device, PropertyType.basicAddressIECA);
            UpdateBaseIECAddress(device, PropertyType.basicAddressIECB);
            UpdateBaseIECAddress(device, PropertyType.basicAddressIECC);
        }

        /// <summary>
        /// Обновить свойства объекта устройства
        /// </summary>
        /// <param name="srcDevice">Исходный объект устройства</param>
        /// <param name="xElement">Текущий объект устройства</param>
        protected XElement UpdateObjectProperties(SmallObject srcDevice, XElement xElement)
        {
            // NumberChannel comes from UpdateIU. A value of -1 or 0 leaves UseOnUSP as it is. For
            // serial and IEC channels, Convert later replaces this value with the channel
            // element's Number.
            XElement curChColElement = GetChildObjectByAttribute(xElement, _nodeNameProperty, _attributeDicID, (int)OPCBase.PropertyType.UseOnUSP);
            if (curChColElement != null && NumberChannel > 0)
            {
                curChColElement.SetAttributeValue(_attributeValue, NumberChannel);
            }

            foreach (SmallProperty property in srcDevice.Properties)
            {
                object obj = property.GetRawValue();
                if (obj == null)
                {
                    continue;
                }
                switch (property.Type)
                {
                    case PropertyType.ProgramName: SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.IUProgramConfigurationName); break;
                    case PropertyType.IUDeviceName: SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.IUDeviceName); break;
                    case PropertyType.Comment: SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.Description); break;
                    case PropertyType.DateAndTimeToolManufacture: SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.IUProgramConfigurationTimeStamp); break;
                }
            }
            // Runs after the device-level copy; it fills or creates the DicUserID 44 child from
            // the same source device.
            UpdateObjectConfigurationProperties(srcDevice, xElement);
			// Removal happens last, after all properties have been written.
			RemoveNotUsedObjects(xElement);
            return xElement;
        }
		
		/// <summary>
		/// Removes only the first direct child Object with DicUserID 819. Further matches, if any,
		/// stay.
		/// </summary>
		private void RemoveNotUsedObjects(XElement xElement)
		{
			XElement ethernetElement = GetChildObjectByAttribute(xElement, _nodeNameObject, _attributeDicUserID, 819);
			if(ethernetElement != null)
			{
				ethernetElement.Remove();
			}
		}
		
		
        /// <summary>
        /// Получить ИЭК-адрес
        /// </summary>
        /// <param name="srcMeasure">Измерение устройства</param>
        /// <returns></returns>
        protected int GetIecAddress(SmallObject srcMeasure)
        {
            // The eight per-center address properties are read by adding the center index to the
            // enum value of ADUTag_availablebyAB. Example: center 2 reads the property two steps
            // after it. Centers outside 0 to 7 give 0.
            if (_centerIndex >= 0 && _centerIndex < 8)
            {
                return srcMeasure.Get(((int)PropertyType.ADUTag_availablebyAB + _centerIndex).ToType(), 0);
            }
            return 0;
        }
        /// <summary>
        /// Получить ИЭК-адрес (находить ненулевой ИЭК-адрес по всем ЦУС-ам для измерения)
        /// </summary>
        /// <param name="srcMeasure">Измерение устройства</param>
        /// <returns></returns>
        protected int GetAnyIecAddress(SmallObject srcMeasure)
        {
            // Tries the converter's own center first, then every other center in order 0 to 7, and
            // returns the first nonzero value. Example: center 2 holds 0, center 0 holds 0 and
            // center 1 holds 15, so the result is 15. All zero gives 0.
            int adr = 0;
            if (_centerIndex >= 0 && _centerIndex < 8)
            {
                adr = srcMeasure.Get(((int)PropertyType.ADUTag_availablebyAB + _centerIndex).ToType(), 0);
            }
            if (adr == 0)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (i == _centerIndex)
                    {
                        continue;
                    }
                    adr = srcMeasure.Get(((int)PropertyType.ADUTag_availablebyAB + i).ToType(), 0);
                    if (adr != 0)
                    {
                        return adr;
                    }
                }
            }
            return adr;
        }

        /// <summary>
        /// Определить,является ли измерение телеуправлением
        /// При условии, что измерение МЭК является телеуправлением,то
        /// осуществляем повторный вызов метода IsMeasurement для конкретного группового
        /// объекта телеуправления по id объекта
        /// </summary>
        /// <param name="smallObject"></param>
        /// <returns></returns>
        private bool IsTUMeasure(SmallObject smallObject)
        {
            // A measure counts as telecontrol when its subtype is teleControlM. For other subtypes
            // its data type must be one of the two DTS command types, the subtype must not be
            // ZKTAnalog, and its name must start with "Телекоманды.". Non-measurements and
            // programStartRecording or cmd_DTS subtypes are never telecontrol.
            IObjectDefinition definition = Dictionary.GetObjectByID(smallObject.DefinitionId);

            // Условия Документации
            if (definition == null || definition.Type != ObjectType.Measurement)
            {
                return false;
            }

            IEnumerable<SmallProperty> properties_paramName = smallObject.Properties.Where(p => p.Type == PropertyType.IEC_OPC_NAME);
            string paramName = (properties_paramName != null && properties_paramName.Count() > 0) ? properties_paramName.First().GetValue(string.Empty) : string.Empty;

            // The subtype decides first; only subtypes not listed here fall through to the
            // data-type check.
            switch (definition.SubType.ID)
            {
                case ObjectSubtype.teleControlM:
                    return true;
                case ObjectSubtype.programStartRecording: // Группа телесигнализации программная запись
                case ObjectSubtype.cmd_DTS:
                    return false;
            }
            // A missing IU_dataType counts as TC_Invalid, which the switch below does not list, so
            // such a measure is not telecontrol.
            var dataType = smallObject.Get(PropertyType.IU_dataType, IU_TData.TC_Invalid);
            switch (dataType)
            {
                case IU_TData.WithoutCode4_TC:
                case IU_TData.WithWaitingTime_TC:
                    return false;
                case IU_TData.QueueCMD_DTS:
                case IU_TData.DirectCMD_DTS:
                    return definition.SubType.ID != ObjectSubtype.ZKTAnalog && paramName.StartsWith("Телекоманды."); // Не пишем копии телеуправлений со стороны телеизмерений
            }
            return false;
        }

        /// <summary>
        /// Telesignal measures are the teleSignalM subtype, or teleControlM and
        /// programStartRecording measures whose name starts with "Журналы_файлами". cmd_DTS
        /// measures also qualify when their name has that prefix or their data type is a DTS
        /// command.
        /// </summary>
        private bool IsTSMeasure(SmallObject smallObject)
        {
            IObjectDefinition definition = Dictionary.GetObjectByID(smallObject.DefinitionId);

            // Условия Документации
            if (definition == null || definition.Type != ObjectType.Measurement)
            {
                return false;
            }

            IEnumerable<SmallProperty> properties_paramName = smallObject.Properties.Where(p => p.Type == PropertyType.IEC_OPC_NAME);
            string paramName = (properties_paramName != null && properties_paramName.Count() > 0) ? properties_paramName.First().GetValue(string.Empty) : string.Empty;

            var dataType = smallObject.Get(PropertyType.IU_dataType, IU_TData.TC_Invalid);
            switch (definition.SubType.ID)
            {
                case ObjectSubtype.teleSignalM:
                    return true;
                case ObjectSubtype.teleControlM:
                case ObjectSubtype.programStartRecording: // Группа телесигнализации программная запись
                    if (paramName.StartsWith(JornalFiles))
                    {
                        return true;
                    }
                    return false;
                // A cmd_DTS measure with a DTS command data type is classed as a telesignal
                // regardless of its name.
                case ObjectSubtype.cmd_DTS:      // DTS
                    if (paramName.StartsWith(JornalFiles) || dataType == IU_TData.QueueCMD_DTS || dataType == IU_TData.DirectCMD_DTS)
                    {
                        return true;
                    }
                    return false;
            }

            // This expression also requires teleSignalM, which the switch already returned true
            // for, so any subtype not listed above yields false.
            return dataType != IU_TData.WithoutCode4_TC
                && dataType != IU_TData.WithWaitingTime_TC
                && dataType != IU_TData.QueueCMD_DTS
                && dataType != IU_TData.DirectCMD_DTS
                && ((int)dataType) < (int)IU_TData.SetPoint
                && definition.SubType.ID == ObjectSubtype.teleSignalM;
        }

        /// <summary>
        /// Telemetry measures are any measurement with a data type numerically below SetPoint that
        /// is none of the four command types and whose subtype is not teleSignalM. A measure can be
        /// both telecontrol and telemetry.
        /// </summary>
        private bool IsTITMeasure(SmallObject smallObject)
        {
            IObjectDefinition definition = Dictionary.GetObjectByID(smallObject.DefinitionId);

            // Условия Документации
            if (definition == null || definition.Type != ObjectType.Measurement)
            {
                return false;
            }

            var dataType = smallObject.Get(PropertyType.IU_dataType, IU_TData.TC_Invalid);
            
            // The numeric comparison relies on the IU_TData enum order; data types from SetPoint
            // upward are never telemetry.
            return dataType != IU_TData.WithoutCode4_TC
                && dataType != IU_TData.WithWaitingTime_TC
                && dataType != IU_TData.QueueCMD_DTS
                && dataType != IU_TData.DirectCMD_DTS
                && ((int)dataType) < (int)IU_TData.SetPoint
                && definition.SubType.ID != ObjectSubtype.teleSignalM;
        }

    /// <summary>
    /// Определить,является ли измерение или группа измерений
    /// </summary>
    /// <param name="smallObject"></param>
    /// <returns></returns>
    private bool IsMeasure(SmallObject smallObject)
        {
            // A measurement is active when it has a nonzero IEC address for any center or is
            // classed as telecontrol, telesignal or telemetry. IsMeasureNotActive is its exact
            // complement for measurements.
            IObjectDefinition definition = Dictionary.GetObjectByID(smallObject.DefinitionId);

            if (definition == null || definition.Type != ObjectType.Measurement)
            {
                return false;
            }

            if (GetAnyIecAddress(smallObject) == 0 && !IsTUMeasure(smallObject) && !IsTSMeasure(smallObject) && !IsTITMeasure(smallObject))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Non-measurements are false here as well, so they count as neither active nor inactive
        /// and UpdateDeviceMeasures ignores them.
        /// </summary>
        private bool IsMeasureNotActive(SmallObject smallObject)
        {
            IObjectDefinition definition = Dictionary.GetObjectByID(smallObject.DefinitionId);

            if (definition == null || definition.Type != ObjectType.Measurement)
            {
                return false;
            }

            if (GetAnyIecAddress(smallObject) == 0 && !IsTUMeasure(smallObject) && !IsTSMeasure(smallObject) && !IsTITMeasure(smallObject))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The group is the part of IEC_OPC_NAME before the first '.', or before the first space
        /// when the name has no dot. Example: "ТС.Вход1" gives "ТС", "Журналы_файлами 1" gives
        /// "Журналы_файлами", and a missing name gives "".
        /// </summary>
        private string GroupName(SmallObject srcObject)
        {
            string paramname = srcObject.Get(PropertyType.IEC_OPC_NAME, string.Empty);
            string groupname = string.Empty;
            if (!paramname.Contains('.'))
            {
                groupname = paramname.Split(new char[] { ' ' }).First();
            }
            else
            {
                groupname = paramname.Split(new char[] { '.' }).First();
            }
            return groupname;
        }

        /// <summary>
        /// defaultFullIECAddress has the form type|base, optionally followed by ",hi|lo". The
        /// second pair is appended as eight hex digits. Example: "65530|12,1|2" gives
        /// paramAddressEx "65530" and paramAddress "12,0x00010002".
        /// </summary>
        private static void GetParamAddress(IObjectDefinition measureDefinition, out string paramAddress, out string paramAddressEx)
        {
            string[] addresses = measureDefinition.Get(PropertyType.defaultFullIECAddress, string.Empty).Split(new char[] { ',' });
            string[] parts = addresses[0].Split(new[] { '|' });
            paramAddress = parts[1]; // БА
            paramAddressEx = parts[0]; // тип
            if (addresses.Length >= 2)
            {
                parts = addresses[1].Split(new[] { '|' });
                paramAddress = string.Format("{0},0x{1:X4}{2:X4}", paramAddress, System.Convert.ToInt32(parts[0]), System.Convert.ToInt32(parts[1]));
            }
        }

        /// <summary>
        /// Same parsing as the definition overload, but read from the object. Empty strings come
        /// back when the object is null or the first pair has no '|'.
        /// </summary>
        private static void GetParamAddress(SmallObject smObject, out string paramAddress, out string paramAddressEx)
        {
            paramAddress = string.Empty;
            paramAddressEx = string.Empty;
            if (smObject == null)
            {
                return;
            }
            string[] addresses = smObject.Get(PropertyType.defaultFullIECAddress, string.Empty).Split(new char[] { ',' });
            string[] parts = addresses[0].Split(new[] { '|' });
            if (parts.Length < 2)
            {
                return;
            }
            paramAddress = parts[1]; // БА
            paramAddressEx = parts[0]; // тип
            if (addresses.Length >= 2)
            {
                parts = addresses[1].Split(new[] { '|' });
                paramAddress = string.Format("{0},0x{1:X4}{2:X4}", paramAddress, System.Convert.ToInt32(parts[0]), System.Convert.ToInt32(parts[1]));
            }
        }

        /// <summary>
        /// A measure is auto-created when the type part of its address, after trimming, equals
        /// "65530". Measures without a parsable address are not.
        /// </summary>
        private static bool IsAutoCreatedMeasurement(SmallObject srcMeasure)
        {
            string paramAddress, paramAddressEx;
            GetParamAddress(srcMeasure, out paramAddress, out paramAddressEx);
            if (!string.IsNullOrWhiteSpace(paramAddressEx))
            {
                return paramAddressEx.Trim() == DefaultAutoCreatedIUParamAddressEx.ToString();
            }
            return false;
        }

        /// <summary>
        /// Adds the property only when no Property child with that DicID exists, and never changes
        /// an existing value.
        /// </summary>
        private void AddIfNotExistOPCBaseProperty(XElement xElement, object value, OPCBase.PropertyType dicId)
        {
            if (GetChildObjectByAttribute(xElement, _nodeNameProperty, _attributeDicID, (int)dicId) != null)
            {
                return;
            }
            AddProperty(xElement, dicId, value);
        }

        /// <summary>
        /// Updates the Value of the first Property child with this DicID, or adds a new property
        /// through AddProperty when there is none. Calling it twice therefore never duplicates a
        /// property.
        /// </summary>
        private void SetValueToOPCBaseProperty(XElement xElement, object value, OPCBase.PropertyType dicId)
        {
            XElement childElement = GetChildObjectByAttribute(xElement, _nodeNameProperty, _attributeDicID, (int)dicId);
            if(childElement != null)
            {
                childElement.SetAttributeValue(_attributeValue, value);
            }
            else
            {
                AddProperty(xElement, dicId, value);
            }
        }

        /// <summary>
        /// Scaling and calculation settings are copied only for the data types listed below.
        /// Measures without an IU_dataType property are skipped entirely.
        /// </summary>
        private void UpdateAnalogMeasureProperties(SmallObject srcMeasure, XElement xElement)
        {
            if (Dictionary.GetObjectByID(srcMeasure.DefinitionId) == null)
            {
                return;
            }

            bool isEstimatedDataType = false;

            IEnumerable<SmallProperty> props = srcMeasure.Properties.Where(p => p.Type == PropertyType.IU_dataType);
            if (props.Count() > 0)
            {
                var dataType = (IU_TData)props.First().GetRawValue();
                switch (dataType)
                {
                    case IU_TData.TC_Invalid:
                    case IU_TData.without_Flags:
                    case IU_TData.TS_and_QF:
                    case IU_TData.TS_and_UutUitQF:
                    case IU_TData.with_QF:
                    case IU_TData.TS_cp24_and_QF:
                    case IU_TData.TS_cp56_and_QF:
                    case IU_TData.TI_Normalized:
                    case IU_TData.TI_Scaled:
                    case IU_TData.TI_Float:
                        isEstimatedDataType = true;
                        break;
                }
            }

            if (!isEstimatedDataType)
            {
                return;
            }

            // Each of the seven analog settings maps one to one onto an ObjectConfiguration
            // property, and null raw values are skipped.
            foreach (SmallProperty property in srcMeasure.Properties)
            {
                object obj = property.GetRawValue();
                if (obj == null)
                {
                    continue;
                }

                switch (property.Type)
                {
                    case PropertyType.Norm_dat:         SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.ObjectConfiguration_Norm_dat); break;
                    case PropertyType.Period_dat:       SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.ObjectConfiguration_Period_dat); break;
                    case PropertyType.Koef_kor:         SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.ObjectConfiguration_Koef_kor); break;
                    case PropertyType.pereschet_value:  SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.ObjectConfiguration_pereschet_value); break;
                    case PropertyType.calc:             SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.ObjectConfiguration_calc); break;
                    case PropertyType.operand:          SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.ObjectConfiguration_operand); break;
                    case PropertyType.operation:        SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.ObjectConfiguration_operation); break;
                }
            }
        }

        private void SetIECAddressToOPCBaseProperty(XElement xElement, int iecAddress)
        {
            // Все обычные IECBasicAddress считаются таковыми как минимум, если превышают 29.
            // Это связано с заполнением полей в клиентском конфигураторе (начиная с 29).
            // к сожалению не всегда в проектах пользуются автоматическим заполнением.
            // определение связанно с дефектом №2804
            // Поиск минимального адреса
            if (iecAddress > CountDefaultIECAddresses)
            {
                // Example: addresses 130 and then 140 make MinIECAddress 101, and a later 20
                // leaves it unchanged but is still written as the element's address.
                if (MinIECAddress == 0 || ((iecAddress - CountDefaultIECAddresses) < MinIECAddress))
                {
                    MinIECAddress = iecAddress - CountDefaultIECAddresses;
                }
            }
            SetValueToOPCBaseProperty(xElement, iecAddress, OPCBase.PropertyType.ObjectConfiguration_IECADRESS);
        }

        /// <summary>
        /// Copies one measure's settings onto its existing XML element, choosing which IEC address
        /// to write for this converter's center. Addresses that the base-plus-group rule can
        /// rebuild are left out.
        /// </summary>
        private void UpdateMeasureProperties(SmallObject srcDevice, SmallObject srcMeasure, XElement xElement)
        {
            if (Dictionary.GetObjectByID(srcMeasure.DefinitionId) == null)
            {
                return;
            }

            // DTS group measures are recognised by definition id; this changes the group-number
            // property and which property feeds InformationObjectIEC104GroupId.
            bool isDTS = (srcMeasure.DefinitionId == Obj.GroupDTS);
                
            IEnumerable<SmallProperty> properties_signalBypassBan = srcMeasure.Properties.Where(p => p.Type == PropertyType.Block);
            // With no Block property the flag counts as true, so group ids are copied.
            bool signalBypassBan = (properties_signalBypassBan != null && properties_signalBypassBan.Count() > 0) ? properties_signalBypassBan.First().GetValue(false) : true;

            var properties_fileName = srcMeasure.Properties.Where(p => p.Type == PropertyType.IEC_OPC_NAME);
            // File-journal measures, named with the "Журналы_файлами" prefix, skip the name,
            // masks, 104 address, visibility and analog settings.
            bool fileFormat = (properties_fileName != null && properties_fileName.Count() > 0) ? properties_fileName.First().GetValue(string.Empty).StartsWith(JornalFiles) : false;

            bool isTI = IsTITMeasure(srcMeasure);

            var propertiesA = srcDevice.Properties.Where(p => ((int)p.Type) == 362);
            int iecAddrA = (propertiesA != null && propertiesA.Count() > 0) ? propertiesA.First().GetValue(0) : 0;

            bool isTS = IsTSMeasure(srcMeasure);

            var propertiesB = srcDevice.Properties.Where(p => ((int)p.Type) == 363);
            int iecAddrB = (propertiesB != null && propertiesB.Count() > 0) ? propertiesB.First().GetValue(0) : 0;

            bool isTU = IsTUMeasure(srcMeasure);

            var propertiesC = srcDevice.Properties.Where(p => ((int)p.Type) == 364);
            int iecAddrC = (propertiesC != null && propertiesC.Count() > 0) ? propertiesC.First().GetValue(0) : 0;

            // The base is the device's property 362 for DTS and telemetry, 363 for telesignal and
            // 364 for telecontrol, in that order of priority. It is 0 otherwise.
            int iecAddr = isDTS || isTI ? iecAddrA :
                            isTS ? iecAddrB :
                            isTU ? iecAddrC :
                            0;
            // The group number comes from property type 2213 for DTS measures and 394 for the
            // others, with 0 when missing.
            var properties_iGrNum = srcMeasure.Properties.Where(p => isDTS ? ((int)p.Type) == 2213 : ((int)p.Type) == 394);
            int iGrNum = (properties_iGrNum != null && properties_iGrNum.Count() > 0) ? properties_iGrNum.First().GetValue(0) : 0;

            bool IsAutoCreatedMeasur = IsAutoCreatedMeasurement(srcMeasure);
            foreach (SmallProperty property in srcMeasure.Properties)
            {
                object obj = property.GetRawValue();
                if (obj == null)
                {
                    continue;
                }

                int value;
                bool isInt = int.TryParse(obj.ToString(), out value);
                // Non-bool raw values give 0, so for these flags only real booleans can produce 1.
                int boolValue = ((obj is bool) ? (bool)obj : false).ToInt();

                switch (property.Type)
                {
                    case PropertyType.ProgramName:
                        if (!fileFormat)
                        {
                            SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.IunName);
                        }
                        SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.ObjectConfiguration_DictName);
                        break;
                    // Auto-created measures always get time synchronisation 1, whatever their own
                    // flag says.
                    case PropertyType.CP56Time2a_control: SetValueToOPCBaseProperty(xElement, (IsAutoCreatedMeasur ? IsAutoCreatedMeasur.ToInt() : boolValue), OPCBase.PropertyType.sinchronizeTime); break;
                    case PropertyType.Inverse_control: SetValueToOPCBaseProperty(xElement, boolValue, OPCBase.PropertyType.signalInvert); break; // Обратный контроль
                    case PropertyType.MaskExp:
                        if (!fileFormat)
                        {
                            obj = MaskGroupToOpcString(srcMeasure.Get<uint>(PropertyType.MaskExp, 0));
                            SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.SummaryBitMask);
                        }
                        break;
                    case PropertyType.Mask:
                        if (!fileFormat)
                        {
                            obj = MaskToOpcString(srcMeasure.Get<uint>(PropertyType.Mask, 0), offset: 1);
                            SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.SignalBitMask);
                        }
                        break;
                    case PropertyType.IEC_address:
                        // An address equal to base plus group number is skipped. Example: base 100
                        // and group 5 skip 105 but write 107. With base 0 every integer address is
                        // written.
                        if (isInt && (iecAddr != 0) && (iecAddr + iGrNum) == value)
                            continue;
                        SetIECAddressToOPCBaseProperty(xElement, value);
                        break;
                    case PropertyType.ADUTag_availablebyAB:
                        // Only the property matching _centerIndex is written, here center 0.
                        // Integer values for other centers are skipped, and so are values equal to
                        // base plus group number.
                        if (isInt && (_centerIndex != 0 || ((iecAddr != 0) && (iecAddr + iGrNum) == value)))
                            continue;

                        SetIECAddressToOPCBaseProperty(xElement, value);
                        break;
                    case PropertyType.ADUTag_availablebyBA:
                        if (isInt && (_centerIndex != 1 || ((iecAddr != 0) && (iecAddr + iGrNum) == value)))
                            continue;

                        SetIECAddressToOPCBaseProperty(xElement, value);
                        break;
                    case PropertyType.ADUTag_availablebyCA:
                        if (isInt && (_centerIndex != 2 || ((iecAddr != 0) && (iecAddr + iGrNum) == value)))
                            continue;

                        SetIECAddressToOPCBaseProperty(xElement, value);
                        break;
                    case PropertyType.ADUTag_availablebyBC:
                        if (isInt && (_centerIndex != 3 || ((iecAddr != 0) && (iecAddr + iGrNum) == value)))
                            continue;

                        SetIECAddressToOPCBaseProperty(xElement, value);
                        break;
                    case PropertyType.ADUTag_availablebyAC:
                        if (isInt && (_centerIndex != 4 || ((iecAddr != 0) && (iecAddr + iGrNum) == value)))
                            continue;

                        SetIECAddressToOPCBaseProperty(xElement, value);
                        break;
                    case PropertyType.ADUTag_availablebyCB:
                        if (isInt && (_centerIndex != 5 || ((iecAddr != 0) && (iecAddr + iGrNum) == value)))
                            continue;

                        SetIECAddressToOPCBaseProperty(xElement, value);
                        break;
                    case PropertyType.ADUTag_availablebyABC:
                        if (isInt && (_centerIndex != 6 || ((iecAddr != 0) && (iecAddr + iGrNum) == value)))
                            continue;

                        SetIECAddressToOPCBaseProperty(xElement, value);
                        break;
                    case PropertyType.ADUTag_availablebyACBA:
                        if (isInt && (_centerIndex != 7 || ((iecAddr != 0) && (iecAddr + iGrNum) == value)))
                            continue;

                        SetIECAddressToOPCBaseProperty(xElement, value);
                        break;
                    case PropertyType.receiveGroupByIEC104:
                        // The two group-id sources exclude each other: non-DTS measures use
                        // receiveGroupByIEC104 and DTS measures use IU_tk_number, both only while
                        // Block is true or missing.
                        if (!isDTS & signalBypassBan)
                        {
                            SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.InformationObjectIEC104GroupId);
                        }
                        break;
                    case PropertyType.IU_tk_number:
                        if (isDTS & signalBypassBan)
                        {
                            SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.InformationObjectIEC104GroupId);
                        }
                        break;
                    case PropertyType.IU_igr_num:
                        if (!fileFormat)
                        {
                            SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.address104);
                        }
                        break;
                    case PropertyType.loopUnitVisualizationNecessity:
                        if (!fileFormat)
                        {
                            SetValueToOPCBaseProperty(xElement, obj, OPCBase.PropertyType.ShowInOPC);
                        }
                        break;
                }
            }

            // Analog settings come last, after all per-property values have been written.
            if (!fileFormat)
            {
                UpdateAnalogMeasureProperties(srcMeasure, xElement);
            }
        }

        /// <summary>
        /// Brings the group objects under the device element into line with the source measures.
        /// Active measures update their matching children, DTS children are created when missing,
        /// and children named after inactive measures are removed. Children that match neither stay
        /// untouched.
        /// </summary>
        private void UpdateDeviceMeasures(SmallObject srcDevice, XElement xElement)
        {
            if (srcDevice.Links == null)
            {
                return;
            }

            // Active measures are grouped by GroupName for updating. Inactive ones are grouped
            // separately and used only to decide which existing children to delete.
            IEnumerable<SmallLink> groupMeasures = srcDevice.Links.Where(l => IsMeasure(l.To));

            IEnumerable<IGrouping<string, SmallObject>> measures = (from l in srcDevice.Links
                                                                    where IsMeasureNotActive(l.To)
                                                                    select l.To).GroupBy(GroupName);

            IEnumerable<IGrouping<string, SmallObject>> groupMeasuresGroupsSignal = (from l in groupMeasures
                                                                                     select l.To).GroupBy(GroupName);

            List<string> aboutAddGroupList = new List<string>();

            foreach (IGrouping<string, SmallObject> group_measure_L1 in groupMeasuresGroupsSignal) // TYPE           Группа_ДТС, Журналы_файлами
            {
                // ГРУППЫ

                if (string.IsNullOrEmpty(group_measure_L1.Key))
                    continue;

                string group_measure_name = group_measure_L1.Key;
                bool isDTS = (group_measure_name == DTS);
                // The file-journal group is looked up with DicUserID 579; every other group,
                // including DTS, uses 25.
                int dicUserId = (group_measure_name == JornalFiles) ? 579 : 25;
                XElement groupObject = GetChildObjectByAttributes(xElement, _nodeNameObject, _attributeName, group_measure_name, _attributeDicUserID, dicUserId);
                if (groupObject == null)
                {
                    // Only the DTS group is created when missing. Other active groups without an
                    // existing element are skipped and are not added to aboutAddGroupList.
                    if (!isDTS)
                    {
                        continue;
                    }

                    // The created group is named "Группа_ДТС", takes the next free Number among
                    // the device's DicUserID 25 objects, and gets GroupIUDicParentID as its parent
                    // id.
                    groupObject = new XElement(_nodeNameObject);
                    groupObject.SetAttributeValue(_attributeName, GroupDTS);
                    groupObject.SetAttributeValue(_attributeDicParentID, GroupIUDicParentID);
                    groupObject.SetAttributeValue(_attributeDicUserID, 25);
                    groupObject.SetAttributeValue(_attributeNumber, GetFreeObjectNumber(xElement, _nodeNameObject, _attributeDicUserID, 25));
                    groupObject.SetAttributeValue(_attributeDescription, string.Empty);
                    xElement.Add(groupObject);
                }


                if (isDTS)
                {
                    foreach (SmallObject dtsMeasure in group_measure_L1) // TYPE ДТС
                    {
                        // Each DTS measure needs one child Object with DicUserID 49 whose Number
                        // is the measure's OPC_IO_tag. Measures sharing a number share one child.
                        int cmd_dts_number = dtsMeasure.Get(PropertyType.OPC_IO_tag, 0); // 775, номер

                        // The lookup runs only once the group has children; in an empty group the
                        // child is created directly.
                        XElement addTsObject = groupObject.FirstNode != null ? GetChildObjectByAttributes(groupObject, _nodeNameObject, _attributeNumber, cmd_dts_number, _attributeDicUserID, 49) : null;
                        if (addTsObject == null)
                        {
                            addTsObject = new XElement(_nodeNameObject);
                            // Name is "ДТС_" plus the number as two digits, for example 7 gives
                            // "ДТС_07", followed by a fixed set of default properties.
                            addTsObject.SetAttributeValue(_attributeName, string.Format(FormatDTS, DTS, cmd_dts_number));
                            addTsObject.SetAttributeValue(_attributeDicParentID, GroupIUDicParentID);
                            addTsObject.SetAttributeValue(_attributeDicUserID, 49); // TYPE ДТС
                            addTsObject.SetAttributeValue(_attributeNumber, cmd_dts_number);
                            addTsObject.SetAttributeValue(_attributeDescription, string.Empty);
                            AddProperty(addTsObject, OPCBase.PropertyType.ValueViaIEC104, 0);            // 289 
                            AddProperty(addTsObject, OPCBase.PropertyType.MaskValue, 0);                 // 294
                            AddProperty(addTsObject, OPCBase.PropertyType.BitMask, 0);                   // 295
                            AddProperty(addTsObject, OPCBase.PropertyType.Block, 0);                      // 7231
                            AddProperty(addTsObject, OPCBase.PropertyType.Validity, 0);                 // 2036
                            AddProperty(addTsObject, OPCBase.PropertyType.sinchronizeTime, 1);          // 7541
                            AddProperty(addTsObject, OPCBase.PropertyType.InformationObjectIEC104stateDescription, string.Empty); // 7230
                            AddProperty(addTsObject, OPCBase.PropertyType.InformationObjectIEC104stateDescriptionTrigger, string.Empty); // 7237
                            groupObject.Add(addTsObject);
                        }
                    }
                }

                aboutAddGroupList.Add(group_measure_name);

                // ИЗМЕРЕНИЯ

                IGrouping<string, SmallObject> measure = null;
                // The inactive measures of the same group, if any, are used below to decide which
                // existing children to delete.
                IEnumerable<IGrouping<string, SmallObject>> parametrTypeGroup = measures.Where(g => g.Key == group_measure_name);

                if (parametrTypeGroup.Count() > 0)
                {
                    measure = parametrTypeGroup.First();
                }

                List<SmallObject> UpdatedSmallObjectMeasures = new List<SmallObject>();

                XNode xnode = null;
                XNode xnodeGroup = groupObject.FirstNode;
                XNode nextNodeGroup;
                XAttribute attrNumber;
                // Removal is deferred by one step: a child marked for deletion is removed only
                // after its NextNode has been read, so the walk continues past it. The last mark
                // is removed after the loop.
                do
                {
                    // логическое удаление
                    if (xnode != null)
                    {
                        xnode.Remove();
                        xnode = null;
                    }
                    if (xnodeGroup == null)
                    {
                        break;
                    }

                    if (xnodeGroup is XElement)
                    {
                        XElement xnodeElement = xnodeGroup as XElement;
                        if (xnodeElement.Name == _nodeNameObject)
                        {
                            XAttribute xnodeAttr = xnodeElement.Attribute(_attributeName);
                            // A child named "Вход1" in group "ТС" is matched against the measure
                            // name "ТС.Вход1". A child without a Name is matched against the bare
                            // group name.
                            string searchMeasureName = group_measure_name + (xnodeAttr != null ? "." + xnodeAttr.Value : string.Empty);

                            attrNumber = xnodeElement.Attribute(_attributeNumber);

                            // Non-DTS children are matched to active measures by full name; DTS
                            // children by OPC_IO_tag equal to their Number. A DTS child without a
                            // Number matches nothing.
                            IEnumerable<SmallObject> ms = group_measure_L1.Where(m => !isDTS ? m.Properties.Any(p => p.Type == PropertyType.IEC_OPC_NAME && p.GetRawValue().ToString() == searchMeasureName) : (attrNumber != null ? m.Properties.Any(p => p.Type == PropertyType.OPC_IO_tag && p.GetValue(0) == Int32.Parse(attrNumber.Value)) : false));
                            // A child without an active match is deleted only when an inactive
                            // measure carries its name; otherwise it is kept unchanged.
                            if (ms.Count() == 0 && measure != null)
                            {
                                if (measure.Where(m => m.Properties.Any(p=>p.Type == PropertyType.IEC_OPC_NAME && p.GetRawValue().ToString() == searchMeasureName)).Count() > 0)
                                {
                                    xnode = xnodeGroup; // удаляем
                                }
                            }
                            else if (ms.Count() != 0)
                            {
                                SmallObject m = ms.First();
                                UpdatedSmallObjectMeasures.Add(m);
                                UpdateMeasureProperties(srcDevice, m, xnodeElement);
                            }
                        }
                    }
                    // Node order is not affected by marking, since the marked node is still
                    // attached when its NextNode is read.
                    nextNodeGroup = xnodeGroup.NextNode;
                    xnodeGroup = nextNodeGroup;
                } while (nextNodeGroup != null);
                if (xnode != null)
                {
                    xnode.Remove();
                    xnode = null;
                }
            }
            // Handles inactive groups that the first loop did not process. In their DicUserID 25
            // group object, children named after those inactive measures are removed with the same
            // deferred-removal walk.
            foreach (var group in measures.Where(group => 
                !string.IsNullOrEmpty(group.Key) && !aboutAddGroupList.Any(gn => gn == group.Key)))
            {
                {   // Удаление осталось к примеру для той группы, которая была удалена из проекта
                    XElement groupObject = GetChildObjectByAttributes(xElement, _nodeNameObject, _attributeName, group.Key, _attributeDicUserID, 25);
                    if (groupObject != null)
                    {
                        XNode xnode = null;
                        XNode xnodeGroup = groupObject.FirstNode;
                        XNode nextNodeGroup;
                        do
                        {
                            // логическое удаление
                            if (xnode != null)
                            {
                                xnode.Remove();
                                xnode = null;
                            }
                            if (xnodeGroup == null)
                            {
                                break;
                            }

                            if (xnodeGroup is XElement)
                            {

                                XElement xnodeElement = xnodeGroup as XElement;
                                if (xnodeElement.Name == _nodeNameObject)
                                {
                                    XAttribute xnodeAttr = xnodeElement.Attribute(_attributeName);
                                    string searchMeasureName = group.Key + "." + xnodeAttr.Value;
                                    if (group.Where(m =>
                                        m.Properties.Any(p => p.Type == PropertyType.IEC_OPC_NAME && p.GetRawValue().ToString() == searchMeasureName)).Count() > 0)
                                    {
                                        xnode = xnodeGroup;
                                    }
                                }
                            }
                            nextNodeGroup = xnodeGroup.NextNode;
                            xnodeGroup = nextNodeGroup;
                        } while (nextNodeGroup != null);
                        if (xnode != null)
                        {
                            xnode.Remove();
                            xnode = null;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Assigns the IU element its number and name, then fills it in a fixed order: measures,
		/// base IEC addresses on the source device, then device properties. The final number comes
		/// back through the ref parameter.
		/// </summary>
		protected XElement UpdateIU(SmallObject srcDevice, IObjectDefinition deviceDefinition, SmallObject srcChannel, XElement xDevice, ref int number)
		{
			// The incoming number is first moved up to the next free one.
			number = GetFreeNumberGroupIU(number);
            //предпочесть номер из свойства
            var propertiesDeviceNumber = srcDevice.Properties.Where(p => ((int)p.Type) == 1718);
            int deviceNumber = (propertiesDeviceNumber != null && propertiesDeviceNumber.Count() > 0) ? propertiesDeviceNumber.First().GetValue(0) : 0;
            // A source value of property type 1718 between 1 and 999 replaces the free number as
            // is, without the busy check.
            if(deviceNumber > 0 && deviceNumber < 1000)
            {
                number = deviceNumber;
            }
            // The prefix is the definition's SwitcherName with trailing '$' removed. Example:
            // "ИУ$" with number 7 gives "ИУ_007".
            string iuName = deviceDefinition.Get(PropertyType.SwitcherName, string.Empty).TrimEnd(new[] { '$' }) + "_{0:D3}";
			
			iuName = string.Format(iuName, number);

            // A non-blank value of property type 411 becomes the Description attribute; otherwise
            // the existing description stays.
            var iuDescription = srcDevice.Properties.Where(p => ((int)p.Type) == 411);

            if (iuDescription != null && iuDescription.Count() > 0)
            {
                var iuDescriptionVal = iuDescription.First().GetValue(string.Empty);
                if (!string.IsNullOrWhiteSpace(iuDescriptionVal))
                {
                    xDevice.SetAttributeValue(_attributeDescription, iuDescriptionVal);
                }
            }

            // A non-blank value of property type 1787 replaces the prefix but keeps the
            // three-digit number, for example "Щит" and 7 give "Щит_007".
            var iuNameProperty = srcDevice.Properties.Where(p => ((int)p.Type) == 1787);
            if (iuNameProperty != null && iuNameProperty.Count() > 0)
            {
                var iuNameVal = iuNameProperty.First().GetValue(string.Empty); ;
                if (!string.IsNullOrWhiteSpace(iuNameVal))
                {
                    iuName = string.Format("{0}_{1:D3}", iuNameVal, number);
                }
            }

			xDevice.SetAttributeValue(_attributeName, iuName);
            xDevice.SetAttributeValue(_attributeNumber, number);
            // Recorded as busy so later devices handled by this converter skip this number.
            UpdateGroupIUBusyNumber(number);
            // Read later by UpdateObjectProperties for UseOnUSP; -1 when the channel has no
            // NumberCommunicationChannel.
            NumberChannel = srcChannel.Get(PropertyType.NumberCommunicationChannel, -1);
            
            // Measures are processed before UpdateBaseIECAddresses because
            // SetIECAddressToOPCBaseProperty updates MinIECAddress, which that step reads; it starts
            // again from 0 for each device, so a device's base follows its own measures only.
            MinIECAddress = 0;
            UpdateDeviceMeasures(srcDevice, xDevice);

            UpdateBaseIECAddresses(srcDevice);
            // Must follow UpdateBaseIECAddresses, because the configuration child copies the base
            // IEC addresses from the source device after they have been lowered.
            UpdateObjectProperties(srcDevice, xDevice);
			
			return xDevice;
		}
        #endregion
        #region Обычные методы

        /// <summary>
        /// Получить, находящийся выше по иерархии (т.е. в Device) объект Channel
        /// </summary>
        /// <returns></returns>
        private SmallObject GetChannel(SmallObject srcDeviceAgent)
        {
            // Returns the first linked object whose definition is of type Channel, or null when
            // the agent has no links or none is a channel.
            if (srcDeviceAgent.Links == null)
                return null;

            foreach (SmallLink l in srcDeviceAgent.Links)
            {
                SmallObject o = l.To;
                IObjectDefinition def = Dictionary.GetObjectByID(o.DefinitionId);
                if (def != null && def.Type == ObjectType.Channel)
                {
                    return o;
                }
            }
            return null;
        }

        /// <summary>
        /// These overrides pass straight through to ConverterXMLBase and add no behaviour of their
        /// own.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        #endregion Methods
        #endregion Helpers
	}
}
