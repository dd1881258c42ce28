/*
 * A controller task that adds and removes control-centre channels under the task's controller and
 * lists the existing ones. Each creation first calls Logic.CreateAgentServerByType to add the
 * agent server and channel objects. The workspace then builds the model for them, the controller
 * maps the object to a ChannelKP, and the new channel is numbered and the channel lists re-sorted.
 * Overloads without a workspace argument use ExtensionsModel.Workspace(). Subblock channels take a
 * separate path: the object is found or created directly under the controller object, and the
 * channel is registered by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP.Channels
{
    /// <summary>
    /// Controller task that creates, removes and lists the channels to control centres.
    /// </summary>
    public class TaskChannels : Controller.Task
    {
        private IObjectBase Object => Controller.Object;

        public IEnumerable<ChannelKP> ChannelsTotal
        {
            // Only CP2 controllers refresh their subblock channels before the list is returned;
            // other controllers return it as is.
            get
            {
                (Controller as ControllerCP2)?.RefreshChannelSubblocs();
                return Controller.ChannelsTotal;
            }
        }

        /// <summary>
        /// Centers, CentersIEC104 and CentersOM filter ChannelsAll by runtime type, without the CP2
        /// refresh done for ChannelsTotal.
        /// </summary>
        public IEnumerable<ChannelPU> Centers => Controller.ChannelsAll.OfType<ChannelPU>();

        public IEnumerable<ChannelPU_104> CentersIEC104 => Controller.ChannelsAll.OfType<ChannelPU_104>();

        public IEnumerable<ChannelPU_OM> CentersOM => Controller.ChannelsAll.OfType<ChannelPU_OM>();
       
        /// <summary>
        /// Stored in the controller's period property; it reads 0 when unset.
        /// </summary>
        public int MainChannelPO1
        {
            get { return Controller.Object.Get(PropertyType.PROP_Period, 0); }
            set { Controller.Object.Set(PropertyType.PROP_Period, value); }
        }

        public void RemoveChannel(ChannelPU channel)
        {
            // Uses the default workspace from ExtensionsModel.
            RemoveChannel(ExtensionsModel.Workspace(), channel);
        }

        public void RemoveChannel(Workspace workSpace, ChannelPU channel)
        {
            // Only the channel's object is removed; no re-sort of channels or centres happens
            // here.
            workSpace.RemoveObject(channel.Object);
        }

        public ChannelPU CreateChannelMain(Workspace workSpace, ProtocolChannelQnx protocol, int numberSection = -1)
        {
            // The cast gives null when the created channel is not a ChannelPU.
            return CreateChannelByType(workSpace, protocol, numberSection) as ChannelPU;
        }

        public ChannelPU CreateChannelMain(ProtocolChannelQnx protocol, int numberSection = -1)
        {
            return CreateChannelByType(ExtensionsModel.Workspace(), protocol, numberSection) as ChannelPU;
        }

        public ChannelPU CreateChannelMain(ProtocolChannelCommon protocol, int numberSection = -1)
        {
            return CreateChannelByType(ExtensionsModel.Workspace(), protocol, numberSection) as ChannelPU;
        }

        /// <summary>
        /// A reserve channel points through BaseNumberChannel to the main section it backs up; -1
        /// means no base.
        /// </summary>
        public ChannelPU CreateChannelReserve(ProtocolChannelCommon protocol, int numberSection = -1, int baseSection = -1)
        {
            // Base 4 from CreateChannelByType becomes 2 when baseSection is 2. With the default
            // -1, the base becomes -1 rather than the section number.
            ChannelPU channel = CreateChannelByType(ExtensionsModel.Workspace(), protocol, numberSection) as ChannelPU;
            if (channel != null)
                channel.BaseNumberChannel = baseSection;
            return channel;
        }

        // Субблоки
        public ChannelSubblocs CreateChannelSubbloks(int numberSection = -1)
        {
            // Controllers that are not of CP type get null.
            if(Controller.IsCPControllerType())
            {
                // Lookup order: an already registered subblock channel, then an existing child
                // object, then a new object from the controller's definition relation.
                ChannelSubblocs channel = Controller.ChannelsAll.FirstOrDefault(ch => ch is ChannelSubblocs) as ChannelSubblocs;
                if (channel == null)
                {
                    IObjectBase obj = Object.Child(o => o.Definition.IsSubbloksChannelKP());
                    if (obj == null)
                    {
                        IObjectRelation rel = Object.FirstRelation(def => def.IsSubbloksChannelKP());
                        if(rel != null)
                        {
                            obj = Controller.CreateObject(Object, rel.Object);                            
                        }
                    }
                    // This throws only when neither a child object nor a definition relation was
                    // found.
                    if (obj == null)
                        throw new InvalidOperationException("Не создан канал для субблоков");
                    channel = new ChannelSubblocs(Controller, obj);
                    Controller.RegistrateChannel(channel);
                }
                // The number is applied even to an existing channel, so a repeated call renumbers
                // it, to -1 by default.
                channel.NumberSection = numberSection;
                return channel;
            }
            return null;
        }
        
        public ChannelRCH CreateChannelRadiowatch(int numberSection = -1)
        {
            return CreateChannelByType(ExtensionsModel.Workspace(), ProtocolChannelQnx.Radiowatch, numberSection) as ChannelRCH;
        }

        /// <summary>
        /// Assumes the agent server can be created; a null result would fail on Parent() before the
        /// null check below.
        /// </summary>
        private ChannelKP CreateChannelByType(Workspace workSpace, ProtocolChannelQnx protocol, int numberSection, int numberSectionReserve = -1)
        {
            IObjectBase agentChannel = Logic.CreateAgentServerByType(Controller.RightLogicObject, Object, protocol);
            // The model is built for the parent of the returned channel object, and the controller
            // then maps that object to its ChannelKP.
            workSpace.CreateModelAgentOnLoad(Controller, agentChannel.Parent());
            ChannelKP channel = Controller.ChannelByObject(agentChannel);
            // Null is returned when the controller has no channel for the object; no number is set
            // and no sorting is done.
            if (channel == null)
                return channel;
            channel.NumberSection = numberSection;
            var pu = channel as ChannelPU;
            if(pu != null)
            {
                // Without an explicit reserve number the channel is its own base, e.g. section 3
                // gets base 3.
                pu.BaseNumberChannel = numberSectionReserve >= 0 ? numberSectionReserve : numberSection;
            }
            // Re-sorted after numbering, because ordering depends on the section number just set.
            Controller.SortChannelsKP(channel);
            Controller.SortCenters();
            return channel;
        }

        private ChannelKP CreateChannelByType(Workspace workSpace, ProtocolChannelCommon protocol, int numberSection, int numberSectionReserve = -1)
        {
            // Mirrors the Qnx overload for the common protocol enum, including the self-base
            // numbering and re-sorting.
            IObjectBase agentChannel = Logic.CreateAgentServerByType(Controller.RightLogicObject, Object, protocol);
            workSpace.CreateModelAgentOnLoad(Controller, agentChannel.Parent());
            ChannelKP channel = Controller.ChannelByObject(agentChannel);
            if (channel == null)
                return channel;
            channel.NumberSection = numberSection;
            var pu = channel as ChannelPU;
            if (pu != null)
            {
                pu.BaseNumberChannel = numberSectionReserve >= 0 ? numberSectionReserve : numberSection;
            }
            Controller.SortChannelsKP(channel);
            Controller.SortCenters();
            return channel;
        }
    }
}
