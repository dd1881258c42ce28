using CommonServiceLocator;
using Grid;
using Grid.Logic;
using OPCBase;
using ObjectType = Grid.ObjectType;
using IPropertyDefinition = Grid.IPropertyDefinition;
using PropertyType = Grid.PropertyType;
using Melnoro.Common.Maths;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Controllers.ProtocolsConfig;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.Electricity;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Strings.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melnoro.Features;

namespace Melnoro.Model.KP
{
    public class Controller : Device, IConfigurationObject
    {
        #region ====Поля и свойства класса====
        public readonly SAddr Addr;

        internal readonly HashSet<Device> devices = new HashSet<Device>();

        private const string typeRadioClock = "Радиочасы РЧ-01/02";

        /// <summary>
        /// Список первичных каналов
        /// </summary>
        private readonly List<ChannelKP> _centersPrimary = new List<ChannelKP> { new ChannelPU_Empty() };

        private List<ChannelKP> _centers = new List<ChannelKP>();

        protected internal readonly HashSet<ChannelKP> ChannelsAll = new HashSet<ChannelKP>();

        protected internal IEnumerable<ChannelKP> ChannelsTotal
        {
            // Only PU, subblock and radio-clock channels are counted. Other ChannelKP kinds in
            // ChannelsAll are excluded.
            get { return ChannelsAll.Where(ch => ch is ChannelPU || ch is ChannelSubblocs || ch is ChannelRCH); }
        }

        /// <summary>
        /// Список вторичных каналов
        /// </summary>
        public List<ChannelKP> Centers
        {
            // An empty sorted list is replaced with a one-item list holding ChannelPU_Empty, so
            // callers never see zero centers.
            get { return _centers.Any() ? _centers : _centersPrimary; }
        }

        /// <summary>
        /// Словарь групп присоединений 0-16
        /// </summary>
        public Dictionary<int, string> Groups { get; } = new Dictionary<int, string>
        {
            { 0, "Станция" },
            { 1, "Группа 1" },
            { 2, "Группа 2" },
            { 3, "Группа 3" },
            { 4, "Группа 4" },
            { 5, "Группа 5" },
            { 6, "Группа 6" },
            { 7, "Группа 7" },
            { 8, "Группа 8" },
            { 9, "Группа 9" },
            { 10, "Группа 10" },
            { 11, "Группа 11" },
            { 12, "Группа 12" },
            { 13, "Группа 13" },
            { 14, "Группа 14" },
            { 15, "Группа 15" },
            { 16, "Группа 16" }
        };

        #region ---Получение ошибок---
        /// <summary>
        /// Список ошибок конфигуратора
        /// </summary>
        public HashSet<string> CfgLoadProblems { get; private set; }

        /// <summary>
        /// Список ошибок сохранения формуляра
        /// </summary>
        public HashSet<string> CfgSaveProblems { get; private set; }

        /// <summary>
        /// Общий список ошибок (для интерфейса)
        /// </summary>
        public HashSet<string> CustomProblems { get; private set; }

        /// <summary>
        /// Список ошибок, связанных с объектами
        /// </summary>
        public Dictionary<string, IObjectBase> CustomAffectedProblems { get; private set; }

        /// <summary>
        /// Список проблемных параметров, связанных с конфигурированием
        /// necessity c Менеджера задач
        /// Type - IEC870Config/DeviceParams/Interface
        /// PropertyType
        /// </summary>
        public List<Tuple<IObjectBase, PropertyType>> CfgPropProblems { get; private set; }
        #endregion
        #endregion

        #region ====Конструкторы====
        public Controller(AgentController agent, IObjectBase controllerAgent)
            : base(null, controllerAgent)
        {
            TMPData = new TemporaryData();
            Addr = new SAddr(Object);
            Storage = new StorageConfig(this);
            Log = new LogConfig(this);
            TM_IU = new TMIUConfig(this);
            Accounting = new AccountingConfig(this);
            SOEV = new SOEVConfig(this);
            Config = new ControllerConfig(this);
            Accession = new AccessionConfig(this);
            Addressing = new AddressingTablesConfig(this);
            Oscillography = new OscillographyConfig(this);
            CfgLoadProblems = new HashSet<string>();
            CfgSaveProblems = new HashSet<string>();
            CustomProblems = new HashSet<string>();
            CustomAffectedProblems = new Dictionary<string, IObjectBase>();
            CfgPropProblems = new List<Tuple<IObjectBase, PropertyType>>();
            Children.Add(new IuIODefCommon(this, null, Melnoro.Strings.Properties.Resources.CurrentDataTransfer, new TOI(EModule.Melnoro, ETypePin.Any, 0), 1)); // Текущая передача данных
            var relations = Object.Definition.Relations.Select(r => r.Object);
            var dictionaryAsreAllInterface = relations?.Where(r => r.Type == ObjectType.CommunicationLink);
            var dictionaryAsreI41 = dictionaryAsreAllInterface?.Where(r => r.SubType.ID == ObjectSubtype.ChannelI41);
            var dictionaryAsreCAN = dictionaryAsreAllInterface?.Where(r => r.SubType.ID == ObjectSubtype.ChannelCAN);
            var dictionaryAsreRS232 = dictionaryAsreAllInterface?.Where(r => r.SubType.ID == ObjectSubtype.ChannelRS232);
            var dictionaryAsreOptoport = dictionaryAsreAllInterface?.Where(r => r.SubType.ID == ObjectSubtype.ChannelOptoport);
            var dictionaryAsreRS485 = dictionaryAsreAllInterface?.Where(r => r.SubType.ID == ObjectSubtype.ChannelRS485);
            var dictionaryAsreLAN = dictionaryAsreAllInterface?.Where(r => r.SubType.ID == ObjectSubtype.ChannelEthernet);
            // The maximum slot counts are read from the definition relations before
            // LoadDefaultInterfaces, because removing interfaces uses them to bound the scan. For
            // each type, an empty or null relation set gives 0.
            _maxCountI41Interfaces = dictionaryAsreI41.IsNullOrEmpty() ? 0 : dictionaryAsreI41.Count();
            _maxCountCANInterfaces = dictionaryAsreCAN.IsNullOrEmpty() ? 0 : dictionaryAsreCAN.Count();
            _maxCountRS232Interfaces = dictionaryAsreRS232.IsNullOrEmpty() ? 0 : dictionaryAsreRS232.Count();
            _maxCountOptoportInterfaces = dictionaryAsreOptoport.IsNullOrEmpty() ? 0 : dictionaryAsreOptoport.Count();
            _maxCountRS485Interfaces = dictionaryAsreRS485.IsNullOrEmpty() ? 0 : dictionaryAsreRS485.Count();
            _maxCountLANInterfaces = dictionaryAsreLAN.IsNullOrEmpty() ? 0 : dictionaryAsreLAN.Count();
            // Interfaces are loaded before the change handlers are attached, so the initial load
            // does not trigger the range or capability handlers.
            LoadDefaultInterfaces();
            if (DescriptionProp != null)
                DescriptionProp.Changed += DescriptionProp_Changed;
            var modificationSource = Modification?.SourceProperty;
            if (modificationSource != null)
                modificationSource.Changed += ModifOnChanged;
            var serialNumberSource = SerialNumberParam?.SourceProperty;
            if (serialNumberSource != null)
                serialNumberSource.Changed += SerialNumberOnChanged;
            var softwareSource = Software?.SourceProperty;
            if (softwareSource != null)
                softwareSource.Changed += StructPOOnChanged;
            // Every capability change refreshes the internal objects through
            // RefreshInternalObjects.
            ChangedKPCapabilities += Controller_ChangedKPCapabilities;
            var typeCap = KPCapabilitiesExtensions.GetDefaultCapabilities(ModificationType, SoftwareType);
            // Default capabilities are written silently here. No ChangedKPCapabilities event or
            // available-object update runs during construction.
            if (typeCap != KP_Capabilities.None)
                ReDefineCapabilitiesSilent(typeCap);
        }
        #endregion

        /// <summary>
        /// Обработчик изменения возможностей КП
        /// </summary>
        private void Controller_ChangedKPCapabilities(object sender, KPCapabilityChangedEventArg e)
        {
            RefreshInternalObjects();
        }

        #region ---Интерфейс IConfigurationObject---
        /// <summary>
        /// Конфигурационные объекты (как отдельные экземпляры)
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IObjectBase> GetConfigurationObjects()
        {
            List<IObjectBase> configObjs = new List<IObjectBase>();
            configObjs.AddRange(Oscillography.GetConfigurationObjects());
            configObjs.AddRange(new List<IObjectBase>());

            return configObjs;
        }
        #endregion

        #region ---ОБязательные события---
        public event EventHandler<PropertyBaseChangedEventArg> ChangedOSType;
        public event EventHandler<PropertyBaseChangedEventArg> ChangedInterfaces;
        public event EventHandler<PropertyBaseChangedEventArg> ChangedInterfacesLoaded;
        public event EventHandler<EventArgs> ChangedDevices;
        public event EventHandler<ChannelKPEventArg> ChangedChannels;
        public event EventHandler<KPCapabilityChangedEventArg> ChangedKPCapabilities;
        #endregion

        #region ---Свойства---
        /// <summary>
        /// Задача заказа телеметрии 
        /// </summary>
        private TaskChannels _pu;

        /// <summary>
        /// Задача заказа телеметрии 
        /// </summary>
        private TaskIU _iu;

        /// <summary>
        /// Агент объекта задачи 
        /// </summary>
        public AgentController Agent
        {
            get { return Parent as AgentController; }
            set { Parent = value; }
        }//-- 

        /// <summary>
        /// Название контроллера
        /// </summary>
        public override string Name
        {
            get { return this.Object.Name; }
            set
            {
                // An unchanged name returns early. Setting Description can fire
                // DescriptionProp_Changed, which sets Name back, and this check keeps that from
                // looping.
                if (this.Object.Name == value)
                    return;
                this.Object.Name = value;
                this.Description = value;
                this.RaiseChangeName();
            }
        }//-- 

        /// <summary>
        /// Поле с именем типа контроллера: БКЭ,Телемаг,ТМ,TM-I41.
        /// </summary>
        public string CommonName { get { return KP_ModifConsts.GetCommonModifName(ModificationType);} }//--

        /// <summary>
        /// Вид системы (КП/ИВК/Шлюз)
        /// </summary>
        public KP_System System { get { return Melnoro.IKPBasis.Identification.Possibility.GetSystem(ModificationType, SoftwareType); } }

        /// <summary>
        /// Значение параметра "Тип" (хранится в базе)
        /// </summary>
        public string Type
        {
            get { return TypeParam.Get<string>(String.Empty); }
            set
            {
                TypeParam.Set(value);
                RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// Параметр "Тип"
        /// </summary>
        public Melnoro.Model.KP.Objects.Properties.Parameter TypeParam
        {
            get
            {
                return GetParameter(PropertyType.Type,
                    Melnoro.Model.KP.Objects.Properties.TypeTransformOfValue.Default);
            }
        }

        /// <summary>
        /// Состояния контроллера (ремонт, ...)
        /// </summary>
        public KP_States States
        {
            get { return StatesParam.Get<KP_States>(KP_States.Undef); }
            private set { StatesParam.Set(value); }
        }//--

        /// <summary>
        /// Параметр "Состояния контроллера" (ремонт, ...)
        /// </summary>
        public Melnoro.Model.KP.Objects.Properties.Parameter StatesParam
        {
            get
            {
                return GetParameter(PropertyType.StateMask,
                    Melnoro.Model.KP.Objects.Properties.TypeTransformOfValue.Default);
            }
        }

        /// <summary>
        /// Общий объем памяти устройства, Mb
        /// </summary>
        public string DiskFullMB
        {
            get { return (DiskFull / Math.Pow(2, 20)).ToString("0.##") + " Мбайт"; }
        }//--

        public string DiskFreeMB
        {
            get { return (DiskFree / Math.Pow(2, 20)).ToString("0.##") + " Мбайт"; }
        }

        /// <summary>
        /// Общий объем памяти устройства, Kb
        /// </summary>
        public int DiskFull
        {
            get { return DiskFullParam.Get<int>(0); }
            set { DiskFullParam.Set(value); }
        }//--

        /// <summary>
        /// Параметр "Общий объем памяти устройства, Kb"
        /// </summary>
        public Melnoro.Model.KP.Objects.Properties.Parameter DiskFullParam
        {
            get
            {
                return GetParameter(PropertyType.DiskFull,
                    Melnoro.Model.KP.Objects.Properties.TypeTransformOfValue.Default);
            }
        }

        /// <summary>
        /// Объем свободной памяти устройства, Kb
        /// </summary>
        public int DiskFree
        {
            get { return DiskFreeParam.Get<int>(0); }
            set { DiskFreeParam.Set(value); }
        }

        /// <summary>
        /// Параметр "Объем свободной памяти устройства, Kb"
        /// </summary>
        public Melnoro.Model.KP.Objects.Properties.Parameter DiskFreeParam
        {
            get
            {
                return GetParameter(PropertyType.DiskFree,
                    Melnoro.Model.KP.Objects.Properties.TypeTransformOfValue.Default);
            }
        }

        /// <summary>
        /// Модификация контроллера
        /// </summary>
        public KP_Modif ModificationType { get { return Modification.Get<KP_Modif>(KP_Modif.None); } }//--

        /// <summary>
        /// Параметр "Модификация контроллера" ( БКЭ, ТЕЛЕМАГ, ТМ16, ТМ32)
        /// </summary>
        public Melnoro.Model.KP.Objects.Properties.Parameter Modification
        {
            get
            {
                return GetParameter(PropertyType.ModificationDevice, 
                    Melnoro.Model.KP.Objects.Properties.TypeTransformOfValue.Default);
            }
        }

        /// <summary>
        /// Версия ЕСПО программы управлениия КП
        /// </summary>
        public string VersionOSMir
        {
            get { return GetVersionOSMir(); }
            set { VersionOSMirParameter.Set(value); }
        }

        /// <summary>
        /// Параметр "Версия ЕСПО программы управлениия КП"
        /// </summary>
        public Melnoro.Model.KP.Objects.Properties.Parameter VersionOSMirParameter
        {
            get
            {
                return GetParameter(PropertyType.VersionOSValnevia, 
                    Melnoro.Model.KP.Objects.Properties.TypeTransformOfValue.Default);
            }
        }

        /// <summary>
        /// Перечисление типов ПО 
        /// </summary>
        public KP_Software SoftwareType
        {
            get { return Software.Get<KP_Software>(KP_Software.None); }
            set { Software.Set(value); }
        }//--

        /// <summary>
        /// Параметр "Перечисление типов ПО "
        /// </summary>
        public Melnoro.Model.KP.Objects.Properties.Parameter Software
        {
            get
            {
                return GetParameter(PropertyType.TypeStructPO, 
                    Melnoro.Model.KP.Objects.Properties.TypeTransformOfValue.Default);
            }
        }

        /// <summary>
        /// название структуры ПО
        /// </summary>
        public string SoftwareTypeName { get { return ExtensionsAgent.GetSoftwareTypeName(Agent); } }//--

        /// <summary>
        /// Значение параметра "Заводской номер" (хранится в базе)
        /// </summary>
        public string SerialNumber
        {
            get { return SerialNumberParam.Get<string>(String.Empty); }
        }

        /// <summary>
        /// Значение параметра "Заводской номер 2-ой устройстов" (хранится в базе)
        /// </summary>
        public string SerialNumberSecond
        {
            get
            {
                HotReserveConfig hot;
                // The second serial number is given only when hot reserve is active and available;
                // otherwise it is empty.
                return HotReserveActive && this.HotReserveAvailable(out hot) ? hot.SerialNumberSecondDevice : String.Empty;
            }
        }

        /// <summary>
        /// Параметр "Заводской номер"
        /// </summary>
        public Melnoro.Model.KP.Objects.Properties.Parameter SerialNumberParam
        {
            get
            {
                return GetParameter(PropertyType.SerialNumber,
                    Melnoro.Model.KP.Objects.Properties.TypeTransformOfValue.Default);
            }
        }

        /// <summary>
        /// Параметр "Возможности КП"
        /// </summary>
        public Melnoro.Model.KP.Objects.Properties.Parameter Capabilities
        {
            get
            {
                return GetParameter(PropertyType.Capabilities,
                    Melnoro.Model.KP.Objects.Properties.TypeTransformOfValue.Default);
            }
        }

        public KP_Capabilities GetStoredCapabilities()
        {
            return Object.Get<KP_Capabilities>(PropertyType.Capabilities, KP_Capabilities.None); 
        }

        /// <summary>
        /// Возможности контроллера контроллера
        /// </summary>
        public bool IsSupportCapability(KP_Capabilities flag)
        {
            return (GetStoredCapabilities() & flag) == flag;
        }

        public bool IsCurrentState(KP_States state)
        {
            return States.HasFlag(state);
        }

        public void SetState(bool clearOrSet, KP_States state)
        {
            KP_States oldState = this.States;
            if (clearOrSet)
                oldState |= state;
            else
            {
                // Clearing takes effect only when every bit of the given state is set; a partly
                // set combination is left as it is. Setting ORs the bits in.
                if ((oldState & state) == state)
                    oldState = oldState ^ state;
            }
            this.States = oldState;
        }
        /// <summary>
        /// Установка или снятие возможностей кп
        /// </summary>
        public void SetStoredCapabilities(bool clearOrSet, KP_Capabilities flag)
        {
            SetSilentStoredCapabilities(clearOrSet, flag);
            OnUpdateCapability(clearOrSet, flag);
        }

        /// <summary>
        /// Установка или снятие возможностей кп без сохранения в связях
        /// </summary>
        protected void SetSilentStoredCapabilities(bool clearOrSet, KP_Capabilities flag)
        {
            KP_Capabilities oldCapabilities = GetStoredCapabilities();
            if (clearOrSet)
                oldCapabilities |= flag;
            else
            {
                // Clearing works the same way as in SetState: XOR runs only when all bits of the
                // flag are present. This way XOR cannot turn on a bit that was off.
                if ((oldCapabilities & flag) == flag)
                    oldCapabilities = oldCapabilities ^ flag;
            }
            Object.Set(PropertyType.Capabilities, oldCapabilities);
        }
        /// <summary>
        /// Переопредеелние всех возможностей сразу (и сохранение в связях)
        /// </summary>
        /// <param name="capabilities"></param>
        private void ReDefineCapabilitiesSilent(KP_Capabilities capabilities)
        {
            Object.Set(PropertyType.Capabilities, capabilities);
        }

        /// <summary>
        /// Переопредеелние всех возможностей сразу (и сохранение в связях)
        /// </summary>
        /// <param name="capabilities"></param>
        private void ReDefineCapabilities(KP_Capabilities capabilities)
        {
            ReDefineCapabilitiesSilent(capabilities);
            // After a full redefinition, the event and update carry the whole capability set as
            // one set operation.
            OnUpdateCapability(true, capabilities);
        }

        /// <summary>
        /// Вызов обработки(обновления) после установки новой возможности
        /// </summary>
        /// <param name="clearOrSet"></param>
        /// <param name="flag"></param>
        private void OnUpdateCapability(bool clearOrSet, KP_Capabilities flag)
        {
            // Only a flag set that includes DeviceParametrs updates the available objects. The
            // capability event is raised for every flag.
            if((flag & KP_Capabilities.DeviceParametrs) == KP_Capabilities.DeviceParametrs)
                ExtensionsModel.UpdateAvailableObjects(this, ObjectConsts.MelnoroGSMModule /*ExIECConfigFolder.ID*/, clearOrSet);
            ChangedKPCapabilities?.Invoke(this, new KPCapabilityChangedEventArg(flag, clearOrSet));
        }

        /// <summary>
        /// Немедленно определяет допустимые типы устроиств
        /// </summary>
        /// <returns>Допустимые типы</returns>
        public CapabilitiesController ProbeCapabilities()
        {
            return new CapabilitiesController(this);
        }
        //--
        #endregion

        #region ---Конфигурации контроллера---

        /// <summary>
        /// Временные данные контроллера
        /// </summary>
        public TemporaryData TMPData { get; private set; }

        /// <summary>
        /// Конфигурация буфера памяти контроллера
        /// </summary>
        public StorageConfig Storage { get; private set; }

        /// <summary>
        /// Конфигурация конфигурации журнала присоединения
        /// </summary>
        public LogConfig Log { get; private set; }

        /// <summary>
        /// Конфигурация задачи ТМ(РТУ)
        /// </summary>
        public TMIUConfig TM_IU { get; private set; }

        /// <summary>
        /// Конфигурация задачи КУЭ
        /// </summary>
        public AccountingConfig Accounting { get; private set; }

        /// <summary>
        /// Конфигурация задачи контроллера
        /// </summary>
        public SOEVConfig SOEV { get; private set; }

        /// <summary>
        /// Задачи микропрограммы
        /// </summary>
        public ControllerConfig Config { get; private set; }

        /// <summary>
        /// Конфигурация сбора квитированных ССД
        /// </summary>
        public AccessionConfig Accession { get; private set; }

        /// <summary>
        /// Конфигурация таблиц адресации
        /// </summary>
        public AddressingTablesConfig Addressing { get; private set; }

        /// <summary>
        /// Конфигурация осциллографирования
        /// </summary>
        public OscillographyConfig Oscillography { get; private set; }

        /// <summary>
        /// Канал DLMS
        /// </summary>
        public CommunicationChannelDLMSConfig DLMS
        {
            get { return Children.OfType<CommunicationChannelDLMSConfig>().FirstOrDefault(); }
        }

        /// <summary>
        /// Канал IEC60870
        /// </summary>
        public IEC60870Config IEC60870
        {
            get { return Children.OfType<IEC60870Config>().FirstOrDefault(); }
        }
        #endregion

        /// <summary>
        /// Минимум одно имя присоеденения
        /// </summary>
        public bool HaveLocalName { get { return !String.IsNullOrWhiteSpace(LocalName); } }

        /// <summary>
        /// Основное название присоединения (Указывается при регистрации устройств)
        /// </summary>
        public string LocalName
        {
            get { return NameProp.Get<string>(String.Empty); }
            set
            {
                NameProp.Set(value);
                RaiseChangeName();
            }
        }

        /// <summary>
        /// Имя для отображения
        /// </summary>
        public override string NameView
        {
            get { return HaveLocalName ? LocalName : Name; }
            set{}
        }

        #region ---Методы---

        /// <summary>
        /// Массив интерфейсов указанного типа
        /// </summary>
        public T[] Devices<T>()
        {
            return devices.OfType<T>().ToArray();
        }//--

        /// <summary>
        /// Массив интерфейсов указанного типа
        /// </summary>
        public T[] Interfaces<T>()
        {
            return Children.OfType<T>().ToArray();
        }//--

        /// <summary>
        /// Массив интерфейсов контроллера 
        /// </summary>
        public InterfaceKP[] Interfaces()
        {
            return Interfaces<InterfaceKP>();
        }//--

        /// <summary>
        /// Массив интерфейсов CAN контроллера 
        /// </summary>
        public InterfaceCAN[] InterfacesCan()
        {
            return Interfaces<InterfaceCAN>();
        }//--

        /// <summary>
        /// Массив интерфейсов LAN контроллера 
        /// </summary>
        public InterfaceLAN[] InterfacesLan()
        {
            return Interfaces<InterfaceLAN>();
        }//--

        /// <summary>
        /// Список RS интерфесов
        /// </summary>
        public IEnumerable<InterfaceKP> InterfacesRS()
        {
            return Children.Where(c => c is InterfaceRS232 || c is InterfaceRS485).Cast<InterfaceKP>();
        }

        /// <summary>
        /// Интерфейс контроллера по его индексу 
        /// </summary>
        /// <param name="channel">Номер интерфейса</param>
        /// <returns>Интерфейс контроллера или null</returns>
        public InterfaceKP InterfaceByIndex(KP_Interface channel)
        {
            return Children.OfType<InterfaceKP>().FirstOrDefault(i => i.SelectInterface == channel);
        }//--

        /// <summary>
        /// Интерфейс контроллера по объекту 
        /// </summary>
        /// <param name="interface">Объект интерфейса</param>
        /// <returns>Интерфейс контроллера или null</returns>
        public InterfaceKP InterfaceByObject(IObjectBase @interface)
        {
            return Children.OfType<InterfaceKP>().FirstOrDefault(i => i.Object == @interface);
        }//--

        /// <summary>
        /// Загрузка интерфейсов из атрибутных справочников, для контроллеров c фикс. числом и функционалом интерфейсов
        /// </summary>
        internal virtual void LoadDefaultInterfaces()
        {
            LoadInterfaces(defaultCountInterfaces:true);
        }//--

        /// <summary>
        /// Получить первый интерфейс из группы для добавления в контроллер
        /// </summary>
        /// <returns></returns>
        protected virtual KP_Interface GetStartInterfacesForAdd(KP_InterfaceGroup group)
        {
            return GetDefaultStartInterfaces(@group);
        }
        /// <summary>
        /// Получить количество доступных интерфейсов по группе
        /// </summary>
        /// <param name="group"></param>
        /// <param name="defaultCount">получить минимальное/дефолтное количество интерфейсов.Т.е как если бы вообще не было мс </param>
        /// <returns></returns>
        protected virtual int GetCountAvailableInterfacesBy(KP_InterfaceGroup group, bool defaultCount = false)
        {
            CapabilitiesController capabilities = ProbeCapabilities();
            // With empty capabilities, the default counts are used even when the caller asked for
            // real ones.
            if (capabilities.IsEmpty()) defaultCount = true;
            switch (group)
            {
                case KP_InterfaceGroup.CAN: 
                    return defaultCount ? DefaultCountInterfaceCAN : capabilities.TotalCAN();
                case KP_InterfaceGroup.LAN:
                    if (defaultCount) return DefaultCountInterfaceLAN;
                    int lanAccessible = capabilities.TotalEthernetTX();
                    // LAN is capped at DefaultCountInterfaceLAN (1) no matter how many Ethernet
                    // ports the capabilities report.
                    if (lanAccessible > DefaultCountInterfaceLAN)
                        lanAccessible = DefaultCountInterfaceLAN;
                    return lanAccessible;
                case KP_InterfaceGroup.RS232:
                    return defaultCount ? DefaultCountInterfaceRS232 : capabilities.TotalRS232();
                case KP_InterfaceGroup.RS485:
                    return defaultCount ? DefaultCountInterfaceRS485 : capabilities.TotalRS485();
                // I41 and Optoport fall into the default branch, so they always get 0 available,
                // and LoadInterfacesBy then removes any of them.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Количество интерфейсов RS232 по умолчанию
        /// </summary>
        public const int DefaultCountInterfaceRS232 = 0;
        /// <summary>
        /// Количество интерфейсов RS485 по умолчанию
        /// </summary>
        public const int DefaultCountInterfaceRS485 = 3;
        /// <summary>
        /// Количество интерфейсов LAN по умолчанию
        /// </summary>
        public const int DefaultCountInterfaceLAN = 1;
        /// <summary>
        /// Количество интерфейсов CAN по умолчанию
        /// </summary>
        public const int DefaultCountInterfaceCAN = 0;

        /// <summary>
        /// Все доступные для указанного контроллера группы устройств
        /// </summary>
        private readonly HashSet<KP_InterfaceGroup> _AllInterfaceGroupsOrder = new HashSet<KP_InterfaceGroup>{ KP_InterfaceGroup.I41, KP_InterfaceGroup.CAN,  KP_InterfaceGroup.Optoport, KP_InterfaceGroup.RS232, KP_InterfaceGroup.RS485,KP_InterfaceGroup.LAN};
        /// <summary>
        /// Максимальное возможное кол-во интерфейсов каждой записаной в мс/тд и контроллера группы устройств
        /// </summary>
        private readonly int _maxCountI41Interfaces, _maxCountCANInterfaces, _maxCountRS232Interfaces, _maxCountOptoportInterfaces, _maxCountRS485Interfaces, _maxCountLANInterfaces;
        /// <summary>
        /// загрузка полная/дефолтная по доступному функционалу каждой группы устройств (с удалением не доступных)
        /// </summary>
        /// <param name="defaultCountInterfaces"></param>
        protected void LoadInterfaces(bool defaultCountInterfaces = false)
        {
            if (_AllInterfaceGroupsOrder.IsNullOrEmpty()) return;
            bool hasChanges = false;    //флаг изменения (для вызова = bool событий добавления интерфейса) 
            KP_Interface lastAddedInterface = 0;   //идентификатор последнего добавленного интерфейса
            // Groups are processed in the listed order (I41, CAN, Optoport, RS232, RS485, LAN),
            // and each group's placement depends on the one before it.
            foreach (KP_InterfaceGroup group in _AllInterfaceGroupsOrder)   //загружаем по порядку группы (более удобный порядок+потом с минимальным конфликтом меняется добавляется 3-тий слот rs)
                LoadInterfacesBy(group, ref lastAddedInterface, ref hasChanges, defaultCountInterfaces);
            // The loaded event fires once after all groups, not once per added interface.
            // Per-interface ChangedInterfaces events are raised anyway.
            if (hasChanges)
                RaiseChangedInterfacesLoaded();
        }

        /// <summary>
        /// Проверка на наличие интерфейса
        /// </summary>
        /// <param name="interfaceKP"></param>
        /// <returns></returns>
        protected bool InterfaceExist(KP_Interface interfaceKP)
        {
            return Interfaces().FirstOrDefault(i => i.SelectInterface == interfaceKP) != null;
        }

        /// <summary>
        /// Рейзим событие обрабатывающее полную загрузку всех интерфейсов
        /// </summary>
        protected void RaiseChangedInterfacesLoaded()
        {
            ChangedInterfacesLoaded?.Invoke(this, null);
        }
        /// <summary>
        /// Удаление интерфейса по номеру интерфейса (KP_Interface) (без проверки на существование)
        /// </summary>
        /// <param name="interfaceKP"></param>
        protected void RemoveInterface(KP_Interface interfaceKP)
        {
            Interfaces().FirstOrDefault(i => i.SelectInterface == interfaceKP)?.Remove();
            ChangedInterfaces?.Invoke(this, null);
        }
        /// <summary>
        /// всталяет интерфейс
        /// </summary>
        /// <param name="index">индекс</param>
        /// <param name="interface"></param>
        protected void InsertInterface(int index, InterfaceKP @interface)
        {
            // An index outside 0..Children.Count appends at the end instead of failing. For
            // example, when preview was not found, IndexOf gives -1 and position + 1 is 0, so the
            // interface is inserted first.
            if (index < 0 || index > Children.Count)
            {
                AddInterface(@interface);
                return;
            }
            if (@interface == null)
                return;
            Children.Insert(index, @interface);
            ChangedInterfaces?.Invoke(this, null);
        }

        /// <summary>
        /// Добавление  интерфейса по его определению, c вычислением позиции по его номеру и первоначальному появлению в списке
        /// </summary>
        protected void AddInterface(KP_Interface interfaceKP, KP_Interface first)
        {
            if (InterfaceExist(interfaceKP))
                return;
            InterfaceKP preview = Interfaces()?.FirstOrDefault(i => i.SelectInterface == first);
            int position = Children.IndexOf(preview); //текущая позиция
            InterfaceKP newInterface;
            switch (interfaceKP.Group())
            {
                case KP_InterfaceGroup.I41: //I41
                    newInterface = new InterfaceI41(this, interfaceKP);
                    break;
                case KP_InterfaceGroup.CAN:
                    newInterface = new InterfaceCAN(this, interfaceKP);
                    break;
                case KP_InterfaceGroup.RS232:
                    newInterface = new InterfaceRS232(this, interfaceKP);
                    break;
                case KP_InterfaceGroup.Optoport:
                    newInterface = new InterfaceOpto(this, interfaceKP);
                    break;
                case KP_InterfaceGroup.LAN:
                    newInterface = new InterfaceLAN(this, interfaceKP);
                    break;
                default: //RS 485
                    newInterface = new InterfaceRS485(this, interfaceKP);
                    break;
            }
            InsertInterface(position + 1, newInterface);   

        }
        /// <summary>
        /// Добавление интерфейса (вызов события ChangedInterfaces без проверки на добавление интерфейса)
        /// </summary>
        protected void AddInterface(InterfaceKP @interface)
        {
            if (@interface == null)
                return;
            Children.Add(@interface);
            ChangedInterfaces?.Invoke(this, null);
        }
        /// <summary>
        /// Количество интерфейсов заданной группы в настоящее время у контроллера
        /// </summary>
        /// <param name="interfaceGroup"></param>
        /// <returns></returns>
        protected int CountInterfacesByGroup(KP_InterfaceGroup interfaceGroup)
        {
            IEnumerable<InterfaceKP> interfacesBy = this.Interfaces()?.Where(i => i.SelectInterface.Group() == interfaceGroup);
            if (interfacesBy.IsNullOrEmpty())
                return 0;
            return interfacesBy.Count();
        }

        /// <summary>
        /// получить максимально возможное кол-во интерфейсов в текущей группе
        /// </summary>
        /// <param name="interface">интерфейс</param>
        /// <returns></returns>
        private int GetMaxAvailableInterfaces(KP_Interface @interface)
        {
            switch (@interface.Group())
            {
                case KP_InterfaceGroup.I41: //I41
                    return _maxCountI41Interfaces;
                case KP_InterfaceGroup.CAN:
                    return _maxCountCANInterfaces;
                case KP_InterfaceGroup.RS232:
                    return _maxCountRS232Interfaces;
                case KP_InterfaceGroup.Optoport:
                    return _maxCountOptoportInterfaces;
                case KP_InterfaceGroup.RS485:
                    return _maxCountRS485Interfaces;
                case KP_InterfaceGroup.LAN:
                    return _maxCountLANInterfaces;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Получить первый интерфейс группы контроллера
        /// </summary>
        private KP_Interface GetDefaultStartInterfaces(KP_InterfaceGroup group)
        {
            switch (group)
            {
                case KP_InterfaceGroup.I41: //I41
                    return KP_Interface.I41;
                case KP_InterfaceGroup.CAN:
                    return KP_Interface.CAN1;
                case KP_InterfaceGroup.RS232:
                    return KP_Interface.RS232_1;
                case KP_InterfaceGroup.Optoport:
                    return KP_Interface.Optoport;
                case KP_InterfaceGroup.RS485:
                    return KP_Interface.RS485_1;
                case KP_InterfaceGroup.LAN:
                    return KP_Interface.LAN1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// удаление лишних интерфейсов до слоа (по текущему номеру интерфейса)
        /// </summary>
        private void RemoveUnnecessaryInterfaces(KP_Interface firstInterface, int numberAvailableInterfaces, ref bool hasChanges)
        {
            KP_InterfaceGroup group = firstInterface.Group();
            int maxAvailableInterfaces = GetMaxAvailableInterfaces(firstInterface);
            // The last kept interface is first + n - 1. For RS485_1 with n = 3, RS485_1 to RS485_3
            // stay; with n = 0 every interface of the group is removed.
            KP_Interface lastAvailableInterface = firstInterface - 1 + numberAvailableInterfaces;
            KP_Interface numberDefaultIterface = GetDefaultStartInterfaces(group);
            // The scan covers every slot of the group up to the count of dictionary relations read
            // in the constructor, and stops early if the enum leaves the group.
            for (KP_Interface i = numberDefaultIterface; i < numberDefaultIterface + maxAvailableInterfaces && i.Group() == group; i++)
            {
                if (i < firstInterface || i > lastAvailableInterface)
                {
                    if (!hasChanges)
                        hasChanges = true;
                    RemoveInterface(i);
                }
            }

        }
        /// <summary>
        /// Добавление доступных интерфейсов до последнего по текущему доступному номеру)
        /// </summary>
        private void AddAvailableInterfaces(KP_Interface firstInterface, int numberAvailableInterfaces, KP_Interface preview, ref bool hasChanges)
        {
            KP_InterfaceGroup group = firstInterface.Group();
            // Interfaces are added from the highest number down, each inserted right after the
            // same preview interface, so they end up in ascending order. With preview P, adding 3,
            // then 2, then 1 gives P,1,2,3. An interface that already exists is skipped.
            for (int i = numberAvailableInterfaces - 1; i >= 0; i--)
            {
                KP_Interface @interface = firstInterface + i;
                if (@interface.Group() == group)
                {
                    if (!hasChanges)
                        hasChanges = true;
                    AddInterface(@interface, preview);
                }
            }
        }

        /// <summary>
        /// Загрузка всех интерфейсов по группе
        /// </summary>
        private void LoadInterfacesBy(KP_InterfaceGroup @group, ref KP_Interface lastAddedInterface, ref bool hasChanges, bool defaultCount = false)
        {
            KP_Interface firstInterface = GetStartInterfacesForAdd(@group);
            int numberAvailableInterfaces = GetCountAvailableInterfacesBy(firstInterface.Group(), defaultCount);
            // A negative count leaves the group as it is. A count of 0 removes the whole group.
            if (numberAvailableInterfaces < 0)
                return;
            RemoveUnnecessaryInterfaces(firstInterface, numberAvailableInterfaces, ref hasChanges);
            int count = CountInterfacesByGroup(firstInterface.Group());
            // If the group is empty, new interfaces go after the last interface added by the
            // previous group. Otherwise they go after the group's current highest slot, worked out
            // as first + count - 1.
            KP_Interface preview = count == 0 ? lastAddedInterface : firstInterface + count - 1;
            AddAvailableInterfaces(firstInterface, numberAvailableInterfaces, preview, ref hasChanges);
            // Only a group that contributes interfaces moves the anchor, so an empty group does
            // not break placement of the next one.
            if (numberAvailableInterfaces != 0)
                lastAddedInterface = firstInterface + numberAvailableInterfaces - 1;
        }

        /// <summary>
        /// Инфо о типе(модели) подключаемого устройства и адрес подключения
        /// </summary>
        protected virtual string ConnectInfo
        {
            get
            {
                var result = string.Empty;
                if (Agent != null)
                {
                    var ied = Agent as AgentControllerIEC;
                    if (ied != null)
                    {
                        switch (ied.TypeProtocol)
                        {
                            case KP_Connect.Serial:
                                result += String.Format(" COM{0}:{1}", ied.SerialPortNumber.Value, ied.BaudRate.Value);
                                break;
                            case KP_Connect.Ethernet:
                                if (ied.ConnectionType == KP_EthernetConnectionType.Unknown || ied.ConnectionType == KP_EthernetConnectionType.Telnet)
                                    result = result + " " + ied.Host;
                                else
                                    result += String.Format(" {0}:{1}", HotReserveActive ? ied.Host + "/" + ied.SecondHost : ied.Host, ied.TCPIPPort);
                                break;
                            default:
                                result = result + " " + ied.Host;
                                if (HotReserveActive)
                                    result += String.Format(@"/{0}", ied.SecondHost);
                                break;
                        }
                    }
                    else
                    {
                        result = result + " " + Agent.Host;
                        if (HotReserveActive)
                            result += String.Format(@"/{0}", Agent.HostMP2);
                    }
                }
                return result;

            }
        }
        /// <summary>
        /// Информация о типе(модели) подключаемого устройства и адрес подключения
        /// </summary>
        /// <returns>строка с информацией</returns>
        public string NameTypeConnectInfo
        {
            get
            {
                var result = Name;
                if (Object != null)
                    result += @" [" + Object.Definition.Name + "]";
                if (!String.IsNullOrWhiteSpace(ConnectInfo))
                    return result + " " + ConnectInfo;
                return result;
            }
        }//--
        #endregion
        /// <summary>
        /// Адрес устройства
        /// </summary>
        public int DeviceAddress
        {
            get
            {
                Dictionary<int, int> addrSec = new Dictionary<int, int>();
                // The most frequent ASDU among the centers wins. On a tie, the value seen first is
                // kept. A result of 0 or less, including no centers, becomes 1. Example: ASDUs 5,
                // 7, 5 give 5.
                foreach (ChannelPU pu in Channels.Centers)
                {
                    int cur = pu.ASDUProperty.Get<int>(0);

                    if (addrSec.ContainsKey(cur))
                        ++addrSec[cur];
                    else
                        addrSec[cur] = 1;
                }

                int maxCount = 0;
                int addr = 0;
                foreach (KeyValuePair<int, int> pair in addrSec)
                {
                    if (pair.Value > maxCount)
                    {
                        addr = pair.Key;
                        maxCount = pair.Value;
                    }
                }

                if (addr <= 0)
                    addr = 1;

                return addr;
            }
            set { }
        }

        /// <summary>
        /// Видимость работы с горячим резервированием
        /// </summary>
        public bool HotReserveVisible { get { return Config.HotReserveVisible && this.SupportHotReserve(); } }

        /// <summary>
        /// Активность контроллеров Тюрбос3М5 работающих в горячем резерве
        /// </summary>
        public bool HotReserveActive { get { return Config.HotReserveActive; } set { Config.HotReserveActive = value; } }//--

        /// <summary>
        /// Папка для чтения/записи конфигурации
        /// </summary>
        public string SettingsFolder
        {
            get
            {
                // Берем личную папку каждого контроллера
                string folder = Object.Get<string>(PropertyType.FolderFiles, string.Empty);

                if (string.IsNullOrEmpty(folder))
                    folder = folder = global::Grid.Logic.FnController.GetNameDirController(Object, InstanceCasket.GetInstance().FolderDocs);

                // Reading the folder creates it when missing. The result always ends with a single
                // backslash.
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                return folder.TrimEnd(new char[] { '/', '\\' }) + "\\";
            }
            set
            {
                // Берем личную папку каждого контроллера
                Object.Set(PropertyType.FolderFiles, value);
            }
        }//--

        /// <summary>
        /// Значения идентификатора контроллера
        /// </summary>
        public int UID
        {
            get
            {
                int uid = Object.Get<int>(PropertyType.UIDObject, -1);
                if (uid <= 0) {
                    uid = Object.Id;
                    // A stored identifier of 0 or less is replaced with the object id and written
                    // back, so reading UID can modify the object.
                    UID = uid;
                }

                return uid;
            }
            set
            {
                Object.Set(PropertyType.UIDObject, value);
            }
        }

        /// <summary>
        /// Признак того, что хотя бы один КТС имеет двухпозиционные сигналы ТС
        /// </summary>
        public bool CTSTSEnable
        {
            get { return InputsTS_CTS().Any(ts => ts.Activity); }
            set
            {
                if (!value)
                {
                    foreach (var sts in InputsTS_CTS())
                        sts.Activity = false;
                }
            }
        }

        /// <summary>
        /// Маска заказа присоединений
        /// </summary>
        public int MaskCenters 
        { 
            // Each center sets bit NumberSection, so sections 0 and 2 give the mask 5.
            get { return this.Channels.Centers.Select(pu => pu.NumberSection).Aggregate(0, (current, center) => current | (1 << center)); }
        }//--

        /// <summary>
        /// Включение контроля направления ДУ/РУ присоединения 
        /// </summary>
        public bool RemoteControlKey
        {
            get { return RemoteControlKeyProperty.Get<bool>(false); }
            set { RemoteControlKeyProperty.Set(value); }
        }//--

        /// <summary>
        /// Параметр "Включение контроля направления ДУ/РУ присоединения  "
        /// </summary>
        public Grid.IPropertyBase RemoteControlKeyProperty
        {
            get { return Object[PropertyType.RemoteControlKey]; }
        }

        /// <summary>
        /// Передача СОЭВ по протоколу IVK-E 
        /// </summary>
        public bool EventsIVKE
        {
            get { return EventsIVKEProperty.Get<bool>(false); }
            set { EventsIVKEProperty.Set(value); }
        }//--

        /// <summary>
        /// Параметр "Передача СОЭВ по протоколу IVK-E"
        /// </summary>
        public Grid.IPropertyBase EventsIVKEProperty
        {
            get { return Object[PropertyType.EventsIVKE]; }
        }//--
        #region ---Методы---

        /// <summary>
        /// Перерасчет свойств объектов (каналов ввода/вывода) по результатам конфигурирования:
        /// - числа дискретных выходов БДВМ
        /// - числа токовых и числа обобщенных входов БВТС,БВФ
        /// - тип АЦП модулей аналоговых входов ВТ,ВФ,ВФ-6
        /// - наличие температурных входов в модулях ВТ,ВФ
        /// - числа аналоговых и омических входов модулей ввода аналоговых сигналов МВО,
        /// - любые другие свойства, котоыре не могут быть учтены при предварительной инициализации канала
        /// </summary>
        public virtual void RefreshInternalObjects()
        {
            ExtensionsModel.Workspace().UpdateInputMeasurements(this);
            RaisePropertyChanged("DLMS");
        }

        /// <summary>
        /// Получить перечень входных/выходных объектов контроллера рекурсивно, в том числе дочерних структур - высокого уровня
        /// </summary>
        /// <typeparam name="T">Тип объекта</typeparam>
        /// <returns>Перечень объекта</returns>
        public override IEnumerable<T> InputOutputs<T>()
        {
            return Children.OfType<T>();
        }
        #endregion

        /// <summary>
        /// Возвращает адрес iec чекбоксы
        /// </summary>
        public Grid.IPropertyBase AddresIec()
        {
            return Object[PropertyType.BaseAddressObjInf];
        }

        /// <summary>
        /// Возвращает определение словаря для поля "Выбор порта"
        /// </summary>
        public IPropertyDefinition DicPropertySelectInterface()
        {
            return Object.PropertyStaticByType(PropertyType.SelectedCommunicationInterface);
        }

        /// <summary>
        /// проверяет интерфейс подблока на соответствие интерфейсу
        /// </summary>
        /// <returns></returns>
        public KP_Interface SubblockSelectInterface()
        {
            return Object.GetDicInterface();
        }

        /// <summary>
        /// Повторная инициализация контроллера при конфигурировании
        /// </summary>
        public void PrepareToSave()
        {
            var onLinux = this.OnLinux(); 
            
            // Принудительная диактивация
            InterfaceCAN can1;
            can1 = InterfaceByIndex(KP_Interface.CAN1) as InterfaceCAN;
            // A CAN interface with no devices in the IU task is deactivated before saving.
            if (can1 != null && !can1.ThereAreDevicesInTaskIU())
                can1.Activity = false;

            InterfaceCAN can2 = InterfaceByIndex(KP_Interface.CAN2) as InterfaceCAN;
            if (can2 != null && !can2.ThereAreDevicesInTaskIU())
                can2.Activity = false;

            var newVersion = ExtensionsModel.OnLinux(this);
            if (ExtensionsModel.OnLinux(this))
            {
                var measurements = ExtensionsModel.GetAllMeasurementsDic(this, false, true, false);
                if (!measurements.IsNullOrEmpty())
                {
                    if (this != null && Addressing != null && !Addressing.Tables.IsNullOrEmpty())
                    {
                        foreach (TableAddressing tableAddressing in Addressing.Tables)
                        {
                            // On Linux, every measurement is removed from each non-default
                            // addressing table. Default tables are kept.
                            if (tableAddressing == null || tableAddressing.IsDefaultTable)
                                continue;
                            foreach (var x in measurements)
                            {
                                var toiType = ExtensionsIoa.GetToiTypeBy(x.Value, x.Key);
                                tableAddressing.RemoveInputOutput(x.Value, toiType);
                            }
                        }

                    }
                }
            }
            
            if (newVersion && Centers !=null && Centers.Count > 0)
            {
                //выставит дефолтный доступ
                foreach (var ch in Centers)
                {
                    ChannelPU pu = ch as ChannelPU;
                    if (pu != null)
                        pu.MaskAccessSetPoint = pu.MaskAccessSetPoint;
                }
            }

            if (ExtensionsModel.OnLinux(this))
            {
                // Activity flags are cleared first and then rebuilt for each center from its
                // addressing type, so a measurement stays active only when some center uses it.
                ExtensionChannel.ClearActivitiesInUsedMeasurements(this);
                if (ExtensionsModel.OnLinux(this) && !Centers.IsNullOrEmpty())
                {
                    foreach (var ch in Centers)
                    {
                        ChannelPU pu = ch as ChannelPU;
                        if (pu != null)
                            pu.UpdateActivitiesInUsedMeasurementsByAddressingType(pu.AddressingTypeValue, true);
                    }
                }
            }
            var controllerDevicesSet = this.Agents<AgentMeter>().Select(agent => agent.Channel);
            var controllerSet = controllerDevicesSet.OfType<ChannelIU>().ToArray();
            var controllerComSet = new HashSet<int>();
            // Изменяем ком-порты только для своих каналов контроллера
            // По группам одинаковых каналов (убираем дубликаты, т.к. разные объекты заведены на один и тот же порт)
            foreach (var equalChannels in controllerSet.GroupBy(ch => ch, new EqualitySimpleComparerChannelIU())
                .OrderByDescending(g => g.Count()))
            {
                var needSet = true;
                // Первый отмеченный ком-порт группы сохраняем, все остальные сбрасываем
                foreach (var comPortChannels in equalChannels.GroupBy(c => c.ComId).OrderByDescending(g => g.Count()))
                {
                    if (comPortChannels.Key > 0)
                    {
                        if (needSet && !controllerComSet.Contains(comPortChannels.Key))
                        {
                            controllerComSet.Add(comPortChannels.Key);
                            needSet = false;
                        }
                        // Если ком-порт уже занят, сбрасываем
                        else
                        {
                            foreach (ChannelIU ch in comPortChannels)
                                ch.ComId = -1;
                        }
                    }
                }
            }

            foreach (var comPortChannelsEquals in controllerSet.GroupBy(ch => ch, new EqualitySimpleComparerChannelIU()))
            {
                //Получим канал группы с уже заведенным ком-портом
                ChannelIU expectedCanal = comPortChannelsEquals.FirstOrDefault(ch => ch.ComId > 0);
                // This pass runs only for sets that have no port after the previous loop, and not
                // on Linux. It gives the whole set the lowest free number from 1 to 999 and
                // records it, so two sets never receive the same number here.
                if (expectedCanal == null && !onLinux)
                {
                    //Ни один канал группы не заведен на ком-порт - назначаем первый свободный
                    for (int i = 1; i < 1000; i++)
                    {
                        if (!controllerComSet.Contains(i))
                        {
                            controllerComSet.Add(i);
                            foreach (ChannelIU ch in comPortChannelsEquals)
                                ch.ComId = i;
                            // Groups are walked largest first, so the channel set shared by the
                            // most objects claims its COM port before smaller sets. Within a set,
                            // only the first port number not yet taken by another set is kept;
                            // every other port in that set is reset to -1.
                            break;
                        }
                    }
                }
                else
                {
                    foreach (ChannelIU ch in comPortChannelsEquals)
                    {
                        //ком-порт берется из номера интерфейса канала
                        KP_Interface @interface = ch.SelectInterface;
                        int tryGetInt = 0;
                        try
                        {
                            tryGetInt = @interface.GetTypedValue<int>(0);
                        }
                        catch (Exception)
                        {
                            tryGetInt = 0;
                        }
                        int isComPortInterface = 0;
                        int defUshki = 0;
                        // The port comes from the interface number's offset inside its group, for
                        // example 402 % 400 = 2 and 302 % 301 = 1. The group bases themselves
                        // (100, 200, 301, 400, 500) and values outside these bands leave the
                        // remainder at 0, so the port is not changed from here.
                        if (tryGetInt > 100 && tryGetInt < 200)
                        {
                            defUshki = 100; //can
                        }
                        else if (tryGetInt > 200 && tryGetInt < 301)
                        {
                            defUshki = 200; //rs 232
                        }
                        else if (tryGetInt > 301 && tryGetInt < 400)
                        {
                            defUshki = 301; //к порт
                        }
                        else if (tryGetInt > 400 && tryGetInt < 500)    
                        {
                            defUshki = 400; // rs 485
                        }
                        else if (tryGetInt > 500 && tryGetInt < 600)
                        {
                            defUshki = 500; //lan
                        }
                        if (defUshki > 0)
                            isComPortInterface = tryGetInt % defUshki;
                        if (isComPortInterface > 0 )
                        {
                            ch.ComId = isComPortInterface;
                        }
                        else if (ch.ComId <= 0 && !onLinux)
                        {
                            ch.ComId = expectedCanal.ComId;
                        }

                    }
                }
            }

            // Pins and agents are reinitialised last, after ports and activities are final.
            this.InitPinnumsIED(false);
            ReinitAgents();
        }
        /// <summary>
        /// Добавление ошибки устройства по уникальному id
        /// </summary>
        public void IncrementErrors()
        {
            Object.Set(PropertyType.ErrorCount, Object.Get<int>(PropertyType.ErrorCount, 0) + 1);
        }

        /// <summary>
        /// Удаление одной ошибки устройства по уникальному id
        /// </summary>
        private void DecrementErrors()
        {
            int numberErrors = Object.Get<int>(PropertyType.ErrorCount, 0);
            // The shared counter is never taken below 0. All four problem lists feed and reduce
            // the same stored counter.
            if (numberErrors > 0)
                Object.Set(PropertyType.ErrorCount, numberErrors - 1);
        }

        /// <summary>
        /// Добавление нового affected-объекта
        /// </summary>
        public void AddCustomAffectedProblem(IObjectBase @object, string textMessage)
        {
            int before = CustomAffectedProblems.Count;
            IObjectBase out1;
            // Problems are keyed by text, so a repeated message keeps the first object. The shared
            // error counter grows only when a new key is added.
            if (!CustomAffectedProblems.TryGetValue(textMessage, out out1))
            {
                CustomAffectedProblems.Add(textMessage, @object); 
            }

            if (CustomAffectedProblems.Count > before)
                IncrementErrors();
        }

        /// <summary>
        /// Добавить неуникальную ошибку от объекта
        /// </summary>
        public void AddCustomProblem(string textMessage)
        {
            int before = CustomProblems.Count;
            CustomProblems.Add(textMessage);
            if (CustomProblems.Count > before)
                IncrementErrors();
        }

        /// <summary>
        /// Добавление уникальной ошибки
        /// </summary>
        public void AddProblem(string textMessage, bool isFormCfg)
        {
            int before = 0;
            int after = 0;
            if (isFormCfg)
            {
                before = CfgSaveProblems.Count();
                CfgSaveProblems.Add(textMessage);
                after = CfgSaveProblems.Count();
            }
            else
            {
                before = CfgLoadProblems.Count();
                CfgLoadProblems.Add(textMessage);
                after = CfgLoadProblems.Count();
            }
            // The counter grows only when the text was not already in the chosen set, so
            // duplicates count once.
            if (after > before)
                IncrementErrors();
        }

        /// <summary>
        /// Снятие нового affected-объекта
        /// </summary>
        public bool FixCustomAffectedProblem(IObjectBase @object, string textMessage)
        {
            int before = CustomAffectedProblems.Count();
            CustomAffectedProblems.Remove(textMessage);

            int after = CustomAffectedProblems.Count();
            bool result = before > after;
            if (result)
                DecrementErrors();

            return result;
        }

        /// <summary>
        /// Удаление уникальной ошибки
        /// </summary>
        public bool FixCustomProblem(string textMessage)
        {
            int before = CustomProblems.Count();
            CustomProblems.Remove(textMessage);

            int after = CustomProblems.Count();
            bool result = before > after;
            if (result)
                DecrementErrors();

            return result;
        }

        /// <summary>
        /// Удаление уникальной ошибки 
        /// </summary>
        public bool FixProblem(string textMessage, bool isFormCfg)
        {
            int before = 0;
            int after = 0;
            if (isFormCfg)
            {
                before = CfgSaveProblems.Count();
                CfgSaveProblems.Remove(textMessage);
                after = CfgSaveProblems.Count();
            }

            else
            {
                before = CfgLoadProblems.Count();
                CfgLoadProblems.Remove(textMessage);
                after = CfgLoadProblems.Count();
            }
            var result = before > after;
            // The counter shrinks only when the text was actually present and removed.
            if (before > after)
                DecrementErrors();
            return result;
        }

        /// <summary>
        /// выставляет качество связи для агентов
        /// </summary>
        /// <param name="activeChannels">историческая маска</param>
        /// <param name="isStartdt">установка ConnectState в пакете STARTDTcon</param>
        public void SetQualityLink(int activeChannels, bool isStartdt)
        {
            List<AgentServer> agents = this.Agents<AgentServer>().ToList();
            for (int idx = 0; idx < ExtensionBaseInfo.MaxChannels(this); idx++)
            {
                // Agents are matched to channel sections 0..MaxChannels - 1. Any agent left
                // unmatched, including those without a channel, gets ConnectState -1.
                AgentServer agent = agents.FirstOrDefault(a => a.Channel != null && a.Channel.NumberSection == idx);
                if (agent != null)
                {
                    // Only the two low bits of the previous state are kept before the STARTDT bit
                    // for this section is merged in.
                    agent.ConnectState &= 3;
                    bool param = BitOperations.GetBitValueByIndex(activeChannels, idx, 32);
                    int agentConnectStateBit = Melnoro.IKPBasis.CommonExtensions.ExtensionsBool.ToInt(isStartdt, true);
                    agent.ConnectState = BitOperations.UpdatedMaskByValue(agent.ConnectState, agentConnectStateBit, param);
                    agents.Remove(agent);
                }
            }
            //У остальных агентов плохое состояние 
            foreach (var agent in agents)
                agent.ConnectState = -1;
            RaiseConnectStateChanged("ConnectState");
        }

        /// <summary>
        /// Обновляет имя устройства для всех поддерживаемых контроллеров и для всез интерфейсов и подблоков
        /// </summary>
        public void RefreshDHCPName()
        {
            var interfaceLan = this.InterfacesLan();
            if (interfaceLan.IsNullOrEmpty())
            {
                ExtensionsModel.RefreshDHCPName(this.Object, this.Object, this.GetAdditionalPartOfDNSNameBy(KitNumber.FirstDevice));
                return;
            }
            foreach (var @interface in interfaceLan)
            {
                for (KitNumber kitNumber = KitNumber.FirstDevice; kitNumber <= KitNumber.SecondDevice; kitNumber++)
                {
                    // The additional DNS part is used only for the first LAN interface. Both kits
                    // are refreshed for every LAN interface.
                    string additionalName = @interface.SelectInterface.IsFirstLAN()
                        ? this.GetAdditionalPartOfDNSNameBy(kitNumber)
                        : string.Empty;
                    ExtensionsModel.RefreshDHCPName(Object, @interface.ObjectBy(kitNumber), additionalName);
                }
            }
        }
        /// <summary>
        /// Переинициализация устройств(адреса пинов и идентификаторов устроеств кп+тюрбоса) + переинициализация агентов (переинициализира адреса интерфейсов устройств)
        /// </summary>
        public void ReinitAgents()
        {
            List<BusyAddress> busyAddreses = BusyAddressMeters(null);   // все новое в контроллере
            //Если адрес не инициализирован (т.е 0) - инициализируем последовательно, начиная с адреса 45088
            int address = 45088;  //адрес устройства которым инициализируется
            var busyAddressMeter = busyAddreses.Where(adr => adr.Address == 0).ToArray();
            foreach (var busyAddress in busyAddressMeter)
            {
                address = InitAddressIu(busyAddress.Agent, busyAddress.Range, busyAddreses, address);
            }
            //ассоциации в устройствах ДТС инициируем, начиная с адреса 0
            var allMeasurements =
                this.Agents<AgentModule>()
                    .SelectMany(a => a.InputOutputs<ModInputDTS>())
                    .ToList();

            // DTS pinnums are reassigned from 0 with an empty used-set. This must run after the IU
            // ranges are set and before the identifiers are reinitialised.
            InitAddressDts(new HashSet<int>(), allMeasurements);

            //переинициализация идентификаторов устройств кп (iec104 и usoi)
            // ==========================================================
            this.InitIdentificatorsIed();
            this.InitIdentificatorsCee();
        }

        /// <summary>
        /// Инициализация ассоциаций ДТС (с заголовком) для модуля при плюющемся пинуме
        /// </summary>
        /// <param name="module">конфигурируемый модуль</param>
        private void InitAddressDTS(ModuleBase module)
        {
            if (module == null)
                return;
            HashSet<int> usedPinnums = new HashSet<int>();
            // Pinnums used by the other DTS modules of the controller are reserved first, so only
            // this module's inputs are renumbered.
            var usedModule =
                   module.Controller.Agents<AgentModule>().Where(a => a.Device != module)
                       .SelectMany(a => a.InputOutputs<ModInputDTS>());
            foreach (ModInputDTS dts in usedModule)
            {
                int pin = dts.PrdataPinnum;
                if (pin >= 0)
                {
                    usedPinnums.Add(pin);
                }
            }
            var inputs = module.InputOutputs<ModInputDTS>().ToList();
            InitAddressDts(usedPinnums, inputs, true);
        }
        /// <summary>
        /// Получить все занятые адреса IU (ТИТ, ТС, ТУ) и кол-во подключенных устройств
        /// Используется для определения начального адреса IED Тюрбоса
        /// </summary>
        /// <returns>Список описаний занятых адресов устройств</returns>
        public List<BusyAddress> BusyAddressMeters(AgentMeter skipAgent, bool alwaysTu = false, bool reinitPinnums = true)
        {
            List<BusyAddress> busyAdrRanges = new List<BusyAddress>();
            var meters = IU.AllMeters();
            int allocationGranularity = ExtensionBaseInfo.ControllerAddressGridDimension();
            // Защита от деления ноль - в новых контроллерах допустимо всем выставить 0 адреса
            if (allocationGranularity <= 0)
                allocationGranularity = 1;

            foreach (AgentMeter agent in meters)
            {
                // Пропускаем агента, для которого инициализируем
                if (agent == skipAgent)
                    continue;
                // Только для телемеханических устройств работающих in IU tasks
                Meter meter = agent.Device as Meter;
                if (meter == null)
                    continue;

                if (!meter.UseTelemechanicsIU(false))
                    continue;

                int pinnums = CountPinsMeter(meter, reinitPinnums);

                if (pinnums <= 0)
                    continue;

                // Начальный адрес ТИТ+кол-во
                int titAddress = meter.IED.BaseAddressTIT;
                // The allocation is rounded up to the grid by adding the grid size and subtracting
                // the remainder. With grid 8, 10 pins reserve 16 and 16 pins reserve 24, so an
                // exact multiple still gets one extra block.
                busyAdrRanges.Add(new BusyAddress { Agent = agent, Address = titAddress, Pinnums = pinnums,
                    AllocatedAddresses = pinnums + allocationGranularity - (pinnums % allocationGranularity),
                    Range = KP_BusyAddress.TypeRange.AI });
                // Начальный адрес ТС+кол-во
                int tsAddress = meter.IED.BaseAddressTS;
                // A TS or TU range gets its own entry only when it has a non-zero start and
                // differs from the TIT start. So the Address == 0 entries that ReinitAgents picks
                // up can only be TIT ranges.
                if (tsAddress != 0 && tsAddress != titAddress)
                    busyAdrRanges.Add(new BusyAddress { Agent = agent, Address = tsAddress, Pinnums = pinnums,
                        AllocatedAddresses = pinnums + allocationGranularity - (pinnums % allocationGranularity),
                        Range = KP_BusyAddress.TypeRange.TS });
                // Начальный адрес ТУ+кол-во
                int tuAddress = meter.IED.BaseAddressTU;
                // alwaysTu forces a TU entry even when it shares the TIT start address.
                if (tuAddress != 0 && (alwaysTu || tuAddress != titAddress))
                    busyAdrRanges.Add(new BusyAddress { Agent = agent, Address = tuAddress, Pinnums = pinnums,
                        AllocatedAddresses = pinnums + allocationGranularity - (pinnums % allocationGranularity), 
                        Range = KP_BusyAddress.TypeRange.TU });
            }
            return busyAdrRanges;
        }
        #region ---Агенты---

        /// <summary>
        /// Агенты контроллера указанного типа
        /// </summary>
        public T[] Agents<T>()
        {
            // Agents are collected through the interfaces, so an agent on an interface that has
            // been removed is not included.
            return Interfaces().SelectMany(i => i.Agents<T>()).ToArray();
        }//--

        #endregion
        #region ---ВВоды/ВВоды---

        /// <summary>
        /// Кол-во ВВодовВыводов
        /// </summary>
        public IEnumerable<InputOutput> TotalInputOutputs()
        {
            // The controller's own inputs and outputs are included along with those of its
            // devices.
            return Devices().Concat(new Device[] { this }).SelectMany(d => d.InputOutputs());
        }

        /// <summary>
        /// Кол-во Активных ВВодовВыводов
        /// </summary>
        public IEnumerable<InputOutput> ActiveInputOutputs()
        {
            return TotalInputOutputs().Where(io => io.IsActive());
        }
        #endregion

        /// <summary>
        /// Методложит в словарь все устройства с принимающимися радиочасами 
        /// </summary>
        /// <returns>Коллекция устройств</returns>
        public IEnumerable<AgentDevice> GetRadioClockDevices()
        {
            // When no agent has a radio-clock channel, this returns null rather than an empty
            // sequence.
            if (Agents().IsNullOrEmpty())
                return null;
            if (!Agents().Any(a => a.Channel != null && a.Channel is ChannelRCH))
                return null;
            return Agents().Where(a => a.Channel != null && a.Channel is ChannelRCH);
        }

        /// <summary>
        /// Устройства контроллера
        /// </summary>
        public IEnumerable<Device> Devices()
        {
            // A device shared by several agents is listed once.
            return Agents().Where(a => a.Device != null).Select(a => a.Device).Distinct();
        }

        /// <summary>
        /// Все агенты контроллера 
        /// </summary>
        public AgentDevice[] Agents()
        {
            return Agents<AgentDevice>();
        }//--

        /// <summary>
        /// Общий раздел оборудования для измерений
        /// </summary>
        /// <returns></returns>
        public IObjectBase EquipmentSetObject()
        {
            return FnController.GetEquipmentSet(Object);
        }

        /// <summary>
        /// Канал контроллера по его объекту (IObjectBase)
        /// </summary>
        /// <param name="channel">Объект канала</param>
        /// <returns>Канал контроллера</returns>
        public ChannelKP ChannelByObject(IObjectBase channel)
        {
            return ChannelsAll.FirstOrDefault(ch => ch.Object == channel);
        }//--

        public Device DeviceByObject(IObjectBase device)
        {
            return devices.FirstOrDefault(ch => ch.Object == device);
        }

        /// <summary>
        /// получить список доступных ip-адресов для конкретного интерфейса ЛВС и конкретного комплекта резерва
        /// </summary>
        /// <param name="lan"></param>
        /// <param name="kit"></param>
        /// <returns></returns>
        public IEnumerable<string> GetIpAddressesBy(KP_Interface lan, KitNumber kit)
        {
            if (!lan.IsLAN())
                return null;
            InterfaceKP anInterface = InterfaceByIndex(lan);
            InterfaceLAN interfaceLan;
            if(anInterface == null || (interfaceLan = anInterface as InterfaceLAN) == null)
                return null;
            
           // The list holds the default gateway if one exists, then the default address for this
           // LAN number, then the kit's own addresses. Second kits use the MP2 addresses. Non-LAN
           // interfaces and missing LAN interfaces give null, not an empty list.
           List<string> result = new List<string>();
            int number = lan.Number() - 1;
            IpRoute ipRout = Config.GetNetGateBy(lan); //поиск шлюза по умолчанию
            if (ipRout != null)
                result.Add(ipRout.Gateway);
            
            if (number >= 0 && number < FunctionNetwork.DefaultIpByLAN.Length)
                result.Add(FunctionNetwork.DefaultIpByLAN[number]);
            result.AddRange(kit.IsSecond() ? interfaceLan.IPAddressMP2 : interfaceLan.IPAddress);
            return result;
        }
        /// <summary>
        /// список доступных ip-адресов для конкретного интерфейса ЛВС (первый комплект)
        /// </summary>
        public IEnumerable<string> IpAddresses
        {
            get { return InterfacesLan().SelectMany(lan => lan.IPAddress).Distinct(); }
        }
        /// <summary>
        /// список доступных ip-адресов для конкретного интерфейса ЛВС (второй комплект)
        /// </summary>
        public IEnumerable<string> IpAddressesMp2
        {
            get { return InterfacesLan().SelectMany(lan => lan.IPAddressMP2).Distinct(); }
        }

        /// <summary>
        /// Все контроллерные КТС с дискетными входами
        /// </summary>
        /// <returns></returns>
        public IEnumerable<InputTS_CTS> InputsTS_CTS()
        {
            return Children.OfType<InputTS_CTS>();
        }

        #region ---Вспомогательных методы---

        /// <summary>
        /// Получить версию ОС в зависимости от структуры ПО
        /// </summary>
        private string GetVersionOSMir()
        {
            // On Linux, a version entered by the user takes priority over the one derived from the
            // system type. Off Linux the result is always empty.
            if (!this.OnLinux())
                return string.Empty;
            string userVersion = VersionOSMirParameter.Get<string>(string.Empty);
            if (!string.IsNullOrWhiteSpace(userVersion))
                return userVersion;
            if (!this.OnLinux())
                return string.Empty;
            return System.GetVersionOSValnevia();
        }//--
        /// <summary>
        /// Обработчик события изменение "description" - объекта, определяющее названия присоединений
        /// </summary>
        private void DescriptionProp_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // Name follows Description whenever they differ.
            if (Name != Description)
                Name = Description;

        }//--

        /// <summary>
        /// Инициализация адреса для данного агента
        /// используется, когда агент добавляется/удаляется/изменяет кол-во устройств
        /// в зависимости от свойства onlyThisAgent кол-во устройст с 
        /// данными адресами становится кратным, иначе общее кол-во + адрес кратные
        /// применяется только для устройств выполняющих задачу "телемеханические устройства обмена"
        /// </summary>
        /// <param name="agent"></param>
        /// <param name="onlyThisAgent"></param>
        internal void InitAddressAgent(AgentDevice agent, bool onlyThisAgent)
        {
            AgentMeter meter = agent as AgentMeter;
            if (meter != null)
            {
                //переинициализация идентификаторов устройств кп (iec104 и usoi)
                // ==============================================================
                this.InitIdentificatorsIed();
                this.InitIdentificatorsCee();
                //освобождение пинов устройства агента
                meter.ReallocPinnumsIED(false);
                //получение свободных адресов кол-во устройств
                List<BusyAddress> busyAddreses = BusyAddressMeters(onlyThisAgent ? meter : null);
                InitAddressIu(meter, KP_BusyAddress.TypeRange.AI, busyAddreses, 45088);
            }
            else if (agent is AgentModule)
                InitAddressDTS(agent.Device as ModuleBase);
        }
        /// <summary>
        /// Установка для ВВ с неопределенным количеством активации в центре
        /// </summary>
        internal void SetDefActiveForCenter(ChannelPU channel, IEnumerable<InputOutput> inputOutputs)
        {
            if (channel == null)
                return;
            int numCenter = channel.NumberSection;
            if (numCenter < 0)
                return;
            bool bactiveCenter = channel.TypeServer == TypeServer.NORM;
            foreach (InputOutput inputOutput in inputOutputs)
            {
                // An input is activated for this center only when the server type is NORM and the
                // object carries the tag. Otherwise it is deactivated. A negative section leaves
                // the inputs untouched.
                inputOutput.SetActive(numCenter, bactiveCenter &&
                    inputOutput.Object.CheckTag(TagID.MelnoroActiveObject));
            }
        }

        #region ---Инициализация адресов агента и его интерфейсов---
        /// <summary>
        /// Инициализация адреса элементов данного агента
        /// </summary>
        private int InitAddressIu(AgentDevice agentMeter, KP_BusyAddress.TypeRange type, List<BusyAddress> busyAdr, int beginAdr)
        {
            if (!(agentMeter is AgentMeter))
                return beginAdr;
            Meter meter = agentMeter.Device as Meter;
            if (meter != null && meter.IED == null)
                return beginAdr;
            //Параметры
            int totalCountPin = CountPinsMeter(agentMeter.Device);

            if (totalCountPin == 0)
                return beginAdr;

            int grid = ExtensionBaseInfo.ControllerAddressGridDimension();
            if (grid <= 0)
                grid = 1;


            int count = 0;
            while (beginAdr < Int32.MaxValue)
            {
                // The candidate block runs from beginAdr to beginAdr + pins - 1. When it hits a
                // busy range, the search jumps to the first address after that range's allocation
                // instead of stepping one address at a time.
                BusyAddress busyAddr = IsBusyRange(busyAdr, beginAdr, beginAdr + totalCountPin - 1);
                if (busyAddr == null)
                {
                    //Адрес устройства устанавливается только для тюрбоса/тм.
                    if (meter != null)
                    {
                        switch (type)
                        {
                            case KP_BusyAddress.TypeRange.AI:
                                meter.IED.BaseAddressTIT = beginAdr;
                                break;
                            case KP_BusyAddress.TypeRange.TS:
                                meter.IED.BaseAddressTS = beginAdr;
                                break;
                            case KP_BusyAddress.TypeRange.TU:
                                meter.IED.BaseAddressTU = beginAdr;
                                break;
                            default:
                                break;
                        }

                        //Сохраняем массив занятых адресов
                        busyAddr = busyAdr.FirstOrDefault(a => a.Agent == agentMeter && a.Range == type);
                        if (busyAddr == null)
                            busyAdr.Add(new BusyAddress { Agent = agentMeter, Address = beginAdr, Pinnums = totalCountPin, AllocatedAddresses = totalCountPin + grid - (totalCountPin % grid), Range = type });
                        else
                        {
                            busyAddr.Address = beginAdr;
                            busyAddr.Pinnums = totalCountPin;
                        }
                    }
                    break;
                }
                else
                {
                    //признак окончания просмотра адресов: следующий адрес не изменился
                    if (beginAdr == (beginAdr = busyAddr.Address + busyAddr.AllocatedAddresses))
                        break;
                    count++;
                }
                            

            }
            // The return value is the start address just assigned, not the one after it. Callers
            // rely on busyAdr to move past it.
            return beginAdr;
        }//

        #endregion

        /// <summary>
        /// Удаление дочернего объекта
        /// </summary>
        protected internal override void RemoveChild(Base model)
        {
            ChannelKP channel = model as ChannelKP;
            if (channel != null)
            {
                KP_Interface selectInterface = channel.SelectInterface; 
                // The channel is removed from ChannelsAll before re-sorting, so Centers no longer
                // lists it when ChangedChannels fires.
                ChannelsAll.Remove(channel);
                Parent.RemoveChild(channel);
                ChannelLogic.SortChannelsKP(this, null);
                SortCenters();
                if (ChangedChannels != null)
                    ChangedChannels(this, new ChannelKPEventArg(selectInterface, false));
            }
            else
            {
                Device device = model as Device;
                if (device != null)
                {
                    int num = device.Number;
                    devices.Remove(device);
                    Parent.RemoveChild(device);

                    // Удаление устройства потянет за собой удаление записи из таблицы адресации
                    this.Addressing.RemoveTableAddressingForDevice((short) num);

                    if (ChangedDevices != null)
                        ChangedDevices(this, new EventArgs());
                }
                else
                    base.RemoveChild(model);
            }
        }

        /// <summary>
        /// Внутренний механизм регистрации устройства контролером
        /// </summary>
        /// <param name="device">устройство</param>
        protected internal void RegistrateDevice(Device device)
        {
            devices.Add(device);
            if (ChangedDevices != null)
                ChangedDevices(this, new EventArgs());
        }

        /// <summary>
        /// Внутренний механизм регистрации каналов контролером
        /// </summary>
        /// <param name="channel">канал</param>
        protected internal void RegistrateChannel(ChannelKP channel)
        {
            if (channel == null)
                return;
            ChannelsAll.Add(channel);
            if (ChangedChannels != null)
                ChangedChannels(channel, new ChannelKPEventArg(channel.SelectInterface, true));
        }
        /// <summary>
        /// изменение заводского номера
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void SerialNumberOnChanged(object sender, PropertyBaseChangedEventArg e)
        {
            // Serial number and modification changes both recompute the interface ranges of every
            // agent. Nothing happens when the value did not actually change.
            if (e.ValueChanged)
            {
                //меняются диапазоны интерфейсов 
                foreach (AgentDevice a in Agents())
                    SetInterfacesRanges(a);
            }
        }
        /// <summary>
        /// изменение модификации контроллера
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void ModifOnChanged(object sender, PropertyBaseChangedEventArg e)
        {
            if (e.ValueChanged)
            {
                //меняются диапазоны интерфейсов 
                foreach (AgentDevice a in Agents())
                    SetInterfacesRanges(a);
            }
        }
        /// <summary>
        /// изменение версии структуры и номера структуры ПО
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void StructPOOnChanged(object sender, PropertyBaseChangedEventArg e)
        {
            if (!e.ValueChanged)
                return;
            // A change of software structure redefines all capabilities, raising the event, and
            // then reapplies the channel ranges. ChangedOSType is raised last, so its subscribers
            // see the updated ranges.
            var typeCap = KPCapabilitiesExtensions.GetDefaultCapabilities(ModificationType, SoftwareType);
            if (typeCap != KP_Capabilities.None)
                ReDefineCapabilities(typeCap);
            foreach (ChannelKP ch in ChannelsAll)
                SetChannelRanges(ch);
            ChangedOSType?.Invoke(this, e);
        }

        /// <summary>
        /// устанавливает диапазоны в зависимости от структуры у настраиваемых параметров каналов
        /// </summary>
        internal void SetChannelRanges(ChannelKP chan)
        {
            if ((chan is ChannelPU))
            {
                // Every software type except Telemax gets the 0..2 subtype range, and Telemax gets
                // 3..4. A value outside the new range is moved to its nearest bound: 3 or more
                // becomes 0, and below 3 becomes 3.
                bool hpiType = SoftwareType!= KP_Software.Telemax;
                bool onLinux;
                Controller Controller = chan.Parent as Controller;
                onLinux = Controller != null ? Controller.OnLinux() : false;
                if (chan as ChannelPU_RS != null)
                {
                    if (hpiType)
                        (chan as ChannelPU_RS).ModemTypeProperty.Ranges = null;
                    else
                        (chan as ChannelPU_RS).ModemTypeProperty.Ranges = new List<IValueRange>() {new ValueRange("Modem", 0, 2, 1),new ValueRange("User", 8, 8, 1)};
                    if ((chan as ChannelPU_OM) != null)
                    {
                        if (hpiType)
                        {
                            (chan as ChannelPU_OM).PrimaryTaskNameProp.Ranges = new List<IValueRange>() { new ValueRange("Type", 1, 3, 1) };
                        }
                        else
                            (chan as ChannelPU_OM).PrimaryTaskNameProp.Ranges = new List<IValueRange>() { new ValueRange("Type", 0, 1, 1) };
                    }
                    else if ((chan as ChannelPU_101) != null)
                    {
                        if (hpiType)
                        {
                            (chan as ChannelPU_101).LogicalSubtypeProp.Ranges = new List<IValueRange>() { new ValueRange("Type", 0, 2, 1) };
                            if ((chan as ChannelPU_101).LogicalSubtype >= 3)
                                (chan as ChannelPU_101).LogicalSubtype = 0;
                        }
                        else
                        {
                            // On Linux the 101 channel's subtype range is not changed here for
                            // Telemax.
                            if (!onLinux) //// hack to set default value once when the project is added. Then the valid value is already set
                            {
                                (chan as ChannelPU_101).LogicalSubtypeProp.Ranges = new List<IValueRange>() { new ValueRange("Type", 3, 4, 1) };
                                if ((chan as ChannelPU_101).LogicalSubtype < 3)
                                    (chan as ChannelPU_101).LogicalSubtype = 3;
                            }
                        }
                    }
                }
                else
                {
                    if ((chan as ChannelPU_104) != null)
                    {
                        if (hpiType)
                        {
                            (chan as ChannelPU_104).LogicalSubtypeProp.Ranges = new List<IValueRange>() { new ValueRange("Type", 0, 2, 1) };
                            if ((chan as ChannelPU_104).LogicalSubtype >= 3)
                                (chan as ChannelPU_104).LogicalSubtype = 0;
                        }
                        else
                        {
                            (chan as ChannelPU_104).LogicalSubtypeProp.Ranges = new List<IValueRange>() { new ValueRange("Type", 3, 4, 1) };
                            if ((chan as ChannelPU_104).LogicalSubtype < 3)
                                (chan as ChannelPU_104).LogicalSubtype = 3;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Сортировка первичных каналов
        /// </summary>
        protected internal void SortCenters()
        {
            // Centers only reflects ChannelPU channels after this call. Until then, or when none
            // exist, Centers returns the placeholder list with the empty channel.
            _centers = ChannelsAll.OfType<ChannelPU>().OrderBy(pu => pu.NumberSection).Cast<ChannelKP>().ToList();
        }

        /// <summary>
        /// Устанавливает диапазоны значений интерфейса в зависимости от структуры ПО у AgentDevice
        /// </summary>
        protected internal void SetInterfacesRanges(AgentDevice agent)
        {
            IPropertyBase selectInterface = agent.SelectInterfaceProperty;
            if (selectInterface == null)
                return;
            var propertyDef = agent.Device != null ? agent.Device.SupportedInterfaces() : selectInterface.Definition;
            string[] interfaces = Interfaces().Select(i => ((int)i.SelectInterface).ToString()).ToArray();
            var newRanges = new List<IValueRange>();
            // Обязательно перечень - чтобы проинициализировать диапазоны из структуры влияющие на значение
            IValueRange[] ranges = propertyDef.Ranges.ToArray();
            // An empty range list is treated as "no limit" rather than "nothing allowed".
            if (!ranges.Any())
                ranges = null;

            // Only values that match an interface number present on this controller are offered.
            // Each one becomes a single-point range and must also lie inside the definition
            // ranges, unless the definition has none.
            foreach (var valueEnum in propertyDef.ValueEnum.Values)
            {
                if (interfaces.All(i => i != valueEnum.Value))
                    continue; // Зарезервированный номер для другого контроллера 
                double iface;
                if (!double.TryParse(valueEnum.Value, out iface))
                    continue;
                if (ranges == null || ranges.Any(r => r.Min <= iface && iface <= r.Max))
                    newRanges.Add(new ValueRange(valueEnum.ValueDescription, iface, iface, 1));
            }
            selectInterface.Ranges = newRanges;
        }

        /// <summary>
        /// Инициализация адресов модулей ДТС
        /// 
        /// </summary>
        private static void InitAddressDts(HashSet<int> usedPinnums, IEnumerable<ModInputDTS> inputs, bool partial = false)
        {
            if (inputs.IsNullOrEmpty())
                return;
            // начальный адрес 0, если задана частичная инициализация, то первым попробуем взять
            // наименьший из уже назначенных адресов
            int beginAdr = partial ? inputs.Select(dts => dts.PrdataPinnum).Where(p => p >= 0).DefaultIfEmpty(0).Min() : 0;
            for ( ; usedPinnums.Contains(beginAdr); beginAdr++ ) ;
            // если заданы хотя-бы I/О из дефолтного блока - выделяем такие адреса.
            // устройства с установленными адресами абонентов не трогаем вообще
            foreach (var dts in inputs.OrderBy(dts => dts.PNumber)) // отсортированы для лучшей производительности
            {
                int pin = dts.PrdataPinnum;
                // Указан адрес абонента, и он еще не используется
                if (pin >= 0 && !usedPinnums.Contains(pin))
                {
                    usedPinnums.Add(pin);
                    continue;
                }
                // назначаем новый адрес
                while (beginAdr < 1792)
                {
                    if (!usedPinnums.Contains(beginAdr))
                    {
                        usedPinnums.Add(beginAdr);
                        dts.PrdataPinnum = beginAdr++;
                        break;
                    }
                    beginAdr++;
                }
            }
        }
        /// <summary>
        ///  Подсчет кол-ва пинов устройства
        /// </summary>
        /// <param name="meter">устройство</param>
        /// <param name="reinitPinnums">При конфигурировании требуется переинициализация пинов</param>
        /// <returns></returns>
        private int CountPinsMeter(Device meter, bool reinitPinnums = true)
        {
            InputOutput[] io = meter.Children.OfType<InputOutput>().ToArray();
            var inputOutputs = io;
            if (!inputOutputs.Any())
                return 0;
            // During configuration the pin count is the capacity computed over active inputs.
            // Otherwise it is the last used pinnum + 1, so gaps count: inputs at pins 0 and 9 give
            // 10.
            if (reinitPinnums)
                return inputOutputs.Where(i => i.Activity).ActualCapacityCellOfMeterPins();
            else
                return inputOutputs.Where(i => i.Activity).LastUsedPinnum() + 1;
        }
        /// <summary>
        /// Получить занятый диапазон с наибольшим последним выделенным адресом
        /// </summary>
        /// <param name="busyAdr">занятые адреса</param>
        /// <returns></returns>
        private Controller.BusyAddress GetLastBusyAddress(IEnumerable<Controller.BusyAddress> busyAdr)
        {
            Controller.BusyAddress result = null;

            foreach (Controller.BusyAddress adr in busyAdr)
            {
                if (result == null || adr.LastAllocatedAddress() > result.LastAllocatedAddress()) //адрес+размер
                    result = adr;
            }
            return result;
        }
        /// <summary>
        /// Если диапазон занят, то возвращается соответствующий BusyType
        /// Иначе - null
        /// </summary>
        /// <param name="begin">начало диапазона</param>
        /// <param name="end">конец диапазона</param>
        private BusyAddress IsBusyRange(IEnumerable<BusyAddress> busyAdr, int begin, int end)
        {
            foreach (BusyAddress adr in busyAdr)
            {
                int beginAdr = adr.Address;

                if (beginAdr <= 0)
                    continue;

                int endAdr = beginAdr + adr.AllocatedAddresses;
                // A range counts as busy when the candidate overlaps [Address,
                // Address + AllocatedAddresses). Entries with Address <= 0 are ignored, so
                // unassigned ranges never block anything. Example: an entry at 45088 with 16
                // allocated covers 45088 to 45103.
                if ((beginAdr <= begin && begin < endAdr) ||
                    (beginAdr <= end && end < endAdr) ||
                    (begin <= beginAdr && beginAdr <= end))
                    return adr;
            }
            return null;
        }
        #endregion

        #region ---Внутренний класс LazyInit---

        protected static T LazyInitTask<T>(ref T task, Controller kp) where T : Task, new()
        {
            // The task is created on first access and bound to this controller. Later accesses
            // return the same instance.
            return task ?? (task = new T { Controller = kp });
        }
        
        #endregion

        #region ---Задачи контроллера---

        /// <summary>
        /// Задача обработки КС, каналов
        /// </summary>
        public TaskChannels Channels
        {
            get { return LazyInitTask(ref _pu, this); }
        }

        /// <summary>
        /// Задача обработки модулей ТМ
        /// </summary>
        public TaskIU IU
        {
            get { return LazyInitTask(ref _iu, this); }
        }

        #endregion

        #region ---Вспомогательные классы---

        public class SAddr
        {
            private readonly IObjectBase Object;
            internal SAddr(IObjectBase kp) { Object = kp; }

            public IPropertyBase this[int index]
            {
                // Property types are laid out consecutively, so index n reads property 1010 + n.
                get { return Object[(PropertyType)(1010 + index)]; }
            }
        }

        /// <summary>
        /// Описание занятого адреса
        /// </summary>
        public class BusyAddress : KP_BusyAddress
        {
            public AgentDevice Agent;
        }

        /// <summary>
        /// базовый класс для задач контроллера
        /// </summary>
        public abstract class Task
        {
            internal Controller Controller;
        }
        #endregion
    }
}
