using System;
using Kaitai;

namespace Melnoro.CfgFiles.Common.Journals.Entries {
    /// <summary>
    /// Заголовок статистической записи ПКЭ
    /// </summary>
    public class PkeStatRecord : KaitaiStruct
    {
        #region Fields

        /// <summary>
        /// This is only the header; the record body is not read by this class.
        /// </summary>
        private TypePKELogRecord _type;
        private uint _length;
        private PkeStatRecord m_root;
        private KaitaiStruct m_parent;

        #endregion // Fields

        #region Initialization

        /// <summary>
        /// загрузка из файла
        /// </summary>
        public static PkeStatRecord FromFile(string fileName)
        {
            return new PkeStatRecord(new KaitaiStream(fileName));
        }

        /// <summary>
        /// конструктор
        /// </summary>
        public PkeStatRecord(KaitaiStream p__io, KaitaiStruct p__parent = null, PkeStatRecord p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            // With no explicit root, this object serves as its own root.
            m_root = p__root ?? this;
            _read();
        }

        /// <summary>
        /// чтение записи из потока
        /// </summary>
        private void _read()
        {
            // The u4 is cast straight to TypePKELogRecord, so unknown values become unnamed enum
            // values instead of raising an error.
            _type = (TypePKELogRecord)m_io.ReadU4le();
            // Length is read but not used here to skip or bound the record body.
            _length = m_io.ReadU4le();
        }

        #endregion // Initialization

        #region Properties

        /// <summary>
        /// Тип статистической записи
        /// </summary>
        public TypePKELogRecord Type => _type;

        /// <summary>
        /// размер записи
        /// </summary>
        public uint Length => _length;

        /// <summary>
        /// Корневая структура
        /// </summary>
        public PkeStatRecord M_Root => m_root;

        /// <summary>
        /// Родительская структура
        /// </summary>
        public KaitaiStruct M_Parent => m_parent;

        #endregion // Properties
    }

}
