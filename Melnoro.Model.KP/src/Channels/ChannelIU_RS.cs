/*
 * A serial IU channel that adds speed switching and busy-channel checks, both booleans kept
 * through the shared ChannelIUProperties with false passed to Get.
 */
using Grid;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP.Channels
{
	public class ChannelIU_RS : ChannelIU
	{
		internal ChannelIU_RS(AgentDevice agent, IObjectBase channel)
			: base(agent, channel)  {}

		public bool SwitchSpeed
		{
			get { return Properties.SwitchSpeed.Get(false); }
			set { Properties.SwitchSpeed.Set(value); }
		}

		public bool CheckBusyChannel
		{
			get { return Properties.CheckBusyChannel.Get(false); }
			set { Properties.CheckBusyChannel.Set(value); }
		}
	}
}
