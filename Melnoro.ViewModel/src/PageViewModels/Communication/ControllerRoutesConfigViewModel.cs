/*
 * Builds the controller's route page from one read of the config's IP routes and sorts it into
 * three row lists: default gateways, plain routes with interface NONE, and routes on a LAN-group
 * interface. The add commands first create a route through Config.AddRoute and then append a row
 * for it. The remove commands do the reverse, and change the list only after the config reports
 * success. Both add commands share one limit, MaxCountRoutes, counted over the plain and Ethernet
 * rows together; gateway rows do not count toward it.
 */
namespace Melnoro.ViewModel.PageViewModels.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using GalaSoft.MvvmLight;
    using IKPBasis.KP;
    using Melnoro.Function.KP;
    using Melnoro.Model.KP;
    using Melnoro.Model.KP.Controllers;
    using Melnoro.Model.KP.Interfaces;
    using Melnoro.Model.Services;
    using Thread.Utils;

    /// <summary>
    /// Splits the controller's routes into default gateways, plain routes (no interface) and
    /// Ethernet routes. Each list is built lazily from one snapshot taken in the constructor.
    /// </summary>
    public class ControllerRoutesConfigViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Placeholder network in CIDR form that every new route starts with, whether it is plain
        /// or Ethernet.
        /// </summary>
        private const string defaultAddHost = "192.168.0.0/24";

        #endregion

        #region Fields

        /// <summary>
        /// None of these lists exists until its Value is first read. The add commands' can-execute
        /// checks read both route lists, so evaluating either check builds both.
        /// </summary>
        private readonly Lazy<ObservableCollection<ControllerRouteEntryViewModel>> _routes;
        private readonly Lazy<ObservableCollection<ControllerRouteEntryViewModel>> _routesEthernet;
        private readonly Lazy<ObservableCollection<ControllerGatewayEntryViewModel>> _defaultGateways;
        /// <summary>
        /// Only Ethernet rows receive this list. Plain rows get null, so their
        /// SelectedInterfaceName is always empty.
        /// </summary>
        private readonly IEnumerable<InterfaceLAN> _lan;
        /// <summary>
        /// One selection per route list. The matching remove command acts on whichever row is
        /// stored here.
        /// </summary>
        private ControllerRouteEntryViewModel _selectedRoute;
        private ControllerRouteEntryViewModel _selectedRouteEthernet;
        /// <summary>
        /// Each command is created on its first get and then cached, so every binding shares the
        /// same instance.
        /// </summary>
        private ICommand _addNewRouteCommand;
        private ICommand _addNewRouteEthernetCommand;
        private ICommand _removeSelectedRouteCommand;
        private ICommand _removeSelectedRouteEthernetCommand;

        #endregion

        #region Constructors

        public ControllerRoutesConfigViewModel(Controller controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            Controller = controller;

            // A ControllerKPR01M offers only its lowest-numbered LAN interface for Ethernet
            // routes. With no interfaces, the empty list is kept.
            var onlyFirst =  this.Controller is ControllerKPR01M;
            // OrderBy is deferred. Unless the next branch replaces it with a list, every
            // enumeration of _lan calls InterfacesLan() and sorts again.
            _lan = Controller.InterfacesLan().OrderBy(i => i.Number());
            if(onlyFirst && _lan.Any())
            {
                // For a ControllerKPR01M this becomes a one-element list holding the interface
                // with the lowest Number.
                _lan = new List<InterfaceLAN>() { _lan.First() }.ToList();
            }

            // The three filters below share this snapshot. Routes added later reach the lists only
            // through the add commands.
            var allSettingsRoutes = Controller.Config.GetAllRoutesIp();

            // A route counts as a gateway if it has no address property, a blank address, or an
            // address that CanIpForDefaultGateway accepts. This filter and the two below are the
            // only way rows are sorted, so each route lands in at most one list.
            _defaultGateways = new Lazy<ObservableCollection<ControllerGatewayEntryViewModel>>(
                () =>
                new ObservableCollection<ControllerGatewayEntryViewModel>(
                    allSettingsRoutes.Where(
                        r => r.IPAddressProperty == null || string.IsNullOrWhiteSpace(r.IPAddress) || FunctionNetwork.CanIpForDefaultGateway(r.IPAddress)).Select(
                            r => new ControllerGatewayEntryViewModel(r))));

            // Requires the opposite of the gateway test, excludes by-interface gateway addresses,
            // and keeps only interface NONE. A route whose address passes
            // CanIpForGatewayByInterface fits none of the three filters and gets no row.
            _routes = new Lazy<ObservableCollection<ControllerRouteEntryViewModel>>(
                () =>
                new ObservableCollection<ControllerRouteEntryViewModel>(
                    allSettingsRoutes.Where(
                        r => r.IPAddressProperty != null && !string.IsNullOrWhiteSpace(r.IPAddress) && !FunctionNetwork.CanIpForDefaultGateway(r.IPAddress) && !FunctionNetwork.CanIpForGatewayByInterface(r.IPAddress) && r.Iface == KP_Interface.NONE).Select(
                            r => new ControllerRouteEntryViewModel(r))));

            // Same address rules as the plain list, but keeps routes whose interface belongs to
            // the LAN group. A route on an interface that is neither NONE nor in the LAN group
            // gets no row.
            _routesEthernet = new Lazy<ObservableCollection<ControllerRouteEntryViewModel>>(
                () =>
                new ObservableCollection<ControllerRouteEntryViewModel>(
                    allSettingsRoutes.Where(
                        r => r.IPAddressProperty != null && !string.IsNullOrWhiteSpace(r.IPAddress) && !FunctionNetwork.CanIpForDefaultGateway(r.IPAddress) && !FunctionNetwork.CanIpForGatewayByInterface(r.IPAddress) && r.Iface.Group() == KP_InterfaceGroup.LAN).Select(
                            r => new ControllerRouteEntryViewModel(r, this._lan))));
        }

        public override void Cleanup()
        {
            // Only lists already built are cleaned up. Reading the properties first would create
            // lists just to dispose them.
            if (this._defaultGateways.IsValueCreated)
            {
                // IsValueCreated has already been checked, so this read returns the existing
                // collection rather than building a new one.
                foreach (var gateway in DefaultGateways)
                {
                    gateway.Cleanup();
                }
            }
            if (this._routes.IsValueCreated)
            {
                foreach (var route in Routes)
                {
                    route.Cleanup();
                }
            }
            if (this._routesEthernet.IsValueCreated)
            {
                foreach (var route in RoutesEthernet)
                {
                    route.Cleanup();
                }
            }
            base.Cleanup();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set once in the constructor and never null, because a null controller is rejected there.
        /// </summary>
        public Controller Controller { get; private set; }
        public IEnumerable<ControllerRouteEntryViewModel> Routes { get { return _routes.Value; } }
        public IEnumerable<ControllerRouteEntryViewModel> RoutesEthernet { get { return _routesEthernet.Value; } }
        public IEnumerable<ControllerGatewayEntryViewModel> DefaultGateways { get { return _defaultGateways.Value; } }

        public ControllerRouteEntryViewModel SelectedRoute
        {
            get
            {
                return _selectedRoute;
            }
            set
            {
                // Returning early keeps PropertiesChanged from firing when the same row is
                // selected again.
                if (_selectedRoute == value)
                {
                    return;
                }
                _selectedRoute = value;
                RaisePropertyChanged(() => SelectedRoute);
                SetPropertiesChangedEvent();
            }
        }

        public ControllerRouteEntryViewModel SelectedRouteEthernet
        {
            get
            {
                return _selectedRouteEthernet;
            }
            set
            {
                if (_selectedRouteEthernet == value)
                {
                    return;
                }
                _selectedRouteEthernet = value;
                RaisePropertyChanged(() => SelectedRouteEthernet);
                SetPropertiesChangedEvent();
            }
        }

        public ICommand AddNewRouteCommand
        {
            get
            {
                // Example of the limit: with MaxCountRoutes at 10, six plain rows and four
                // Ethernet rows give 6 + 4 < 10, which is false, so both add commands are
                // disabled.
                return _addNewRouteCommand ?? (_addNewRouteCommand = new MelnoroCommand(() =>
                                                                                                            {
                                                                                                                // New routes start at the fixed placeholder network
                                                                                                                // with the default gateway. The user is expected to
                                                                                                                // edit both.
                                                                                                                var route = Controller.Config.AddRoute(defaultAddHost, FunctionNetwork.DefaultGateway);
                                                                                                                // This row gets no LAN list, which matches the
                                                                                                                // plain-route filter where Iface is NONE.
                                                                                                                _routes.Value.Add(new ControllerRouteEntryViewModel(route));
                                                                                                            },
                                                                                                        () =>
                                                                                                        _routes.Value.Count + _routesEthernet.Value.Count < Controller.Config.MaxCountRoutes()));
            }
        }

        public ICommand AddNewRouteEthernetCommand
        {
            get
            {
                return _addNewRouteEthernetCommand ?? (_addNewRouteEthernetCommand = new MelnoroCommand(() =>
                {
                    // The route starts on KP_Interface.Ethernet, and its row gets _lan so the
                    // interface picker has choices.
                    var route = Controller.Config.AddRoute(defaultAddHost, FunctionNetwork.DefaultGateway, KP_Interface.Ethernet);
                    _routesEthernet.Value.Add(new ControllerRouteEntryViewModel(route, _lan));
                },
                                                                                                   () =>
                                                                                                   _routesEthernet.Value.Count + _routes.Value.Count < Controller.Config.MaxCountRoutes()));
            }
        }

        public ICommand RemoveSelectedRouteCommand
        {
            get
            {
                // Can-execute requires a selection, and the execute body reads _selectedRoute
                // without checking it for null.
                return _removeSelectedRouteCommand ?? (_removeSelectedRouteCommand = new MelnoroCommand(() =>
                {
                    // The row leaves the list only if the config confirms the removal, so the view
                    // and the config stay in step. The removed row's Cleanup is not called here.
                    if (Controller.Config.RemoveRoute(_selectedRoute.Object))
                    {
                        _routes.Value.Remove(_selectedRoute);
                    }
                },
                                                                               () =>
                                                                               _selectedRoute != null));
            }
        }

        public ICommand RemoveSelectedRouteEthernetCommand
        {
            get
            {
                return _removeSelectedRouteEthernetCommand ?? (_removeSelectedRouteEthernetCommand = new MelnoroCommand(() =>
                {
                    // Mirrors the plain remove: if RemoveRoute returns false, the row stays in
                    // RoutesEthernet.
                    if (Controller.Config.RemoveRoute(_selectedRouteEthernet.Object))
                    {
                        _routesEthernet.Value.Remove(_selectedRouteEthernet);
                    }
                },
                                                                               () =>
                                                                               _selectedRouteEthernet != null));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised only when one of the two selections changes, after the matching PropertyChanged
        /// notification.
        /// </summary>
        public event EventHandler PropertiesChanged;

        #endregion

        #region Event Raisers

        /// <summary>
        /// Raised whenever either selection changes, so listeners can refresh whatever depends on
        /// the selection.
        /// </summary>
        private void SetPropertiesChangedEvent()
        {
            // Skips the raise entirely when no handler is attached.
            if (PropertiesChanged != null)
            {
                EventArgExtensions.Raise(EventArgs.Empty, this, ref PropertiesChanged);
            }
        }
        #endregion
    }
}
