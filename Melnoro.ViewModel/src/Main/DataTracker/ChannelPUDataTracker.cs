/*
 * Follows the channel of an agent server and forwards every change of its protocol-name property
 * as ProtocolTypeChanged. When the server reports an interface change, the tracker detaches, reads
 * the server's channel again, reattaches and then raises ProtocolTypeChanged. Init and Dispose are
 * always called as a pair, so each handler is attached at most once.
 */
namespace Melnoro.ViewModel.Main.DataTracker
{
	using GalaSoft.MvvmLight.Messaging;
	using Grid;
	using Melnoro.IKPBasis.KP;
	using Melnoro.Model.KP;
	using Melnoro.Model.KP.Channels;
	using System;

	internal class ChannelPUDataTracker : IDisposable
	{
		private readonly AgentServer _server;
		private ChannelPU _channel;

		internal ChannelPUDataTracker(AgentServer agent)
		{
			_server = agent;
			Init();
		}

		public void Dispose()
		{
			if (_server != null)
				_server.InterfaceChanged -= _server_InterfaceChanged;

			if (_channel?.NameProtocolProp != null)
				_channel.NameProtocolProp.Changed -= ProtocolTypeProp_Changed;
		}

		internal void ReInit()
		{
			// Dispose must run first, because it detaches from the channel still held in _channel.
			// If Init ran first, it would replace that channel and leave the old handler attached.
			Dispose();
			Init();
		}

		private void Init()
		{
			_channel = _server?.Server;

			if (_server != null)
				_server.InterfaceChanged += _server_InterfaceChanged;

			if (_channel?.NameProtocolProp != null)
				_channel.NameProtocolProp.Changed += ProtocolTypeProp_Changed;
		}

		internal event EventHandler<PropertyBaseChangedEventArg> ProtocolTypeChanged;

		void _server_InterfaceChanged(object sender, InterfacesChangedArgs e)
		{
			ReInit();

			// Raised after ReInit with null event args, so subscribers must accept a null e.
			if (ProtocolTypeChanged != null)
				ProtocolTypeChanged(sender, null);
		}

		private void ProtocolTypeProp_Changed(object sender, PropertyBaseChangedEventArg e)
		{
			if (ProtocolTypeChanged != null)
				ProtocolTypeChanged(sender, e);
		}
	}
}
