/*
 * A view model for a meter's telemechanics settings page, built from an agent whose device must be
 * a meter. Init subscribes to station type changes, and NewListProperties then builds three
 * property lists from what the device supports: main settings, group poll intervals and journal
 * poll intervals. Edits in these lists and in the Ki and Ku numerator and denominator properties
 * are forwarded to ServiceViewModel, and the Ki and Ku changes also notify the computed ratios. A
 * station type change rebuilds the lists, and a change to ASDU first resets the ID and base
 * addresses and reallocates pin numbers. Dispose, which Cleanup also calls, detaches the handlers.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Grid;
using NLog;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.Services;
using Melnoro.ViewModel.PageViewModels.Service;

namespace Melnoro.ViewModel.PageViewModels.Telemechanics
{
    /// <summary>
    /// Page view model that reads and edits the properties of a meter device through its
    /// AgentMeter. It implements IDisposable so the event subscriptions it places on the device's
    /// properties can be removed.
    /// </summary>
    public class MeterTelemechanicsConfigViewModel : PageViewModel, IDisposable
    {
        #region Const

        /// <summary>
        /// Range string passed to the station type row when the controller runs on Linux, giving a
        /// narrower range than the other one.
        /// </summary>
        private const string TypeStationRangeRange1 = "[0..1]";
        /// <summary>
        /// Range string passed to the station type row on every other controller.
        /// </summary>
        private const string TypeStationRangeRange2 = "[0..2]";

        /// <summary>
        /// Fallback for any ratio part that is missing or whose value does not parse as a double.
        /// With both parts at 1 the ratio is also 1.
        /// </summary>
        private const double _defaultCoefficient = 1;

        #endregion

        #region Fields

        /// <summary>
        /// Агент "Счетчик"
        /// </summary>
        private readonly AgentMeter _agent;
        /// <summary>
        /// !Команда Установить базовые адреса
        /// </summary>
        private RelayCommand<object> _setDefaultAddressCommand;
        /// <summary>
        /// Created on first read of ReallocPinnumsIEDCommand and kept afterwards, so the view
        /// always binds to the same command instance.
        /// </summary>
        private RelayCommand _reallocPinnumsIEDCommand;

        #endregion

        /// <summary>
        /// Accepts the base AgentDevice type but requires its Device to be a meter, because every
        /// later access goes through the Device property, which casts to Meter.
        /// </summary>
        public MeterTelemechanicsConfigViewModel(AgentDevice agent)
        {
            if (agent == null)
                throw new ArgumentNullException("agent");
            // The type check comes before the cast, so an agent with a non-meter device fails here
            // with ArgumentException instead of failing later.
            if (!(agent.Device is Melnoro.Model.KP.Task.Meter))
                throw new ArgumentException("agent");
            _agent = agent as AgentMeter;

            // Init must run after _agent is set, because Device and all property lookups read
            // through it.
            Init();
        }
        /// <summary>
        /// Page lifecycle hook. All teardown happens in Dispose.
        /// </summary>
        public override void Cleanup()
        {
            Dispose();
        }
        /// <summary>
        /// Reverses the subscriptions made by Init and NewListProperties. The TypeStation handler
        /// is detached under the same capability and null condition that Init used to attach it.
        /// </summary>
        public void Dispose()
        {
            if (Device != null)
            {
                if (Device.IsSupportCapability(IU_Capabilities.IU_Input) && Device.Properties.TypeStation != null)
                    Device.Properties.TypeStation.Changed -= TypeStation_Changed;

                KiNumerator.Changed -= Ki_ValueChanged;
                KiDenominator.Changed -= Ki_ValueChanged;

                KuNumerator.Changed -= Ku_ValueChanged;
                KuDenominator.Changed -= Ku_ValueChanged;
            }
            // Detaches from the list that is current at disposal time.
            if (Properties != null)
                Properties.PropertyChanged -= Properties_PropertyChanged;
        }

        internal override PageID ID { get { return PageID.MeterTelemechanicsConfig; } }
        /// <summary>
        /// Returns true only when tagID equals the page's Function value. With the default Empty
        /// argument, the result is true only when Function is Empty.
        /// </summary>
        public override bool FunctionSupported(Grid.TagID tagID = Grid.TagID.Empty)
        {
            return tagID == Function;
        }

        //Свойства счетчика
        public PropertyListViewModel Properties { get; private set; }
        /// <summary>
        /// Derived from the current group list, so NewListProperties raises a notification for it
        /// each time it swaps that list in.
        /// </summary>
        public bool IsGroupPollIntervalPropertiesVisible { get => !PropertyListViewModel.IsNullOrEmpty(GroupPollIntervalProperties); }
        public PropertyListViewModel GroupPollIntervalProperties { get; private set; }
        /// <summary>
        /// Needs both the IU_CyclicEvents capability and a non-empty journal list. A device without
        /// that capability hides the block even when journal rows exist.
        /// </summary>
        public bool IsJournalPollIntervalPropertiesVisible { get => Device.IsSupportCapability(IU_Capabilities.IU_CyclicEvents)&&PropertyListViewModel.IsNullOrEmpty(JournalPollIntervalProperties)==false; }
        public PropertyListViewModel JournalPollIntervalProperties { get; private set; }

        //Коэффициенты
        public IPropertyBase KiNumerator { get { return Device.Properties.KI_Numerator; } }
        /// <summary>
        /// Reads straight through to the device properties on every access, so it reflects whatever
        /// property object the device currently holds.
        /// </summary>
        public IPropertyBase KiDenominator { get { return Device.Properties.KI_Denominator; } }
        /// <summary>
        /// Parses the string form of the property's Value with double.TryParse, which uses the
        /// current culture. For example, a value of "5" gives 5, while a missing property or text
        /// that does not parse gives 1.
        /// </summary>
        public Double KiNumeratorValue
        {
            get
            {
                double value;
                if (KiNumerator == null || !double.TryParse(KiNumerator.Value.ToString(), out value))
                    return _defaultCoefficient;
                else
                    return value;
            }
        }
        /// <summary>
        /// Same parsing and fallback as the numerator. A denominator that parses as 0 is returned
        /// as 0.
        /// </summary>
        public Double KiDenominatorValue
        {
            get
            {
                double value;
                if (KiDenominator == null || !double.TryParse(KiDenominator.Value.ToString(), out value))
                    return _defaultCoefficient;
                else
                    return value;
            }
        }
        /// <summary>
        /// Returns 1 when either property is missing, without looking at the other one. Otherwise
        /// it divides the parsed parts: 100 over 5 gives 20, and 10 over an unparsable denominator
        /// gives 10 over 1, which is 10. By double arithmetic, a zero denominator gives infinity,
        /// or NaN for 0 over 0.
        /// </summary>
        public Double KiValue
        {
            get { return KiNumerator == null || KiDenominator == null ? _defaultCoefficient : KiNumeratorValue / KiDenominatorValue; }
        }
        /// <summary>
        /// Ku mirrors Ki: the same property lookup, parsing, fallback to 1 and ratio rules.
        /// </summary>
        public IPropertyBase KuNumerator { get { return Device.Properties.KU_Numerator; } }
        public IPropertyBase KuDenominator { get { return Device.Properties.KU_Denominator; } }
        /// <summary>
        /// Parsed like KiNumeratorValue. A missing property or unparsable text gives 1.
        /// </summary>
        public Double KuNumeratorValue
        {
            get
            {
                double value;
                if (KuNumerator == null || !double.TryParse(KuNumerator.Value.ToString(), out value))
                    return _defaultCoefficient;
                else
                    return value;
            }
        }
        /// <summary>
        /// Parsed like KiDenominatorValue. A value of 0 is returned unchanged.
        /// </summary>
        public Double KuDenominatorValue
        {
            get
            {
                double value;
                if (KuDenominator == null || !double.TryParse(KuDenominator.Value.ToString(), out value))
                    return _defaultCoefficient;
                else
                    return value;
            }
        }
        /// <summary>
        /// Returns 1 if either property is missing. Otherwise it returns the quotient of the parsed
        /// parts, with the same zero-denominator behaviour as KiValue.
        /// </summary>
        public Double KuValue
        {
            get { return KuNumerator == null || KuDenominator == null ? _defaultCoefficient : KuNumeratorValue / KuDenominatorValue; }
        }

        //Команды
        public ICommand SetDefaultAddressCommand { get { return _setDefaultAddressCommand ?? (_setDefaultAddressCommand = new MelnoroCommand<object>(SetDefaultAddressAndReallocPinnums)); } }
        /// <summary>
        /// Both commands are created lazily and cached. The address command is shared by all four
        /// address rows. Its handler compares the parameter by reference with the address
        /// properties, so the parameter must be the property object itself for the reset and
        /// reallocation to apply.
        /// </summary>
        public ICommand ReallocPinnumsIEDCommand { get { return _reallocPinnumsIEDCommand ?? (_reallocPinnumsIEDCommand = new MelnoroCommand(ReallocPinnumsIED)); } }

        //Вводы/выводы
        public Int32 IOCount { get { return Device.InputOutputs().ActualCountPinnums(); } }
        /// <summary>
        /// Both counts are computed on every read and are never cached, so the view sees new values
        /// only after RefreshIO raises notifications.
        /// </summary>
        public Int32 IOCountActive { get { return Device.InputOutputsActivity().ActualCountPinnums(); } }
        /// <summary>
        /// Call this after any change to the device's inputs or outputs. Otherwise bound counts
        /// keep their old values.
        /// </summary>
        public void RefreshIO()
        {
            RaisePropertyChanged(() => IOCount);
            RaisePropertyChanged(() => IOCountActive);
        }

        /// <summary>
        /// The station type handler is attached only under the same condition that Dispose checks
        /// when detaching it, so the attach and detach stay paired.
        /// </summary>
        private void Init()
        {
            //Подписка на события
            if (Device != null && Device.IsSupportCapability(IU_Capabilities.IU_Input) && Device.Properties.TypeStation !=null)
                Device.Properties.TypeStation.Changed += TypeStation_Changed;

            // Builds the initial lists. This same method runs again from TypeStation_Changed.
            NewListProperties();
        }

        /// <summary>
        /// Builds new lists first and then swaps them into the exposed properties. Each call
        /// therefore starts from empty lists, and a row disappears when its condition no longer
        /// holds.
        /// </summary>
        private void NewListProperties()
        {
            var device = Device;
            var prop = device.Properties;

            // Read once per build. It chooses the station type range and blocks the auxiliary
            // period row.
            var onLinux= device.Controller.OnLinux();
            var properties = new PropertyListViewModel(device);
            var propertiesGroupPollInterval = new PropertyListViewModel(device);
            var propertiesJournalPollInterval = new PropertyListViewModel(device);
            // Rows that depend on IU support appear only when the device has the IU_Input or
            // IU_Common capability.
            if (device.IsSupportCapability(IU_Capabilities.IU_Input) || device.IsSupportCapability(IU_Capabilities.IU_Common))
            {
                if (prop.TypeStation != null)//Тип станции
                {
                    // The Linux branch passes the narrower range string. The row itself is the
                    // same in both branches.
                    if (onLinux)
                        properties.AddProperties(new PropertyViewModel(prop.TypeStation, Melnoro.Strings.Properties.Resources.TypeStation, Length.Middle, null, false, false, TypeStationRangeRange1)); //Только ПЭВМ
                    else
                        properties.AddProperties(new PropertyViewModel(prop.TypeStation, Melnoro.Strings.Properties.Resources.TypeStation, Length.Middle, null, false, false, TypeStationRangeRange2));
                }
                //Цифровые счетчики ПЭ
                if (device.SupportIU() && prop.TypeStation.Get(TypeStation.ASDU) == TypeStation.ASDU)
                {
                    // These four rows appear only for an IU-capable device whose station type
                    // reads as ASDU. Each row carries SetDefaultAddressCommand, so resetting any
                    // of them runs SetDefaultAddressAndReallocPinnums with that row's property.
                    properties.AddProperties(
                        new PropertyViewModel(_agent.ID_IEDProperty, Melnoro.Strings.Properties.Resources.IdentIED, Length.Middle, SetDefaultAddressCommand, false, false),
                        new PropertyViewModel(prop.AddressTIT, Melnoro.Strings.Properties.Resources.BaseIECAddress, Length.Middle, SetDefaultAddressCommand, false, false),
                        new PropertyViewModel(prop.AddressTS, Melnoro.Strings.Properties.Resources.BaseIECAddressTS, Length.Middle, SetDefaultAddressCommand, false, false),
                        new PropertyViewModel(prop.AddressTU, Melnoro.Strings.Properties.Resources.BaseIECAddressTU, Length.Middle, SetDefaultAddressCommand, false, false)
                    );

                    // The execution-select row is added only when the device has at least one
                    // IuOutputTU.
                    if (device.InputOutputs<IuOutputTU>().Any())
                    {
                        properties.AddProperties(new PropertyViewModel(prop.SelectExecution, Melnoro.Strings.Properties.Resources.SelectExecutionTU, Length.Middle, null, false, false));
                    }
                    // This row is added only when the device has the IU_OscList capability.
                    if (device.IsSupportCapability(IU_Capabilities.IU_OscList))
                        properties.AddProperties(new PropertyViewModel(prop.OscListInterval, Melnoro.Strings.Properties.Resources.OscListPeriod, Length.Middle, null, false, false));//Период считывания списка осциллограмм, с 
                    properties.AddProperties(new PropertyViewModel(prop.EventsTransfer, Melnoro.Strings.Properties.Resources.EventsTransfer, Length.Middle, null, false, false));//Передача Ц | И | Ц + И;
                    properties.AddProperties(new PropertyViewModel(prop.EventPollInterval, Melnoro.Strings.Properties.Resources.EventsQueryPeriod, Length.Middle, null, false, false));//Период опроса событий, с
                    // Each delay row is added only when the device exposes that property.
                    if (prop.DelayExchangeTX != null)//Задержка обмена на передачу
                        properties.AddProperties(new PropertyViewModel(prop.DelayExchangeTX, "Задержка обмена на передачу (TX), мс", Length.Middle, null, false, false));
                    if (prop.DelayExchangeRX != null)//Задержка обмена на прием
                        properties.AddProperties(new PropertyViewModel(prop.DelayExchangeRX, "Задержка обмена на прием (TX), мс", Length.Middle, null, false, false));

                    //Период опроса групп данных
                    if (device.IED.CommonPollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.CommonPollIntervalProperty, Melnoro.Strings.Properties.Resources.Common, Length.Middle, null, false, false));
                    // Together with the Common row above, each group row is added only when the
                    // IED exposes that interval property. Rows keep the fixed order Common, then
                    // Group1 to Group16, and any missing property just leaves a gap.
                    if (device.IED.Group1PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group1PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group1, Length.Middle, null, false, false));
                    if (device.IED.Group2PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group2PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group2, Length.Middle, null, false, false));
                    if (device.IED.Group3PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group3PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group3, Length.Middle, null, false, false));
                    if (device.IED.Group4PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group4PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group4, Length.Middle, null, false, false));
                    if (device.IED.Group5PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group5PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group5, Length.Middle, null, false, false));
                    if (device.IED.Group6PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group6PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group6, Length.Middle, null, false, false));
                    if (device.IED.Group7PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group7PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group7, Length.Middle, null, false, false));
                    if (device.IED.Group8PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group8PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group8, Length.Middle, null, false, false));
                    if (device.IED.Group9PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group9PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group9, Length.Middle, null, false, false));
                    if (device.IED.Group10PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group10PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group10, Length.Middle, null, false, false));
                    if (device.IED.Group11PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group11PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group11, Length.Middle, null, false, false));
                    if (device.IED.Group12PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group12PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group12, Length.Middle, null, false, false));
                    if (device.IED.Group13PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group13PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group13, Length.Middle, null, false, false));
                    if (device.IED.Group14PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group14PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group14, Length.Middle, null, false, false));
                    if (device.IED.Group15PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group15PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group15, Length.Middle, null, false, false));
                    if (device.IED.Group16PollIntervalProperty != null)
                        propertiesGroupPollInterval.AddProperties(new PropertyViewModel(device.IED.Group16PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group16, Length.Middle, null, false, false));
                    //Период опроса групп данных журнальных событий
                    if (device.IED.Journal1PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal1PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group1, Length.Middle, null, false, false));
                    // The journal rows reuse the Group1 to Group16 captions. They fill a separate
                    // list, whose visibility also needs the IU_CyclicEvents capability.
                    if (device.IED.Journal2PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal2PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group2, Length.Middle, null, false, false));
                    if (device.IED.Journal3PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal3PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group3, Length.Middle, null, false, false));
                    if (device.IED.Journal4PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal4PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group4, Length.Middle, null, false, false));
                    if (device.IED.Journal5PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal5PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group5, Length.Middle, null, false, false));
                    if (device.IED.Journal6PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal6PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group6, Length.Middle, null, false, false));
                    if (device.IED.Journal7PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal7PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group7, Length.Middle, null, false, false));
                    if (device.IED.Journal8PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal8PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group8, Length.Middle, null, false, false));
                    if (device.IED.Journal9PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal9PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group9, Length.Middle, null, false, false));
                    if (device.IED.Journal10PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal10PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group10, Length.Middle, null, false, false));
                    if (device.IED.Journal11PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal11PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group11, Length.Middle, null, false, false));
                    if (device.IED.Journal12PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal12PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group12, Length.Middle, null, false, false));
                    if (device.IED.Journal13PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal13PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group13, Length.Middle, null, false, false));
                    if (device.IED.Journal14PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal14PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group14, Length.Middle, null, false, false));
                    if (device.IED.Journal15PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal15PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group15, Length.Middle, null, false, false));
                    if (device.IED.Journal16PollIntervalProperty != null)
                        propertiesJournalPollInterval.AddProperties(new PropertyViewModel(device.IED.Journal16PollIntervalProperty, Melnoro.Strings.Properties.Resources.Group16, Length.Middle, null, false, false));
                }
            } 
            //Период опроса обобщенных доп.данных 
            if (!onLinux && device.SupportAccounting() && device.TypeStation != TypeStation.ASDU && prop.PeriodAux != null)
            {
                // This row sits outside the IU block. It is added only off Linux, with accounting
                // support, a station type other than ASDU and an existing PeriodAux property.
                properties.AddProperties(new PropertyViewModel(prop.PeriodAux, Melnoro.Strings.Properties.Resources.QueryAux, Length.Middle, null, false, false));//Период опроса обобщенных доп.данных , с
            }
            // The old list is cleared before it is replaced, so rows from the previous station
            // type are dropped.
            if(Properties != null)
                Properties.ClearProperties();
            Properties = properties;
            // Edits in the new main list reach ServiceViewModel through OnPropertiesChanged.
            Properties.PropertyChanged += Properties_PropertyChanged;

            if (GroupPollIntervalProperties != null)
                GroupPollIntervalProperties.ClearProperties();
            GroupPollIntervalProperties = propertiesGroupPollInterval;
            // Visibility is derived from the list, so it is raised only after the new list is in
            // place.
            RaisePropertyChanged(() => IsGroupPollIntervalPropertiesVisible);

            if (JournalPollIntervalProperties != null)
                JournalPollIntervalProperties.ClearProperties();
            JournalPollIntervalProperties = propertiesJournalPollInterval;
            // Raised after the swap for the same reason as the group visibility.
            RaisePropertyChanged(() => IsJournalPollIntervalPropertiesVisible);

            // This method runs again on every station type change, so the ratio handlers are
            // detached before they are attached, once each. Dispose detaches the same four handlers.
            KiNumerator.Changed -= Ki_ValueChanged;
            KiNumerator.Changed += Ki_ValueChanged;
            KiDenominator.Changed -= Ki_ValueChanged;
            KiDenominator.Changed += Ki_ValueChanged;

            KuNumerator.Changed -= Ku_ValueChanged;
            KuNumerator.Changed += Ku_ValueChanged;
            KuDenominator.Changed -= Ku_ValueChanged;
            KuDenominator.Changed += Ku_ValueChanged;
        }

        #region Помощники

        /// <summary>
        /// Вызов свойства сервисного режима Установить базовые адреса и перераспределение ввводов выводов.
        /// </summary>
        private void SetDefaultAddressAndReallocPinnums(object obj)
        {
            // The address is reset first, so the reallocation below works from the new base
            // address.
            SetDefaultAddress(obj);
            // Reallocation follows only for the three address properties. Resetting the ID
            // property changes the ID and leaves pin numbers as they are.
            if (obj == Device.Properties.AddressTIT || obj == Device.Properties.AddressTU || obj == Device.Properties.AddressTS)
            {
                _agent.ReallocPinnumsIED(true);
            }
        }
        /// <summary>
        /// Writes one log line for each reset. The old value goes into the message before
        /// ReInitAddress and the new value after it, so this order of steps must be kept. If obj
        /// matches none of the four properties, an empty message is logged, and ReInitAddress still
        /// receives obj as IPropertyBase.
        /// </summary>
        private void SetDefaultAddress(object obj)
        {
            string logMessage = string.Empty;
            if (obj == _agent.ID_IEDProperty)
            {
                logMessage = $"Изменения ID в задаче ИУ для устройства {Device}: [ID ИУ] = {_agent.ID_IED} => [Новый ID ИУ] =";
            }
            if (obj == Device.Properties.AddressTIT)
            {
                logMessage = $"Изменения базового адреса МЭК для входов ТИТ в задаче ИУ для устройства {_agent}:\r\n" +
                             $"\t[Базовый адрес ТИТ] = {Device.AddressTIT} => [Новый Базовый адрес ТИТ] = ";
            }
            if (obj == Device.Properties.AddressTU)
            {
                logMessage = $"Изменения базового адреса МЭК для входов ТУ в задаче ИУ для устройства {_agent}:\r\n" +
                             $"\t[Базовый адрес ТУ] = {Device.AddressTU} => [Новый Базовый адрес ТУ] = ";
            }
            if (obj == Device.Properties.AddressTS)
            {
                logMessage = $"Изменения базового адреса МЭК для входов ТС в задаче ИУ для устройства {_agent}:\r\n" +
                             $"\t[Базовый адрес ТС] = {Device.AddressTS} => [Новый Базовый адрес ТС] = ";
            }
            // The agent applies the reset for the given property. Every read of a value after this
            // line sees the new value.
            _agent.ReInitAddress(obj as IPropertyBase);
            if (obj == _agent.ID_IEDProperty)
            {
                logMessage += _agent.ID_IED;
            }
            if (obj == Device.Properties.AddressTIT)
            {
                logMessage += Device.AddressTIT;
            }
            if (obj == Device.Properties.AddressTU)
            {
                logMessage += Device.AddressTU;
            }
            if (obj == Device.Properties.AddressTS)
            {
                logMessage += Device.AddressTS;
            }
            // One Info entry per call, holding both the old and the new value.
            LogManager.GetCurrentClassLogger().Info(logMessage);
        }

        /// <summary>
        /// Used only to find an InOutPutViewModel after pin numbers are reallocated.
        /// </summary>
        private CommonServiceLocator.IServiceLocator Locator { get { return CommonServiceLocator.ServiceLocator.Current; } }

        /// <summary>
        /// Hard cast. The constructor's type check guarantees the device is a Meter.
        /// </summary>
        private Melnoro.Model.KP.Task.Meter Device { get { return (Melnoro.Model.KP.Task.Meter)_agent.Device; } }
        
        /// <summary>
        /// Used when the station type changes to ASDU. It resets the ID and all three base
        /// addresses, then reallocates once. The command path, by contrast, can reallocate after
        /// each single address reset.
        /// </summary>
        private void RefreshBaseAddresses()
        {
            //Установка базовых адресов МПИ
            if (_agent == null || Device == null || Device.Properties == null)
                return;

            SetDefaultAddress(_agent.ID_IEDProperty);
            SetDefaultAddress(Device.Properties.AddressTIT);
            SetDefaultAddress(Device.Properties.AddressTS);
            SetDefaultAddress(Device.Properties.AddressTU);

            // A single reallocation after all four resets, so pin numbers are computed from the
            // final set of addresses.
            _agent.ReallocPinnumsIED(true);
        }
        /// <summary>
        /// Reallocates first, then refreshes the input page if the locator returns one, and finally
        /// refreshes this page's counts. The counts must be read after the reallocation.
        /// </summary>
        private void ReallocPinnumsIED()
        {
            _agent.ReallocPinnumsIED(true);
            Locator.GetInstance<InOutPutViewModel>()?.RefreshInputs();
            RefreshIO();
        }

        /// <summary>
        /// Every change handler in this class ends up here to notify ServiceViewModel.
        /// </summary>
        private void OnPropertiesChanged()
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        /// <summary>
        /// Same forwarding as the list handler, for a single property's change event.
        /// </summary>
        private void Property_Changed(object sender, Grid.PropertyBaseChangedEventArg e)
        {
            OnPropertiesChanged();
        }
        /// <summary>
        /// Fires for any property change on the current main list.
        /// </summary>
        private void Properties_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertiesChanged();
        }
        /// <summary>
        /// Fires when either Ki part changes. It notifies the service and then raises KiValue,
        /// because the ratio is only computed when read.
        /// </summary>
        void Ki_ValueChanged(object sender, EventArgs e)
        {
            OnPropertiesChanged();
            RaisePropertyChanged(() => KiValue);
        }
        /// <summary>
        /// Same as the Ki handler, for the Ku parts and KuValue.
        /// </summary>
        void Ku_ValueChanged(object sender, EventArgs e)
        {
            OnPropertiesChanged();
            RaisePropertyChanged(() => KuValue);
        }

        /// <summary>
        /// Acts only when the value really changed and when
        /// CommandViewModel.IsStarted(RunningOperationType.Nothing) returns true. Otherwise the
        /// lists are left as they are.
        /// </summary>
        private void TypeStation_Changed(object sender, Grid.PropertyBaseChangedEventArg e)
        {
            if (e.ValueChanged && Service.GetInstance<CommandViewModel>().IsStarted(RunningOperationType.Nothing))
            {
                // On a change to ASDU, the addresses are reset before the lists are rebuilt, so
                // the new address rows show the refreshed values.
                if ((TypeStation)e.NewValue == TypeStation.ASDU)
                {
                    RefreshBaseAddresses();
                }
                NewListProperties();
                // NewListProperties does not raise a notification for Properties itself, so it is
                // raised here by name after the swap.
                RaisePropertyChanged("Properties");
            }
        }

        /// <summary>
        /// Forwards to ServiceViewModel in the same way as OnPropertiesChanged.
        /// </summary>
        void MeterConfig_PropertiesChanged(object sender, EventArgs e)
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        #endregion
    }
}
