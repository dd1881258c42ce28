/*
 * Starts a search for controllers reachable over an OPC channel as soon as it is constructed. Once
 * the search reports completion, each found controller becomes a row view model. The controller
 * types a user may assign are computed lazily on first read: templates from the address space are
 * filtered by the rights logic against the channel's parent object and sorted by name. The
 * completion handler reads that list for every row, so it is built once and the same list is
 * shared by all rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Melnoro.Channel.OPC;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Commands.Channel;
using Grid;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.DialogViewModels.ControllerSearch
{
    using CommonServiceLocator;

    public class OpcControllerSearchViewModel : ViewModelBase
    {
        private readonly List<OpcFoundedDeviceViewModel> _controllers;
        private readonly OpcChannelSearch _searchService;
        private readonly IAddressSpace _addressSpace;
        private readonly IRightLogic _rightLogic;
        private readonly IObjectBase _opcChannel;
        private readonly Lazy<IEnumerable<IObjectBase>> _supportedControllerTypes;

        public OpcControllerSearchViewModel(IServiceLocator services, IObjectBase opcChannel)
        {
            _controllers = new List<OpcFoundedDeviceViewModel>();
            _addressSpace = services.GetInstance<IAddressSpace>();
            _rightLogic = services.GetInstance<IRightLogic>();
            _opcChannel = opcChannel;
            Title = Resources.SearchAndAddControllersTitle;
            _supportedControllerTypes = new Lazy<IEnumerable<IObjectBase>>(GetAvaibleObjects);

            _searchService = new OpcChannelSearch();
            // Subscribed before Run, so a search that completes during Run still reaches the
            // handler.
            _searchService.Completed += OnSearchCompleted;
            _searchService.Run();
        }

        public string Title { get; private set; }

        public IEnumerable<OpcFoundedDeviceViewModel> Controllers { get { return _controllers; } }

        public IEnumerable<IObjectBase> SupportedControllerTypes { get { return _supportedControllerTypes.Value; } }

        private void OnSearchCompleted(object sender, EventArgs e)
        {
            // Rows are appended to the list that Controllers already exposes, so the notification
            // is what makes bindings re-read it.
            _controllers.AddRange(_searchService.Controllers.Select(c => new OpcFoundedDeviceViewModel(c, SupportedControllerTypes)));
            RaisePropertyChanged(() => Controllers);
        }

        private IEnumerable<IObjectBase> GetAvaibleObjects()
        {
            var kpTemplates = _addressSpace.MelnoroTemplates();
            // When the channel is an agent, rights are checked against its device; otherwise they
            // are checked against the channel itself.
            var objectfParent = _opcChannel.IsAgent() ? _opcChannel.GetDevice() : _opcChannel;
            // ToList fixes the sorted result, so the lazy value is not re-evaluated each time it
            // is enumerated.
            return _rightLogic.GetAvaibleObjects(kpTemplates, objectfParent).OrderBy(o => o.Name).ToList();
        }
    }
}
