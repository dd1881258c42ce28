using Grid;
using Melnoro.IKPBasis;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.KP.Channels
{
  /// <summary>
  /// Канал обмена по CAN c протолом LonWorks
  /// </summary>
  public class ChannelIU_CAN : ChannelIU
  {
    /// <summary>
    /// Adds nothing to the IU base; it exists only as a distinct type for the CAN channel.
    /// </summary>
    internal ChannelIU_CAN( AgentDevice agent, IObjectBase channel )
      : base(agent, channel)
    {
    }
  }
}
