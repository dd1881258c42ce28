/*
 * Shows the debug log settings of a server agent's channel: the channel, message service and
 * server data logs, plus a modem log unless the channel uses the virtual interface.
 */
using System;
using Melnoro.IKPBasis.KP;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.Debug
{
    public class ServerDebugConfigViewModel : PageViewModel
    {
        public ServerDebugConfigViewModel(AgentServer server)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }
            // A direct cast rather than "as", so a channel that is not a ChannelPU throws
            // InvalidCastException here.
            var channel = (ChannelPU)server.Channel;

            Properties = new PropertyListViewModel(server,
                new PropertyViewModel(channel.LogsChannel, Resources.LogChannel, Length.Middle),
                new PropertyViewModel(channel.LogsMessage, Resources.LogMsgService, Length.Middle),
                new PropertyViewModel(channel.LogServerDataProp, Resources.LogServerData, Length.Middle));

            // For KP_VIRT the modem log entry is left out; any other interface gets it as the
            // fourth entry.
            if (channel.SelectInterface != KP_Interface.KP_VIRT)
            {
                Properties.AddProperties(
                    new PropertyViewModel(channel.LogsModem, Resources.LogModem, Length.Middle)
                );
            }
        }

        #region Overrides of ViewModelBase

        internal override PageID ID
        {
            get { return PageID.ServerDebugConfig; }
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = default(PropertyType?))
        {
        }

        public override bool FunctionSupported(TagID tagID = TagID.All)
        {
            return tagID == Function;
        }

        public override TagID Function { get { return TagID.FunctionDiagnostics; } }

        #endregion

        #region Properties

        public PropertyListViewModel Properties { get; private set; }
        #endregion
    }
}
