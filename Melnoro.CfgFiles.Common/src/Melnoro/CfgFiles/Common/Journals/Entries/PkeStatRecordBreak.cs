using System;
using Kaitai;

namespace Melnoro.CfgFiles.Common.Journals.Entries {
    /// <summary>
    /// Запись о перерыве в электроснабжении
    /// </summary>
    public class PkeStatRecordBreak : KaitaiStruct
    {
        #region Fields

        /// <summary>
        /// This record is two u4 Unix times followed by a u4 CRC, 12 bytes in total.
        /// </summary>
        private System.DateTime _startTime;
        private System.DateTime _endTime;
        private uint _crc;
        private PkeStatRecordBreak m_root;
        private KaitaiStruct m_parent;

        #endregion // Fields

        /// <summary>
        /// загрузка из файла
        /// </summary>
        public static PkeStatRecordBreak FromFile(string fileName)
        {
            return new PkeStatRecordBreak(new KaitaiStream(fileName));
        }

        /// <summary>
        /// конструктор
        /// </summary>
        public PkeStatRecordBreak(KaitaiStream p__io, KaitaiStruct p__parent = null, PkeStatRecordBreak p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            // A root that is not passed in makes this object its own root.
            m_root = p__root ?? this;
            _read();
        }

        /// <summary>
        /// чтение записи из потока
        /// </summary>
        private void _read()
        {
            // Start and end are converted from Unix seconds with ExtensionsTime.FromUnixTime; the
            // CRC is kept and not checked here.
            _startTime = ExtensionsTime.FromUnixTime(m_io.ReadU4le());
            _endTime = ExtensionsTime.FromUnixTime(m_io.ReadU4le());
            _crc = m_io.ReadU4le();
        }

        #region Properties

        /// <summary>
        /// Время начала перерыва в электроснабжении
        /// </summary>
        public DateTime StartTime => _startTime;

        /// <summary>
        /// Время конца перерыва в электроснабжении
        /// </summary>
        public DateTime EndTime => _endTime;

        /// <summary>
        /// Контрольная сумма
        /// </summary>
        public uint Crc => _crc;

        /// <summary>
        /// Корневая структура
        /// </summary>
        public PkeStatRecordBreak M_Root => m_root;

        /// <summary>
        /// Родительская структура
        /// </summary>
        public KaitaiStruct M_Parent => m_parent;

        #endregion // Properties
    }

}
