/*
 * Holds one record of the controller's telecontrol journal and decodes it from a binary stream.
 * FromStream reads a fixed 41-byte little-endian layout in order: the time, the index, the
 * protocol byte, the code, the data words and the reserve fields. It then skips any padding up to
 * the given record size. The protocol byte is split into two enums: the low 5 bits give the
 * protocol source and the top 3 bits give the protocol name.
 */
using System;
using System.IO;

namespace Melnoro.CfgFiles.Common.TUTbl
{
    using ProtoSource = Journals.Enums.proto;
    using EventKpTUSource = Journals.Enums.EventKPTUSourceEvent;
    using EventKpTUCodes = Journals.Enums.EventKPTUCodes;

    /// <summary>
    /// Структура выборки журнала телеуправлений из КП
    /// </summary>
    public struct KPTURecord
    {
        #region Поля

        /// <summary>
        /// Дата
        /// </summary>
        public DateTime TimeStamp;
        /// <summary>
        /// Индекс записи
        /// </summary>
        public int Index;
        /// <summary>
        /// Протокол
        /// </summary>
        public EventKpTUSource protoSource;
        /// <summary>
        /// Код события
        /// </summary>
        public EventKpTUCodes code;
        /// <summary>
        /// Резерв
        /// </summary>
        public short reserve1;
        /// <summary>
        /// Резерв
        /// </summary>
        public int reserve2;
        /// <summary>
        /// Данные 1
        /// </summary>
        public int data1;
        /// <summary>
        /// Данные 2
        /// </summary>
        public int data2;
        /// <summary>
        /// Данные 3
        /// </summary>
        public int data3;
        /// <summary>
        /// Значение
        /// </summary>
        public int value;
        /// <summary>
        /// Резерв
        /// </summary>
        public int reserve3;
        /// <summary>
        /// Протокол
        /// </summary>
        public ProtoSource protoName;

        #endregion

        /// <summary>
        /// Reads one record at the stream's current position and leaves the stream at the start of
        /// the next record. The field order here must match the file layout exactly.
        /// </summary>
        internal void FromStream(Stream stream, bool readMs, int szRecord)
        {
            // With a null stream the fields keep their previous values.
            if (stream == null) return;
            // The reader is not disposed, so the underlying stream stays open for the caller's
            // next record.
            var reader = new BinaryReader(stream);

            var markerRecord = reader.ReadByte();
            var secondsUtc = reader.ReadUInt32();
            var ms = reader.ReadUInt16();
            var timeFlags = reader.ReadByte();
            // Bit 0x20 of the time flags marks a time that is converted to local time. Otherwise
            // TimeStamp stays in UTC.
            var isLocalTime = (timeFlags & 0x20) != 0;
            var dt = Epoch.AddSeconds(secondsUtc).AddMilliseconds(ms);
            if (isLocalTime)
                dt = dt.ToLocalTime();
            TimeStamp = dt;
            var flags = reader.ReadByte();
            Index = reader.ReadInt32();
            var byte8 = reader.ReadByte();
            // For example, byte 0x45 gives source 5 and name 0x40. The name bits are kept in
            // place, not shifted down.
            var protCode = (byte)(byte8 & 0x1f);
            protoSource = (EventKpTUSource) protCode;
            code = (EventKpTUCodes)reader.ReadByte();
            reserve1 = reader.ReadInt16();
            reserve2 = reader.ReadInt32();

            var protName = (byte)(byte8 & 0xe0);
            protoName = (ProtoSource)protName;
            data1 = reader.ReadInt32();
            data2 = reader.ReadInt32();
            data3 = reader.ReadInt32();
            value = reader.ReadInt32();
            reserve3 = reader.ReadInt32();

            // 41 bytes have been consumed at this point. A larger record size skips the remaining
            // bytes, while a smaller or equal size skips nothing.
            szRecord -= 41;
            if (szRecord > 0)
                reader.ReadBytes(szRecord);
        }

        private static readonly DateTime Epoch =
            new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
