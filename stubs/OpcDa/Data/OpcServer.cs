// Stand-in for the OPC DA client wrapper's server connection (OPC.Data.OpcServer), talking to the
// stand-in OPC DA server of this process (OPC.OpcDaSpace).
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using OPC.Common;

namespace OPC.Data
{
    public class OpcServer
    {
        /// <summary>ProgID of the one OPC DA server the stand-in serves.</summary>
        public const string ServerProgId = "VALNEVIA.OPCServerOm3";

        string _progId;
        OpcDaObject _browsePosition = OpcDaSpace.Root;
        readonly DateTime _startTime = DateTime.Now;

        public string ClientName { get; private set; }

        public void Connect(string progId)
        {
            // An unknown ProgID fails as COM does: class not registered.
            if (!string.Equals(progId, ServerProgId, StringComparison.OrdinalIgnoreCase))
                throw new COMException("Class not registered: " + progId, unchecked((int)0x80040154));
            _progId = progId;
        }

        public void SetClientName(string name)
        {
            CheckConnected();
            ClientName = name;
        }

        public void Disconnect()
        {
            CheckConnected();
            _progId = null;
        }

        public void GetStatus(out SERVERSTATUS status)
        {
            CheckConnected();
            status = new SERVERSTATUS
            {
                eServerState = OpcDaSpace.Running ? OPCSERVERSTATE.OPC_STATUS_RUNNING : OPCSERVERSTATE.OPC_STATUS_SUSPENDED,
                ftStartTime = _startTime.ToFileTime(),
                ftCurrentTime = DateTime.Now.ToFileTime(),
            };
        }

        /// <summary>OPC_BROWSE_TO an item id ("" the root), OPC_BROWSE_UP, OPC_BROWSE_DOWN to a child's name.</summary>
        public void ChangeBrowsePosition(OPCBROWSEDIRECTION direction, string name)
        {
            CheckConnected();
            OpcDaObject target;
            switch (direction)
            {
                case OPCBROWSEDIRECTION.OPC_BROWSE_UP:
                    target = _browsePosition.Parent;
                    break;
                case OPCBROWSEDIRECTION.OPC_BROWSE_DOWN:
                    target = OpcDaSpace.Find(_browsePosition == OpcDaSpace.Root ? name : _browsePosition.ItemId + "." + name);
                    break;
                default:
                    target = OpcDaSpace.Find(name);
                    break;
            }
            if (target == null)
                throw new COMException("Unknown branch " + name, unchecked((int)0x80070057));
            _browsePosition = target;
        }

        /// <summary>Names at the browse position: the child objects (branches) or the properties (leaves).</summary>
        public void Browse(OPCBROWSETYPE type, out ArrayList names)
        {
            CheckConnected();
            lock (OpcDaSpace.Sync)
                names = new ArrayList(type == OPCBROWSETYPE.OPC_LEAF
                    ? _browsePosition.Properties.Keys.Select(OpcDaSpace.PropertyName).ToArray()
                    : _browsePosition.Children.Select(c => c.Name).ToArray());
        }

        public OpcGroup AddGroup(string name, bool active, int requestedUpdateRate)
        {
            CheckConnected();
            return new OpcGroup(this, name, active, requestedUpdateRate);
        }

        /// <summary>Item properties of the OPC DA specification: 1 data type, 2 value, 3 quality, 4 timestamp, 5 access rights.</summary>
        public void GetItemProperties(string itemId, int[] propertyIds, ref OPCPropertyData[] data)
        {
            CheckConnected();
            OpcDaObject o;
            int dicId;
            var found = OpcDaSpace.FindProperty(itemId, out o, out dicId);
            if (!found)
                throw new COMException("Unknown item " + itemId, HRESULTS.OPC_E_UNKNOWNITEMID);
            object value;
            DateTime time;
            lock (OpcDaSpace.Sync)
            {
                value = o.Properties[dicId];
                o.Timestamps.TryGetValue(dicId, out time);
            }
            data = propertyIds.Select(id =>
            {
                var d = new OPCPropertyData { PropertyID = id };
                switch (id)
                {
                    case 1: d.Data = (short)OpcGroup.VarType(value); break;
                    case 2: d.Data = value; break;
                    case 3: d.Data = OpcGroup.QualityGood; break;
                    case 4: d.Data = time; break;
                    case 5: d.Data = (int)(OPCACCESSRIGHTS.OPC_READABLE | OPCACCESSRIGHTS.OPC_WRITEABLE); break;
                    default: d.Error = HRESULTS.OPC_E_INVALID_PID; break;
                }
                return d;
            }).ToArray();
        }

        internal void CheckConnected()
        {
            if (_progId == null)
                throw new InvalidOperationException("Not connected to an OPC server");
        }
    }
}
