// Stand-in for the OPC DA client wrapper's server connection (OPC.Data.OpcServer), talking to the
// stand-in OPC DA server of this process (OPC.OpcDaSpace).
using System;
using System.Runtime.InteropServices;

namespace OPC.Data
{
    public class OpcServer
    {
        /// <summary>ProgID of the one OPC DA server the stand-in serves.</summary>
        public const string ServerProgId = "VALNEVIA.OPCServerOm3";

        string _progId;

        public string ClientName { get; private set; }

        public bool IsConnected { get { return _progId != null; } }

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

        void CheckConnected()
        {
            if (_progId == null)
                throw new InvalidOperationException("Not connected to an OPC server");
        }
    }
}
