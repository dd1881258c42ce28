/*
 * Holds row view models for communication pages. ControllerGatewayEntryViewModel wraps one
 * IpRoute: it exposes the route's gateway and metric properties and a command that blanks the
 * gateway. The LAN interface whose name it shows is passed in later through a write-only setter.
 * MeterRouteViewModel pairs a meter id with a main and a reserve channel. It gives a display name
 * for a channel only when that channel is in the RS485 group.
 */
using System;
using Melnoro.IKPBasis.KP;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.Services;
using Melnoro.ViewModel.Messages;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
	public class ControllerGatewayEntryViewModel : ViewModelBase
	{
		#region Fields



		private readonly IpRoute _route;
		private ICommand _clearIpAddressCommand;
		private InterfaceLAN _interface;



		#endregion Fields

		#region Constructors and destructors

		public ControllerGatewayEntryViewModel(IpRoute route)
		{
			_route = route;
		}

		public override void Cleanup()
		{
			base.Cleanup();
		}

		#endregion Constructors and destructors


		public IPropertyBase NetGate => _route.NetGateProperty;

		public IPropertyBase NetworkMetric => _route.NetworkMetricProperty;

		/// <summary>
		/// Stays null until the Interface setter has been called. The value is not raised as
		/// changed when it is set, so a binding made earlier keeps the old value.
		/// </summary>
		public string EthernetName => _interface?.Name;

		public IObjectBase Object => _route.Object;


		#region commands

		public InterfaceLAN Interface { set { _interface = value; } }

		/// <summary>
		/// Created on first read and reused after that, so every binding gets the same command
		/// instance.
		/// </summary>
		public ICommand ClearIpAddressCommand => _clearIpAddressCommand ??
			(_clearIpAddressCommand = new MelnoroCommand(ClearIpAddress));

		private void ClearIpAddress()
		{
			// Clearing writes an empty string through the property. The null-conditional skips the
			// write when the route has no gateway property.
			NetGate?.Set(string.Empty);
		}

		#endregion
	}
	public class MeterRouteViewModel : ViewModelBase
	{
		#region Instance data

		private KP_Interface _mainChannel;
		private KP_Interface _reserveChannel;

		#endregion Instance data

		#region Class's interface


		public MeterRouteViewModel(int id, KP_Interface mainChannel = KP_Interface.Unknown, KP_Interface reserveChannel = KP_Interface.Unknown)
		{
			Id = id;
			_mainChannel = mainChannel;
			_reserveChannel = reserveChannel;
		}

		public int Id { get; }

		public KP_Interface MainChannel
		{
			get { return _mainChannel; }
			set
			{
				_mainChannel = value;
				// MainChannelName is computed from the same field, so it must be raised as well or
				// the bound name would stay stale.
				RaisePropertyChanged("MainChannel");
				RaisePropertyChanged("MainChannelName");
			}
		}

		/// <summary>
		/// Any channel outside the RS485 group shows an empty name, so only RS485 channels get a
		/// visible label.
		/// </summary>
		public string MainChannelName => _mainChannel.Group() != KP_InterfaceGroup.RS485 ? String.Empty : _mainChannel.GetName();

		public KP_Interface ReserveChannel
		{
			get { return _reserveChannel; }
			set
			{
				_reserveChannel = value;
				RaisePropertyChanged("ReserveChannel");
				RaisePropertyChanged("ReserveChannelName");
			}
		}

		public string ReserveChannelName => _reserveChannel.Group() != KP_InterfaceGroup.RS485 ? String.Empty : _reserveChannel.GetName();


		#endregion
	}
}
