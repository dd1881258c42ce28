/*
 * Reads a fixed 48-byte statistics report header, all little-endian: version, a task-type code, a
 * record count, start and end times, six reserved words and a checksum. The record count and task
 * type control how PkeJournal reads the records that follow.
 */
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.Journals.Pke;
using System;

namespace Valnevia.Melnoro.Journals
{
    public class PkeHeaderStatReport : Kaitai.KaitaiStruct
    {
        private const int ResSize = 6;

        public static PkeHeaderStatReport FromFile(string fileName)
        {
            return new PkeHeaderStatReport(new Kaitai.KaitaiStream(fileName));
        }

        public PkeHeaderStatReport(Kaitai.KaitaiStream p__io, Kaitai.KaitaiStruct p__parent = null, PkeHeaderStatReport p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            Read();
        }
        private void Read()
        {
            _ver = m_io.ReadS4le();
            // A plain enum cast, so a code outside PKE_Tasks_Compatibility is kept as its raw
            // number instead of failing; PkeJournal then adds no item for such records.
            _type = (PKE_Tasks_Compatibility)m_io.ReadS4le();
            _numRec = m_io.ReadS4le();
            // Each time is an unsigned 32-bit word passed through FromUnixTime to get the stored
            // DateTime.
            _startTime = m_io.ReadU4le().FromUnixTime();
            _endTime = m_io.ReadU4le().FromUnixTime();
            // Six int32 words are read just to keep the stream aligned before the CRC.
            _res = new int[ResSize];
            for (var i = 0; i < ResSize; i++)
            {
                _res[i] = m_io.ReadS4le();
            }
            _crc = m_io.ReadU4le();
        }
        private int _ver;
        private PKE_Tasks_Compatibility _type;
        private int _numRec;
        private DateTime _startTime;
        private DateTime _endTime;
        private int[] _res;
        private uint _crc;
        private PkeHeaderStatReport m_root;
        private Kaitai.KaitaiStruct m_parent;
        public int Ver { get { return _ver; } }
        public PKE_Tasks_Compatibility Type { get { return _type; } }
        public int NumRec { get { return _numRec; } }

        /// <summary>
        ///  Начало периода наблюдений
        /// </summary>
        public DateTime StartTime { get { return _startTime; } }

        /// <summary>
        /// Конец периода наблюдений
        /// </summary>
        public DateTime EndTime { get { return _endTime; } }
        public int[] Res { get { return _res; } }
        public uint Crc { get { return _crc; } }
        public PkeHeaderStatReport M_Root { get { return m_root; } }
        public Kaitai.KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
