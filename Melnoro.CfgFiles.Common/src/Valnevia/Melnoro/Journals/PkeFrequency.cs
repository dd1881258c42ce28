/*
 * Parses one statistics record field by field in the constructor, in this order: version, nominal,
 * three minimum and three maximum floats, Min95 and Max95, and a TimeSpec schedule start. It
 * continues with settings and duration words, a 3-by-2 grid of PkeFreqThr limit blocks, two summed
 * durations and a checksum. Each PkeFreqThr block gets the record as parent along with its root.
 * Nothing is skipped or sought, so inserting or reordering a read shifts every later value. The
 * two FromFile overloads differ only in the stream source.
 */
using System.Collections.Generic;

namespace Valnevia.Melnoro.Journals
{
    public class PkeFrequency : Kaitai.KaitaiStruct
    {

        public static PkeFrequency FromFile(byte[] bytes)
        {
            return new PkeFrequency(new Kaitai.KaitaiStream(bytes));
        }

        public static PkeFrequency FromFile(string fileName)
        {
            return new PkeFrequency(new Kaitai.KaitaiStream(fileName));
        }
        public class PkeFreqThr : Kaitai.KaitaiStruct
        {
            public static PkeFreqThr FromFile(string fileName)
            {
                return new PkeFreqThr(new Kaitai.KaitaiStream(fileName));
            }

            /// <summary>
            /// The root is not defaulted here, so a block parsed on its own keeps a null M_Root.
            /// Each block consumes 12 bytes: two floats and an int32.
            /// </summary>
            public PkeFreqThr(Kaitai.KaitaiStream p__io, PkeFrequency p__parent = null, PkeFrequency p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
                Read();
            }
            private void Read()
            {
                _minVal = m_io.ReadF4le();
                _maxVal = m_io.ReadF4le();
                _duration = m_io.ReadS4le();
            }
            private float _minVal;
            private float _maxVal;
            private int _duration;
            private PkeFrequency m_root;
            private PkeFrequency m_parent;
            public float MinVal { get { return _minVal; } }
            public float MaxVal { get { return _maxVal; } }
            public int Duration { get { return _duration; } }
            public PkeFrequency M_Root { get { return m_root; } }
            public PkeFrequency M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Defaults the root to this, so the nested blocks receive a non-null root.
        /// </summary>
        public PkeFrequency(Kaitai.KaitaiStream p__io, Kaitai.KaitaiStruct p__parent = null, PkeFrequency p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            Read();
        }
        private void Read()
        {
            _ver = m_io.ReadS4le();
            _nominal = m_io.ReadF4le();
            // The fixed counts of three give 24 bytes for the min and max lists together, right
            // after the 8 bytes of version and nominal.
            _minVal = new List<float>();
            for (var i = 0; i < 3; i++)
            {
                _minVal.Add(m_io.ReadF4le());
            }
            _maxVal = new List<float>();
            for (var i = 0; i < 3; i++)
            {
                _maxVal.Add(m_io.ReadF4le());
            }
            _min95 = m_io.ReadF4le();
            _max95 = m_io.ReadF4le();
            _sheduleStartTime = new TimeSpec(m_io);
            _setsDuration = m_io.ReadU4le();
            _setsThr1Duration = m_io.ReadF4le();
            _setsThr2Duration = m_io.ReadF4le();
            _setsThr1Val = m_io.ReadF4le();
            _setsThr2Val = m_io.ReadF4le();
            _durationCalc = m_io.ReadU4le();
            _durationMarked = m_io.ReadU4le();
            // Filled row-major, so the six blocks appear in the stream as [0,0], [0,1], [1,0],
            // [1,1], [2,0], [2,1], 72 bytes in all.
            _thr = new PkeFreqThr[3, 2];
            for (var i = 0; i < 3; i++)
            {
                for (var j = 0; j < 2; j++)
                {
                    _thr[i, j] = new PkeFreqThr(m_io, this, m_root);
                }
            }
            // The two sums and the checksum are the last 12 bytes. When this record is read inside
            // PkeJournal, the journal seeks afterwards, so a size difference here does not shift
            // later records.
            _thr1SummDuration = m_io.ReadS4le();
            _thr2SummDuration = m_io.ReadS4le();
            _crc = m_io.ReadS4le();
        }
        private int _ver;
        private float _nominal;
        private List<float> _minVal;
        private List<float> _maxVal;
        private float _min95;
        private float _max95;
        private TimeSpec _sheduleStartTime;
        private uint _setsDuration;
        private float _setsThr1Duration;
        private float _setsThr2Duration;
        private float _setsThr1Val;
        private float _setsThr2Val;
        private uint _durationCalc;
        private uint _durationMarked;
        private PkeFreqThr[,] _thr;
        private PkeFreqThr _pkeFreqThr1;
        private PkeFreqThr _pkeFreqThr2;
        private int _thr1SummDuration;
        private int _thr2SummDuration;
        private int _crc;
        private PkeFrequency m_root;
        private Kaitai.KaitaiStruct m_parent;
        public int Ver { get { return _ver; } }
        public float Nominal { get { return _nominal; } }
        public List<float> MinVal { get { return _minVal; } }
        public List<float> MaxVal { get { return _maxVal; } }
        public float Min95 { get { return _min95; } }
        public float Max95 { get { return _max95; } }
        public TimeSpec SheduleStartTime { get { return _sheduleStartTime; } }
        public uint SetsDuration { get { return _setsDuration; } }
        public float SetsThr1Duration { get { return _setsThr1Duration; } }
        public float SetsThr2Duration { get { return _setsThr2Duration; } }
        public float SetsThr1Val { get { return _setsThr1Val; } }
        public float SetsThr2Val { get { return _setsThr2Val; } }
        public uint DurationCalc { get { return _durationCalc; } }
        public uint DurationMarked { get { return _durationMarked; } }
        public PkeFreqThr[,] Thr { get { return _thr; } }
        public PkeFreqThr PkeFreqThr1 { get { return _pkeFreqThr1; } }
        public PkeFreqThr PkeFreqThr2 { get { return _pkeFreqThr2; } }
        public int Thr1SummDuration { get { return _thr1SummDuration; } }
        public int Thr2SummDuration { get { return _thr2SummDuration; } }
        public int Crc { get { return _crc; } }
        public PkeFrequency M_Root { get { return m_root; } }
        public Kaitai.KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
