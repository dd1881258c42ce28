/*
 * Collects warnings about one controller. Scan does nothing when the controller, its agent or the
 * agent's parent is missing. For an agent with an OPC connection, Scan adds a ChannelSettings
 * warning when OPC centre settings look unusable. Scan never clears the list, so each matching
 * call appends another item.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;

namespace Melnoro.Model.Services.WarningManager
{
    public class WarningService
    {
        private readonly List<WarningItem> _warnings;
        private readonly KP.Controller _controller;

        public WarningService(KP.Controller controller)
        {
            _controller = controller;
            _warnings = new List<WarningItem>();
        }

        /// <summary>
        /// Returns the live list, so changes made by callers show up here.
        /// </summary>
        public List<WarningItem> Warnings => _warnings;

        public void Scan()
        {
            if (_controller == null || _controller.Agent == null || _controller.Agent.Parent == null)
            {
                return;
            }

            if (_controller.Agent.HasOPCConnection())
            {
                CheckOPCSettings();
            }
        }

        public bool IsEmpty()
        {
            return _warnings.IsNullOrEmpty();
        }

        private void CheckOPCSettings()
        {
            // Warns when there are no centres, when no centre is of type OPC, or when any OPC
            // centre has PermitConfig false. For example, two OPC centres with one not permitting
            // configuration trigger it.
            if (_controller.Channels.Centers.IsNullOrEmpty() || !_controller.Channels.Centers.Any(c => c.TypeServer == TypeServer.OPC) || _controller.Channels.Centers.Where(c => c.TypeServer == TypeServer.OPC).Any(c => !c.PermitConfig))
            {
                var ss = new WarningItem(WarningType.ChannelSettings);

                _warnings.Add(ss);
            }
        }
    }
}
