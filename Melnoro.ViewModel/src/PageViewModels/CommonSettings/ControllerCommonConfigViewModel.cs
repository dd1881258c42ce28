/*
 * Backs the controller's common-settings page: it exposes the controller's optional configuration
 * properties, each paired with a Visible flag that is false when the property is absent and, for
 * most of them, when the device runs on Linux. The constructor attaches handlers to the
 * hot-reserve properties, the routes view model, the read-completed message and the Modification
 * and StructPO properties, and Cleanup detaches the same property and routes handlers, so the two
 * must be kept in step. Property changes mostly end in OnUpdateProperties, which notifies the
 * shared ServiceViewModel.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.ViewModel.PageViewModels.Communication;
using CommonServiceLocator;
using Melnoro.ViewModel.PageViewModels.Service;
using Grid;

namespace Melnoro.ViewModel.PageViewModels.CommonSettings
{
    public class ControllerCommonConfigViewModel : PageViewModel
    {
        public ControllerCommonConfigViewModel(Controller controller)
        {
            Controller = controller;

            // Each optional property is null-checked before subscribing because controllers
            // without that setting return null.
            if (Controller.Config.Properties.HotReserveActive != null)
                Controller.Config.Properties.HotReserveActive.Changed += RefreshView;

            // HotReserveConfig() is re-queried for each property, and the null-conditional yields
            // null when the controller has no hot-reserve config, so none of the three link
            // properties is subscribed.
            var rs232 = HotReserveConfig()?.Properties.RS232;
            var ipMp1 = HotReserveConfig()?.Properties.IP_MP1;
            var ipMp2 = HotReserveConfig()?.Properties.IP_MP2;

            if (rs232 != null)
                rs232.Changed += RefreshView;

            if (ipMp1 != null)
                ipMp1.Changed += RefreshView;

            if (ipMp2 != null)
                ipMp2.Changed += RefreshView;

            // The Routes setter calls Cleanup on the previous routes view model; on this first
            // assignment _routes is still null, so nothing is cleaned.
            Routes = new ControllerRoutesConfigViewModel(controller);
            Routes.PropertiesChanged += ControllerRoute_PropertiesChanged;

            // OnConfigReaded runs after every ReadCompletedMessage, which can rebuild Routes and
            // refresh UserUnitCommand.
            MessengerInstance.Register<Messages.ReadCompletedMessage>(this, OnConfigReaded);

            if (Modification != null)
                Modification.Changed += Modification_Changed;

            if (StructPO != null)
                StructPO.Changed += StructPO_Changed;
        }

        public void ControllerRoute_PropertiesChanged(object sender, EventArgs e)
        {
            OnUpdateProperties();
        }

        /// <summary>
        /// Compared with the changed property's Definition.BaseID in RefreshView to pick out the
        /// hot-reserve-active property.
        /// </summary>
        private const int HotReserveIDProperty = 200005;

        internal override PageID ID {get { return PageID.ControllerCommonConfig; } }
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public override bool FunctionSupported(TagID tagID = TagID.None)
        {
            return tagID == Function;
        }

        public override TagID Function
        {
            get { return TagID.None; }
        }

        public override void Cleanup()
        {
            // Cleanup looks the hot-reserve properties up again through HotReserveConfig() and
            // detaches RefreshView from whatever that returns now.
            if (Controller.Config.Properties.HotReserveActive != null)
                Controller.Config.Properties.HotReserveActive.Changed -= RefreshView;

            var rs232 = HotReserveConfig()?.Properties.RS232;
            var ipMp1 = HotReserveConfig()?.Properties.IP_MP1;
            var ipMp2 = HotReserveConfig()?.Properties.IP_MP2;

            if (rs232 != null)
                rs232.Changed -= RefreshView;

            if (ipMp1 != null)
                ipMp1.Changed -= RefreshView;

            if (ipMp2 != null)
                ipMp2.Changed -= RefreshView;

            Routes.PropertiesChanged -= ControllerRoute_PropertiesChanged;
            Routes.Cleanup();

            if (Modification != null)
                Modification.Changed -= Modification_Changed;

            if (StructPO != null)
                StructPO.Changed -= StructPO_Changed;
        }

        public Grid.IPropertyBase Modification
        {
            get
            {
                // Returns the controller's modification property only when its definition is not
                // static; a missing or static definition gives null, which hides
                // ModificationVisible and skips the Changed subscription.
                var sourceProperty = Controller.Modification?.SourceProperty;
                if (sourceProperty == null)
                    return null;
                return !sourceProperty.Definition.IsStaticDefinition() ? Controller.Modification?.SourceProperty : null;
            }
        }

        /// <summary>
        /// Hidden for ControllerKPR01M even when the property exists.
        /// </summary>
        public bool ModificationVisible => Modification != null && !(Controller is ControllerKPR01M);

        public IPropertyBase HotReserveActive => Controller.Config.Properties.HotReserveActive;

        public bool HotReserveVisible => HotReserveActive != null && Controller.SupportHotReserve();

        /// <summary>
        /// Same pattern for the flags below: hidden on Linux devices (Controller.OnLinux()) or when
        /// the controller lacks the property.
        /// </summary>
        public bool TeploEnergeticVisible => !DeviceOnLinux && TeploEnergetic != null;

        public IPropertyBase TeploEnergetic => Controller.Config.Properties.TeploEnergetic;

        public bool EnableAckQueueVisible => !DeviceOnLinux && EnableAckQueue != null;

        public IPropertyBase EnableAckQueue => Controller.Config.Properties.EnableAckQueue;

        public bool RemoteControlKeyVisible => !DeviceOnLinux && RemoteControlKey != null;

        public IPropertyBase RemoteControlKey => Controller.RemoteControlKeyProperty;

        public bool MeasurementStorageTypeVisible => !DeviceOnLinux && MeasurementStorageType != null;

        public IPropertyBase MeasurementStorageType => Controller?.Storage?.Properties?.MeasurementStorageType;

        public bool NeedWDTVisible => !DeviceOnLinux && NeedWDT != null;

        public IPropertyBase NeedWDT => Controller.Config.Properties.NeedWDT;


        /// <summary>
        /// Writes straight through to Controller.Config.UserinitCommands; OnConfigReaded raises it
        /// again after a read so the view shows the value read from the device.
        /// </summary>
        public string UserUnitCommand
        {
            get => Controller.Config.UserinitCommands;
            set
            {
                Controller.Config.UserinitCommands = value;
                OnUpdateProperties();
            }
        }

        public bool UserUnitCommandVisible => !DeviceOnLinux;

        /// <summary>
        /// These hot-reserve link properties are null when the controller has no hot-reserve
        /// config.
        /// </summary>
        public IPropertyBase TCPIPPort => HotReserveConfig()?.Properties.TCPIPPort;

        public IPropertyBase BaudRate => HotReserveConfig()?.Properties.BaudRate;

        public IPropertyBase ChannelNumberRS => HotReserveConfig()?.Properties.ChannelNumber;

        public IPropertyBase TCPIPRSPort => HotReserveConfig()?.Properties.TCPIPPort2;

        public IPropertyBase StructPO => Controller.Software?.SourceProperty;

        /// <summary>
        /// True for any controller that is not a ControllerUSPD; for a ControllerUSPD it is false
        /// only when ModificationType is ModificationUnknow and SoftwareType is USPD at the same
        /// time, e.g. unknown modification with USPD software gives false, unknown modification
        /// with other software gives true.
        /// </summary>
        public bool StructPOEnabled => !(Controller is ControllerUSPD controllerUSPD)
                                       || controllerUSPD.ModificationType != KP_Modif.ModificationUnknow
                                       || controllerUSPD.SoftwareType != KP_Software.USPD;

        public bool StructPOVisible => StructPO != null;

        public ControllerRoutesConfigViewModel Routes
        {
            get { return _routes; }
            private set
            {
                _routes?.Cleanup();
                _routes = value;
                RaisePropertyChanged(() => Routes);
            }
        }

        public Controller Controller { get; private set; }

        protected void OnUpdateProperties()
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        private bool DeviceOnLinux => Controller.OnLinux();

        /// <summary>
        /// Re-raises the visibility flags bound in the view, then notifies the service view model.
        /// </summary>
        private void StructPO_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            RaisePropertyChanged(() => NeedWDTVisible);
            RaisePropertyChanged(() => HotReserveVisible);
            RaisePropertyChanged(() => RemoteControlKeyVisible);
            RaisePropertyChanged(() => EnableAckQueueVisible);
            RaisePropertyChanged(() => TeploEnergeticVisible);
            RaisePropertyChanged(() => UserUnitCommandVisible);
            OnUpdateProperties();
        }

        private void Modification_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // When the changed sender is the Controller_DefineKP_Modif property and the
            // controller's modification is now unknown, the software is forced to USPD, which in
            // turn makes StructPOEnabled false for a ControllerUSPD.
            var propertyChanged = sender as MelnoroProperty;
            if (propertyChanged != null && propertyChanged.Definition.Type == PropertyType.Controller_DefineKP_Modif &&
                Controller.ModificationType == KP_Modif.ModificationUnknow)
            {
                Controller.Software.Set(KP_Software.USPD);
            }

            // Channels of the components page are refreshed only if that view model is registered
            // with the locator.
            var componentsConfigViewModel = Locator.GetInstance<ComponentsConfigViewModel>();
            componentsConfigViewModel?.RefreshChannels(false);
        }

        private IServiceLocator Locator => ServiceLocator.Current;

        private void OnConfigReaded(Messages.ReadCompletedMessage obj)
        {
            // Routes is rebuilt only when the controller object has incoming links; otherwise the
            // existing routes view model is kept.
            if (Controller.Object.IncomingLinks.Count() != 0)
            {
                Routes = new ControllerRoutesConfigViewModel(Controller);
                Routes.PropertiesChanged += ControllerRoute_PropertiesChanged;
            }

            RaisePropertyChanged(() => UserUnitCommand);
        }

        private void RefreshView(object sender, PropertyBaseChangedEventArg e)
        {
            // Only a change of the hot-reserve-active property refreshes this controller's entry
            // in the controllers list; every change reaches OnUpdateProperties.
            if (e.Property.Definition.BaseID == HotReserveIDProperty)
            {
                var controllersListViewModel = Locator.GetInstance<Melnoro.ViewModel.Main.ControllersListViewModel>();
                controllersListViewModel?.RefreshController(Controller.Agent);
            }
            OnUpdateProperties();
        }

        /// <summary>
        /// Shorthand for Controller.HotReserve(); may return null when hot reserve is not
        /// configured.
        /// </summary>
        private HotReserveConfig HotReserveConfig()
        {
            return Controller.HotReserve();
        }

        private ControllerRoutesConfigViewModel _routes;
        private const int LAN3ID = 2;
    }
}
