/*
 * Keeps a set of agent devices linked to the channel, starting with the constructor's agent; null
 * agents are ignored, and the set keeps each agent only once.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.KP.Channels
{
  /// <summary>
  /// Простой канал, линкуемый с устройством
  /// </summary>
  public class ChannelSimple : ChannelKP 
  {
    private readonly HashSet<AgentDevice> _linkedAgents = new HashSet<AgentDevice>();
    protected ChannelSimple(Base parent, AgentDevice agent, IObjectBase channel)
      : base(parent, channel)
    {
      RegistrateAgent( agent );
    }

    /// <summary>
    /// Removal only happens once every agent has been unregistered; until then the call does
    /// nothing.
    /// </summary>
    public override void Remove()
    {
      if ( !_linkedAgents.Any() )
        base.Remove();
    }

    internal override void RegistrateAgent( AgentDevice agent )
    {
      if ( agent != null )
        _linkedAgents.Add( agent );
    }

    internal override void UnregistrateAgent( AgentDevice agent )
    {
      if ( agent != null )
        _linkedAgents.Remove( agent );
    }
  }
}
