/*
 * Wraps one IP route as a row of a controller route table and exposes its address, gateway,
 * interface and metric properties for binding. The constructor subscribes to the route's address
 * property. A change to its value re-raises AddressString, and a change to its problem count
 * re-raises AddressHaveProblems. Cleanup removes both handlers, so it must run before the row is
 * dropped. A route without an address property shows the shared Default text and ignores address
 * edits.
 */
namespace Melnoro.ViewModel.PageViewModels.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GalaSoft.MvvmLight;
    using Grid;
    using IKPBasis.KP;
    using Melnoro.Function.KP;
    using Melnoro.Model.KP;
    using Melnoro.Model.KP.Controllers;
    using Melnoro.Model.KP.Interfaces;

    public class ControllerRouteEntryViewModel : ViewModelBase
    {
        private readonly IpRoute _route;
        private readonly IEnumerable<InterfaceLAN> _lan;

        /// <summary>
        /// lan may be null, and SelectedInterfaceName then yields an empty string. The address
        /// property must be a MelnoroProperty, because the cast used to reach ProblemsCountChanged
        /// throws otherwise.
        /// </summary>
        public ControllerRouteEntryViewModel(IpRoute route, IEnumerable<InterfaceLAN> lan = null)
        {
            _route = route;
            _lan = lan;
            if (_route.IPAddressProperty != null)
            {
                _route.IPAddressProperty.Changed += IpAddressChanged;
                ((MelnoroProperty)_route.IPAddressProperty).ProblemsCountChanged += AddressProblemsCountChanged;
            }
        }

        public override void Cleanup()
        {
            if (_route.IPAddressProperty != null)
            {
                _route.IPAddressProperty.Changed -= IpAddressChanged;
                ((MelnoroProperty)_route.IPAddressProperty).ProblemsCountChanged -= AddressProblemsCountChanged;
            }
            base.Cleanup();
        }

        public string AddressString
        {
            get
            {
                return _route.IPAddressProperty != null
                           ? _route.IPAddress
                           : global::Common.Strings.Properties.Resources.Default;
            }
            set
            {
                // The new text is dropped and the model stays unchanged when there is no address
                // property or when either FunctionNetwork check returns true for it. Only text
                // that passes both checks reaches the route.
                if (_route.IPAddressProperty == null || FunctionNetwork.CanIpForDefaultGateway(value) || FunctionNetwork.CanIpForGatewayByInterface(value))
                {
                    return;
                }
                _route.IPAddress = value;
            }
        }
        public string AddressHintString
        {
            get
            {
                return _route.IPAddressProperty != null
                           ? _route.IPAddressExtended
                           : global::Common.Strings.Properties.Resources.Default;
            }
        }
        public bool AddressHaveProblems
        {
            // This is false when the route has no address property, so such rows never show a
            // problem marker.
            get { return _route.IPAddressProperty != null && ((MelnoroProperty)_route.IPAddressProperty).HaveProblems; }
        }

        public IEnumerable<InterfaceLAN> InterfaceEthernetList
        {
            get { return _lan; }
        }

        public KP_Interface InterfaceEthernetKP
        {
            get { return _route.Iface; }
            set
            {
                _route.Iface = value;
            }
        }

        public string SelectedInterfaceName
        {
            get
            {
                // This keeps LAN entries whose SelectInterface is the same object as the route's
                // Iface. With several matches the first name wins, and with a null list or no
                // match the result is an empty string.
                var interfaces = this.InterfaceEthernetList?.Where(i => i.SelectInterface == this.InterfaceEthernetKP);
                if (interfaces == null || !interfaces.Any())
                {
                    return string.Empty;
                }
                return interfaces.First().Name;
            }
        }

        public IPropertyBase Address { get { return _route.IPAddressProperty; } }
        public IPropertyBase NetGate { get { return _route.NetGateProperty; } }
        public IPropertyBase InterfaceEthernet { get { return _route.InterfaceEthernetProperty; } }
        public IPropertyBase NetworkMetric { get { return _route.NetworkMetricProperty; } }

        public IObjectBase Object
        {
            get
            {
                return _route.Object;
            }
        }

        private void IpAddressChanged(object sender, PropertyBaseChangedEventArg propertyBaseChangedEventArg)
        {
            RaisePropertyChanged(() => AddressString);
        }

        private void AddressProblemsCountChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => AddressHaveProblems);
        }
    }
}
