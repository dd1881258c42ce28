/*
 * Top-level data-exchange diagnostics for one controller. Its content is the list of center
 * monitors built from the controller's center channels, or an empty page with a no-channels
 * message. It listens for ObjectsAddedByUserMessage; when the added object's controller is this
 * page's module, the content is marked stale and rebuilt on the next Refresh. The design-time
 * constructor throws outside design mode.
 */
using System;
using System.Linq;
using Grid;
using Grid.Commands;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.Main;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.Diagnostics.DataMonitoring
{
	public class CentersDataMonitorViewModel : ContentViewModel
	{
		private readonly ICommandManager _commandManager;
		private readonly IAddressSpace _addressSpace;
		private bool _needRebuldContent;
		private readonly Workspace _workspace;

		/// <summary>
		/// Meant for the designer only; at run time it throws InvalidOperationException. Messenger,
		/// command manager and workspace stay null.
		/// </summary>
		public CentersDataMonitorViewModel(IAddressSpace addressSpace)
			: base((Base)null)
		{
			if (!IsInDesignMode)
				throw new InvalidOperationException();

			Title = Resources.DataExchangeDiagnosticsTitle;
			_addressSpace = addressSpace;
		}

		public CentersDataMonitorViewModel(IMessenger messenger, Controller controller, ICommandManager commandManager, IAddressSpace addressSpace, Workspace workspace)
			: base(messenger, controller)
		{
			Title = Resources.DataExchangeDiagnosticsTitle;
			_commandManager = commandManager;
			_addressSpace = addressSpace;
			_workspace = workspace;

			MessengerInstance.Register<ObjectsAddedByUserMessage>(this, OnObjectAdded);
		}

		internal override PageID ID
		{
			get { return PageID.CentersDataMonitor; }
		}

		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
		{
		}

		/// <summary>
		/// The flag is cleared before rebuilding, so several additions between refreshes cause a
		/// single rebuild. The rebuild runs before base.Refresh.
		/// </summary>
		public override void Refresh()
		{
			if (_needRebuldContent)
			{
				_needRebuldContent = false;
				Content = SelectContentFor(Module);
			}

			base.Refresh();
		}

		public override bool FunctionSupported(TagID tagID = TagID.None)
		{
			return tagID == Function;
		}

		public override TagID Function
		{
			get { return TagID.DataExchange; }
		}

		protected override PageViewModel SelectContentFor(Base module)
		{
			var controller = (Controller)module;

			// The channels are taken into an array once, so the emptiness check and the list see
			// the same set.
			var centerChannels = controller.Channels.Centers.ToArray();

			if (!centerChannels.Any())
			{
				return new EmptyPageViewModel(Resources.ProblemTypeNoChannels);
			}

			return new CentersDataMonitorListViewModel(
				MessengerInstance,
				controller,
				centerChannels,
				_commandManager,
				_addressSpace,
				_workspace
				);
		}

		/// <summary>
		/// Objects whose controller cannot be resolved, or that belong to another controller, leave
		/// the content as it is.
		/// </summary>
		private void OnObjectAdded(ObjectsAddedByUserMessage msg)
		{
			Controller controller = _workspace.ControllerByObject(msg.Parent);
			if (controller == null) return;

			if (controller == Module)
			{
				_needRebuldContent = true;
			}
		}
	}
}
