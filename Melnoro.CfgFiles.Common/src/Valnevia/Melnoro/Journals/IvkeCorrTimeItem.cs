/*
 * Parses one correction-time record from a little-endian stream in a fixed order: a byte, a 16-bit
 * Address, two Time4b values each followed by a 16-bit pointer, then a variant block and a closing
 * 16-bit Crc. The top bit of Address chooses the variant, so exactly one of Kp and Cee is filled
 * and the other stays null. Both nested classes read from the same stream right after the common
 * prefix and take the record as their parent and root. All reading happens inside the
 * constructors, so a constructed object already holds every field.
 */
using Kaitai;


namespace Valnevia.Melnoro.Journals
{
    public class IvkeCorrTimeItem : KaitaiStruct
    {
        public static IvkeCorrTimeItem FromFile(string fileName)
        {
            return new IvkeCorrTimeItem(new KaitaiStream(fileName));
        }

        /// <summary>
        /// With no root passed, the record becomes its own root. Reading starts at once, so the
        /// stream must be positioned on the record's first byte.
        /// </summary>
        public IvkeCorrTimeItem(KaitaiStream p__io, KaitaiStruct p__parent = null, IvkeCorrTimeItem p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            _read();
        }
        /// <summary>
        /// Order matters here: each read advances the shared stream, so moving one line shifts
        /// every field after it.
        /// </summary>
        private void _read()
        {
            _trash = m_io.ReadU1();
            _address = m_io.ReadU2le();
            _timeOld = new Time4b(m_io);
            _timeOldPtr = m_io.ReadU2le();
            _timeNew = new Time4b(m_io);
            _timeNewPtr = m_io.ReadU2le();
            // 32768 is 0x8000, the top bit of Address. 0x8005 selects KpFields and 0x0005 selects
            // CeeFields. The second test is the exact negation of the first, so exactly one branch
            // runs.
            if (((Address & 32768) == 32768))
            {
                _kp = new KpFields(m_io, this, m_root);
            }
            if (!((Address & 32768) == 32768))
            {
                _cee = new CeeFields(m_io, this, m_root);
            }
            // Crc is read after whichever variant was taken, so its offset depends on that branch.
            _crc = m_io.ReadU2le();
        }
        public class KpFields : KaitaiStruct
        {
            public static KpFields FromFile(string fileName)
            {
                return new KpFields(new KaitaiStream(fileName));
            }

            /// <summary>
            /// Unlike the top record, a null root stays null here, so a KpFields built through
            /// FromFile has null M_Root and M_Parent.
            /// </summary>
            public KpFields(KaitaiStream p__io, IvkeCorrTimeItem p__parent = null, IvkeCorrTimeItem p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
                _read();
            }
            /// <summary>
            /// Consumes 16 bytes: four single bytes, two 16-bit values and one 64-bit value, all
            /// little-endian.
            /// </summary>
            private void _read()
            {
                _chann = m_io.ReadU1();
                _maskAllow = m_io.ReadU1();
                _syncEventDelta = m_io.ReadU2le();
                _source = m_io.ReadU2le();
                _trash = m_io.ReadU8le();
                _verPo = m_io.ReadU1();
                _verBuild = m_io.ReadU1();
            }
            private byte _chann;
            private byte _maskAllow;
            private ushort _syncEventDelta;
            private ushort _source;
            private ulong _trash;
            private byte _verPo;
            private byte _verBuild;
            private IvkeCorrTimeItem m_root;
            private IvkeCorrTimeItem m_parent;
            public byte Chann { get { return _chann; } }
            public byte MaskAllow { get { return _maskAllow; } }
            public ushort SyncEventDelta { get { return _syncEventDelta; } }
            public ushort Source { get { return _source; } }
            public ulong Trash { get { return _trash; } }
            public byte VerPo { get { return _verPo; } }
            public byte VerBuild { get { return _verBuild; } }
            public IvkeCorrTimeItem M_Root { get { return m_root; } }
            public IvkeCorrTimeItem M_Parent { get { return m_parent; } }
        }
        public class CeeFields : KaitaiStruct
        {
            public static CeeFields FromFile(string fileName)
            {
                return new CeeFields(new KaitaiStream(fileName));
            }

            public CeeFields(KaitaiStream p__io, IvkeCorrTimeItem p__parent = null, IvkeCorrTimeItem p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
                _read();
            }
            /// <summary>
            /// Reads two Time4b values, each followed by a 16-bit pointer, then a 32-bit CorrPtr.
            /// Root handling matches KpFields, so a standalone CeeFields also has a null M_Root.
            /// </summary>
            private void _read()
            {
                _timeCee = new Time4b(m_io);
                _timeCeePtr = m_io.ReadU2le();
                _timeMark = new Time4b(m_io);
                _timeMarkPtr = m_io.ReadU2le();
                _corrPtr = m_io.ReadU4le();
            }
            private Time4b _timeCee;
            private ushort _timeCeePtr;
            private Time4b _timeMark;
            private ushort _timeMarkPtr;
            private uint _corrPtr;
            private IvkeCorrTimeItem m_root;
            private IvkeCorrTimeItem m_parent;
            public Time4b TimeCee { get { return _timeCee; } }
            public ushort TimeCeePtr { get { return _timeCeePtr; } }
            public Time4b TimeMark { get { return _timeMark; } }
            public ushort TimeMarkPtr { get { return _timeMarkPtr; } }
            public uint CorrPtr { get { return _corrPtr; } }
            public IvkeCorrTimeItem M_Root { get { return m_root; } }
            public IvkeCorrTimeItem M_Parent { get { return m_parent; } }
        }
        private byte _trash;
        private ushort _address;
        private Time4b _timeOld;
        private ushort _timeOldPtr;
        private Time4b _timeNew;
        private ushort _timeNewPtr;
        private KpFields _kp;
        private CeeFields _cee;
        private ushort _crc;
        private IvkeCorrTimeItem m_root;
        private KaitaiStruct m_parent;
        public byte Trash { get { return _trash; } }
        public ushort Address { get { return _address; } }
        public Time4b TimeOld { get { return _timeOld; } }
        public ushort TimeOldPtr { get { return _timeOldPtr; } }
        public Time4b TimeNew { get { return _timeNew; } }
        public ushort TimeNewPtr { get { return _timeNewPtr; } }
        /// <summary>
        /// Null when the top bit of Address is clear, so test it before dereferencing.
        /// </summary>
        public KpFields Kp { get { return _kp; } }
        /// <summary>
        /// Null when the top bit of Address is set; it is always the opposite of Kp.
        /// </summary>
        public CeeFields Cee { get { return _cee; } }
        public ushort Crc { get { return _crc; } }
        public IvkeCorrTimeItem M_Root { get { return m_root; } }
        public KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
