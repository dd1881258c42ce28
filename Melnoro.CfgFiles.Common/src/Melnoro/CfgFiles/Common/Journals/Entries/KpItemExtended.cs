namespace Melnoro.CfgFiles.Common.Journals.Entries {
    /// <summary>
    /// Класс для элементов журнала Точки коммутации
    /// </summary>
    public class KpItemExtended : Valnevia.Melnoro.Journals.KpItem
    {
        #region Fields

        /// <summary>
        /// This field holds the low 32 bits of the extended value; _val supplies the high part.
        /// </summary>
        private uint _lo_val;

        #endregion // Fields

        /// <summary>
        /// конструктор
        /// </summary>
        public KpItemExtended(Kaitai.KaitaiStream p__io, int id = 0, int index = 0, Kaitai.KaitaiStruct p__parent = null, Valnevia.Melnoro.Journals.KpItem p__root = null) : base(p__io, id, index, p__parent, p__root)
        {

        }

        /// <inheritdoc />
        protected override void _read()
        {
            // Field order fixes the record layout: time, u2 source, s2 value, u4 low value, u4
            // CRC, all little-endian.
            _timeRecord = new Valnevia.Melnoro.Journals.Time4ms(m_io);
            _sourceCode = m_io.ReadU2le();
            _val = m_io.ReadS2le();
            // The low part is read after _val, so the record is 4 bytes longer than the base
            // KpItem layout.
            _lo_val = m_io.ReadU4le();
            _crc = m_io.ReadU4le();
        }

        #region Properties

        /// <summary>
        /// Полностью собранное значение: старшая и младшая части
        /// </summary>
        public long ValExt => ((long)_val << 32) | _lo_val;

        #endregion // Properties
    }

}
