/*
 * Builds the communication page for a metering device agent. It combines a channel sub-page chosen
 * by the agent's channel type, a list of common properties, and an authorization list holding the
 * password mode. Which common properties appear depends on the device's template code, its CEE and
 * IED kinds, and whether the controller runs Linux. Commands change the meter password in a modal
 * dialog, clear a user-loaded template, and copy identification strings to the clipboard.
 * Interface changes are tracked in two steps: the begin event attaches a completion handler, and
 * that handler navigates the components view to the changed object. Cleanup detaches every handler
 * added by the constructor or the begin handler and cleans up the channel page.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Common.Strings.Properties;
using Grid;
using CommonServiceLocator;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.CEE;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Task;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.PageViewModels.Communication.IU;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.Model.Models;
using MelnoroCommand = Melnoro.Model.Services.MelnoroCommand;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
    public class ElectricityMeterCommunicationConfigViewModel : PageViewModel
    {
        /// <summary>
        /// Channel sub-page, fixed at construction and cleaned up together with this page.
        /// </summary>
        private readonly PageViewModel _channel;

        public ElectricityMeterCommunicationConfigViewModel(AgentMeter deviceAgent)
        {
            DeviceAgent = deviceAgent;
            // Only the begin event is subscribed here; the completion handler is attached later by
            // OnBeginInterfaceChange.
            DeviceAgent.InterfaceBeginChange += OnBeginInterfaceChange;
            _channel = SelectChannelFor(deviceAgent);

            CommonProperties = new PropertyListViewModel(deviceAgent);
            // The physical address is always listed. The logical address is added next only on
            // Linux controllers whose template has a logical address.
            CommonProperties.AddParameter(Meter.Properties.DeviceAddressParameter, Melnoro.Strings.Properties.Resources.PhysicalAddress);


            bool linuxOs = DeviceAgent.Controller.OnLinux();

            if (linuxOs && Meter.TemplateCsv.ThereIsLogicalAddressDevice())
                CommonProperties.AddParameter(Meter.Properties.LogicalDeviceAddressParameter, Melnoro.Strings.Properties.Resources.LogicalAddress);

            Meter meter = DeviceAgent.Device as Meter;
            // Word and byte order parameters appear only for universal devices backed by a Meter.
            // The change subscription made here is removed in Cleanup.
            if (DeviceAgent.UniversalDevice && meter != null)
            {
                CommonProperties.AddParameter(meter.Properties.SequenceWordsParameter, Melnoro.Strings.Properties.Resources.SequenceWords);
                CommonProperties.AddParameter(meter.Properties.SequenceBytesParameter, Melnoro.Strings.Properties.Resources.SequenceBytes);
                meter.PropertiesChanged += MeterConfig_PropertiesChanged;
            }

            // Upper-casing makes the template match ignore case. A null template becomes empty and
            // falls through to the default branch.
            string templateCsv = meter.TemplateCsv != null ? meter.TemplateCsv.ToUpper() : string.Empty;
            //если тип номера физ адреса, то параметр типа протокола доступа всегда должен быть как общий, при отсутвии запрета по линукс
            bool thereIsNoLogicalAddress = !Meter.TemplateCsv.ThereIsLogicalAddressDevice();

            switch (templateCsv)
            {
                // These three template codes always get the IEC object address size. Only on Linux
                // do they also get the session duration, plus the protocol type when there is no
                // logical address.
                case "МИР_С04":
                case "МИР_С05":
                case "DLMS_МИР_С07":
                    CommonProperties.AddParameter(meter.Properties.IECObjAddrSizeParameter, Melnoro.Strings.Properties.Resources.IECObjAddrSize);

                    if (!linuxOs)
                        break;

                    if (thereIsNoLogicalAddress)
                        CommonProperties.AddParameter(meter.Properties.TypeProtocolParameter, Melnoro.Strings.Properties.Resources.TypeProtocol);
                    CommonProperties.AddParameter(meter.Properties.SessionDurationParameter, Melnoro.Strings.Properties.Resources.DurationOfSessionMeter);
                    break;

                // These template codes add nothing beyond the physical and optional logical
                // address and the universal-device parameters.
                case "МИР_С01":
                    break;

                case "МИР_С02":
                    break;

                case "МИР_С03":
                    break;

                case "МИР_С07":
                    break;

                case "СЭТ4_ТМ_03":
                    break;

                default:
                    // Missing CEE or IED data falls back to the enum default or to -1 instead of
                    // throwing.
                    var typeCee = meter?.CEE?.TypeCEE ?? default(TypeCEE);
                    var typeIU = meter?.IED?.TypeBMRZ ?? (TypeIU)(-1);

                    bool typeBMRZForLinux = typeIU == TypeIU.Valnevia_C06 || typeIU == TypeIU.Valnevia_C08;
                    bool typeCEEForLinux = typeCee == TypeCEE.SL || typeCee == TypeCEE.NP;

                    // The IU branch applies only on Linux. Otherwise an SL or NP CEE adds the
                    // address size, plus the protocol type when there is no logical address, on
                    // any OS.
                    if (typeBMRZForLinux && linuxOs)
                    {
                        CommonProperties.AddParameter(Meter.Properties.IECObjAddrSizeParameter, Melnoro.Strings.Properties.Resources.IECObjAddrSize);
                    }
                    else if (typeCEEForLinux)
                    {
                        CommonProperties.AddParameter(Meter.Properties.IECObjAddrSizeParameter, Melnoro.Strings.Properties.Resources.IECObjAddrSize);

                        if (thereIsNoLogicalAddress)
                            CommonProperties.AddParameter(Meter.Properties.TypeProtocolParameter, Melnoro.Strings.Properties.Resources.TypeProtocol);
                    }

                    // Session duration is offered on Linux for every template that reaches the
                    // default branch, whichever branch above ran.
                    if (linuxOs)
                        CommonProperties.AddParameter(Meter.Properties.SessionDurationParameter, Melnoro.Strings.Properties.Resources.DurationOfSessionMeter);
                    break;
            }

            AuthorizationParameters = new PropertyListViewModel(DeviceAgent);
            // The password mode is the only authorization parameter, so PasswordLevelVisible
            // depends on whether AddParameter actually added it.
            AuthorizationParameters.AddParameter(Meter.Properties.ModePasswordParameter, Resources.AccessLevel);
        }

        public override void Cleanup()
        {
            // InterfaceChanged is removed as well because the begin handler may have attached it
            // before any completion event fired.
            DeviceAgent.InterfaceBeginChange -= OnBeginInterfaceChange;
            DeviceAgent.InterfaceChanged -= OnInterfaceChanged;
            
            // The handler is removed whenever the device is a Meter, which covers the universal
            // case subscribed in the constructor. Removing a handler that was never added has no
            // effect.
            Meter meter = DeviceAgent.Device as Meter;
            if (meter != null)
                meter.PropertiesChanged -= MeterConfig_PropertiesChanged;

            _channel.Cleanup();
            base.Cleanup();
        }
        internal override PageID ID { get { return PageID.ElectricityMeterCommunicationConfig; } }
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }
        public override bool FunctionSupported(TagID tagID = TagID.NULL)
        {
            return tagID == Function;
        }
        public override TagID Function { get { return TagID.NULL; } }
        public AgentMeter DeviceAgent { get; private set; }
        public IPropertyBase Interface { get { return DeviceAgent.SelectInterfaceProperty; } }

        public IPropertyBase Password { get { return Meter.Properties.PasswordParameter.SourceProperty; } }

        /// <summary>
        /// The authorization group shows only when the password parameter has a source property.
        /// </summary>
        public bool AuthorizationGroupVisible
        {
            get { return Password != null; }
        }

        public bool PasswordLevelVisible
        {
            get { return AuthorizationParameters != null && AuthorizationParameters.Properties.Any(); }
        }

        private ICommand _passwordChangeCommand;
        public ICommand PasswordChangeCommand
        {
            // The command is created on first access and cached, so bindings always get the same
            // instance.
            get { return _passwordChangeCommand ?? (_passwordChangeCommand = new MelnoroCommand(PasswordChange, CanPasswordChange)); }
        }
        private bool CanPasswordChange()
        {
            // Enabled only when the current user's access level allows changing the meter
            // password.
            return ServiceLocator.Current.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.ChangePassMeter);
        }
        private void PasswordChange()
        {
            // The dialog edits the password source property directly and is shown modally over the
            // current main view model.
            var vm = new ChangePropertyViewModel(Password);
            Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, Resources.Change);
        }

        private ICommand _loadedTemplateClearCommand;
        public ICommand LoadedTemplateClearCommand
        {
            get { return _loadedTemplateClearCommand ?? (_loadedTemplateClearCommand = new MelnoroCommand(LoadedTemplateClear, CanLoadedTemplateClear)); }
        }
        private bool CanLoadedTemplateClear()
        {
            return DeviceAgent.CanClearUserLoadedTemplateIu();
        }
        private void LoadedTemplateClear()
        {
            // Clearing writes an empty string to the IED's loaded template and then notifies
            // bindings on LoadedTemplateCsv.
            Meter.IED.LoadedTemplateCsv = string.Empty;
            RaisePropertyChanged(() => LoadedTemplateCsv);
        }

        public ICommand CopyToClipboardDescriptionType
        {
            // With a null agent an empty string is copied, and CopyToClipboard ignores it.
            get { return _copyToClipboardDescriptionType ?? (_copyToClipboardDescriptionType = new MelnoroCommand(() => CopyToClipboard(DeviceAgent == null ? string.Empty : DeviceAgent.DescriptionType))); }
        }
        public ICommand _copyToClipboardDescriptionType;

        public ICommand CopyToClipboardNameType
        {
            get { return _copyToClipboardNameType ?? (_copyToClipboardNameType = new MelnoroCommand(() => CopyToClipboard(DeviceAgent == null ? string.Empty : DeviceAgent.NameType))); }
        }
        public ICommand _copyToClipboardNameType;

        public ICommand CopyToClipboardTemplateCsv
        {
            get { return _copyToClipboardTemplateCsv ?? (_copyToClipboardTemplateCsv = new MelnoroCommand(() => CopyToClipboard(TemplateCsv))); }
        }
        public ICommand _copyToClipboardTemplateCsv;

        public ICommand CopyToClipboardLoadedTemplateCsv
        {
            get { return _copyToClipboardLoadedTemplateCsv ?? (_copyToClipboardLoadedTemplateCsv = new MelnoroCommand(() => CopyToClipboard(LoadedTemplateCsv))); }
        }
        public ICommand _copyToClipboardLoadedTemplateCsv;

        private void CopyToClipboard(string data)
        {
            // Blank or whitespace text leaves the clipboard as it is. The true argument keeps the
            // data on the clipboard after the application exits.
            if (!string.IsNullOrWhiteSpace(data))
                System.Windows.Clipboard.SetDataObject(data, true);
        }

        public PropertyListViewModel AuthorizationParameters { get; }
        public PropertyListViewModel CommonProperties { get; private set; }
        public PageViewModel Channel { get { return _channel; } }

        public bool IdentificationInfoVisible
        {
            // The identification block shows when a template is set or a user-loaded template is
            // visible.
            get { return !string.IsNullOrWhiteSpace(TemplateCsv) || UserSelectedTemplateVisible; }
        }

        public bool UserSelectedTemplateVisible
        {
            // Needs both a non-blank loaded template and the agent reporting it as user-loaded.
            get { return !string.IsNullOrWhiteSpace(LoadedTemplateCsv) && DeviceAgent.IsUserLoadedTemplateIu(); }
        }

        public string TemplateCsv
        {
            get { return Meter.TemplateCsv; }
        }

        public string LoadedTemplateCsv
        {
            get { return Meter.LoadedTemplateCsv; }
        }

        /// <summary>
        /// Picks the IU page by channel type. An agent with no channel or with another channel type
        /// gets an empty page.
        /// </summary>
        private PageViewModel SelectChannelFor(AgentMeter deviceAgent)
        {
            if (deviceAgent.Channel is ChannelIU_RS)
                return new RSIUCommunicationConfigViewModel(deviceAgent, (ChannelIU_RS)deviceAgent.Channel);
            if (deviceAgent.Channel is ChannelIU_CAN)
                return new CanIUCommunicationConfigViewModel(deviceAgent, (ChannelIU_CAN)deviceAgent.Channel);
            if (deviceAgent.Channel is ChannelIU_LAN)
                return new LanIUCommunicationConfigViewModel(deviceAgent, (ChannelIU_LAN)deviceAgent.Channel);
            return new EmptyPageViewModel();
        }

        private void MeterConfig_PropertiesChanged(object sender, EventArgs e)
        {
            // Any change to the meter's properties marks the service view model as changed.
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        private void OnBeginInterfaceChange(object sender, InterfacesChangedArgs e)
        {
            // The completion handler is attached only once a change has begun.
            DeviceAgent.InterfaceChanged += OnInterfaceChanged;
        }
        private void OnInterfaceChanged(object sender, InterfacesChangedArgs e)
        {
            // After a completed change the page stops listening for new begin events. It returns
            // without navigating if there is no components view model or the sender is not a Base.
            DeviceAgent.InterfaceBeginChange -= OnBeginInterfaceChange;

            ComponentsConfigViewModel components = Service.GetInstance<ComponentsConfigViewModel>();

            if (components == null || !(sender is Base))
                return;
            components.NavigateTo(((Base) sender).Object);
        }
        /// <summary>
        /// This is a direct cast, so it throws InvalidCastException if the device is not a Meter,
        /// unlike the as-casts used elsewhere.
        /// </summary>
        private Meter Meter { get { return (Meter)DeviceAgent.Device; } }
    }
}
