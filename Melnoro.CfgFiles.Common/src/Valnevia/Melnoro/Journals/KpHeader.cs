/*
 * Reads a fixed 68-byte header, little-endian: version and journal-type bytes, 2 reserve bytes,
 * eight signed 32-bit FirstRecord values, four signed 32-bit counters, 14 reserve bytes and a
 * 16-bit Crc. Nothing here is validated, and Crc is stored but not checked.
 */
using System.Collections.Generic;
using Kaitai;


namespace Valnevia.Melnoro.Journals
{
    public class KpHeader : KaitaiStruct
    {
        public static KpHeader FromFile(string fileName)
        {
            return new KpHeader(new KaitaiStream(fileName));
        }

        public KpHeader(KaitaiStream p__io, KaitaiStruct p__parent = null, KpHeader p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            _read();
        }
        /// <summary>
        /// The layout is 1+1+2, plus 8×4, plus 4×4, plus 14 and 2, giving 68 bytes. The values are
        /// signed, so stored bytes FF FF FF FF read as -1 rather than 4294967295.
        /// </summary>
        private void _read()
        {
            _version = m_io.ReadU1();
            _typeJournals = m_io.ReadU1();
            _reserve1 = m_io.ReadBytes(2);
            _firstRecord = new List<int>();
            for (var i = 0; i < 8; i++)
            {
                // Read in a fixed count of eight, so FirstRecord always has 8 entries.
                _firstRecord.Add(m_io.ReadS4le());
            }
            _lastRecord = m_io.ReadS4le();
            _sizeRecord = m_io.ReadS4le();
            _maxRecord = m_io.ReadS4le();
            _count = m_io.ReadS4le();
            _reserve2 = m_io.ReadBytes(14);
            _crc = m_io.ReadU2le();
        }
        private byte _version;
        private byte _typeJournals;
        private byte[] _reserve1;
        private List<int> _firstRecord;
        private int _lastRecord;
        private int _sizeRecord;
        private int _maxRecord;
        private int _count;
        private byte[] _reserve2;
        private ushort _crc;
        /// <summary>
        /// Fixed at construction: with no root given, the header is its own root.
        /// </summary>
        private readonly KpHeader m_root;
        private readonly KaitaiStruct m_parent;
        public byte Version { get { return _version; } }
        public byte TypeJournals { get { return _typeJournals; } }
        public byte[] Reserve1 { get { return _reserve1; } }
        public List<int> FirstRecord { get { return _firstRecord; } }
        public int LastRecord { get { return _lastRecord; } }
        public int SizeRecord { get { return _sizeRecord; } }
        public int MaxRecord { get { return _maxRecord; } }
        public int Count { get { return _count; } }
        public byte[] Reserve2 { get { return _reserve2; } }
        public ushort Crc { get { return _crc; } }
        public KpHeader M_Root { get { return m_root; } }
        public KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
