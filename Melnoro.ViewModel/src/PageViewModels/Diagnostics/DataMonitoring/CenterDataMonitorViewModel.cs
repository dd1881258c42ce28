/*
 * Wraps one center channel as a selectable content page and decides what it shows. If the
 * channel's server-data logging is off, it shows a prompt to enable logging; otherwise it shows a
 * live data monitor. When the prompt raises its switch-on event, the choice is made again so the
 * monitor replaces the prompt. The two-argument constructor builds an invisible stub that yields
 * an empty page.
 */
using System;
using Grid;
using Grid.Commands;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.ViewModel.Main;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.IKPBasis.KP;

namespace Melnoro.ViewModel.PageViewModels.Diagnostics.DataMonitoring
{
	public class CenterDataMonitorViewModel : ContentViewModel
	{
		private readonly ChannelPU _channel;
		private readonly ICommandManager _commandManager;
		private readonly IAddressSpace _addressSpace;
		private readonly Workspace _workspace;

		/// <summary>
		/// Stub with no channel or services; Visible stays false, so SelectContentFor returns
		/// before touching the null fields.
		/// </summary>
		public CenterDataMonitorViewModel(IMessenger messenger, Controller controller)
			: base(messenger, controller)
		{
			Visible = false;
		}

		/// <summary>
		/// Title is read from the channel here, so channel must not be null.
		/// </summary>
		public CenterDataMonitorViewModel(IMessenger messenger, Controller controller, ChannelPU channel, ICommandManager commandManager, IAddressSpace addressSpace, Workspace workspace)
			: base(messenger, controller, ContentSelectionMode.OneTime)
		{
			_channel = channel;
			_commandManager = commandManager;
			Title = _channel.NameView;
			_addressSpace = addressSpace;
			_workspace = workspace;
			Visible = true;
		}

		internal override PageID ID
		{
			get { return PageID.CenterDataMonitor; }
		}

		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
		{
		}

		public override bool FunctionSupported(TagID tagID = TagID.None)
		{
			return tagID == Function;
		}

		public override TagID Function
		{
			get { return TagID.DataExchange; }
		}

		public bool Visible
		{
			get; private set;
		}

		/// <summary>
		/// Visible is checked first because a stub has no channel to read LogServerData from.
		/// </summary>
		protected override PageViewModel SelectContentFor(Base module)
		{
			if (!Visible)
			{
				return new EmptyPageViewModel();
			}

			var controller = (Controller)module;

			if (!_channel.LogServerData)
			{
				var vm = new CentersDataExchangeLogDisabledViewModel(MessengerInstance, controller, _channel);
				vm.SwitchedOn += new EventHandler(vm_SwitchedOn);

				return vm;
			}

			// The controller counts as the reserve when its agent is the selected reserve in the
			// shared controllers list; this choice is passed on to the monitor's scan commands.
			var hotReserveType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(controller.Agent) ?
				KP_HotReserveType.Reserve : KP_HotReserveType.MainController;

			return new DataMonitorViewModel(MessengerInstance, controller, _channel, _commandManager, _addressSpace, _workspace, hotReserveType);
		}

		/// <summary>
		/// SwitchOn sets LogServerData before raising the event, so re-selecting for the current
		/// Module now returns a DataMonitorViewModel.
		/// </summary>
		private void vm_SwitchedOn(object sender, EventArgs e)
		{
			Content = SelectContentFor(Module);
		}
	}
}
