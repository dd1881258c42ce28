/*
 * Builds channel objects in the model tree and swaps an existing channel for one of a different
 * protocol or interface group. CreateAgentServerByType first adds an agent-server object under the
 * controller, then creates or reuses the protocol child under it through CreateChannelPUByType.
 * The ChangeTypeChannel overloads create or reuse a replacement beside the old channel, move its
 * properties across, and then remove the old object.
 */
using System.Linq;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Objects;
using Property = Grid.Property;

// ReSharper disable once CheckNamespace
namespace Melnoro.Model.KP.Channels
{
    public class Logic
    {
        internal static IObjectBase CreateAgentServerByType(IRightLogic logic, IObjectBase controller, ProtocolChannelQnx protocol)
        {
            // Candidates are definitions of ExhibitorDevice type that themselves relate to at
            // least one AgentServer.
            var comRelations = controller.Definition.Relations
                .Where(r => r.Object.Type == ObjectType.ExhibitorDevice
                  && r.Object.Relations.Any(r2 => r2.Object.Type == ObjectType.AgentServer));
            IObjectRelation rel = null;
            foreach (IObjectRelation comRel in comRelations)
            {
                // Each pass overwrites rel, so a device without a match sets it back to null and
                // the search moves on; the first match found ends the loop.
                rel = comRel.Object.FirstRelation(
                    def => def.GetPropStatic(PropertyType.TypeChannel, ProtocolChannelQnx.Unknown) == protocol);
                if (rel != null)
                    break;
            }
            if (rel == null)
                return null;
            // The new object is passed on as the agent server, so the returned object is its
            // protocol child, not the object added here.
            IObjectBase channel = logic.AddObject(controller, rel.FirstObject);
            return CreateChannelPUByType(logic, channel, protocol);
        }

        /// <summary>
        /// Same search as the ProtocolChannelQnx overload, but it compares TypeChannel against a
        /// ProtocolChannelCommon value.
        /// </summary>
        internal static IObjectBase CreateAgentServerByType(IRightLogic logic, IObjectBase controller, ProtocolChannelCommon protocol)
        {
            var comRelations = controller.Definition.Relations
                .Where(r => r.Object.Type == ObjectType.ExhibitorDevice
                  && r.Object.Relations.Any(r2 => r2.Object.Type == ObjectType.AgentServer));
            IObjectRelation rel = null;
            foreach (IObjectRelation comRel in comRelations)
            {
                rel = comRel.Object.FirstRelation(
                    def => def.GetPropStatic(PropertyType.TypeChannel, ProtocolChannelCommon.Unknown) == protocol);
                if (rel != null)
                    break;
            }
            if (rel == null)
                return null;
            IObjectBase channel = logic.AddObject(controller, rel.FirstObject);
            return CreateChannelPUByType(logic, channel, protocol);
        }

        /// <summary>
        /// A null agentServer gives null through the null-conditional call.
        /// </summary>
        private static IObjectBase CreateChannelPUByType(IRightLogic logic, IObjectBase agentServer, ProtocolChannelQnx protocol)
        {
            IObjectRelation rel = agentServer?.FirstRelation(
               def => def.GetPropStatic(PropertyType.TypeChannel, ProtocolChannelQnx.Unknown) == protocol);
            if (rel != null)
            {
                // Reuses an existing child built from the matching definition, so repeated calls
                // do not add duplicates.
                IObjectBase child = agentServer.Child(o => o.Definition == rel.Object);
                return child ?? logic.AddObject(agentServer, rel.Object);
            }
            return null;
        }

        private static IObjectBase CreateChannelPUByType(IRightLogic logic, IObjectBase agentServer, ProtocolChannelCommon protocol)
        {
            IObjectRelation rel = agentServer?.FirstRelation(
                def => def.GetPropStatic(PropertyType.TypeChannel, ProtocolChannelCommon.Unknown) == protocol);
            if (rel != null)
            {
                IObjectBase child = agentServer.Child(o => o.Definition == rel.Object);
                return child ?? logic.AddObject(agentServer, rel.Object);
            }
            return null;
        }

        internal static IObjectBase ChangeTypeChannel(IRightLogic logic, IObjectBase channel, ProtocolChannelCommon protocol)
        {
            // The default passed in is protocol itself, so a channel with no TypeChannel value
            // counts as already matching and comes back unchanged.
            if (channel.GetPropStatic(PropertyType.TypeChannel, protocol) == protocol)
                return channel;
            // The replacement is created under the old channel's parent, as its sibling.
            IObjectBase newChannel = CreateChannelPUByType(logic, channel.Parent(), protocol);
            // A null result (no definition for this protocol) skips the swap, so the old channel
            // stays and null is returned.
            if (newChannel != null && newChannel != channel)
            {
                // Only for these two protocols is the modem configuration child relinked from the
                // old channel to the new one, instead of being removed with the old one.
                if (protocol == ProtocolChannelCommon.DCPSM || protocol == ProtocolChannelCommon.ModbusI)
                {
                    IObjectBase modem = channel.FindChild(o => o.IsChannelConfigModem());
                    if (modem != null)
                    {
                        logic.RemoveLink(channel, modem);
                        logic.AddLink(newChannel, modem, Relation.Everytime1N);
                    }
                }
                // Properties and name are copied before the removal, because the old channel is
                // the source of the copy.
                CopyObjects.CopyPropertsObjects(newChannel, channel);
                newChannel.Name = channel.Name;
                logic.RemoveObject(channel, true);
            }
            return newChannel;
        }

        private static IObjectBase CreateChannelIUByType(IRightLogic logic, IObjectBase agentDevice, KP_InterfaceGroup typeChannel)
        {
            // Matches AgentServer definitions whose interface falls in the requested group; an
            // unset interface is read as KP_Interface.No.
            IObjectRelation rel = agentDevice?.FirstRelation(
               def => def.Type == ObjectType.AgentServer
                        && def.Get(PropertyType.Prop_Interface, KP_Interface.No).Group() == typeChannel);
            if (rel != null)
            {
                IObjectBase child = agentDevice.Child(o => o.Definition == rel.Object);
                return child ?? logic.AddObject(agentDevice, rel.Object);
            }
            return null;
        }

        internal static IObjectBase ChangeTypeChannel(IRightLogic logic, IObjectBase channel, KP_Interface interfaceKP, IObjectBase agentDevice)
        {
            KP_InterfaceGroup group = interfaceKP.Group();
            // A null channel skips the group checks and always goes on to create or reuse a
            // channel for the group.
            if (channel != null)
            {
                KP_InterfaceGroup currentGroup = channel.Get(PropertyType.Prop_Interface, KP_Interface.No).Group();
                if (currentGroup == group)
                    return channel;
                // Зеленая сеть
                if (currentGroup == KP_InterfaceGroup.Interface_Green_Chanel && group == KP_InterfaceGroup.Interface_Red_Chanel
                  || currentGroup == KP_InterfaceGroup.Interface_Red_Chanel && group == KP_InterfaceGroup.Interface_Green_Chanel)
                    return channel;
            }
            // For example, moving from a serial group to an Ethernet group finds the Ethernet
            // agent-server definition under agentDevice.
            IObjectBase newChannel = CreateChannelIUByType(logic, agentDevice, group);
            if (newChannel != null && newChannel != channel)
            {
                if (channel != null)
                {
                    CopyObjects.CopyPropertsObjects(newChannel, channel);
                    logic.RemoveObject(channel, true);
                }
                // The exact interface is set only on a replacement; a channel returned early keeps
                // its current interface value.
                newChannel.SetInterface(interfaceKP);
            }
            return newChannel;
        }
    }
}
