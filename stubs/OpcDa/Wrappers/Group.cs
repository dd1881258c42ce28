// Stand-in for the group wrapper of the OPC DA client library (OPC.Wrappers.Group): a group of the
// stand-in server whose DataChanged hands on the changed Items, their values updated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using OPC.Data;

namespace OPC.Wrappers
{
    public class Group : IDisposable
    {
        readonly OpcGroup _group;
        readonly Dictionary<int, Item> _items = new Dictionary<int, Item>();
        int _nextClientHandle;

        public event EventHandler<DataChangeEventArgs> DataChanged;

        public Group(OpcServer server, string name, int updateRate)
        {
            _group = server.AddGroup(name, true, updateRate);
            _group.DataChanged += OnDataChanged;
        }

        public void AddItems(IEnumerable<Item> items)
        {
            var list = items.ToList();
            OPCItemDef[] defs;
            lock (_items)
                defs = list.Select(i =>
                {
                    var handle = ++_nextClientHandle;
                    _items[handle] = i;
                    return new OPCItemDef(i.ItemId, i.Active, handle, VarEnum.VT_EMPTY);
                }).ToArray();
            OPCItemResult[] results;
            _group.AddItems(defs, out results);
        }

        void OnDataChanged(object sender, DataChangeEventArgs e)
        {
            var changed = new List<Item>();
            lock (_items)
                foreach (var state in e.sts)
                {
                    Item item;
                    if (!_items.TryGetValue(state.HandleClient, out item)) continue;
                    item.Value = state.DataValue;
                    item.Quality = state.Quality;
                    item.Timestamp = DateTime.FromFileTime(state.TimeStamp);
                    changed.Add(item);
                }
            e.Items = changed.ToArray();
            DataChanged?.Invoke(this, e);
        }

        public void Dispose()
        {
            _group.DataChanged -= OnDataChanged;
            _group.Remove(false);
        }
    }
}
