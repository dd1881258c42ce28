/*
 * Parses a whole journal from a file or a byte array: the 64-byte IvkeHeader first, then records
 * whose count comes only from ExistRecords. MaskBit decides which record kinds are read, and the
 * records follow the header directly on the shared stream.
 */
using System.Collections.Generic;
using Kaitai;


namespace Valnevia.Melnoro.Journals
{
    public class IvkeJournal : KaitaiStruct
    {
        public static IvkeJournal FromFile(string fileName)
        {
            return new IvkeJournal(new KaitaiStream(fileName));
        }

        public static IvkeJournal FromFile(byte[] data)
        {
            return new IvkeJournal(new KaitaiStream(data));
        }

        public IvkeJournal(KaitaiStream p__io, KaitaiStruct p__parent = null, IvkeJournal p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            _read();
        }
        private void _read()
        {
            _header = new IvkeHeader(m_io);
            // 6 covers bits 1 and 2, so MaskBit 6 or 14 reads IvkeItem records. When the test
            // fails, Items stays null rather than empty.
            if (((Header.MaskBit & 6) == 6))
            {
                _items = new List<IvkeItem>();
                // A uint count compared with an int index is evaluated as long, so a large count
                // does not wrap. Only the stream is passed, so every item gets Id and Index 0.
                for (var i = 0; i < Header.ExistRecords; i++)
                {
                    _items.Add(new IvkeItem(m_io));
                }
            }
            // 10 covers bits 1 and 3. MaskBit 14 passes both tests, and then the correction
            // records are read after all the plain items, each list holding ExistRecords entries.
            if (((Header.MaskBit & 10) == 10))
            {
                _corrItems = new List<IvkeCorrTimeItem>();
                for (var i = 0; i < Header.ExistRecords; i++)
                {
                    _corrItems.Add(new IvkeCorrTimeItem(m_io));
                }
            }
        }
        private IvkeHeader _header;
        private List<IvkeItem> _items;
        private List<IvkeCorrTimeItem> _corrItems;
        private IvkeJournal m_root;
        private KaitaiStruct m_parent;
        public IvkeHeader Header { get { return _header; } }
        public List<IvkeItem> Items { get { return _items; } }
        public List<IvkeCorrTimeItem> CorrItems { get { return _corrItems; } }
        public IvkeJournal M_Root { get { return m_root; } }
        public KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
