// Stand-in for a group of the OPC DA client wrapper (OPC.Data.OpcGroup): items of the stand-in
// server's tree, read and written there, with DataChanged for the active group when they change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using OPC.Common;

namespace OPC.Data
{
    public class OpcGroup
    {
        public const short QualityGood = 192, QualityBad = 0;

        class Entry
        {
            public int ServerHandle, ClientHandle, DicId;
            public OpcDaObject Owner;
        }

        readonly OpcServer _server;
        readonly Dictionary<int, Entry> _items = new Dictionary<int, Entry>();
        readonly object _sync = new object();
        int _nextHandle;
        bool _removed;

        public string Name { get; private set; }
        public bool Active { get; set; }
        public int UpdateRate { get; private set; }

        public event EventHandler<DataChangeEventArgs> DataChanged;

        internal OpcGroup(OpcServer server, string name, bool active, int updateRate)
        {
            _server = server;
            Name = name;
            Active = active;
            UpdateRate = updateRate;
            OpcDaSpace.ValueChanged += OnValueChanged;
        }

        public void AddItems(OPCItemDef[] items, out OPCItemResult[] results)
        {
            var added = new List<Entry>();
            lock (_sync)
                results = items.Select(def =>
                {
                    OpcDaObject o;
                    int dicId;
                    if (!OpcDaSpace.FindProperty(def.ItemId, out o, out dicId))
                        return new OPCItemResult { Error = HRESULTS.OPC_E_UNKNOWNITEMID };
                    var e = new Entry { ServerHandle = ++_nextHandle, ClientHandle = def.ClientHandle, Owner = o, DicId = dicId };
                    _items[e.ServerHandle] = e;
                    if (def.Active) added.Add(e);
                    object value;
                    lock (OpcDaSpace.Sync) value = o.Properties[dicId];
                    return new OPCItemResult
                    {
                        HandleServer = e.ServerHandle,
                        CanonicalDataType = VarType(value),
                        AccessRights = OPCACCESSRIGHTS.OPC_READABLE | OPCACCESSRIGHTS.OPC_WRITEABLE,
                    };
                }).ToArray();
            // An active group reports the values of items it gets, as OPC DA servers do.
            if (Active && added.Count > 0)
                Raise(added);
        }

        public void RemoveItems(int[] serverHandles, out int[] errors)
        {
            lock (_sync)
                errors = serverHandles.Select(h => _items.Remove(h) ? HRESULTS.S_OK : HRESULTS.OPC_E_INVALIDHANDLE).ToArray();
        }

        public void Remove(bool force)
        {
            _removed = true;
            OpcDaSpace.ValueChanged -= OnValueChanged;
        }

        public bool Read(OPCDATASOURCE source, int[] serverHandles, ref OPCItemState[] states)
        {
            CheckAlive();
            lock (_sync)
                states = serverHandles.Select(h =>
                {
                    Entry e;
                    return _items.TryGetValue(h, out e) ? State(e) : new OPCItemState { Error = HRESULTS.OPC_E_INVALIDHANDLE };
                }).ToArray();
            return true;
        }

        public bool Write(int[] serverHandles, object[] values, ref int[] errors)
        {
            CheckAlive();
            var targets = new Entry[serverHandles.Length];
            lock (_sync)
                for (var i = 0; i < serverHandles.Length; i++)
                    _items.TryGetValue(serverHandles[i], out targets[i]);
            errors = new int[serverHandles.Length];
            for (var i = 0; i < serverHandles.Length; i++)
            {
                if (targets[i] == null)
                    errors[i] = HRESULTS.OPC_E_INVALIDHANDLE;
                else
                    OpcDaSpace.SetValue(targets[i].Owner, targets[i].DicId, values[i]);
            }
            return errors.All(HRESULTS.Succeeded);
        }

        static OPCItemState State(Entry e)
        {
            lock (OpcDaSpace.Sync)
            {
                DateTime time;
                e.Owner.Timestamps.TryGetValue(e.DicId, out time);
                object value;
                var present = e.Owner.Properties.TryGetValue(e.DicId, out value);
                return new OPCItemState
                {
                    HandleClient = e.ClientHandle,
                    Error = present ? HRESULTS.S_OK : HRESULTS.OPC_E_UNKNOWNITEMID,
                    DataValue = value,
                    Quality = present ? QualityGood : QualityBad,
                    TimeStamp = (time == default(DateTime) ? DateTime.Now : time).ToFileTime(),
                };
            }
        }

        void OnValueChanged(OpcDaObject o, int dicId)
        {
            List<Entry> changed;
            lock (_sync)
                changed = _items.Values.Where(e => e.Owner == o && e.DicId == dicId).ToList();
            if (Active && changed.Count > 0)
                Raise(changed);
        }

        /// <summary>DataChanged on a pool thread, as the server's callbacks come.</summary>
        void Raise(List<Entry> entries)
        {
            var args = new DataChangeEventArgs { sts = entries.Select(State).ToArray() };
            ThreadPool.QueueUserWorkItem(_ =>
            {
                lock (_sync)
                    if (_removed) return;
                DataChanged?.Invoke(this, args);
            });
        }

        void CheckAlive()
        {
            if (_removed)
                throw new InvalidOperationException("The group was removed");
            _server.CheckConnected();
        }

        internal static VarEnum VarType(object value)
        {
            if (value == null) return VarEnum.VT_EMPTY;
            if (value is Array a) return VarEnum.VT_ARRAY | VarType(Activator.CreateInstance(a.GetType().GetElementType()));
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Boolean: return VarEnum.VT_BOOL;
                case TypeCode.Byte: return VarEnum.VT_UI1;
                case TypeCode.SByte: return VarEnum.VT_I1;
                case TypeCode.Int16: return VarEnum.VT_I2;
                case TypeCode.UInt16: return VarEnum.VT_UI2;
                case TypeCode.Int32: return VarEnum.VT_I4;
                case TypeCode.UInt32: return VarEnum.VT_UI4;
                case TypeCode.Int64: return VarEnum.VT_I8;
                case TypeCode.UInt64: return VarEnum.VT_UI8;
                case TypeCode.Single: return VarEnum.VT_R4;
                case TypeCode.Double: return VarEnum.VT_R8;
                case TypeCode.DateTime: return VarEnum.VT_DATE;
                case TypeCode.String: return VarEnum.VT_BSTR;
                default: return VarEnum.VT_VARIANT;
            }
        }
    }
}
