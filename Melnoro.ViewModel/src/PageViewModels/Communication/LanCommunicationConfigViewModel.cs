/*
 * Backs the settings page of one LAN interface and exposes its name and hot-reserve flag.
 * HotReserv is re-announced at construction, whenever the controller's HotReserveActive property
 * changes, and whenever a ReadCompletedMessage arrives. Any change in the interface's own
 * properties is forwarded to the ServiceViewModel instance. Cleanup detaches all three
 * subscriptions.
 */
using Grid;
using Melnoro.Model.KP.Interfaces;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels.Service;
using System;
using Thread.Utils;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
    public class LanCommunicationConfigViewModel : PageViewModel
    {
        const string MacAddressTitleTemplate = "{0} (MAC-адрес: {1})";

        private readonly InterfaceLAN _lan;

        public LanCommunicationConfigViewModel(InterfaceLAN interfaceLan)
        {
            this._lan = interfaceLan;

            // The hot-reserve property is looked up again through the controller config on each
            // call. If it is missing, the page simply lacks that refresh trigger.
            if (HotReserveActive() != null) HotReserveActive().Changed += OnChanged;
            this.RefreshView();
            MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReaded);
            _lan.PropertiesChanged += Lan_PropertiesChanged;
        }

        private void Lan_PropertiesChanged(object sender, EventArgs e)
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        internal override PageID ID { get { return PageID.LanCommunicationConfig; } }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public override void Cleanup()
        {
            if (HotReserveActive() != null) HotReserveActive().Changed -= OnChanged;
            this._lan.PropertiesChanged -= Lan_PropertiesChanged;
            MessengerInstance.Unregister<ReadCompletedMessage>(this);
        }

        /// <summary>
        /// Since Function is TagID.None, only that tag is reported as supported.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = 0)
        {
            return tagID == Function;
        }

        public override TagID Function
        {
            get { return TagID.None; }
        }

        public string Name
        {
            get { return _lan.Name; }
            set { _lan.Name = value; }
        }

        public bool HotReserv
        {
            get { return this._lan.HotReserve; }
        }

        /// <summary>
        /// This returns null when the controller config has no such property. Both the constructor
        /// and Cleanup check for that before touching Changed.
        /// </summary>
        private IPropertyBase HotReserveActive()
        {
            return this._lan.Controller.Config.Properties.HotReserveActive;
        }

        private void OnChanged(object sender, PropertyBaseChangedEventArg e)
        {
            this.RefreshView();
        }

        private void RefreshView()
        {
            RaisePropertyChanged(() => HotReserv);
        }

        private void OnConfigReaded(ReadCompletedMessage obj)
        {
            RefreshView();
        }
    }
}
