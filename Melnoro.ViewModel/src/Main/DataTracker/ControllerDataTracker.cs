/*
 * Mirrors a controller's interfaces with one InterfaceDataTracker per InterfaceKP child, keyed by
 * the child's selected interface. A ChangedOSType or ChangedInterfacesLoaded event tears down
 * every tracker and controller subscription and then builds them again. A channel change only
 * re-initialises the tracker whose key matches the interface named in the event args.
 */
namespace Melnoro.ViewModel.Main.DataTracker
{
	using GalaSoft.MvvmLight.Messaging;
	using Grid;
	using Melnoro.IKPBasis.KP;
	using Melnoro.Model.KP;
	using Melnoro.Model.KP.Channels;
	using Melnoro.Model.KP.Interfaces;
	using System;
	using System.Collections.Generic;

	[Obsolete]
	internal class ControllerDataTracker : IDisposable
	{
		private readonly Controller _controller;

		private Dictionary<KP_Interface, InterfaceDataTracker> _interfaceTrackers;

		internal ControllerDataTracker(Controller controller)
		{
			_controller = controller;
			Init();
		}

		public void Dispose()
		{
			// Every tracker is disposed and the map is cleared before the three controller
			// handlers are detached. This leaves ReInit starting from nothing.
			if (!_interfaceTrackers.IsNullOrEmpty())
			{
				foreach (var kvp in _interfaceTrackers)
					kvp.Value.Dispose();
				_interfaceTrackers.Clear();
			}

			_controller.ChangedOSType -= _controller_ChangedOSType;
			_controller.ChangedInterfacesLoaded -= _controller_ChangedInterfacesLoaded;
			_controller.ChangedChannels -= _controller_ChangedChannels;
		}

		private void Init()
		{
			_interfaceTrackers = new Dictionary<KP_Interface, InterfaceDataTracker>();

			var interfaces = _controller.ChildrenOfType<InterfaceKP>();

			if (!interfaces.IsNullOrEmpty())
			{
				foreach (var interfaceKP in interfaces)
				{
					var interfaceTracker = new InterfaceDataTracker(interfaceKP);
					// Children with the same SelectInterface share one key, so the later tracker
					// overwrites the earlier one in the map.
					_interfaceTrackers[interfaceKP.SelectInterface] = interfaceTracker;
				}
			}

			_controller.ChangedOSType += _controller_ChangedOSType;
			_controller.ChangedInterfacesLoaded += _controller_ChangedInterfacesLoaded;
			_controller.ChangedChannels += _controller_ChangedChannels;
		}

		private void ReInit()
		{
			Dispose();
			Init();
		}

		void _controller_ChangedChannels(object sender, ChannelKPEventArg e)
		{
			// Null args or an empty map end the handler early. An interface with no tracker is
			// skipped by TryGetValue.
			if (e == null || _interfaceTrackers.IsNullOrEmpty())
				return;

			InterfaceDataTracker interfaceTracker;
			if (_interfaceTrackers.TryGetValue(e.KPInterface, out interfaceTracker))
				interfaceTracker.ReInit();
		}

		void _controller_ChangedOSType(object sender, PropertyBaseChangedEventArg e)
		{
			ReInit();
		}

		void _controller_ChangedInterfacesLoaded(object sender, PropertyBaseChangedEventArg e)
		{
			ReInit();
		}
	}

	/// <summary>
	/// Created by ControllerDataTracker for each InterfaceKP, and re-initialised when that
	/// interface's channels change.
	/// </summary>
	internal class InterfaceDataTracker : IDisposable
	{
		private readonly InterfaceKP _interface;
		private readonly InterfaceRS _interfaceRS;

		private readonly List<ChannelPUDataTracker> _channelDataTrackers;

		internal InterfaceDataTracker(InterfaceKP @interface)
		{
			_interface = @interface;

			// _interfaceRS holds the interface only when it is an InterfaceRS; otherwise it stays
			// null.
			var interfaceRS = _interface as InterfaceRS;
			if (interfaceRS != null)
				_interfaceRS = interfaceRS;

			Init();
		}

		internal void ReInit()
		{
			Dispose();
			Init();
		}

		public void Dispose()
		{

		}

		private void Init()
		{
			UpdateData();
		}

		internal void UpdateData()
		{

		}
		private void UpdateSelectedObjects()
		{
			// The null-conditional chain passes a null agent when the interface has no controller.
			ViewModelLocator.Instance.State.RefreshSelectedContentModule(_interface?.Controller?.Agent);
		}
	}
}
