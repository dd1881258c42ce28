/*
 * Prompt page shown when a channel's server-data logging is off. Its command turns logging on,
 * sends a WriteConfigMessage so the configuration is written, and raises SwitchedOn so the owning
 * center can replace this page with the monitor.
 */
using System;
using Grid;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.ViewModel.Messages;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Thread.Utils;
using Melnoro.Strings.Properties;
using Melnoro.Model.Services;
using System.Windows.Input;

namespace Melnoro.ViewModel.PageViewModels.Diagnostics.DataMonitoring
{
	public class CentersDataExchangeLogDisabledViewModel : PageViewModel
	{
		private ICommand _switchOnCommand;
		private readonly Controller _controller;
		private readonly ChannelPU _channel;

		/// <summary>
		/// Both arguments are required; a null one throws ArgumentNullException.
		/// </summary>
		public CentersDataExchangeLogDisabledViewModel(IMessenger messenger, Controller controller, ChannelPU channel)
			: base(messenger)
		{
			if (controller == null)
				throw new ArgumentNullException("controller");

			_controller = controller;

			if (channel == null)
				throw new ArgumentNullException("channel");

			_channel = channel;
		}

		internal override PageID ID
		{
			get { return PageID.CentersDataExchangeLogDisabled; }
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

		public string Prompt
		{
			get { return Resources.DataExchangeLogDisabledPrompt; }
		}

		public event EventHandler SwitchedOn;

		/// <summary>
		/// The command is created on first read and the same instance is returned afterwards.
		/// </summary>
		public ICommand SwitchOnCommand
		{
			get
			{
				if (_switchOnCommand == null)
				{
					_switchOnCommand = new MelnoroCommand(SwitchOn);
				}

				return _switchOnCommand;
			}
		}

		/// <summary>
		/// The flag is set before the event is raised, so a handler that chooses content again
		/// already sees logging enabled.
		/// </summary>
		private void SwitchOn()
		{
			_channel.LogServerData = true;
			MessengerInstance.Send(new WriteConfigMessage());
			EventArgExtensions.Raise(EventArgs.Empty, this, ref SwitchedOn);
		}
	}
}
