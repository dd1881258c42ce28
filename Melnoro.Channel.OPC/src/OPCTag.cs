/*
 * Holds the per-item cache that an OPC group keeps. OPCTag stores one item's latest value,
 * quality, timestamp and server registration, and flags each Value assignment so that a poller
 * sees each change once. OPCTagData is a plain snapshot handed to subscribers.
 */
using System.Runtime.InteropServices;
using OPC.Data;

namespace Melnoro.Channel.OPC
{
    /// <summary>
    /// Класс синхронизирует запросы тегов с сервера OPC и отправку данных клиентам
    /// </summary>
    public class OPCTag
    {
        public string ItemID;
        public int handleClient;
        /// <summary>
        /// -1 marks a tag the server has not accepted; readers, writers and removal skip such tags.
        /// </summary>
        public int handleServer = -1;
        private object _value;

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                changed = true;
            }
        }

        public long TimeStamp;
        public short Quality = 64;
        public VarEnum CanonicalDataType = VarEnum.VT_EMPTY;
        public OPCACCESSRIGHTS AccessRight = OPCACCESSRIGHTS.OPC_READABLE;

        private bool changed;

        /// <summary>
        /// Reading clears the flag, so the first read after a Value assignment returns true and
        /// later reads return false until Value is set again.
        /// </summary>
        public bool Changed
        {
            get
            {
                bool res = changed;
                changed = false;
                return res;
            }
        }

        public OPCTag(string _itemID, int hClient)
        {
            ItemID = _itemID;
            handleClient = hClient;
        }
    }

    /// <summary>
    /// Структура данных тега
    /// </summary>
    public class OPCTagData
    {
        public string ItemID;
        public object Value;
        public long TimeStamp;
        public short Quality;

        public OPCTagData(string itemID, object value, long timeStamp, short q)
        {
            ItemID = itemID;
            Value = value;
            TimeStamp = timeStamp;
            Quality = q;
        }
    }
}
