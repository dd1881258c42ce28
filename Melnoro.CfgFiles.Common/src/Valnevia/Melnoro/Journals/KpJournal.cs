/*
 * Reads an event journal: a KpHeader, then Header.Count item records parsed back to back from the
 * same stream. Each item is a KpItem or, when the extended flag is set, a KpItemExtended. Every
 * item gets the loop counter as Index and a computed slot number as Id.
 */
using System.Collections.Generic;

namespace Valnevia.Melnoro.Journals
{
    public class KpJournal : Kaitai.KaitaiStruct
    {
        private readonly bool _is_extended_value;

        public static KpJournal FromFile(string fileName, bool isExtendedValue = false)
        {
            return new KpJournal(new Kaitai.KaitaiStream(fileName), isExtendedValue: isExtendedValue);
        }

        /// <summary>
        /// Unlike the file-name overload, a null buffer yields null instead of a parse.
        /// </summary>
        public static KpJournal FromFile(byte[] data, bool isExtendedValue = false)
        {
            if (data is null)
            {
                return null;
            }

            return new KpJournal(new Kaitai.KaitaiStream(data), isExtendedValue: isExtendedValue);
        }

        public KpJournal(Kaitai.KaitaiStream p__io, Kaitai.KaitaiStruct p__parent = null, KpJournal p__root = null, bool isExtendedValue = false) : base(p__io)
        {
            m_parent = p__parent;
            m_root = p__root ?? this;
            _is_extended_value = isExtendedValue;
            _read();
        }

        private void _read()
        {
            _header = new KpHeader(m_io);
            _items = new List<KpItem>();
            var pos = 0;
            // Slot numbers count down from LastRecord and wrap to MaxRecord: with LastRecord 5,
            // MaxRecord 100 and Count 8, i = 0..4 gives 5, 4, 3, 2, 1 and i = 5, 6, 7 gives 100,
            // 99, 98. The number is only stored as Id and the stream is not repositioned, so items
            // come in file order.
            for (var i = 0; i < Header.Count; i++)
            {
                if (i < _header.LastRecord)
                {
                    pos = _header.LastRecord - i;
                }
                else
                {
                    pos = _header.MaxRecord + _header.LastRecord - i;
                }
                // При считывании с конца файла будет пропущена 1 запись, т.к. последняя запись = первая
                KpItem item = _is_extended_value ? new global::Melnoro.CfgFiles.Common.Journals.Entries.KpItemExtended(m_io, pos, i) : new KpItem(m_io, pos, i);
                _items.Add(item);
            }
        }

        private KpHeader _header;
        private List<KpItem> _items;
        private readonly KpJournal m_root;
        private readonly Kaitai.KaitaiStruct m_parent;

        /// <summary>
        /// Заголовок журнала
        /// </summary>
        public KpHeader Header { get { return _header; } }

        /// <summary>
        /// Список событий журнала
        /// </summary>
        public List<KpItem> Items { get { return _items; } }
        public KpJournal M_Root { get { return m_root; } }
        public Kaitai.KaitaiStruct M_Parent { get { return m_parent; } }
    }
}
