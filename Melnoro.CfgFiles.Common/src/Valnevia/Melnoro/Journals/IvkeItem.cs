/*
 * Parses one event record: a one-byte Crc, a 16-bit Address and a 16-bit ErrorCode
 * (little-endian), then a Time4b and a TimeMs read from the same stream. Id and Index are not read
 * from the data; they come from the constructor arguments and default to 0.
 */
using Kaitai;


namespace Valnevia.Melnoro.Journals
{
    public class IvkeItem : KaitaiStruct
    {
        public static IvkeItem FromFile(string fileName)
        {
            return new IvkeItem(new KaitaiStream(fileName));
        }

        /// <summary>
        /// The stream must sit at the start of the record, since reading happens here; a null root
        /// makes the item its own root.
        /// </summary>
        public IvkeItem(KaitaiStream p__io, int id = 0, int index = 0, KaitaiStruct p__parent = null, IvkeItem p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            _id = id;
            _index = index;
            _read();
        }
        /// <summary>
        /// The field order fixes the byte layout. Crc is the first single byte here, whereas
        /// IvkeCorrTimeItem ends with a 16-bit Crc.
        /// </summary>
        private void _read()
        {
            _crc = m_io.ReadU1();
            _address = m_io.ReadU2le();
            _errorCode = m_io.ReadU2le();
            _time4b = new Time4b(m_io);
            _msAndSeason = new TimeMs(m_io);
        }
        private int _id;
        private int _index;
        private byte _crc;
        private ushort _address;
        private ushort _errorCode;
        private Time4b _time4b;
        private TimeMs _msAndSeason;
        private IvkeItem m_root;
        private KaitaiStruct m_parent;
        public byte Crc { get { return _crc; } }
        public int Id { get { return _id; } }
        public int Index { get { return _index; } }
        public ushort Address { get { return _address; } }
        public ushort ErrorCode { get { return _errorCode; } }
        public Time4b Time4b { get { return _time4b; } }
        public TimeMs MsAndSeason { get { return _msAndSeason; } }
        public IvkeItem M_Root { get { return m_root; } }
        public KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
