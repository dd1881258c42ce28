// Stand-in for the data types of the OPC DA client wrapper (OPC.Data) that the code uses; enum
// values are those of the OPC DA specification.
using System;
using System.Runtime.InteropServices;

namespace OPC.Data
{
    public enum OPCBROWSEDIRECTION { OPC_BROWSE_UP = 1, OPC_BROWSE_DOWN = 2, OPC_BROWSE_TO = 3 }

    public enum OPCBROWSETYPE { OPC_BRANCH = 1, OPC_LEAF = 2, OPC_FLAT = 3 }

    public enum OPCDATASOURCE { OPC_DS_CACHE = 1, OPC_DS_DEVICE = 2 }

    [Flags]
    public enum OPCACCESSRIGHTS { OPC_READABLE = 1, OPC_WRITEABLE = 2 }

    public enum OPCSERVERSTATE { OPC_STATUS_RUNNING = 1, OPC_STATUS_FAILED = 2, OPC_STATUS_NOCONFIG = 3, OPC_STATUS_SUSPENDED = 4, OPC_STATUS_TEST = 5 }

    public class SERVERSTATUS
    {
        public OPCSERVERSTATE eServerState;
        public long ftStartTime;
        public long ftCurrentTime;
    }

    /// <summary>An item to add to a group.</summary>
    public class OPCItemDef
    {
        public string ItemId;
        public bool Active;
        public int ClientHandle;
        public VarEnum RequestedDataType;

        public OPCItemDef(string itemId, bool active, int clientHandle, VarEnum requestedDataType)
        {
            ItemId = itemId;
            Active = active;
            ClientHandle = clientHandle;
            RequestedDataType = requestedDataType;
        }
    }

    public class OPCItemResult
    {
        public int Error;
        public int HandleServer;
        public VarEnum CanonicalDataType;
        public OPCACCESSRIGHTS AccessRights;
    }

    public class OPCItemState
    {
        public int HandleClient;
        public int Error;
        public object DataValue;
        public short Quality;
        /// <summary>FILETIME.</summary>
        public long TimeStamp;
    }

    public class OPCPropertyData
    {
        public int PropertyID;
        public int Error;
        public object Data;
    }

    /// <summary>Values of a group's items that changed: as item states (OpcGroup) and as items (OPC.Wrappers.Group).</summary>
    public class DataChangeEventArgs : EventArgs
    {
        public int TransactionID;
        public int GroupHandleClient;
        public OPCItemState[] sts;
        public OPC.Wrappers.Item[] Items;
    }
}
