/*
 * Exposes a CAN interface's name, activity property and baud-rate property to a configuration
 * page. It re-raises the change notice for ActivityVisible whenever the interface or its
 * controller reports a change in devices. The constructor subscribes to both events, and Dispose
 * removes them under the same null checks. Until the view model is disposed, the interface and
 * controller keep referring to it.
 */
using System;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
    public class CANCommunicationConfigViewModel : PageViewModel, IDisposable
    {
        private readonly InterfaceCAN _can;

        public CANCommunicationConfigViewModel(InterfaceCAN interfaceCAN)
        {
            _can = interfaceCAN;
            if (_can != null)
                _can.DevicesChanged += Can_DevicesChanged;
            // The controller event is only subscribed when the interface is an InterfaceKP with a
            // non-null controller, and Dispose repeats this test so that it removes exactly what
            // was added.
            if ((_can as InterfaceKP)?.Controller != null)
                _can.Controller.ChangedDevices += Controller_ChangedDevices;
        }

        public void Dispose()
        {
            if (_can != null)
                _can.DevicesChanged -= Can_DevicesChanged;
            if ((_can as InterfaceKP)?.Controller != null)
                _can.Controller.ChangedDevices -= Controller_ChangedDevices;
        }

        public string Name { get { return _can?.Name; } }

        public bool ActivityVisible
        {
            // _can is read without a null guard here. It is only reached when ActivityProperty is
            // non-null, and that in turn requires _can to be non-null.
            get { return ActivityProperty != null && _can.ThereAreDevicesInTaskIU(); }
        }

        public bool BaudRateVisible
        {
            get { return BaudRateProperty != null; }
        }

        public IPropertyBase ActivityProperty
        {
            get { return _can?.ActivityProperty; }
        }

        public IPropertyBase BaudRateProperty
        {
            get { return _can?.BaudrateProperty; }
        }

        internal override PageID ID { get { return PageID.CANCommunicationConfig; } }
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = default(PropertyType?)) { }
        public override bool FunctionSupported(TagID tagID = TagID.Undefined)
        {
            return tagID == Function;
        }
        public override TagID Function { get { return TagID.Undefined; } }

        /// <summary>
        /// Both device events lead here, and only ActivityVisible depends on the device set.
        /// </summary>
        private void Refresh()
        {
            RaisePropertyChanged(() => ActivityVisible);
        }

        private void Can_DevicesChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Controller_ChangedDevices(object sender, EventArgs e)
        {
            Refresh();
        }
    }

}
