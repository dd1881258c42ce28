/*
 * Parses a record whose middle part is a set of tables keyed by HARM_INDEX. These are one float
 * settings table, then KuV float tables for every PhaseTypes value, then the same for KuNb, then
 * two int tables per phase, T1 and T2. Table sizes come from the enum ranges, Begin inclusive to
 * End exclusive, so changing those enums changes the byte layout read here. A small extension also
 * maps ePkeSymm values to short text labels.
 */
using Melnoro.CfgFiles.Common.Journals.Enums;
using System;
using System.Collections.Generic;

namespace Valnevia.Melnoro.Journals
{
    public class PkeUnSin : Kaitai.KaitaiStruct
    {
        public static PkeUnSin FromFile(string fileName)
        {
            return new PkeUnSin(new Kaitai.KaitaiStream(fileName));
        }

        public PkeUnSin(Kaitai.KaitaiStream p__io, Kaitai.KaitaiStruct p__parent = null, PkeUnSin p__root = null) : base(p__io)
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
            _kuSets = new Dictionary<HARM_INDEX, float>();
            // With H entries in HARM_INDEX and P in PhaseTypes, this table reads 4·H bytes and
            // each of the four per-phase lists reads 4·H·P. For example, H = 10 and P = 3 give 40
            // + 480 bytes.
            for (var i = HARM_INDEX.Begin; i < HARM_INDEX.End; i++)
            {
                _kuSets.Add(i, m_io.ReadF4le());
            }
            _kuV = new List<Dictionary<HARM_INDEX, float>>();
            // Each list holds one dictionary per phase in enum order, so list index 0 corresponds
            // to PhaseTypes.Begin. Keys come from a stepping loop, so Add never meets a duplicate.
            for (var i = PhaseTypes.Begin; i < PhaseTypes.End; i++)
            {
                var dict = new Dictionary<HARM_INDEX, float>();
                for (var k = HARM_INDEX.Begin; k < HARM_INDEX.End; k++)
                {
                    dict.Add(k, m_io.ReadF4le());
                }
                _kuV.Add(dict);
            }
            _kuNb = new List<Dictionary<HARM_INDEX, float>>();
            for (var i = PhaseTypes.Begin; i < PhaseTypes.End; i++)
            {
                var dict = new Dictionary<HARM_INDEX, float>();
                for (var k = HARM_INDEX.Begin; k < HARM_INDEX.End; k++)
                {
                    dict.Add(k, m_io.ReadF4le());
                }
                _kuNb.Add(dict);
            }
            _t1 = new List<Dictionary<HARM_INDEX, int>>();
            for (var i = PhaseTypes.Begin; i < PhaseTypes.End; i++)
            {
                var dict = new Dictionary<HARM_INDEX, int>();
                for (var k = HARM_INDEX.Begin; k < HARM_INDEX.End; k++)
                {
                    dict.Add(k, m_io.ReadS4le());
                }
                _t1.Add(dict);
            }
            _t2 = new List<Dictionary<HARM_INDEX, int>>();
            for (var i = PhaseTypes.Begin; i < PhaseTypes.End; i++)
            {
                var dict = new Dictionary<HARM_INDEX, int>();
                for (var k = HARM_INDEX.Begin; k < HARM_INDEX.End; k++)
                {
                    dict.Add(k, m_io.ReadS4le());
                }
                _t2.Add(dict);
            }
            _crc = m_io.ReadS4le();
        }
        private int _ver;
        private TimeSpec _sheduleStartTime;
        private uint _setsDuration;
        private uint _durationCalc;
        private uint _durationMarked;
        private Dictionary<HARM_INDEX, float> _kuSets;
        private List<Dictionary<HARM_INDEX, float>> _kuV;
        private List<Dictionary<HARM_INDEX, float>> _kuNb;
        private List<Dictionary<HARM_INDEX, int>> _t1;
        private List<Dictionary<HARM_INDEX, int>> _t2;
        private int _crc;
        private PkeUnSin m_root;
        private Kaitai.KaitaiStruct m_parent;
        public int Ver { get { return _ver; } }
        public TimeSpec SheduleStartTime { get { return _sheduleStartTime; } }
        public uint SetsDuration { get { return _setsDuration; } }
        public uint DurationCalc { get { return _durationCalc; } }
        public uint DurationMarked { get { return _durationMarked; } }
        public Dictionary<HARM_INDEX, float> KuSets { get { return _kuSets; } }
        public List<Dictionary<HARM_INDEX, float>> KuV { get { return _kuV; } }
        public List<Dictionary<HARM_INDEX, float>> KuNb { get { return _kuNb; } }
        public List<Dictionary<HARM_INDEX, int>> T1 { get { return _t1; } }
        public List<Dictionary<HARM_INDEX, int>> T2 { get { return _t2; } }
        public int Crc { get { return _crc; } }
        public PkeUnSin M_Root { get { return m_root; } }
        public Kaitai.KaitaiStruct M_Parent { get { return m_parent; } }
    }

    public static class PkeSymmExtensions
    {
        private const string K0uName = "K0u";
        private const string K2uName = "K2u";
        private const string K0iName = "K0i";
        private const string K2iName = "K2i";

        /// <summary>
        /// Maps the four handled values to their label constants; any other value falls through to
        /// String.Empty.
        /// </summary>
        public static string Name(this ePkeSymm value)
        {
            switch (value)
            {
                case ePkeSymm.Begin: return K0uName;
                case ePkeSymm.K2u: return K2uName;
                case ePkeSymm.K0i: return K0iName;
                case ePkeSymm.K2i: return K2iName;
            }
            return String.Empty;
        }
    }
}
