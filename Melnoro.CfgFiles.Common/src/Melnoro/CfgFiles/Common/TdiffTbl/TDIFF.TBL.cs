/*
 * Reads a binary journal of time-correction records that follow a header read by HeadTbl. Each
 * record starts with a skipped length byte and a 16-bit address; addresses below 0x8000 produce a
 * RecordCEE, the rest a RecordKP. The base FromStream reads the two timestamps both kinds share,
 * and the subclass override then reads its own tail. Each part returns the bytes it consumed, so
 * the static FromStream can skip the rest of the fixed record size. The header's record size
 * chooses between a seconds-only layout and a wider one with packed milliseconds, seasons and
 * version fields.
 */
using System;
using System.Collections.Generic;
using System.Data.HashFunction;
using System.IO;
using System.Linq;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers.Tbl;
using Melnoro.IKPBasis.ObjId;
using CEE = Melnoro.IKPBasis.CEE;

namespace Melnoro.CfgFiles.Common.TdiffTbl
{
    public class TdiffTblRecord
    {
        public enum EModeSet { Corr, Set, StepCorr, SoftCorr, WaitCorr, Repeat, GlobalCorr, GlobalSet }
        public enum ESource { AutoCur, AutoJrn, Center, Testing, Keyboard, GPS }

        public Int32 Index;
        public UInt16 Address;
        public DateTime TimeBefore;
        public ESeason TimeBeforeSeason;
        public DateTime TimeAfter;
        public ESeason TimeAfterSeason;
        public DateTime TimeMark;
        public ESeason TimeMarkSeason;
        public ESource Source;
        public EModeSet ModeSet;
        public Version VerPO;

        /// <summary>
        /// szRecord is the full record size from the header. After the 3 leading bytes and the
        /// type-specific body, leftover bytes are skipped so the next record starts aligned. A
        /// 20-byte record in the short layout consumes 3 + 14 bytes and skips 3; if the body is
        /// longer than the record size, nothing is skipped.
        /// </summary>
        public static TdiffTblRecord FromStream(Stream stream, Boolean journalsMs, Int16 szRecord)
        {
            if (stream == null)
                return null;

            var reader = new BinaryReader(stream);
            reader.ReadByte();      // Дополнительная длина
            UInt16 address = reader.ReadUInt16();
            szRecord -= 3;
            TdiffTblRecord record = address < 0x8000 ? (TdiffTblRecord) new RecordCEE() : new RecordKP();
            record.Address = address;
            szRecord -= record.FromStream(stream, journalsMs);
            if (szRecord > 0)
                reader.ReadBytes(szRecord);
            return record;
        }

        /// <summary>
        /// Returns the bytes read: 6 in the short layout (4-byte time plus Int16 seconds), 12 in
        /// the long one. A time that decodes to DateTime.MinValue is treated as empty and is never
        /// offset.
        /// </summary>
        protected virtual Int16 FromStream(Stream stream, Boolean journalsMs)
        {
            if (stream == null)
                return 0;

            var reader = new BinaryReader(stream);
            // Дата-время с точностью до секунды действия изменения
            var time = new Time4B();
            time.SetData(reader.ReadBytes(4));
            TimeBefore = time.ToDateTime();
            if (!journalsMs)
            {
                var s = reader.ReadInt16();
                TimeAfter = TimeBefore != DateTime.MinValue
                    ? TimeBefore.AddSeconds(s)
                    : DateTime.MinValue;
                // The short layout carries no version, so VerPO is 0.0.
                VerPO = new Version();
                return 6;
            }
            else
            {
                // Packed word: bits 0-9 milliseconds, 10-13 correction mode, 14-15 season. Mode
                // values 8 to 15 have no named EModeSet member but are stored unchanged.
                var val16 = reader.ReadUInt16();
                // Момент, предшествующий отмеченному событию
                if (TimeBefore != DateTime.MinValue)
                    TimeBefore = TimeBefore.AddMilliseconds(GetBits(val16, 0, 10)); // Миллисекунды (0-1000)
                ModeSet = (EModeSet)GetBits(val16, 10, 4);                          // Тип коррекции
                TimeBeforeSeason = (ESeason)GetBits(val16, 14, 2);

                time.SetData(reader.ReadBytes(4));
                // The second word uses the same packing, with the time source in bits 10-13.
                val16 = reader.ReadUInt16();
                // Момент отмеченного события
                TimeAfter = time.ToDateTime();
                if (TimeAfter != DateTime.MinValue)
                    TimeAfter = TimeAfter.AddMilliseconds(GetBits(val16, 0, 10));   // Миллисекунды (0-1000)
                Source = (ESource)GetBits(val16, 10, 4);                            // Источник времени
                TimeAfterSeason = (ESeason)GetBits(val16, 14, 2);
                return 12;
            }
        }

        protected Boolean ReadBool(UInt32 bt, Int32 offsetBits)
        {
            return GetBits(bt, offsetBits, 1) != 0;
        }

        /// <summary>
        /// Builds a mask of 'bits' ones, shifts right by offset and applies the mask. For 0x45F4 it
        /// gives 500 for (0, 10), 1 for (10, 4) and 1 for (14, 2). A bits value of 0 or less still
        /// yields a one-bit mask.
        /// </summary>
        protected UInt32 GetBits(UInt32 bt, Int32 offset, Int32 bits)
        {
            Int32 bitsVal = 1;
            while (--bits > 0)
            {
                bitsVal = (bitsVal << 1) | 1;
            }
            if (offset > 0)
                bt >>= offset;
            return (UInt32)(bt & bitsVal);
        }
    }

    public class RecordCEE : TdiffTblRecord
    {
        public DateTime TimeCEE;
        public ESeason TimeCEESeason;
        public Boolean IsRangeHour;
        public Byte CorrBeginHour;
        public Byte CorrBeginMin;
        public Byte CorrEndHour;
        public Byte CorrEndMin;

        protected override Int16 FromStream(Stream stream, Boolean journalsMs)
        {
            if (stream == null)
                return 0;

            // The base part comes first in the stream, ahead of the CEE-specific tail.
            var count = base.FromStream(stream, journalsMs);
            var reader = new BinaryReader(stream);
            if (!journalsMs)
            {
                // Short layout: an Int32 seconds offset, then the mark time; TimeCEE is the mark
                // moved back by that offset. Source, mode and IsRangeHour get fixed values, and
                // TimeCEESeason keeps its default.
                var timePO = reader.ReadInt32();
                var time = new Time4B();
                time.SetData(reader.ReadBytes(4));
                TimeMark = time.ToDateTime();
                TimeCEE = TimeMark != DateTime.MinValue ? TimeMark.AddSeconds(-timePO) : DateTime.MinValue;
                Source = ESource.AutoJrn;
                ModeSet = EModeSet.Corr;
                IsRangeHour = true;

                count += 8;
            }
            else
            {
                // Момент времени от КП СЕЕ
                var time = new Time4B();
                time.SetData(reader.ReadBytes(4));
                // Bits 0-9 milliseconds, bit 10 IsRangeHour, 11-13 verКП, 14-15 season.
                var val16 = reader.ReadUInt16();
                TimeCEE = time.ToDateTime();
                if (TimeCEE != DateTime.MinValue)
                    TimeCEE = TimeCEE.AddMilliseconds(GetBits(val16, 0, 10));   // Миллисекунды (0-1000)
                IsRangeHour = ReadBool(val16, 10);
                UInt32 verКП = GetBits(val16, 11, 3);                           // Версия КП
                TimeCEESeason = (ESeason)GetBits(val16, 14, 2);

                // Метка времени даты-времени корректировки
                time.SetData(reader.ReadBytes(4));
                val16 = reader.ReadUInt16();
                TimeMark = time.ToDateTime();
                if (TimeMark != DateTime.MinValue)
                    TimeMark = TimeMark.AddMilliseconds(GetBits(val16, 0, 10));   // Миллисекунды (0-1000)
                UInt32 verЦП = GetBits(val16, 10, 4);                             // Версия ЦП
                TimeMarkSeason = (ESeason)GetBits(val16, 14, 2);

                // Границы получения корректировок по Ч/М
                var bt32 = reader.ReadUInt32();
                // The word packs the correction window: begin hour bits 0-4, begin minute 5-10,
                // end hour 11-15, end minute 16-21. Bits 22-23 are not read, and bits 24-31 become
                // the third part of VerPO.
                CorrBeginHour = (Byte)GetBits(bt32, 0, 5);
                CorrBeginMin = (Byte)GetBits(bt32, 5, 6);
                CorrEndHour = (Byte)GetBits(bt32, 11, 5);
                CorrEndMin = (Byte)GetBits(bt32, 16, 6);

                VerPO = new Version((Int32) verКП, (Int32) verЦП, (Byte) GetBits(bt32, 24, 8));

                count += 16;
            }
            return count;
        }
    }

    public class RecordKP : TdiffTblRecord
    {
        public enum FormatTime : int
        {
            SetUnix = 0,
            SetUnixMs = 1,
            CP56Time2a = 2,
            Corr = 3
        }

        public Byte Channel;
        public Byte ChannelSubst;
        public FormatTime Format;
        private Byte MaskAllow;
        public UInt16 SyncEventDelta;
        public TimeSources SourceTime;

        protected override Int16 FromStream(Stream stream, Boolean journalsMs)
        {
            if (stream == null)
                return 0;

            var count = base.FromStream(stream, journalsMs);
            var reader = new BinaryReader(stream);
            if (!journalsMs)
            {
                // Short layout: four bytes are skipped, then the mark time is read, and the other
                // fields get fixed values.
                reader.ReadBytes(4);
                var time = new Time4B();
                time.SetData(reader.ReadBytes(4));
                TimeMark = time.ToDateTime();
                Source = ESource.Center;
                ModeSet = EModeSet.Set;
                Format = FormatTime.SetUnix;
                SourceTime = TimeSources.SrcUnkn;
                return (Int16)(count + 8);
            }
            // In the long layout the mark is the base record's second timestamp.
            TimeMark = TimeAfter;
            TimeMarkSeason = TimeAfterSeason;
            
            // Bits 0-2 hold the transmit channel, 3-5 the receive channel and 6-7 the time format,
            // which covers all four FormatTime values.
            var val8 = reader.ReadByte();
            Channel = (Byte)GetBits(val8, 0, 3);                // Канал передачи
            ChannelSubst = (Byte)GetBits(val8, 3, 3);           // Канал приема
            Format = (FormatTime)GetBits(val8, 6, 2);           // Формат временных меток корректировки
            MaskAllow = reader.ReadByte();                // Флаги М/В маскироаки событий на выходе
            SyncEventDelta = reader.ReadUInt16();               // Синхронный ТС
            SourceTime = (TimeSources)reader.ReadUInt16();      // Источник выборки времени из
            reader.ReadBytes(8);

            // The low nibble is the KP version, the high nibble the centre version, and the next
            // byte the third version part.
            val8 = reader.ReadByte();
            Byte verKP = (Byte)GetBits(val8, 0, 4);             // Версия ПО КП
            Byte verCentr = (Byte)GetBits(val8, 4, 4);          // Версия ПО Центра
            VerPO = new Version(verKP, verCentr, reader.ReadByte());    // Эталонный № пакета+Номер подверсии++ТМ
            // The tail is 16 bytes: fields of 1+1+2+2 bytes, 8 skipped bytes and 2 version bytes.
            return (Int16)(count + 16);
        }
    }

    public class TdiffTbl
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed to HeadTbl.FromStream when the header is read.
        /// </summary>
        private const int SizeRecord = 16;

        public IEnumerable<TdiffTblRecord> GetRecords(String filename)
        {
            _logger.Info("Open journal {0}", filename);
            if (!File.Exists(filename))
                return Enumerable.Empty<TdiffTblRecord>();
            return global::Melnoro.CfgFiles.Common.Extensions.ReadRecordsFromFile(filename, GetRecords);
        }

        /// <summary>
        /// This is an iterator, so nothing, not even the header, is read until enumeration starts.
        /// The stream must stay open and untouched until enumeration ends. GetHead seeks, so the
        /// stream must be seekable.
        /// </summary>
        public IEnumerable<TdiffTblRecord> GetRecords(Stream stream)
        {
            var head = GetHead(stream);
            if (head == null)
                yield break;
            List<TdiffTblRecord> lstTmp = null;

            int indexRecord = 0;
            // Records of 30 bytes or more use the long layout with milliseconds.
            Boolean journalsMs = head.SizeRecordAll >= 30;
            // Stops at the header's record count or when fewer bytes than a full record remain.
            for (Int32 i = 0; i < head.ExistRecords && stream.Position + head.SizeRecordAll <= stream.Length; i++)
            {
                var record = TdiffTblRecord.FromStream(stream, journalsMs, head.SizeRecordAll);
                record.Index = indexRecord++;

                // Slots before IndexWrite are held back and emitted after the rest, so output
                // starts at slot IndexWrite and wraps to slot 0. Five records with IndexWrite 2
                // come out as 2, 3, 4, 0, 1. Index keeps the slot number, not the output position.
                if (record.Index < head.IndexWrite)
                {
                    if (lstTmp == null)
                        lstTmp = new List<TdiffTblRecord>();
                    lstTmp.Add(record);
                    continue;
                }

                yield return record;
            }

            if (lstTmp != null)
            {
                foreach (var item in lstTmp)
                {
                    yield return item;
                }
            }
        }

        public HeadTbl GetHead(Stream stream)
        {
            if (stream == null)
                return null;
            // The header is always read from offset 0 whatever the current position, and
            // GetRecords starts reading records right where the header read stops.
            stream.Seek(0, SeekOrigin.Begin);
            var head = new HeadTbl();
            // Returns null when the header cannot be read, which GetRecords turns into an empty
            // sequence.
            return head.FromStream(stream, SizeRecord) ? head : null;
        }
    }
}
