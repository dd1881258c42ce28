/*
 * Reads a fixed 44-byte journal statistics header: six little-endian int32 fields (version,
 * task-type code, last record, record size, maximum records, count), 16 reserved bytes and an
 * unsigned checksum. Construction reads it at the stream's current position and leaves the stream
 * just past the checksum.
 */
using Melnoro.IKPBasis.Journals.Pke;
using System;

namespace Valnevia.Melnoro.Journals
{
    public class PkeJrnStatHeader : Kaitai.KaitaiStruct
    {
        private const int ResSize = 16;

        public static PkeJrnStatHeader FromFile(string fileName)
        {
            return new PkeJrnStatHeader(new Kaitai.KaitaiStream(fileName));
        }

        public PkeJrnStatHeader(Kaitai.KaitaiStream p__io, Kaitai.KaitaiStruct p__parent = null, PkeJrnStatHeader p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            Read();
        }
        private void Read()
        {
            _ver = m_io.ReadS4le();
            // The cast does not validate, so an unknown code is kept as a raw enum value.
            _type = (PKE_Tasks_Compatibility)m_io.ReadS4le();
            _lastRec = m_io.ReadS4le();
            _sizeRec = m_io.ReadS4le();
            _maxRec = m_io.ReadS4le();
            _cnt = m_io.ReadS4le();
            // The reserved bytes are read one at a time into a 16-byte array, so the checksum
            // lands at offset 40.
            _res = new byte[ResSize];
            for (var i = 0; i < ResSize; i++)
            {
                _res[i] = m_io.ReadU1();
            }
            _crc = m_io.ReadU4le();
        }
        private int _ver;
        private PKE_Tasks_Compatibility _type;
        private int _lastRec;
        private int _sizeRec;
        private int _maxRec;
        private int _cnt;
        private byte[] _res;
        private uint _crc;
        private PkeJrnStatHeader m_root;
        private Kaitai.KaitaiStruct m_parent;
        public int Ver { get { return _ver; } }
        public PKE_Tasks_Compatibility Type { get { return _type; } }
        public int LastRec { get { return _lastRec; } }
        public int SizeRec { get { return _sizeRec; } }
        public int MaxRec { get { return _maxRec; } }
        public int Cnt { get { return _cnt; } }
        public byte[] Res { get { return _res; } }
        public uint Crc { get { return _crc; } }
        public PkeJrnStatHeader M_Root { get { return m_root; } }
        public Kaitai.KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
