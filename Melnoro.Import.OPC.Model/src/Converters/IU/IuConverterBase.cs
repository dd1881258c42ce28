/*
 * Turns a configurator device agent under a controller into OPC objects: a numbered IU port
 * channel and an IU device with measure groups, a state object and a configuration object. Convert
 * is the entry point. It checks that the agent is a mode-setter exhibitor device, finds the
 * agent's enabled IEC device and its first controller logic channel, and looks for another agent
 * of definition 200153 under the same controller that links the same device, which marks reserve
 * use. The first user of a device gets the full channel and device. A later reserve user only adds
 * interface properties to the channel object stored for that device. The static maps
 * StorageChannel and NameAll are shared by all instances and are cleared whenever an instance is
 * constructed, while the reserve flags live only for the span of one Convert call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.ImportExport;
using Melnoro.Model.KP;
using OPCBase;
using PropertyType = Grid.PropertyType;
using ObjectType = Grid.ObjectType;
using IDictionary = Grid.IDictionary;
using IObjectDefinition = Grid.IObjectDefinition;

namespace Melnoro.Import.OPC.Model.Converters.IU
{
    internal class IuConverterBase : ConverterBase
    {
        /// <summary>
        /// Set by CreateChannel to the channel's OutputBranch number and read by
        /// AddDeviceProperties for ConfigIecNumberObject. Convert builds the channel before the
        /// device, so the device normally receives the port of the same call. When CreateChannel
        /// returns early because the number is not positive, the value left by an earlier call
        /// remains.
        /// </summary>
        protected int NumPortIuToWrite;
        /// <summary>
        /// True only in a Convert call that found reserve use and registered the device in
        /// _storageDevices for the first time. Convert resets it to false at the end.
        /// </summary>
        protected bool CheckingUniqueness;
        /// <summary>
        /// True during a Convert call when another agent of definition 200153 under the same
        /// controller links to the same device. Convert resets it to false before returning.
        /// </summary>
        protected bool CheckingReserv;

        #region Converter states

        /// <summary>
        /// Центр обмена, для которого экспортируются объекты.
        /// Значение задает индекс поля EC0...EC7, из которого берется IEC-адрес измерения.
        /// </summary>
        protected readonly int _centerIndex;

        /// <summary>
        /// Sub-folders of the measure group being built. AddDeviceMeasures sets them to null for
        /// every group and creates them only for the groups named "Сигналы" and "Состояния".
        /// AddMeasure reads them to decide where each measure goes.
        /// </summary>
        private OpcObject _inputFolder;
        private OpcObject _outputFolder;
        private OpcObject _signsAccidents;
        #endregion Converter states

        /// <summary>
        /// Devices already registered as reserve-shared, each mapped to its channel. The presence
        /// of a key here decides whether CheckingUniqueness becomes true.
        /// </summary>
        private readonly Dictionary<SmallObject, SmallObject> _storageDevices;
        /// <summary>
        /// Maps each device passed to Convert to the channel found for its agent. A later agent of
        /// the same device overwrites the entry. Derived classes can read it.
        /// </summary>
        protected readonly Dictionary<SmallObject, SmallObject> DeviceVsChannel;

        #region Converter statics

        /// <summary>
        /// Maps exact group or measure names to alternate names. These are joined with '|' and
        /// written to SVE2000FieldIedName on the matching group or measure object.
        /// </summary>
        private static readonly Dictionary<string, string[]> ObjectNameSynonims;
        /// <summary>
        /// A single shared empty result, so callers can test Any() without a null check.
        /// </summary>
        private static readonly string[] NoSynonyms;
        /// <summary>
        /// Static map from each device to the first channel object created for it. A later reserve
        /// user of the same device finds that object here and adds properties to it instead of
        /// creating a new channel.
        /// </summary>
        private static readonly Dictionary<SmallObject, OpcObject> StorageChannel;
        /// <summary>
        /// Static map keyed by the OutputBranch number as a string. Each value accumulates one "
        /// (Item)" suffix per device converted on that port, so the channel's Item names every such
        /// device.
        /// </summary>
        private static readonly Dictionary<string, string> NameAll;

        /// <summary>
        /// Fills the synonym table once per process. The two storage maps start empty here and are
        /// also cleared by each instance constructor.
        /// </summary>
        static IuConverterBase()
        {
            ObjectNameSynonims = new Dictionary<string, string[]>();
            ObjectNameSynonims["CosФa"] = new[] { "CosFa" };
            ObjectNameSynonims["CosФb"] = new[] { "CosFb" };
            ObjectNameSynonims["CosФc"] = new[] { "CosFc" };
            ObjectNameSynonims["CosФсумм"] = new[] { "CosF" };
            ObjectNameSynonims["Pсумм"] = new[] { "P" };
            ObjectNameSynonims["Qсумм"] = new[] { "Q" };
            ObjectNameSynonims["Sсумм"] = new[] { "S" };
            ObjectNameSynonims["T"] = new[] { "Температура" };
            ObjectNameSynonims["Телекоманды"] = new[] { "Телеуправление" };
            ObjectNameSynonims["Выход_01_вкл"] = new[] { "ТУ_Вых1_вкл" };
            ObjectNameSynonims["Выход_01_откл"] = new[] { "ТУ_Вых1_откл" };
            ObjectNameSynonims["Выход_02_вкл"] = new[] { "ТУ_Вых2_вкл" };
            ObjectNameSynonims["Выход_02_откл"] = new[] { "ТУ_Вых2_откл" };
            ObjectNameSynonims["Объект_01"] = new[] { "ТУ_Объект1" };
            ObjectNameSynonims["Объект_02"] = new[] { "ТУ_Объект2" };
            ObjectNameSynonims["Архив_ТС"] = new[] { "Соб_38_ТС" };
            ObjectNameSynonims["Архив_ТУ"] = new[] { "Соб_39_ТУ" };
            NoSynonyms = new string[] { };
            StorageChannel = new Dictionary<SmallObject, OpcObject>();
            NameAll = new Dictionary<string, string>();
        }
        #endregion Converter statics


        /// <summary>
        /// centerIndex selects which EC field (EC0 plus the index) supplies IEC addresses, both for
        /// filtering measures and for writing their addresses.
        /// </summary>
        public IuConverterBase(IDictionary dictionary, int centerIndex, bool scada)
            : base(dictionary, scada)
        {
            _centerIndex = centerIndex;
            _storageDevices = new Dictionary<SmallObject, SmallObject>();
            DeviceVsChannel = new Dictionary<SmallObject, SmallObject>();
            // Clearing the static maps here discards channels and name suffixes left by any
            // earlier converter. A converter created while another is still in use wipes that
            // converter's maps too.
            StorageChannel.Clear();
            NameAll.Clear();
        }

        /// <summary>
        /// Returns null when the agent is not an IU device, has no matching device, the device is
        /// unsupported, or no channel is found. Otherwise it returns a list that may be empty. The
        /// channel is built before the device because the device reads NumPortIuToWrite. Example:
        /// agents A and B, both of definition 200153, link device D. Convert(A) sees B linking D,
        /// registers D and builds the channel and the device. Convert(B) then sees A linking D,
        /// finds D already registered, and only updates the stored channel.
        /// </summary>
        public virtual IEnumerable<OpcObject> Convert(SmallObject controller, SmallObject srcDeviceAgent)
        {
            if (!IsIuDevice(srcDeviceAgent, Dictionary))
                return null;

            IObjectDefinition deviceDefinition;
            var srcDevice = GetDevice(srcDeviceAgent, Dictionary, out deviceDefinition);
            if (srcDevice == null) 
                return null;
            if (!SupportedDevice(srcDevice))
                return null;

            var srcChannel = GetChannel(srcDeviceAgent);
            if (srcChannel == null)
                return null;

            // Recorded before the reserve scan, so every device that passes the checks appears
            // here even when no OPC object is produced for it.
            DeviceVsChannel[srcDevice] = srcChannel;

            // Only links to other agents of definition 200153 are checked. The agent being
            // converted is excluded, so a device used by a single agent never sets CheckingReserv.
            foreach (SmallLink link1 in controller.Links)
            {
                if (link1.To != srcDeviceAgent && link1.To.DefinitionId == 200153)
                {
                    foreach (SmallLink link2 in link1.To.Links)
                    {
                        if (srcDevice == link2.To)
                        {
                            CheckingReserv = true; // если использован канал резервирования = true
                            if (!_storageDevices.ContainsKey(srcDevice))
                            {
                                _storageDevices.Add(srcDevice, srcChannel);
                                CheckingUniqueness = true; // проверка на то,что это первый прибор, который использует канал резервирования = true
                            }
                        }
                    }
                }
            }

            var results = new List<OpcObject>();
            // ConsistChannel is a hook: the base returns true, and a derived class can suppress
            // the channel object while still building the device.
            if (ConsistChannel(srcChannel))
            {
                var objectChannel = CreateChannel(srcDevice, deviceDefinition, srcChannel);
                if (objectChannel != null)
                    results.Add(objectChannel);
            }

            // Equivalent to !CheckingReserv || CheckingUniqueness. The device object is built for
            // a non-shared device or for the first user of a shared one, and skipped for each
            // later reserve user.
            if ((CheckingReserv && CheckingUniqueness) || (!CheckingReserv))
            {
                var objectIu = CreateIu(srcDevice, deviceDefinition, srcChannel);
                if (objectIu != null)
                    results.Add(objectIu);
            }
    
            // CreateChannel reads both flags during the call, so they must be cleared here for the
            // next agent to start from a non-reserve state.
            CheckingReserv = false;
            CheckingUniqueness = false;
            return results;
        }

        protected virtual bool ConsistChannel(SmallObject srcChannel)
        {
            return true;
        }

        /// <summary>
        /// True only for an exhibitor device of subtype ModeSetter whose Links collection is
        /// non-null. An unknown definition id gives false.
        /// </summary>
        public static bool IsIuDevice(SmallObject @object, IDictionary dictionary)
        {
            var definition = dictionary.GetObjectByID(@object.DefinitionId);
            if (definition == null || definition.Type != ObjectType.ExhibitorDevice)
                return false;
            // ReSharper disable RedundantCast
            if ((int) definition.SubType.ID != (int) DeviceSubtype.ModeSetter)
                // ReSharper restore RedundantCast
                return false;
            return @object.Links != null;
        }

        /// <summary>
        /// Проверяет объект на поддержку фильтром.
        /// Если устройство не поддерживается фильтром, его НЕ следует включать в объекты ИУ, которые будут записаны в конфигурацию.
        /// Прибор не будет учтен среди IEC-приборов, его дочерние объекты - каналы и измерения - тоже не будут нами обработаны и не попадут в конфигурацию.
        /// В результате будет нарушена консистентность объекта Центр-КП относительно внутренних настроек КП.
        /// Чтобы устранить рассогласование, следует добавить необходимые типы каналов и измерений
        /// для фильтрации приборов данного типа в справочнике конвертера.
        /// </summary>
        /// <param name="srcDevice">Объект устройства, которое нужно проверить.</param>
        /// <returns><c>TRUE</c>, если устройство поддерживается, <c>FALSE</c> в противном случае.</returns>
        protected virtual bool SupportedDevice(SmallObject srcDevice)
        {
            // переопределить во всех конвертерах конкретных ИУ
            return true;
        }

        #region Create OpcObject

        /// <summary>
        /// Lookup uses the dictionary's default ordinal comparison, so case or spacing differences
        /// find no synonyms.
        /// </summary>
        private IEnumerable<string> ObjectNameSynonyms(string objectName)
        {
            // Синонимы есть только у имен из словаря
            if (ObjectNameSynonims.ContainsKey(objectName))
                return ObjectNameSynonims[objectName];
            return NoSynonyms;
        }

        #region CreateIu

        /// <summary>
        /// A device user id of 0 yields null, and then none of the children are built. The name is
        /// the definition's WinCCItem with trailing '$' removed and the literal "_{0:D3}" appended;
        /// it is passed to CreateObject with the placeholder still in place. Children are added in
        /// this order: properties, measure groups, state, configuration.
        /// </summary>
        protected virtual OpcObject CreateIu(SmallObject srcDevice, IObjectDefinition deviceDefinition, SmallObject srcChannel)
        {
            var deviceUserId = GetDeviceUserId(srcDevice, deviceDefinition, srcChannel);
            if (deviceUserId == 0)
                return null;
            var deviceName = deviceDefinition.Get(PropertyDefinitionID.WinCCItem, string.Empty).TrimEnd('$') + "_{0:D3}";

            var device = CreateObject(OPCBase.ObjectType.Stuff, deviceUserId, -1, deviceName);
            AddDeviceProperties(srcDevice, deviceDefinition, device);
            AddDeviceMeasures(srcDevice, device);
            AddDeviceState(srcDevice, device);
            AddConfig(srcDevice, device);
            return device;
        }
        #endregion CreateIu

        #region CreateChannel

        /// <summary>
        /// An OutputBranch of 0, negative or absent (default -1) returns null before any reserve
        /// handling, so the reserve branch is also skipped for such channels.
        /// </summary>
        private OpcObject CreateChannel(SmallObject srcDevice, IObjectDefinition deviceDefinition, SmallObject srcChannel)
        {
            var number = srcChannel.Get(PropertyDefinitionID.OutputBranch, -1);
            if (number <= 0)
                return null;

            // First or only user of the port: a new channel is created. Example: OutputBranch 3
            // gives the name "Порт_ИУ_03" and index 3.
            if ((CheckingReserv && CheckingUniqueness) || (!CheckingReserv))
            {
                var channelName = string.Format("Порт_ИУ_{0:D2}", number);
                var channel = CreateObject(OPCBase.ObjectType.Stuff, (short) DeviceType.SetModeKzucp, (short) number,
                    channelName);
                AddProperty(channel, number, OPCBase.PropertyType.FieldNum, ImportAction.None);

                NumPortIuToWrite = number;

                AddPropertyChannel(srcDevice, deviceDefinition, srcChannel, channel);

                // Only the first channel created for a device is stored, and a later reserve user
                // updates that object.
                if (!StorageChannel.ContainsKey(srcDevice))
                    StorageChannel.Add(srcDevice, channel);

                return channel;
            }

            // Later reserve user: if no channel was stored for the device, for example because
            // ConsistChannel suppressed it on the first call, nothing is produced. Otherwise the
            // stored object gets the selected interface's group and number, and Convert adds that
            // same object to its results again.
            if (CheckingReserv && !CheckingUniqueness) // если это прибор, который использует резервный 
            {
                //добавление свойств "InterfacePortGroup" и "InterfaceAddress" для прибора, который использует резервный
                OpcObject channel;
                if (!StorageChannel.TryGetValue(srcDevice, out channel))
                    return null;
                var interf = srcChannel.SelectedInterface();
                AddProperty(channel, ConvertInterface(interf.Group()), OPCBase.PropertyType.ConfigIecAddressMain1, ImportAction.Replace);
                AddProperty(channel, interf.Number(), OPCBase.PropertyType.ConfigIecAddressMain2, ImportAction.Replace);

                // Добавление свойства "Тип ИВК"
                AddProperty(channel, OPCBase.PropertyType.CenterTypeIvk, srcChannel[PropertyType.Ag], ImportAction.Replace);

                return channel;
            }
            return null;
        }

        /// <summary>
        /// Builds the channel's Item from the device definition name plus the suffixes accumulated
        /// for the port. Example: devices with Item "ИУ1" and then "ИУ2" on branch 5 give key "5"
        /// the value " (ИУ1)" and then " (ИУ1) (ИУ2)". The second channel's Item therefore lists
        /// both devices. CreateChannel has already rejected non-positive numbers, so the default 0
        /// never becomes the key.
        /// </summary>
        protected virtual void AddPropertyChannel(SmallObject srcDevice, IObjectDefinition deviceDefinition, SmallObject srcChannel, OpcObject channel)
        {
            // Для того, чтобы избежать дубликатов имен каналов
            string key = srcChannel.Get(PropertyDefinitionID.OutputBranch,0).ToString();
            if (!NameAll.ContainsKey(key))
            {
                NameAll.Add(key, " (" + srcDevice.Get(PropertyDefinitionID.Item, string.Empty) + ")");
            }
            else
            {
                // Removing the entry and adding it again under the same key acts as an in-place
                // append to the stored suffix.
                var temp = NameAll[key];
                NameAll.Remove(key);
                NameAll.Add(key, temp + " (" + srcDevice.Get(PropertyDefinitionID.Item, string.Empty) + ")");
            }

            AddProperty(channel, 870, OPCBase.PropertyType.FieldLineType, ImportAction.None);

            var interfaceGroup = srcChannel.GroupInterface();
            // For the Time interface group, the InterfaceSpeed value is written as a
            // time-correction value instead of a baud rate.
            if (interfaceGroup == KP_InterfaceGroup.Time)
            {
                AddProperty(channel, OPCBase.PropertyType.TimeCorrectionValue, srcChannel[PropertyDefinitionID.InterfaceSpeed], ImportAction.Replace);
            }
            else
            {
                AddProperty(channel, OPCBase.PropertyType.FieldBaudIVK, srcChannel[PropertyDefinitionID.InterfaceSpeed], ImportAction.Replace);
            }

            AddProperty(channel, OPCBase.PropertyType.FieldParity, srcChannel[PropertyDefinitionID.InterfaceParity], ImportAction.Replace);
            AddProperty(channel, OPCBase.PropertyType.FieldBitNum, srcChannel[PropertyDefinitionID.InterfaceDataBits], ImportAction.Replace);
            AddProperty(channel, OPCBase.PropertyType.FieldStopBits, srcChannel[PropertyDefinitionID.InterfaceStopBits], ImportAction.Replace);
            AddProperty(channel, deviceDefinition.Name + NameAll[key], OPCBase.PropertyType.Item, ImportAction.Replace);
            AddProperty(channel, OPCBase.PropertyType.FieldProtocolIVK, srcChannel[PropertyDefinitionID.InterfaceProtocol], ImportAction.Replace);
            AddProperty(channel, OPCBase.PropertyType.FieldTypeIVK, srcChannel[PropertyDefinitionID.ProtocolVariant], ImportAction.Replace);
            AddProperty(channel, OPCBase.PropertyType.FieldPortIu, srcChannel[PropertyType.Ag], ImportAction.Replace);
            // The port interface is written in the numbering produced by ConvertInterface, not as
            // the raw enum value.
            AddProperty(channel, ConvertInterface(interfaceGroup), OPCBase.PropertyType.ConfigInterfacePortKP, ImportAction.Replace);
            AddProperty(channel, srcChannel.NumberInterface(), OPCBase.PropertyType.ConfigInterfaceNumber, ImportAction.Replace);
            AddProperty(channel, OPCBase.PropertyType.FieldIecAddress, srcChannel[PropertyDefinitionID.InterfaceIecAddress], ImportAction.Replace);
        }

        /// <summary>
        /// Maps four interface groups to fixed codes: GOOSE gives 1, Reserv gives 2, Time gives 3
        /// and Primary gives 4. Any other group is written as its own numeric enum value.
        /// </summary>
        private int ConvertInterface(KP_InterfaceGroup interf)
        {
            switch (interf)
            {
                case KP_InterfaceGroup.GOOSE:
                    return 1;
                case KP_InterfaceGroup.Reserv:
                    return 2;
                case KP_InterfaceGroup.Primary:
                    return 4;
                case KP_InterfaceGroup.Time:
                    return 3;
            }
            return (int) interf;
        }
        #endregion CreateChannel

        #region AddOscillograms
        /// <summary>
        /// Adds one oscillogram group holding count children with user id 41, numbered 1 to count.
        /// When count is zero or negative, the group is still added but has no children.
        /// </summary>
        protected void AddOscillograms(SmallObject srcDevice, OpcObject device, int count)
        {
            var oscillograms = CreateObject(OPCBase.ObjectType.Stuff, (short)StuffType.OscillogramsType5, -1);

            AddOscillogramsGroupProperties(srcDevice, device, oscillograms);

            for (int i = 0; i < count; i++)
            {
                var oscillogram = CreateObject(OPCBase.ObjectType.Stuff, 41, (short)(i + 1));
                // The child is added to the group before its properties are set, because
                // AddOscillogramProperties reads oscillogram.Parent to build the Item.
                oscillograms.Add(oscillogram);
                AddOscillogramProperties(srcDevice, device, oscillogram);
            }

            device.Add(oscillograms);
        }

        /// <summary>
        /// Every property is added with ImportAction.Add. Only Item gets a value: the parent's name
        /// and the child's name joined by a dot.
        /// </summary>
        private void AddOscillogramProperties(SmallObject srcDevice, OpcObject device, OpcObject oscillogram)
        {
            AddProperty(oscillogram, OPCBase.PropertyType.BlocksCount, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.Extension, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.OscIecAddress, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.PeriodMain, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.FieldType, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.Reason, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.Name, ImportAction.Add);
            AddProperty(oscillogram,oscillogram.Parent.Name + "." + oscillogram.Name ,OPCBase.PropertyType.Item, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.Mask, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.Size, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.Snapshot, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.DataBlockSize, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.OscAddress, ImportAction.Add);
            AddProperty(oscillogram, OPCBase.PropertyType.OscInit, ImportAction.Add);
        }

        /// <summary>
        /// Adds the group-level properties with ImportAction.Add. Item takes the group definition's
        /// name, and FieldPeriodCfg is fixed at 2.
        /// </summary>
        private void AddOscillogramsGroupProperties(SmallObject srcDevice, OpcObject device, OpcObject oscillograms)
        {
            AddProperty(oscillograms, OPCBase.PropertyType.WriteValue, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.AlarmCase, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.Capacity, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscillogramsCount, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.PeriodMain, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscConfigAddress, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.Reading, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.ReasonExecution, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscReady, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.ItemName, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.Name, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.Period, ImportAction.Add);
            AddProperty(oscillograms,oscillograms.Definition.Name,OPCBase.PropertyType.Item, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscConfigMask, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscMode, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.BlocksCountMain, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscDataBlockSize, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscFileNumber, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.Mask, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscStart, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscStop, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscConfigNumPort, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.Size, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscLength, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.Snapshot, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscCounter, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscTime, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.DataBlockSize, ImportAction.Add);
            AddProperty(oscillograms, (object)2, OPCBase.PropertyType.FieldPeriodCfg, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.ConfigGetDateTimeOscill, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.IsOscSupport, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.FillInData, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscInit, ImportAction.Add);
            AddProperty(oscillograms, OPCBase.PropertyType.OscClear, ImportAction.Add);
        }
        #endregion AddOscillograms

        private OpcObject AddConfig(SmallObject srcDevice, OpcObject device)
        {
            var config = CreateObject(OPCBase.ObjectType.Stuff, (short) StuffType.ConfigurationType5, -1);
            AddConfigProperties(srcDevice, device, config);
            device.Add(config);
            return config;
        }

        /// <summary>
        /// A ratio is written only when both of its source properties exist. Example: VoltageRange
        /// 6000 and VoltageRange2 100 give "6000/100". The doubles are formatted with the current
        /// culture, so a fractional value can appear with a comma.
        /// </summary>
        protected virtual void AddConfigProperties(SmallObject srcDevice, OpcObject device, OpcObject config)
        {
            if (srcDevice[PropertyType.VoltageRange] != null && srcDevice[PropertyType.VoltageRange2] != null)
            {
                AddProperty(config,
                            String.Format("{0}/{1}", srcDevice.Get(PropertyDefinitionID.VoltageRange, 1.0),
                                          srcDevice.Get(PropertyDefinitionID.VoltageRange2, 1.0)),
                            OPCBase.PropertyType.TransformationFactorVoltage, ImportAction.Replace);
            }

            if (srcDevice[PropertyType.CurrentRange] != null && srcDevice[PropertyType.CurrentRange2] != null)
            {
                AddProperty(config,
                    String.Format("{0}/{1}", srcDevice.Get(PropertyDefinitionID.CurrentRange, 1.0),
                                  srcDevice.Get(PropertyDefinitionID.CurrentRange2, 1.0)),
                    OPCBase.PropertyType.TransformationFactorCurrent, ImportAction.Replace);
            }

            AddProperty(config, OPCBase.PropertyType.MtuNumber, srcDevice[PropertyType.Number], ImportAction.Replace);
            AddProperty(config, OPCBase.PropertyType.SeparatingSign, srcDevice[PropertyType.NumberRelation], ImportAction.Replace);
            AddProperty(config, OPCBase.PropertyType.ConfigGPS, srcDevice[PropertyType.Gps], ImportAction.Replace);
            AddProperty(config, OPCBase.PropertyType.SkvtSelect1, srcDevice[PropertyType.Ag2], ImportAction.Replace);
            AddProperty(config, OPCBase.PropertyType.SoftProcMHKValue, srcDevice[PropertyType.Ag3], ImportAction.Replace);
            AddProperty(config, OPCBase.PropertyType.ConfigTimeSync, srcDevice[PropertyType.Ag4], ImportAction.Replace);

            // HourShift is read as minutes and added to the OLE Automation zero date, so only the
            // time of day carries the shift. For example, 180 gives 03:00, and -60 gives 23:00 on
            // the day before.
            if (srcDevice[PropertyType.HourShift] != null)
            {
                var tmpInt = srcDevice.Get(PropertyDefinitionID.HourShift, 0);
                var data = DateTime.FromOADate(0).AddMinutes(tmpInt);
                AddProperty(config, data, OPCBase.PropertyType.TimeKeepingZone, ImportAction.Replace);
            }
        }

        /// <summary>
        /// Adds a process-condition child whose properties are all added empty with
        /// ImportAction.Add. Derived classes may override it.
        /// </summary>
        protected virtual OpcObject AddDeviceState(SmallObject srcDevice, OpcObject device)
        {
            var state = CreateObject(OPCBase.ObjectType.Stuff, (short) StuffType.ProcessCondition, -1);

            AddProperty(state, OPCBase.PropertyType.Link, ImportAction.Add);
            AddProperty(state, OPCBase.PropertyType.Value, ImportAction.Add);
            AddProperty(state, OPCBase.PropertyType.ValueUnknownFree, ImportAction.Add);
            AddProperty(state, OPCBase.PropertyType.Item, ImportAction.Add);
            AddProperty(state, OPCBase.PropertyType.Time, ImportAction.Add);
            AddProperty(state, OPCBase.PropertyType.Date, ImportAction.Add);
            AddProperty(state, OPCBase.PropertyType.WriteErrors, ImportAction.Add);

            device.Add(state);
            return state;
        }

        /// <summary>
        /// Groups the device's measures by the first dot-separated segment of their definition
        /// names, in the order they are first seen. Each group with a non-empty name gets the next
        /// FieldNum. The "Сигналы" and "Состояния" groups also take numbers from the same counter
        /// for their sub-folders. Example: if "Сигналы" is the second group, the group gets 2,
        /// "Входы" also gets 2, "Выходы" gets 3, and the next group gets 5.
        /// </summary>
        private void AddDeviceMeasures(SmallObject srcDevice, OpcObject device)
        {
            if (srcDevice.Links == null)
                return;
            int i = 0;

            foreach (var groupSrc in from link in srcDevice.Links
                                     where IsMeasure(link.To)
									 group link.To by GroupName(link.To)
									 into g
									 select g)
            {
                // GroupName returns empty for an empty name or one that starts with a dot, and
                // such groups are skipped without using a number.
                if (string.IsNullOrEmpty(groupSrc.Key)) // если нет имени экспортируемого примера не добавляем
                    continue;
                i++;

                var measureGroup = CreateObject(OPCBase.ObjectType.Stuff, (short) StuffType.GroupSignal, -1, groupSrc.Key);

                AddProperty(measureGroup, i, OPCBase.PropertyType.FieldNum, ImportAction.None);
                AddProperty(measureGroup, 2035, OPCBase.PropertyType.FieldLineType, ImportAction.None);
                var synonims = ObjectNameSynonyms(measureGroup.Name);
                if (synonims.Any())
                {
                    AddProperty(measureGroup, synonims.Aggregate(string.Empty, (last, syn) => last + "|" + syn).TrimStart('|'), OPCBase.PropertyType.SVE2000FieldIedName, ImportAction.None);
                }
                AddProperty(measureGroup, false, OPCBase.PropertyType.SVE2000FieldSVE2000, ImportAction.None);
                AddProperty(measureGroup, groupSrc.Key, OPCBase.PropertyType.Item, ImportAction.Add);

                // Reset for every group so that AddMeasure routes measures only into folders
                // belonging to the current group.
                _inputFolder = null;
                _outputFolder = null;
                _signsAccidents = null;
                if (measureGroup.Name == "Сигналы")
                {
                    _inputFolder = CreateObject(OPCBase.ObjectType.Stuff, (short)StuffType.GroupSignal, -1, "Входы");

                    // Post-increment: the folder takes the current counter value, and the counter
                    // advances for the next folder or group.
                    AddProperty(_inputFolder, i++, OPCBase.PropertyType.FieldNum, ImportAction.None);
                    AddProperty(_inputFolder, 2035, OPCBase.PropertyType.FieldLineType, ImportAction.None);

                    _outputFolder = CreateObject(OPCBase.ObjectType.Stuff, (short)StuffType.GroupSignal, -1, "Выходы");

                    AddProperty(_outputFolder, i++, OPCBase.PropertyType.FieldNum, ImportAction.None);
                    AddProperty(_outputFolder, 2035, OPCBase.PropertyType.FieldLineType, ImportAction.None);
                }

                if (measureGroup.Name == "Состояния")
                {
                    _signsAccidents = CreateObject(OPCBase.ObjectType.Stuff, (short)StuffType.GroupSignal, -1, "Признаки_аварий");

                    AddProperty(_signsAccidents, i++, OPCBase.PropertyType.FieldNum, ImportAction.None);
                    AddProperty(_signsAccidents, 2035, OPCBase.PropertyType.FieldLineType, ImportAction.None);
                }

                // Measures are numbered from 1 within each group in link order. The counter
                // advances before AddMeasure, so a measure that AddMeasure rejects still uses up a
                // number, and measures placed in sub-folders share the same sequence.
                short j = 0;
                foreach (var measureSrc in groupSrc)
                {
                    j++;
                    AddMeasure(srcDevice, measureGroup, measureSrc,j);
                }

                // A sub-folder is attached only if at least one measure was routed into it, so
                // empty "Входы", "Выходы" or "Признаки_аварий" folders are dropped even though
                // their numbers were used.
                if (_inputFolder != null && _inputFolder.Children.Count() != 0)
                    measureGroup.Add(_inputFolder);
                if (_outputFolder != null && _outputFolder.Children.Count() != 0)
                    measureGroup.Add(_outputFolder);
                //folder might be empty
                if (_signsAccidents != null && _signsAccidents.Children.Count() != 0)
                    measureGroup.Add(_signsAccidents);

                device.Add(measureGroup);
            }

        }

        /// <summary>
        /// Skips measures whose definition is unknown or whose user id is not positive. The second
        /// segment of the definition name selects the sub-folder. For example,
        /// "Сигналы.Входы.Вход_01" goes into "Входы" when that folder exists, and anything
        /// unmatched goes into the group itself.
        /// </summary>
        private void AddMeasure(SmallObject srcDevice, OpcObject group, SmallObject srcMeasure,short measureNumber)
        {
            var measureDefinition = Dictionary.GetObjectByID(srcMeasure.DefinitionId);
            if (measureDefinition == null)
                return;

            var userId = GetUserId(measureDefinition);
            if (userId <= 0)
                return;

            
            // Example: the definition name "Сигналы.Входы.Вход_01 (ДВ)" gives the measure name
            // "Вход_01".
            var measureName = MeasureName(measureDefinition);

            var measureNamesplit = measureDefinition.Name.Split('.');

            var measure = CreateObject(OPCBase.ObjectType.Stuff, userId,
                                       -1, measureName);


            AddProperty(measure, measureNumber, OPCBase.PropertyType.FieldNum, ImportAction.None);
            AddProperty(measure, 2035, OPCBase.PropertyType.FieldLineType, ImportAction.None);
			var synonims = ObjectNameSynonyms(measureName);
            if (synonims.Any())
            {
                AddProperty(measure, synonims.Aggregate(string.Empty, (last, syn) => last + "|" + syn).TrimStart('|'), OPCBase.PropertyType.SVE2000FieldIedName, ImportAction.None);
            }
            AddProperty(measure, false, OPCBase.PropertyType.SVE2000FieldSVE2000, ImportAction.None);
            AddMeasureProperties(measure, measureDefinition, srcMeasure);

            if (_inputFolder != null && measureNamesplit[1] == "Входы")
            {
                _inputFolder.Add(measure);
                return;
            }
            if (_outputFolder != null && measureNamesplit[1] == "Выходы")
            {
                _outputFolder.Add(measure);
                return;
            }
            if (_signsAccidents != null && measureNamesplit[1] == "Признаки_аварий")
            {
                _signsAccidents.Add(measure);
                return;
            }

            group.Add(measure);
        }

        /// <summary>
        /// Метод добавляет данные опрашиваемого измерения
        /// </summary>
        /// <param name="measure">Итоговый объект конвертера</param>
        /// <param name="measureDefinition">Объект из справочника Melnoro, соответствующий текущему измерению</param>
        /// <param name="srcMeasure">Объект из СВЭ, описывающий текущее измерение</param>
        protected virtual void AddMeasureProperties(OpcObject measure, IObjectDefinition measureDefinition,
                                            SmallObject srcMeasure)
        {
            string paramAddress;
            string paramAddressEx;
            // Both addresses come from the measure's Address property and are always written, even
            // when empty.
            GetParamAddress(srcMeasure, out paramAddress, out paramAddressEx);
            AddProperty(measure, paramAddress, OPCBase.PropertyType.ConfigParamAddress, ImportAction.Replace);
            AddProperty(measure, paramAddressEx, OPCBase.PropertyType.ConfigParamAddressEx, ImportAction.Replace);
            // The full dotted definition name is written here, while the object itself is named
            // with only the last segment.
            AddProperty(measure, measureDefinition.Name, OPCBase.PropertyType.SidAddressUpc, ImportAction.Replace); // именно Name, не WinCCItem
            var name = srcMeasure.Get(PropertyDefinitionID.ItemName, String.Empty);
            // Without an ItemName, the measure's own short name is used as Item, with
            // ImportAction.Add instead of Replace.
            if (String.IsNullOrEmpty(name))
                AddProperty(measure, measure.Name, OPCBase.PropertyType.Item, ImportAction.Add);
            else
                AddProperty(measure, name, OPCBase.PropertyType.Item, ImportAction.Replace);
            var iecAddress = GetIecAddress(srcMeasure);
            // Addresses of zero or below are not written. IsMeasure has already excluded zero for
            // the current center.
            if (iecAddress > 0)
                AddProperty(measure, iecAddress, OPCBase.PropertyType.IecAddressMain, ImportAction.Replace);
            AddPropertyMaskGroup(measure, srcMeasure);
            AddPropertyMaskCenters(measure, srcMeasure);
            AddProperty(measure, OPCBase.PropertyType.AlarmCase, srcMeasure[PropertyType.AlarmCase], ImportAction.Replace);

            // Type-specific properties are chosen by the OPC definition's user id. Other ids
            // receive only the common properties above.
            switch (measure.Definition.UserID)
            {
                case 50:// Аналоговый телеизмерения
                case 113://Абсолютно-аналоговый ТИ
                    AddProperty(measure, OpcValueType(measureDefinition), OPCBase.PropertyType.AnalogType, ImportAction.Replace);
                    AddAnalogMeasureProperties(measure, srcMeasure);
                    break;

                case 49://Дискретный телеизмерения
                    AddProperty(measure, OpcValueType(measureDefinition), OPCBase.PropertyType.CountData, ImportAction.Replace);
                    // Calculated discrete measures are additionally flagged with IsRequestCounter.
                    if (measureDefinition.SubType.ID == (ObjectSubtype)MeasureSubtype.Calculated)
                        AddProperty(measure, OPCBase.PropertyType.IsRequestCounter, ImportAction.Add);
                    AddDiscreteMeasureProperties(measure, srcMeasure);
                    break;

                case 155: //Параметры
                    AddParamProperties(measure, measureDefinition, srcMeasure);
                    break;

                case 29: // Гармоника
                    AddHarmonicProperties(measure, srcMeasure);
                    break;

            }
        }

        /// <summary>
        /// Absent power and cos phi values default to 0.0, and an absent unit defaults to an empty
        /// string.
        /// </summary>
        protected void AddHarmonicProperties(OpcObject measure, SmallObject srcMeasure)
        {
            AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.ActivePower, 0.0), OPCBase.PropertyType.Ig, ImportAction.Replace);
            AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.ReactivePower, 0.0), OPCBase.PropertyType.Id, ImportAction.Replace);
            AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.ApparentPower, 0.0), OPCBase.PropertyType.If, ImportAction.Replace);
            AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.CosPhi, 0.0), OPCBase.PropertyType.Ia, ImportAction.Replace);
            AddProperty(measure, OPCBase.PropertyType.FieldDecNum, srcMeasure[PropertyType.DecimalPoint], ImportAction.Replace);
            AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.Unit, String.Empty), OPCBase.PropertyType.FieldDescribeUn, ImportAction.Replace);
        }

        /// <summary>
        /// The Time test is a separate if. As a result, a Calculated measure gets its own block and
        /// also the else block below (unit, step and powers), and ParamValueType is written only
        /// once, by the Calculated block.
        /// </summary>
        private void AddParamProperties(OpcObject measure, IObjectDefinition measureDefinition, SmallObject srcMeasure)
        {
            if (measureDefinition.SubType.ID == (ObjectSubtype)MeasureSubtype.Calculated)
            {
                if (Scada)
                    AddPropertyTextYesNo(measure, srcMeasure);
                AddProperty(measure, OPCBase.PropertyType.IsRequestCounter, ImportAction.Add);
                AddProperty(measure, OPCBase.PropertyType.FieldMode, ImportAction.Add);
                AddProperty(measure, OPCBase.PropertyType.OutputKz, ImportAction.Add);
                AddProperty(measure, OpcValueType(measureDefinition), OPCBase.PropertyType.ParamValueType, ImportAction.Replace);
            }
            if (measureDefinition.SubType.ID == (ObjectSubtype)MeasureSubtype.Time)
            {
                if (Scada)
                    AddPropertyTextYesNo(measure, srcMeasure);
                AddProperty(measure, OPCBase.PropertyType.FieldMode, ImportAction.Add);

                AddProperty(measure, OpcValueType(measureDefinition), OPCBase.PropertyType.ParamValueType, ImportAction.Replace);
            }
            else
            {
                var unit = srcMeasure.Get(PropertyDefinitionID.Unit, string.Empty);
                // A blank or whitespace-only unit is skipped here, whereas the analog path writes
                // it even when empty.
                if (!String.IsNullOrWhiteSpace(unit))
                    AddProperty(measure, unit, OPCBase.PropertyType.FieldDescribeUn, ImportAction.Replace);
                AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.StepValue, 0.0), OPCBase.PropertyType.FieldValueMin, ImportAction.Replace);
                AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.ActivePower, 0.0), OPCBase.PropertyType.Ig, ImportAction.Replace);
                AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.ReactivePower, 0.0), OPCBase.PropertyType.Id, ImportAction.Replace);
                AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.ApparentPower, 0.0), OPCBase.PropertyType.If, ImportAction.Replace);
                AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.CosPhi, 0.0), OPCBase.PropertyType.Ia, ImportAction.Replace);
            }

            if (Scada)
            {
                AddProperty(measure, OPCBase.PropertyType.ValueUnknown, ImportAction.Add);
                AddProperty(measure, OPCBase.PropertyType.ValueDefault, ImportAction.Add);
            }
        }

        /// <summary>
        /// Discrete measures get extra properties only in SCADA mode. Otherwise nothing is added
        /// here.
        /// </summary>
        private void AddDiscreteMeasureProperties(OpcObject measure, SmallObject srcMeasure)
        {
            if (Scada)
            {
                AddPropertyTextYesNo(measure, srcMeasure);
                AddProperty(measure, false, OPCBase.PropertyType.SVE2000_10Value1_0, ImportAction.Add);
                AddProperty(measure, OPCBase.PropertyType.ValueUnknown, ImportAction.Add);
                AddProperty(measure, OPCBase.PropertyType.ValueDefault, ImportAction.Add);
            }
        }

        /// <summary>
        /// In SCADA mode, unknown and default values are added before the scaling and unit
        /// properties.
        /// </summary>
        protected void AddAnalogMeasureProperties(OpcObject measure, SmallObject srcMeasure)
        {
            if (Scada)
            {
                AddProperty(measure, OPCBase.PropertyType.ValueUnknown, ImportAction.Add);
                AddProperty(measure, OPCBase.PropertyType.ValueDefault, ImportAction.Add);
            }

            AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.StepValue, 0.0), OPCBase.PropertyType.FieldValueMin, ImportAction.Replace);
            AddPropertyMeasureUnit(measure, srcMeasure);
            AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.Unit, string.Empty), OPCBase.PropertyType.FieldDescribeUn, ImportAction.Replace);
            var decimalPoint = srcMeasure.Get(PropertyDefinitionID.DecimalPoint, 0);
            // A negative decimal point is clamped, so -1 is written as 0.
            if (decimalPoint < 0)
                decimalPoint = 0;
            AddProperty(measure, decimalPoint, OPCBase.PropertyType.FieldDecNum, ImportAction.Replace);
            AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.ActivePower, 0.0), OPCBase.PropertyType.Ig, ImportAction.Replace);
            AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.ReactivePower, 0.0), OPCBase.PropertyType.Id, ImportAction.Replace);
            AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.ApparentPower, 0.0), OPCBase.PropertyType.If, ImportAction.Replace);
            AddProperty(measure, srcMeasure.Get(PropertyDefinitionID.CosPhi, 0.0), OPCBase.PropertyType.Ia, ImportAction.Replace);
        }

        internal static SmallObject GetDevice(SmallObject @object, IDictionary dictionary, out IObjectDefinition deviceDefinition)
        {
            // Returns the first linked enabled IEC device whose exchange station is primary (or
            // unset: absent, or Unknown as the configurator leaves it; which defaults to primary); reserve-station devices are never chosen.
            if (@object.Links != null)
                foreach (var link in @object.Links)
                {
                    var device = link.To;
                    // The out parameter is overwritten for each link, so it holds the returned
                    // device's definition on success and null when no link qualifies.
                    deviceDefinition = dictionary.GetObjectByID(device.DefinitionId);
                    if (deviceDefinition != null && deviceDefinition.Type == ObjectType.Device && deviceDefinition.CheckTag(TagID.IecDevice)
                        && device.Get(PropertyDefinitionID.Enabled, false)
                        && new[] { TypeStation.ASDU, TypeStation.Unknown }.Contains(device.Get(PropertyDefinitionID.ExchangeStation, TypeStation.ASDU)))
                    {
                        return device;
                    }
                }
            deviceDefinition = null;
            return null;
        }

        #endregion Create OpcObject

        #region Utility

        /// <summary>
        /// Reads the EC field selected by the center index. For example, index 2 reads EC2, and an
        /// absent value gives 0.
        /// </summary>
        protected int GetIecAddress(SmallObject srcMeasure)
        {
            if (_centerIndex >= 0 || _centerIndex < 8)
                return srcMeasure.Get(PropertyDefinitionID.EC0 + _centerIndex, 0);
            else
                return 0;
        }

        /// <summary>
        /// A definition without a DataType is treated as Int16, which gives 0. Byte and Date give
        /// -1, Single and UInt32 both give 1, and any type not listed is passed through as its own
        /// numeric value.
        /// </summary>
        private static int OpcValueType(IObjectDefinition measure)
        {
            var t = (DataType)measure.Get(PropertyDefinitionID.DataType, (int)DataType.Int16);
            switch (t)
            {
                case DataType.Bit: return 2;
                case DataType.Double: return 5;
                case DataType.Int32: return 6;
                case DataType.Byte:
                case DataType.Date: return -1; // не нужно
                case DataType.UInt8: return 7;
                case DataType.UInt16: return 8;
                case DataType.Int16: return 0;
                case DataType.Single: return 1;
                case DataType.UInt32: return 1;
                case DataType.Int64: return 9;
                default: return (int)t;
            }
        }

        private static void GetParamAddress(SmallObject srcMeasure, out string paramAddress,
                                            out string paramAddressEx)
        {
            // Address holds comma-separated "ex|main" pairs; the first pair gives both addresses
            // (a measurement without one, as the configurator's own IU device has, gives empty ones).
            var addresses = srcMeasure.Get(PropertyDefinitionID.Address, String.Empty).Split(',');

            // For a single value without '|', Last() and [0] are the same element, so both
            // addresses are equal. An empty Address gives two empty strings.
            var ss = addresses[0].Split('|');
            paramAddress = ss.Last();
            paramAddressEx = ss[0]; 
  
            // The second pair is appended as two four-digit hex words. Example: "3|100,5|7" gives
            // paramAddressEx "3" and paramAddress "100,0x00050007". Pairs after the second are
            // ignored.
            if (addresses.Length >= 2)
            {
                ss = addresses[1].Split('|');
                paramAddress = string.Format("{0},0x{1:X4}{2:X4}", paramAddress, System.Convert.ToInt32(ss[0]),
                                             System.Convert.ToInt32(ss[1]));
            }
        }

        /// <summary>
        /// Takes the last dot-separated segment, cuts it at the first '(' and trims trailing
        /// spaces.
        /// </summary>
        private string MeasureName(IObjectDefinition definition)
        {
            return definition.Name.Split('.').Last().Split('(').First().TrimEnd();
        }

        /// <summary>
        /// An unknown definition gives an empty name, which makes AddDeviceMeasures skip the group.
        /// </summary>
        private string GroupName(SmallObject srcObject)
        {
            var definition = Dictionary.GetObjectByID(srcObject.DefinitionId);
            if (definition == null)
                return string.Empty;
            return definition.Name.Split('.').First();
        }

        /// <summary>
        /// A measure counts only if it is an INOUT definition with a non-zero UserID and a non-zero
        /// IEC address for the current center. A group whose measures all fail these checks does
        /// not appear.
        /// </summary>
        private bool IsMeasure(SmallObject smallObject)
        {
            var definition = Dictionary.GetObjectByID(smallObject.DefinitionId);
            if (definition == null || definition.Type != ObjectType.INOUT)
                return false;
            if (definition.Get(PropertyDefinitionID.UserID, 0) == 0)
            {
                return false;
            }

            if (GetIecAddress(smallObject) == 0)
                return false;
            return true;
        }

        protected virtual void AddDeviceProperties(SmallObject srcDevice, IObjectDefinition deviceDefinition, OpcObject device)
        {
            // FieldNum takes the device's WinCCNode, which defaults to 0 when absent.
            AddProperty(device, srcDevice.Get(PropertyDefinitionID.WinCCNode, 0), OPCBase.PropertyType.FieldNum, ImportAction.None);
            AddProperty(device, OPCBase.PropertyType.Description, srcDevice[PropertyType.Description], ImportAction.Add);
            AddProperty(device, 3039, OPCBase.PropertyType.FieldLineType, ImportAction.None);
            AddProperty(device, OPCBase.PropertyType.ValueUnknownFree, ImportAction.Add);
            AddProperty(device, OPCBase.PropertyType.IedType, ImportAction.Add);
            AddProperty(device, OPCBase.PropertyType.IecDevice, ImportAction.Add);
            AddProperty(device, OPCBase.PropertyType.DataBlockSize, ImportAction.Add);
            AddProperty(device, OPCBase.PropertyType.Reason, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.ConfigDeviceRestart, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.ConfigGetTopologyKP, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.ConfigGetRelayProtectionCounters, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.ConfigGetDateTimeOscill, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.Value, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.Kzsu, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.Pass, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.WriteErrors, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.ModeExchange, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.ConfigModeExchange, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.ConfigLastSetTime, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.IsReservePriborExist, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.AnotherInitKP, ImportAction.Add);
            AddPropertyIfExists(device, OPCBase.PropertyType.IsReservePriborUsedAsMain, ImportAction.Add);

            var item = srcDevice.Get(PropertyDefinitionID.Item, String.Empty);
		    // An empty Item is added with ImportAction.Add, and a non-empty one replaces the
		    // existing value.
		    AddProperty(device, item, OPCBase.PropertyType.Item, string.IsNullOrEmpty(item) ? ImportAction.Add : ImportAction.Replace);
            
            AddProperty(device, OPCBase.PropertyType.ConfigIedBits, srcDevice[PropertyType.Crc], ImportAction.Replace);
		    AddProperty(device, OPCBase.PropertyType.EventGroup, ImportAction.Add);
			// folder name
			var fileName = deviceDefinition.Get(PropertyDefinitionID.FileName, String.Empty).ToUpper();
			// The definition's FileName is upper-cased and given a .csv suffix. For example,
			// "sepam" becomes "SEPAM.csv". A blank name is written as it is, without the suffix.
			if (!String.IsNullOrWhiteSpace(fileName))
				fileName += ".csv";
            AddProperty(device, fileName, OPCBase.PropertyType.FolderCsv, ImportAction.Replace);
            AddPropertyIfExists(device, OPCBase.PropertyType.DefectHistoryCsv, ImportAction.Add);

            // Written only when the OPC device definition declares ConfigIecNumberObject. The
            // value is the port number that CreateChannel stored earlier in the same Convert call.
            if (device.Definition.Properties.Any(p => p.ID == (int)OPCBase.PropertyType.ConfigIecNumberObject))
            {
                AddProperty(device, NumPortIuToWrite, OPCBase.PropertyType.ConfigIecNumberObject, ImportAction.Replace);
            }
        }

        /// <summary>
        /// Adds an empty SmallObjects child to the device.
        /// </summary>
        protected void AddCommands(SmallObject srcDevice, OpcObject device)
        {
            var commands = CreateObject(OPCBase.ObjectType.Stuff, (short)StuffType.SmallObjects, -1);
            device.Add(commands);
        }

        /// <summary>
        /// Returns the definition's UserID cast to short. Zero makes CreateIu return null. Derived
        /// classes can choose the id from the device or channel instead.
        /// </summary>
        protected virtual short GetDeviceUserId(SmallObject srcDevice, IObjectDefinition deviceDefinition, SmallObject srcChannel)
        {
            return ((short)deviceDefinition.Get(PropertyDefinitionID.UserID, 0));
        }

        /// <summary>
        /// Returns the UserID as a short, defaulting to 0. AddMeasure skips any value that is not
        /// positive.
        /// </summary>
        private static short GetUserId(IObjectDefinition definition)
        {
            return definition.Get(PropertyDefinitionID.UserID, (short)0);
        }
        private SmallObject GetChannel(SmallObject srcDeviceAgent)
        {
            // An agent with null Links has no channel, and Convert then returns null.
            if (srcDeviceAgent.Links != null)
            {
                foreach (var link in srcDeviceAgent.Links)
                {
                    var obj = link.To;
                    var definition = Dictionary.GetObjectByID(obj.DefinitionId);
                    // The first linked IU channel (a controller logic channel) is taken as the device's channel.
                    if (definition != null && definition.Type == ObjectType.ControllerLogicChannel)
                    {
                        return obj;
                    }
                }
            }
            return null;
        }
        #endregion Utility
    }
}
