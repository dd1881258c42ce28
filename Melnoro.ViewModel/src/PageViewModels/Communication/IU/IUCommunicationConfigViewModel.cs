/*
 * Builds configuration pages for a meter agent's CAN, LAN and RS communication channels. Each page
 * lists channel properties in a PropertyListViewModel and embeds an
 * IUReserveCommunicationConfigViewModel. That reserve view model keeps a separate user-side copy
 * of the channel's reserve-type property, with some ranges removed. It keeps the copy and the
 * channel property in step in both directions through their Changed events, and follows the
 * agent's reserve-agent changes to show or hide the reserve section. Each page's Cleanup calls the
 * reserve page's Cleanup so its subscriptions to the channel and agent are removed.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Strings.Properties;
using Grid;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.ViewModel.PageViewModels.Addressing;

namespace Melnoro.ViewModel.PageViewModels.Communication.IU
{
    #region IUReserveCommunicationConfigViewModel

    public class IUReserveCommunicationConfigViewModel : PageViewModel
	{
		private readonly AgentMeter _meterAgent;
		private readonly ChannelIU _channel;
		private readonly IPropertyBase _reserveProperty;

		public IUReserveCommunicationConfigViewModel(AgentMeter meterAgent, ChannelIU channel)
		{
			_meterAgent = meterAgent;
			_channel = channel;

			// A channel may have no reserve-type property. In that case _reserveProperty stays
			// null and is passed to PropertyViewModel as null.
			var tmpReserve = channel.Properties.TypeReserve;
			if(tmpReserve != null)
			{
				var factory = new MelnoroPropertyFactory();
				_reserveProperty = factory.CreateInstance(tmpReserve.Definition, Grid.Source.User);
				var ranges = tmpReserve.Definition.Ranges;
				// Ranges whose Min is zero are dropped from the user copy only; the channel's own
				// definition keeps all its ranges.
				_reserveProperty.Ranges = ranges.Where((r) => r.Min != 0).ToArray();
				_reserveProperty.Value = tmpReserve.Value;
			}

			meterAgent.ChangeReserveAgent += OnChangeReserveAgent;
			Properties = new PropertyListViewModel(channel,
				new PropertyViewModel(_reserveProperty, Resources.TypeReserve));

			// The handlers are attached after the initial value copy, so that copy is not echoed
			// back to the channel through OnReserveTypeChanged.
			if(_reserveProperty != null)
				_reserveProperty.Changed += OnReserveTypeChanged;
			if(tmpReserve != null)
				tmpReserve.Changed += OnReserveTypeOriginalChanged;

		}

		public override void Cleanup()
		{
			// Unsubscribes from whatever TypeReserve the channel holds now, which must be the same
			// instance subscribed in the constructor for the removal to take effect.
			if(_channel.Properties.TypeReserve != null) 
				_channel.Properties.TypeReserve.Changed -= OnReserveTypeOriginalChanged;
			_meterAgent.ChangeReserveAgent -= OnChangeReserveAgent;
			base.Cleanup();
		}

		/// <summary>
		/// ID, Function and FunctionSupported together identify the page; with Function set to
		/// None, FunctionSupported is true only for TagID.None, which is also its default argument.
		/// </summary>
		override internal PageID ID
		{
			get
			{
				return PageID.IUReserveCommunicationConfig;
			}
		}

		public override void NavigateTo(Grid.IObjectBase @object, PropertyType? propertyType = null)
		{
		}

		public override bool FunctionSupported(TagID tagID = TagID.None) => tagID == Function;

		public override TagID Function
		{
			get 
			{
				return TagID.None;
			}
		}

		public bool ReserveVisible
		{
			// The reserve section is shown only while the agent has a second agent channel.
			get { return _meterAgent.SecondAgentChannel != null; }
		}

		public PropertyListViewModel Properties { get; private set; }

		private void OnChangeReserveAgent(object sender, ObjectAddRemoveEventArgs e)
		{
			// Adding or removing a reserve agent changes SecondAgentChannel, so visibility is
			// recalculated.
			this.RaisePropertyChanged(() => ReserveVisible);
		}

		private void OnReserveTypeChanged(object sender, PropertyBaseChangedEventArg e)
		{
			// A user edit to the copy is written straight to the channel's property.
			_channel.Properties.TypeReserve.Value = e.NewValue;
		}

		private void OnReserveTypeOriginalChanged(object sender, PropertyBaseChangedEventArg e)
		{
			// A change made to the channel property elsewhere is copied back into the user-side
			// property.
			_reserveProperty.Value = _channel.Properties.TypeReserve.Value;
		}
	}

	#endregion

	#region CanIUCommunicationConfigViewModel

	public class CanIUCommunicationConfigViewModel : PageViewModel
	{
		public CanIUCommunicationConfigViewModel(AgentMeter meterAgent, ChannelIU_CAN channel)
		{
			// The controller supplies the interface choices that are valid for this device, and
			// these limit the Interface property.
			var ranges = meterAgent.Controller.GetInterfaceRanges(meterAgent.Device);

			Properties = new PropertyListViewModel(channel,
				new PropertyViewModel(meterAgent.SelectInterfaceProperty, global::Common.Strings.Properties.Resources.Interface,  string.Empty, ranges:ranges),
				new PropertyViewModel(channel.Properties.TimeOut, Resources.AnswerTimeout),
				new PropertyViewModel(channel.Properties.CommandRepeat, Resources.RepeatCount));
			// This page owns the reserve page and releases it in Cleanup.
			ReserveConfig = new IUReserveCommunicationConfigViewModel(meterAgent, channel);
		}

		override internal PageID ID
		{
			get
			{
				return PageID.CanIUCommunicationConfig;
			}
		}

		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
		{
		}

		public override bool FunctionSupported(TagID tagID = TagID.None) => tagID == Function;

		public override TagID Function
		{
			get
			{
				return TagID.None;
			}
		}

		public override void Cleanup()
		{
			ReserveConfig.Cleanup();
			base.Cleanup();
		}

		public IUReserveCommunicationConfigViewModel ReserveConfig { get; private set; }

		public PropertyListViewModel Properties { get; private set; }
	}

	#endregion

	#region LanIUCommunicationConfigViewModel

	public class LanIUCommunicationConfigViewModel : PageViewModel
	{
		public LanIUCommunicationConfigViewModel(AgentMeter meterAgent, ChannelIU_LAN channel)
		{
			// Only the channel is checked here; a null meterAgent fails on the next statement.
			if(channel == null) throw new ArgumentNullException(nameof(channel));

			var chP = channel.Properties;
			var ranges = meterAgent.Controller.GetInterfaceRanges(meterAgent.Device);

			CommonProperties = new PropertyListViewModel(channel,
				new PropertyViewModel(meterAgent.SelectInterfaceProperty, global::Common.Strings.Properties.Resources.Interface,  string.Empty, ranges:ranges),
				new PropertyViewModel(chP.IpAddress, global::Common.Strings.Properties.Resources.IpAddress),
				new PropertyViewModel(chP.Port, global::Common.Strings.Properties.Resources.TCPPort),
				new PropertyViewModel(chP.TimeOut, Resources.AnswerTimeout),
				new PropertyViewModel(chP.CommandRepeat, Resources.RepeatCount));
			ReserveConfig = new IUReserveCommunicationConfigViewModel(meterAgent, channel);
		}
		
		public override void Cleanup()
		{
			ReserveConfig.Cleanup();
			base.Cleanup();
		}

		override internal PageID ID
		{
			get
			{
				return PageID.LanIUCommunicationConfig;
			}
		}

		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
		{
		}

		public override bool FunctionSupported(TagID tagID = TagID.None) => tagID == Function;

		public override TagID Function
		{
			get
			{
				return TagID.None;
			}
		}

		public PropertyListViewModel CommonProperties { get; private set; }

		public IUReserveCommunicationConfigViewModel ReserveConfig { get; private set; }
	}

	#endregion

	#region RSIUCommunicationConfigViewModel

	public class RSIUCommunicationConfigViewModel : PageViewModel
	{
		public RSIUCommunicationConfigViewModel(AgentMeter meterAgent, ChannelIU_RS channel)
		{
			// When OnLinux is true, TimeoutBetweenBytes is listed if present and CheckBusyChannel
			// is left out; when it is false, the reverse applies.
			var custom = meterAgent.Controller.OnLinux();
			var ranges = meterAgent.Controller.GetInterfaceRanges(meterAgent.Device);

			Properties = new PropertyListViewModel(channel,
				new PropertyViewModel(meterAgent.SelectInterfaceProperty, global::Common.Strings.Properties.Resources.Interface,  string.Empty, ranges:ranges));
			// Properties are appended in a fixed order; optional entries are placed after the
			// timeout and before the repeat count.
			Properties.AddProperties(
				new PropertyViewModel(channel.Properties.TimeOut, Resources.AnswerTimeout));

			// DelayTxRx is optional on the channel and is listed only when it exists.
			if(channel.Properties.DelayTxRx != null)
			{
				Properties.AddProperties(
					new PropertyViewModel(channel.Properties.DelayTxRx, Resources.DelayTxRx));
			}
			if(channel.Properties.TimeoutBetweenBytes != null && custom)
			{
				Properties.AddProperties(
					new PropertyViewModel(channel.Properties.TimeoutBetweenBytes, Resources.TimeoutBetweenBytes));
			}
			Properties.AddProperties(
				new PropertyViewModel(channel.Properties.CommandRepeat, Resources.RepeatCount),
				new PropertyViewModel(channel.Properties.Baudrate, global::Common.Strings.Properties.Resources.Baudrate),
				new PropertyViewModel(channel.Properties.DataBits, global::Common.Strings.Properties.Resources.DataBits),
				new PropertyViewModel(channel.Properties.Parity, global::Common.Strings.Properties.Resources.Parity),
				new PropertyViewModel(channel.Properties.StopBits, global::Common.Strings.Properties.Resources.StopBits),
				new PropertyViewModel(channel.Properties.SwitchSpeed, global::Common.Strings.Properties.Resources.VariableBaudrate));
			if(!custom)
			{
				Properties.AddProperties(
					new PropertyViewModel(channel.Properties.CheckBusyChannel, Resources.CheckBusyChannel));
			}

			ReserveConfig = new IUReserveCommunicationConfigViewModel(meterAgent, channel);
		}

		override internal PageID ID
		{
			get
			{
				return PageID.RSIUCommunicationConfig;
			}
		}

		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
		{
		}

		public override void Cleanup()
		{
			ReserveConfig.Cleanup();
			base.Cleanup();
		}

		public override bool FunctionSupported(TagID tagID = TagID.None) => tagID == Function;

		public override TagID Function
		{
			get
			{
				return TagID.None;
			}
		}

		public PropertyListViewModel Properties { get; private set; }

		public IUReserveCommunicationConfigViewModel ReserveConfig { get; private set; }
	}

	#endregion
}
