/*
 * Pairs a display name with a channel or protocol so lists can show it through ToString.
 */
using Grid.Logic;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Interfaces;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP
{
	#region ChannelPuList
	public class ChannelPuList
	{
		private readonly string Name;
		public readonly ChannelPU Channel;

		public ChannelPuList(string name, ChannelPU channel)
		{
			Name = name;
			Channel = channel;
		}

		public override string ToString()
		{
			// Appends the protocol name in brackets, e.g. "Name [protocol]", and needs a non-null
			// channel.
			return Name + " [" + Channel.NameProtocol + "]";
		}
	}
	#endregion ChannelPuList
	
	#region ChannelProtList
	public class ChannelProtList
	{
		private readonly string Name;
		public readonly ProtocolChannelCommon Protocol;

		public ChannelProtList(string name, ProtocolChannelCommon channel)
		{
			Name = name;
			Protocol = channel;
		}

		public override string ToString()
		{
			return Name;
		}
	}
	#endregion ChannelProtList				
}
