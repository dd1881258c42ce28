/*
 * Holds one CenterDataMonitorViewModel per center channel and tracks which one is selected,
 * keeping each center's IsSelected flag in step with SelectedCenter. Show is passed only to the
 * selected center, while Hide and Cleanup reach every center. The first channel's center is
 * selected at construction, and an empty channel list leaves nothing selected.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Commands;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;

namespace Melnoro.ViewModel.PageViewModels.Diagnostics.DataMonitoring
{
	public class CentersDataMonitorListViewModel : PageViewModel
	{
		private readonly IAddressSpace _addressSpace;
		private CenterDataMonitorViewModel _selectedCenter;
		private readonly List<CenterDataMonitorViewModel> _centers;
		private readonly CenterDataMonitorViewModel _centerStub;
		private readonly List<ChannelPU> _channels;
		private readonly Workspace _workspace;
		
		public CentersDataMonitorListViewModel(IMessenger messenger, Controller controller, IEnumerable<ChannelPU> channels,
			ICommandManager commandManager, IAddressSpace addressSpace, Workspace workspace)
			: base(messenger)
		{
			_addressSpace = addressSpace;
			_workspace = workspace;
			// The channel sequence is copied once, so the list below is built from a fixed
			// snapshot.
			_channels = channels.ToList();

			_centers = _channels.Select(ch =>
			{
				var center = new CenterDataMonitorViewModel(MessengerInstance, controller, ch, commandManager, _addressSpace, _workspace);
				// Every center starts unselected here; the SelectedCenter assignment below then
				// marks only the center it picks.
				center.IsSelected = false;
				return center;
			}).ToList();

			_centerStub = new CenterDataMonitorViewModel(messenger, controller);

			// FirstOrDefault gives null for an empty list; the setter accepts null and marks no
			// center.
			SelectedCenter = _centers.FirstOrDefault();
		}

		public override void Show()
		{
			base.Show();

			if (SelectedCenter != null)
				SelectedCenter.Show();
		}

		public override void Cleanup()
		{
			if (Centers != null)
			{
				foreach (var center in Centers)
				{
					center.Cleanup();
				}
			}

			base.Cleanup();
		}

		public override void Hide()
		{
			// Every center is hidden, not only the selected one.
			base.Hide();

			foreach (var center in Centers)
			{
				center.Hide();
			}
		}

		internal override PageID ID
		{
			get { return PageID.CentersDataMonitorList; }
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

		public IEnumerable<CenterDataMonitorViewModel> Centers
		{
			get { return _centers; }
		}

		public CenterDataMonitorViewModel SelectedCenter
		{
			get { return _selectedCenter; }
			set
			{
				// Assigning the current center returns early with no notification. Otherwise the
				// old center is unmarked before the new one is marked, so this setter leaves at
				// most one center flagged.
				if (_selectedCenter == value)
					return;

				if (_selectedCenter != null)
					_selectedCenter.IsSelected = false;

				_selectedCenter = value;

				if (_selectedCenter != null)
					_selectedCenter.IsSelected = true;

				RaisePropertyChanged(() => SelectedCenter);
			}
		}
	}
}
