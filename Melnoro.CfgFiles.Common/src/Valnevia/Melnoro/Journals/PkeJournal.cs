/*
 * Reads a statistics journal: a PkeHeaderStatReport, then NumRec records, each a PkeStatRecord
 * prefix followed by a body. A break prefix is followed by a PkeStatRecordBreak. Otherwise the
 * header's task type picks the body parser, and the stream then moves to the prefix end plus the
 * prefix's Length, so Length, not the parser, decides where a body ends. Items therefore holds
 * mixed struct types, and the caller has to check each item's type.
 */
using Melnoro.CfgFiles.Common.Journals;
using Melnoro.CfgFiles.Common.Journals.Entries;
using System;
using System.Collections.Generic;

namespace Valnevia.Melnoro.Journals
{
    public class PkeJournal : Kaitai.KaitaiStruct
    {
        public static PkeJournal FromFile(string fileName)
        {
            return new PkeJournal(new Kaitai.KaitaiStream(fileName));
        }
        public static PkeJournal FromFile(byte[] bytes)
        {
            return new PkeJournal(new Kaitai.KaitaiStream(bytes));
        }


        public PkeJournal(Kaitai.KaitaiStream p__io, Kaitai.KaitaiStruct p__parent = null, PkeJournal p__root = null) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            Read();
        }
        private void Read()
        {
            LoadHeader();
            LoadItems();
        }

        private void LoadHeader()
        {
            // Null parent and root make the header its own root.
            _header = new PkeHeaderStatReport(m_io, null, null);
        }
        private void LoadItems()
        {
            var curPos = 0L;
            _items = new List<Kaitai.KaitaiStruct>();
            for (var i = 0; i < Header.NumRec; i++)
            {
                var entry = new PkeStatRecord(m_io, null, null);
                // This is the position just past the prefix; the body length is measured from
                // here.
                curPos = m_io.Pos;
                if (entry.Type == TypePKELogRecord.Break)
                {
                    _items.Add(new PkeStatRecordBreak(m_io, null, null));
                    continue;
                }
                var lastPos = curPos;
                switch (Header.Type)
                {
                    case global::Melnoro.IKPBasis.Journals.Pke.PKE_Tasks_Compatibility.UnSymmetry:
                        _items.Add(new PkeUnSymmetry(m_io, null, null));
                        break;
                    case global::Melnoro.IKPBasis.Journals.Pke.PKE_Tasks_Compatibility.V_Rms:
                        _items.Add(new PkeURms(m_io, null, null));
                        break;
                    case global::Melnoro.IKPBasis.Journals.Pke.PKE_Tasks_Compatibility.Frequency:
                        // The frequency type is parsed with the frequency layout.
                        _items.Add(new PkeFrequency(m_io, null, null));
                        break;
                    case global::Melnoro.IKPBasis.Journals.Pke.PKE_Tasks_Compatibility.UniSin:
                        _items.Add(new PkeUnSin(m_io, null, null));
                        break;
                    case global::Melnoro.IKPBasis.Journals.Pke.PKE_Tasks_Compatibility.DiffV:
                        _items.Add(new PkeDiffU(m_io, null, null));
                        break;
                }
                // Example: if the prefix ends at offset 48 and Length is 400, the next prefix is
                // read at 448 even if the body parser read fewer or more bytes. A task type with
                // no case adds no item but still skips the body, so Items can be shorter than
                // NumRec.
                m_io.Seek(lastPos + entry.Length);
            }
        }
        private PkeHeaderStatReport _header;
        private List<Kaitai.KaitaiStruct> _items;
        private PkeJournal m_root;
        private Kaitai.KaitaiStruct m_parent;
        public PkeHeaderStatReport Header { get { return _header; } }
        public List<Kaitai.KaitaiStruct> Items { get { return _items; } }
        public PkeJournal M_Root { get { return m_root; } }
        public Kaitai.KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
