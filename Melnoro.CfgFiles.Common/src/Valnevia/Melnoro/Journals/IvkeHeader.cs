/*
 * Reads a fixed 64-byte journal header field by field from a little-endian stream: a 4-byte
 * identifier, CRC, sizes and counters, eight 32-bit IndexLastMark entries, three reserve bytes and
 * SizeFindInfo. IvkeJournal uses MaskBit to choose which record kinds to read and ExistRecords for
 * how many.
 */
using System.Collections.Generic;
using Kaitai;


namespace Valnevia.Melnoro.Journals
{
    public class IvkeHeader : KaitaiStruct
    {
        public static IvkeHeader FromFile(string fileName)
        {
            return new IvkeHeader(new KaitaiStream(fileName));
        }

        public IvkeHeader(KaitaiStream p__io, KaitaiStruct p__parent = null, IvkeHeader p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            _read();
        }
        /// <summary>
        /// The reads sum to 4+4+2+2+2+2+4+4+4 = 28, plus 8×4, 3×1 and 1, giving 64 bytes. The
        /// stream is left on the byte after SizeFindInfo, whatever LenHead says.
        /// </summary>
        private void _read()
        {
            // Taken as raw bytes and compared against nothing, so any four bytes are accepted.
            _idBase = m_io.ReadBytes(4);
            _crc = m_io.ReadU4le();
            _lenHead = m_io.ReadU2le();
            _maskBit = m_io.ReadU2le();
            _recordSize = m_io.ReadU2le();
            _fullRecordSize = m_io.ReadU2le();
            _maxRecords = m_io.ReadU4le();
            _existRecords = m_io.ReadU4le();
            _indexWrite = m_io.ReadU4le();
            _indexLastMark = new List<uint>();
            // The count is fixed at eight whatever the header holds, so IndexLastMark always has 8
            // entries.
            for (var i = 0; i < 8; i++)
            {
                _indexLastMark.Add(m_io.ReadU4le());
            }
            _reserve = new List<byte>();
            for (var i = 0; i < 3; i++)
            {
                _reserve.Add(m_io.ReadU1());
            }
            _sizeFindInfo = m_io.ReadU1();
        }
        private byte[] _idBase;
        private uint _crc;
        private ushort _lenHead;
        private ushort _maskBit;
        private ushort _recordSize;
        private ushort _fullRecordSize;
        private uint _maxRecords;
        private uint _existRecords;
        private uint _indexWrite;
        private List<uint> _indexLastMark;
        private List<byte> _reserve;
        private byte _sizeFindInfo;
        private IvkeHeader m_root;
        private KaitaiStruct m_parent;
        /// <summary>
        /// Returns the internal array itself, so a caller can change the header's bytes in place.
        /// </summary>
        public byte[] IdBase { get { return _idBase; } }
        public uint Crc { get { return _crc; } }
        public ushort LenHead { get { return _lenHead; } }
        public ushort MaskBit { get { return _maskBit; } }
        public ushort RecordSize { get { return _recordSize; } }
        public ushort FullRecordSize { get { return _fullRecordSize; } }
        public uint MaxRecords { get { return _maxRecords; } }
        public uint ExistRecords { get { return _existRecords; } }
        public uint IndexWrite { get { return _indexWrite; } }
        public List<uint> IndexLastMark { get { return _indexLastMark; } }
        public List<byte> Reserve { get { return _reserve; } }
        public byte SizeFindInfo { get { return _sizeFindInfo; } }
        public IvkeHeader M_Root { get { return m_root; } }
        public KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
