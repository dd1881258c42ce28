/*
 * Parses one journal event record from a Kaitai stream, reading it in the constructor in this
 * order: a Time4ms timestamp, two little-endian signed 32-bit words and an unsigned 32-bit
 * checksum. The packed Val word is split into a 16-bit event code and 16 bits of extra data. That
 * code is then mapped to the two event enums, whose undefined value marks an unrecognised event.
 * Id and Index are not read from the stream; the caller supplies them.
 */
using System;

namespace Valnevia.Melnoro.Journals
{
    public class KpItem : Kaitai.KaitaiStruct
    {
        public static KpItem FromFile(string fileName)
        {
            return new KpItem(new Kaitai.KaitaiStream(fileName));
        }

        /// <summary>
        /// Reading happens inside the constructor, so the stream must be positioned at the record's
        /// start; on return it sits just past the checksum. Without a root, the item is its own
        /// root.
        /// </summary>
        public KpItem(Kaitai.KaitaiStream p__io, int id = 0, int index = 0, Kaitai.KaitaiStruct p__parent = null, KpItem p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            _id = id;
            _index = index;
            _read();
        }
        /// <summary>
        /// This method is virtual and is called from the base constructor, so an override runs
        /// before any derived constructor body. The number of bytes an override consumes decides
        /// where the next record in a journal starts.
        /// </summary>
        protected virtual void _read()
        {
            _timeRecord = new Time4ms(m_io);
            _sourceCode = m_io.ReadS4le();
            _val = m_io.ReadS4le();
            _crc = m_io.ReadU4le();
        }
        protected Time4ms _timeRecord;
        protected Int32 _sourceCode;
        protected Int32 _val;
        protected UInt32 _crc;
        private Int32 _id;
        private Int32 _index;
        private KpItem m_root;
        private Kaitai.KaitaiStruct m_parent;

        public Time4ms TimeRecord { get { return _timeRecord; } }
        public virtual Int32 SourceCode { get { return _sourceCode; } }

        /// <summary>
        /// Код события
        /// </summary>
        public global::Melnoro.CfgFiles.Common.Journals.Enums.EventKPCodes EventKPCode { get { return global::Melnoro.CfgFiles.Common.Journals.Enums.EventCodesExtensions.GetEventKPCode(Code); } }

        /// <summary>
        /// Признак того что событие является "признанным"
        /// </summary>
        public bool IsValidKPEvent { get { return EventKPCode != global::Melnoro.CfgFiles.Common.Journals.Enums.EventKPCodes.ev_Undefined; } }

        /// <summary>
        /// Код event_type_t
        /// </summary>
        public global::Melnoro.CfgFiles.Common.Journals.Enums.EventSelfDiagCodes EventSelfDiagCode { get { return global::Melnoro.CfgFiles.Common.Journals.Enums.EventCodesExtensions.GetEventSelfDiagCode(Code); } }

        /// <summary>
        /// Признак того что событие является "признанным"
        /// </summary>
        public bool IsValidSelfDiagEvent { get { return EventSelfDiagCode != global::Melnoro.CfgFiles.Common.Journals.Enums.EventSelfDiagCodes.ev_Undefined; } }

        public Int32 Val { get { return _val; } }

        /// <summary>
        /// Код события
        /// </summary>
        public Int32 Code { get { return Val & 0xFFFF; ; } }

        /// <summary>
        /// Дополнительная информация к событию
        /// </summary>
        public Int32 CodeData { get { return (Val >> 16) & 0xFFFF; } }

        public UInt32 Crc { get { return _crc; } }
        public Int32 Id { get { return _id; } }
        public Int32 Index { get { return _index; } }
        public KpItem M_Root { get { return m_root; } }
        public Kaitai.KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
