/*
 * Parses a statistics record made of a version, a TimeSpec schedule start, three unsigned duration
 * words, two DiffUCheck blocks, a nominal float and a checksum, all little-endian and read in the
 * constructors. Each DiffUCheck holds small float lists, settings and a 3-by-2 grid of DiffUThr
 * pairs (a float maximum and a signed duration). The outer record passes itself as parent and its
 * root down to every nested block, so M_Root on a nested block leads back to the record being
 * read. No offsets are stored, so every field starts where the previous one stopped and the read
 * order must stay exactly as written.
 */
using System.Collections.Generic;

namespace Valnevia.Melnoro.Journals
{
    public class PkeDiffU : Kaitai.KaitaiStruct
    {
        public static PkeDiffU FromFile(string fileName)
        {
            return new PkeDiffU(new Kaitai.KaitaiStream(fileName));
        }
        public class DiffUThr : Kaitai.KaitaiStruct
        {
            public static DiffUThr FromFile(string fileName)
            {
                return new DiffUThr(new Kaitai.KaitaiStream(fileName));
            }

            /// <summary>
            /// The root is stored as given, with no fallback to this, so a DiffUThr built on its
            /// own has a null M_Root. It consumes 8 bytes: one float and one int32.
            /// </summary>
            public DiffUThr(Kaitai.KaitaiStream p__io, PkeDiffU.DiffUCheck p__parent = null, PkeDiffU p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
                Read();
            }
            private void Read()
            {
                _maxVal = m_io.ReadF4le();
                _duration = m_io.ReadS4le();
            }
            private float _maxVal;
            private int _duration;
            private PkeDiffU m_root;
            private PkeDiffU.DiffUCheck m_parent;
            public float MaxVal { get { return _maxVal; } }
            public int Duration { get { return _duration; } }
            public PkeDiffU M_Root { get { return m_root; } }
            public PkeDiffU.DiffUCheck M_Parent { get { return m_parent; } }
        }
        public class DiffUCheck : Kaitai.KaitaiStruct
        {
            public static DiffUCheck FromFile(string fileName)
            {
                return new DiffUCheck(new Kaitai.KaitaiStream(fileName));
            }

            /// <summary>
            /// As with DiffUThr, a standalone DiffUCheck keeps a null root. It consumes 100 bytes:
            /// 11 floats (44), 2 int32 durations (8) and six 8-byte DiffUThr blocks (48).
            /// </summary>
            public DiffUCheck(Kaitai.KaitaiStream p__io, PkeDiffU p__parent = null, PkeDiffU p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
                Read();
            }
            private void Read()
            {
                _max = new List<float>();
                for (var i = 0; i < 3; i++)
                {
                    _max.Add(m_io.ReadF4le());
                }
                _max95 = new List<float>();
                for (var i = 0; i < 3; i++)
                {
                    _max95.Add(m_io.ReadF4le());
                }
                _setsThr = new List<float>();
                for (var i = 0; i < 2; i++)
                {
                    _setsThr.Add(m_io.ReadF4le());
                }
                _setsPeriod = m_io.ReadF4le();
                _setsThrVal = new List<float>();
                for (var i = 0; i < 2; i++)
                {
                    _setsThrVal.Add(m_io.ReadF4le());
                }
                _duration = new List<int>();
                for (var i = 0; i < 2; i++)
                {
                    _duration.Add(m_io.ReadS4le());
                }
                // Filled row by row, so the stream order is [0,0], [0,1], [1,0], [1,1], [2,0],
                // [2,1]; each threshold receives this check as its parent.
                _thr = new DiffUThr[3, 2];
                for (var i = 0; i < 3; i++)
                {
                    for (var j = 0; j < 2; j++)
                    {
                        _thr[i, j] = new DiffUThr(m_io, this, m_root);
                    }
                }
            }
            private List<float> _max;
            private List<float> _max95;
            private List<float> _setsThr;
            private float _setsPeriod;
            private List<float> _setsThrVal;
            private List<int> _duration;
            private DiffUThr[,] _thr;
            private PkeDiffU m_root;
            private PkeDiffU m_parent;
            public List<float> Max { get { return _max; } }
            public List<float> Max95 { get { return _max95; } }
            public List<float> SetsThr { get { return _setsThr; } }
            public float SetsPeriod { get { return _setsPeriod; } }
            public List<float> SetsThrVal { get { return _setsThrVal; } }
            public List<int> Duration { get { return _duration; } }
            public DiffUThr[,] Thr { get { return _thr; } }
            public PkeDiffU M_Root { get { return m_root; } }
            public PkeDiffU M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// The top-level record is its own root when none is given, and that non-null root is what
        /// the nested blocks receive.
        /// </summary>
        public PkeDiffU(Kaitai.KaitaiStream p__io, Kaitai.KaitaiStruct p__parent = null, PkeDiffU p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            Read();
        }
        private void Read()
        {
            _ver = m_io.ReadS4le();
            _sheduleStartTime = new TimeSpec(m_io);
            _setsDuration = m_io.ReadU4le();
            _durationCalc = m_io.ReadU4le();
            _durationMarked = m_io.ReadU4le();
            // The two checks take 200 bytes together, so Nominal starts 200 bytes after
            // DurationMarked ends; the TimeSpec size does not affect this gap.
            _check = new DiffUCheck[2];
            for (var i = 0; i < 2; i++)
            {
                _check[i] = new DiffUCheck(m_io, this, m_root);
            }
            _nominal = m_io.ReadF4le();
            _crc = m_io.ReadS4le();
        }
        private int _ver;
        private TimeSpec _sheduleStartTime;
        private uint _setsDuration;
        private uint _durationCalc;
        private uint _durationMarked;
        private DiffUCheck[] _check;
        private float _nominal;
        private int _crc;
        private PkeDiffU m_root;
        private Kaitai.KaitaiStruct m_parent;
        public int Ver { get { return _ver; } }
        public TimeSpec SheduleStartTime { get { return _sheduleStartTime; } }
        public uint SetsDuration { get { return _setsDuration; } }
        public uint DurationCalc { get { return _durationCalc; } }
        public uint DurationMarked { get { return _durationMarked; } }
        public DiffUCheck[] Check { get { return _check; } }
        public float Nominal { get { return _nominal; } }
        public int Crc { get { return _crc; } }
        public PkeDiffU M_Root { get { return m_root; } }
        public Kaitai.KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
