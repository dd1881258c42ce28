// Stand-in for an item of the OPC DA client library's group wrapper (OPC.Wrappers.Item).
using System;

namespace OPC.Wrappers
{
    public class Item
    {
        public Item(string itemId, bool active)
        {
            ItemId = itemId;
            Active = active;
        }

        public string ItemId { get; private set; }
        public bool Active { get; private set; }
        public object Value { get; internal set; }
        public short Quality { get; internal set; }
        public DateTime Timestamp { get; internal set; }
    }
}
