/*
 * Chooses and builds the IChannel used to talk to a controller, keyed on the definition ID of the
 * controller's logical channel object. Direct and IEC connections yield one of three direct
 * channel classes, chosen by the agent's concrete type and by OnLinux. OPC v3 and v5 connections
 * yield an OpcChannel with the matching OPCType. A missing channel object or any other definition
 * ID ends in InvalidOperationException.
 */
using System;
using Grid;
using Melnoro.Channel.OPC;
using Melnoro.IKPBasis;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;

namespace Melnoro.Model.Services.Commands.Channel
{
    internal static class ChannelFactory
    {
        public static IChannel Create(IObjectBase controllerAgent, Workspace workspace, bool secondChannel)
        {
            // The hard cast throws InvalidCastException when the workspace model for this object
            // is not an AgentController, before the channel object is even looked up.
            var agent = (AgentController)workspace.ModelByObject(controllerAgent);
            IObjectBase channel = controllerAgent.GetLogicalChannel();
            if (channel == null)
                throw new InvalidOperationException(string.Format("Не удалось найти объект канала связи для объекта {0}", controllerAgent.Name));                

            switch ((ObjectConsts)channel.Definition.ID)
            {
                case ObjectConsts.MelnoroDirectConnect:
                case ObjectConsts.MelnoroIecConnect:
                    {
                        // The old IEC agent type is tested first, so such an agent always gets
                        // DirectChannelIEC_OLD, whatever OnLinux would report.
                        var tmp = agent as AgentControllerIEC_OLD;
                        if (tmp != null)
                        {
                            return new DirectChannelIEC_OLD(tmp, workspace.AddressSpace.Dictionary.PluginsDictionary);
                        }
                        AgentControllerIEC newIecAgent;
                        // When OnLinux returns true it also supplies the IEC agent handed to
                        // DirectChannelIEC; otherwise the plain DirectChannel is built from the
                        // same agent.
                        if (agent.OnLinux(out newIecAgent))
                        {
                            return new DirectChannelIEC(newIecAgent, secondChannel);
                        }
                        return new DirectChannel(agent, secondChannel);
                    }
                case ObjectConsts.MelnoroOpc3Connect:
                    {
                        return new OpcChannel(agent, secondChannel, OPCType.OPCv3);
                    }
                case ObjectConsts.MelnoroOpc5Connect:
                    {
                        return new OpcChannel(agent, secondChannel, OPCType.OPCv5);
                    }
                default:
                    throw new InvalidOperationException(string.Format("Неподдерживаемый тип канала связи: {0}", channel.Definition.Name));
            }            
        }
    }
}
