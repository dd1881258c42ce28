using Grid;
using Grid.Logic;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP.Task.IU
{
    /// <summary>
    /// Устройство ИУ (IED) счетчика: свойства опроса, адресации и шаблона устройства, хранятся на объекте счетчика
    /// и в его объектах периодов опроса групп и журналов.
    /// </summary>
    public class IEDevice
    {
        private readonly Meter _meter;
        private readonly MeterProperties _properties;

        internal IEDevice(Meter meter, MeterProperties properties)
        {
            _meter = meter;
            _properties = properties;
        }

        /// <summary> Идентификатор ИУ </summary>
        public int ID_IED => _properties.ID_IEDParameter.Get(0);

        /// <summary> Тип устройства (тип БМРЗ) </summary>
        public TypeIU TypeBMRZ
        {
            get => _meter.Object.Get(PropertyType.TypeBMRZ, TypeIU.Unknown);
            set => _meter.Object[PropertyType.TypeBMRZ]?.Set((int)value);
        }

        /// <summary> Модификация устройства </summary>
        public int ModificationIU
        {
            get => _meter.Object.Get(PropertyType.MODIFICATION, 0);
            set => _meter.Object[PropertyType.MODIFICATION]?.Set(value);
        }

        /// <summary> Печатное имя ИУ в OPC </summary>
        public string OpcPrintName
        {
            get => _meter.Object.Get(PropertyType.IuOpcPrintName, string.Empty);
            set => _meter.Object[PropertyType.IuOpcPrintName]?.Set(value);
        }

        /// <summary> Шаблон CSV устройства </summary>
        public string TemplateCsv
        {
            get => _properties.TemplateCsvParameter.Get(string.Empty);
            set => _properties.TemplateCsvParameter.Set(value);
        }

        /// <summary> Шаблон CSV, из которого загружено устройство </summary>
        public string LoadedTemplateCsv
        {
            get => _properties.LoadedTemplateCsvParameter.Get(string.Empty);
            set => _properties.LoadedTemplateCsvParameter.Set(value);
        }

        /// <summary> Шаблон XML устройства </summary>
        public string TemplateXml
        {
            get => _properties.TemplateXmlParameter.Get(string.Empty);
            set => _properties.TemplateXmlParameter.Set(value);
        }

        /// <summary> Опции устройства (строка key=value) </summary>
        public string Options
        {
            get => _properties.OptionsParameter.Get(string.Empty);
            set => _properties.OptionsParameter.Set(value);
        }

        /// <summary> Менять порядок слов </summary>
        public bool SequenceWords
        {
            get => _properties.SequenceWordsParameter.Get(false);
            set => _properties.SequenceWordsParameter.Set(value);
        }

        /// <summary> Менять порядок байт </summary>
        public bool SequenceBytes
        {
            get => _properties.SequenceBytesParameter.Get(false);
            set => _properties.SequenceBytesParameter.Set(value);
        }

        /// <summary> Выбор перед исполнением команды </summary>
        public bool SelectExecution
        {
            get => _properties.SelectExecutionParameter.Get(false);
            set => _properties.SelectExecutionParameter.Set(value);
        }

        /// <summary> Прямая передача событий </summary>
        public bool EventsTransfer
        {
            get => _properties.EventsTransferParameter.Get(false);
            set => _properties.EventsTransferParameter.Set(value);
        }

        /// <summary> Период опроса событий, с (-1 - не опрашивать) </summary>
        public int EventPollInterval
        {
            get => _properties.EventPollIntervalParameter.Get(-1);
            set => _properties.EventPollIntervalParameter.Set(value);
        }

        /// <summary> Период синхронизации времени, мин (-1 - не синхронизировать) </summary>
        public int TimeSyncInterval
        {
            get => _properties.TimeSyncIntervalParameter.Get(-1);
            set => _properties.TimeSyncIntervalParameter.Set(value);
        }

        /// <summary> Период опроса списка осциллограмм, мин (-1 - не опрашивать) </summary>
        public int OscListInterval
        {
            get => _properties.OscListIntervalParameter.Get(-1);
            set => _properties.OscListIntervalParameter.Set(value);
        }

        /// <summary> Начальный адрес ТИТ </summary>
        public int BaseAddressTIT
        {
            get => _properties.AddressTITParameter.Get(0);
            set => _properties.AddressTITParameter.Set(value);
        }

        /// <summary> Начальный адрес ТС </summary>
        public int BaseAddressTS
        {
            get => _properties.AddressTSParameter.Get(0);
            set => _properties.AddressTSParameter.Set(value);
        }

        /// <summary> Начальный адрес ТУ </summary>
        public int BaseAddressTU
        {
            get => _properties.AddressTUParameter.Get(0);
            set => _properties.AddressTUParameter.Set(value);
        }

        /// <summary> Задержка передачи, мс (-1 - не задана) </summary>
        public int DelayExchangeTX => _properties.DelayExchangeTXParameter.Get(-1);

        /// <summary> Задержка приема, мс (-1 - не задана) </summary>
        public int DelayExchangeRX => _properties.DelayExchangeRXParameter.Get(-1);

        /// <summary>
        /// Универсальное устройство: порядок слов и байт задается пользователем (объект несет эти свойства).
        /// </summary>
        public bool UniversalDevice => _meter.Object[PropertyType.SequenceWords] != null && _meter.Object[PropertyType.SequenceBytes] != null;

        /// <summary>
        /// Задержки обмена из шаблона временные: после переноса в канал (Workspace.AfterAddDevice) сбрасываются в "не задана".
        /// </summary>
        public void RemoveTemporaryData()
        {
            _properties.DelayExchangeTXParameter?.Set(-1);
            _properties.DelayExchangeRXParameter?.Set(-1);
        }

        /// <summary> Строка констант устройства </summary>
        public string Constants()
        {
            return _meter.Object.GetPropStatic(PropertyType.Constant, string.Empty);
        }

        /// <summary> Объект периодов опроса групп (свойство 120 - общий период, 120+n - группа n) </summary>
        public IObjectBase PeriodsGroupsObject()
        {
            return _meter.Object.ChildOfType(ObjectConsts.MelnoroPeriodsGroups);
        }

        /// <summary> Объект периодов опроса журналов (свойство 121+n - журнал n) </summary>
        public IObjectBase PeriodsJournalsObject()
        {
            return _meter.Object.ChildOfType(ObjectConsts.MelnoroPeriodsJournals);
        }

        /// <summary> Период опроса группы (0 - общий, 1..16), 0 - не задан </summary>
        public int GetGroupPollInterval(int group)
        {
            var periods = PeriodsGroupsObject();
            return periods == null ? 0 : periods.GetPropStatic((PropertyType)(120 + group), 0);
        }

        /// <summary> Период опроса журнала (0..15), 0 - не задан </summary>
        public int GetJournalPollInterval(int group)
        {
            var periods = PeriodsJournalsObject();
            return periods == null ? 0 : periods.GetPropStatic((PropertyType)(121 + group), 0);
        }

        /// <summary> Общий период опроса групп </summary>
        public IPropertyBase CommonPollIntervalProperty => PeriodsGroupsObject()?[(PropertyType)120];

        /// <summary> Период опроса группы 1 </summary>
        public IPropertyBase Group1PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group1PollInterval];

        /// <summary> Период опроса группы 2 </summary>
        public IPropertyBase Group2PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group2PollInterval];

        /// <summary> Период опроса группы 3 </summary>
        public IPropertyBase Group3PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group3PollInterval];

        /// <summary> Период опроса группы 4 </summary>
        public IPropertyBase Group4PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group4PollInterval];

        /// <summary> Период опроса группы 5 </summary>
        public IPropertyBase Group5PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group5PollInterval];

        /// <summary> Период опроса группы 6 </summary>
        public IPropertyBase Group6PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group6PollInterval];

        /// <summary> Период опроса группы 7 </summary>
        public IPropertyBase Group7PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group7PollInterval];

        /// <summary> Период опроса группы 8 </summary>
        public IPropertyBase Group8PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group8PollInterval];

        /// <summary> Период опроса группы 9 </summary>
        public IPropertyBase Group9PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group9PollInterval];

        /// <summary> Период опроса группы 10 </summary>
        public IPropertyBase Group10PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group10PollInterval];

        /// <summary> Период опроса группы 11 </summary>
        public IPropertyBase Group11PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group11PollInterval];

        /// <summary> Период опроса группы 12 </summary>
        public IPropertyBase Group12PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group12PollInterval];

        /// <summary> Период опроса группы 13 </summary>
        public IPropertyBase Group13PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group13PollInterval];

        /// <summary> Период опроса группы 14 </summary>
        public IPropertyBase Group14PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group14PollInterval];

        /// <summary> Период опроса группы 15 </summary>
        public IPropertyBase Group15PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group15PollInterval];

        /// <summary> Период опроса группы 16 </summary>
        public IPropertyBase Group16PollIntervalProperty => PeriodsGroupsObject()?[PropertyType.Group16PollInterval];

        /// <summary> Период опроса журнала 1 </summary>
        public IPropertyBase Journal1PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(121)];

        /// <summary> Период опроса журнала 2 </summary>
        public IPropertyBase Journal2PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(122)];

        /// <summary> Период опроса журнала 3 </summary>
        public IPropertyBase Journal3PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(123)];

        /// <summary> Период опроса журнала 4 </summary>
        public IPropertyBase Journal4PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(124)];

        /// <summary> Период опроса журнала 5 </summary>
        public IPropertyBase Journal5PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(125)];

        /// <summary> Период опроса журнала 6 </summary>
        public IPropertyBase Journal6PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(126)];

        /// <summary> Период опроса журнала 7 </summary>
        public IPropertyBase Journal7PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(127)];

        /// <summary> Период опроса журнала 8 </summary>
        public IPropertyBase Journal8PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(128)];

        /// <summary> Период опроса журнала 9 </summary>
        public IPropertyBase Journal9PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(129)];

        /// <summary> Период опроса журнала 10 </summary>
        public IPropertyBase Journal10PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(130)];

        /// <summary> Период опроса журнала 11 </summary>
        public IPropertyBase Journal11PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(131)];

        /// <summary> Период опроса журнала 12 </summary>
        public IPropertyBase Journal12PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(132)];

        /// <summary> Период опроса журнала 13 </summary>
        public IPropertyBase Journal13PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(133)];

        /// <summary> Период опроса журнала 14 </summary>
        public IPropertyBase Journal14PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(134)];

        /// <summary> Период опроса журнала 15 </summary>
        public IPropertyBase Journal15PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(135)];

        /// <summary> Период опроса журнала 16 </summary>
        public IPropertyBase Journal16PollIntervalProperty => PeriodsJournalsObject()?[(PropertyType)(136)];
    }
}
