using System;
using System.IO;
using System.Linq;
using Melnoro.CfgFiles.Common.CredentialArchive2arc;
using Melnoro.CfgFiles.Common.EcontTbl;
using Melnoro.CfgFiles.Common.Journals.Entries;
using Melnoro.CfgFiles.Common.Journals.Enums;
using Melnoro.CfgFiles.Common.TdiffTbl;
using Melnoro.IKPBasis.Journals.Pke;
using Valnevia.Melnoro.Journals;
using Xunit;

namespace Melnoro.Tests.Model
{
    /// <summary> The controllers' binary journals, each read from bytes laid out as its parser reads them. </summary>
    public class JournalFilesTests
    {
        /// <summary> A packed 4-byte time (Time4B): seconds, minutes, hour, day, month, years after 2000. </summary>
        private static int Packed(DateTime t) =>
            t.Second | (t.Minute << 6) | (t.Hour << 12) | (t.Day << 17) | (t.Month << 22) | ((t.Year - 2000) << 26);

        /// <summary> A KDB table header (HeadTbl): its length field gives 60 bytes, the records follow. </summary>
        private static BinaryWriter KdbHeader(MemoryStream ms, ushort options, short recordSize, uint records, uint writeIndex)
        {
            var w = new BinaryWriter(ms);
            w.Write(System.Text.Encoding.ASCII.GetBytes("KDB1")); w.Write(0u);
            w.Write((ushort)56); w.Write(options);
            w.Write((ushort)recordSize); w.Write(recordSize);
            w.Write(100u); w.Write(records); w.Write(writeIndex);
            for (var i = 0; i < 8; i++) w.Write(0u);
            return w;
        }

        /// <summary>
        /// PKE statistics report (PkeJournal): a header, then records each with its type and body length; a frequency
        /// record's body is parsed by the report type and skipped by its length, a break record is read as a break.
        /// </summary>
        [Fact]
        public void PkeJournalReadsFrequencyAndBreakRecords()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(1); w.Write((int)PKE_Tasks_Compatibility.Frequency); w.Write(2);
            w.Write(1600000000u); w.Write(1600086400u);
            for (var i = 0; i < 6; i++) w.Write(0);
            w.Write(0xABCDu);
            // A frequency record, its body 160 bytes and 4 of padding the length covers.
            w.Write((uint)TypePKELogRecord.Normal); w.Write(164u);
            w.Write(3); w.Write(50f);
            foreach (var v in new[] { 49.9f, 49.8f, 49.7f, 50.1f, 50.2f, 50.3f, 49.95f, 50.05f }) w.Write(v);
            w.Write(1600000000u); w.Write(0);
            w.Write(600u);
            foreach (var v in new[] { 0.2f, 0.4f, 49.8f, 50.2f }) w.Write(v);
            w.Write(86400u); w.Write(120u);
            for (var i = 0; i < 6; i++) { w.Write(49f + i); w.Write(51f + i); w.Write(10 * i); }
            w.Write(30); w.Write(40); w.Write(0x1234);
            w.Write(0);
            w.Write((uint)TypePKELogRecord.Break); w.Write(12u);
            w.Write(1600003600u); w.Write(1600007200u); w.Write(0x55u);

            var journal = PkeJournal.FromFile(ms.ToArray());

            Assert.Equal(PKE_Tasks_Compatibility.Frequency, journal.Header.Type);
            Assert.Equal(new DateTime(2020, 9, 13, 12, 26, 40, DateTimeKind.Utc), journal.Header.StartTime);
            Assert.Equal(2, journal.Items.Count);
            var frequency = Assert.IsType<PkeFrequency>(journal.Items[0]);
            Assert.Equal(50f, frequency.Nominal);
            Assert.Equal(new[] { 50.1f, 50.2f, 50.3f }, frequency.MaxVal);
            Assert.Equal(600u, frequency.SetsDuration);
            Assert.Equal(20, frequency.Thr[1, 0].Duration);
            Assert.Equal(54f, frequency.Thr[2, 1].MinVal);
            Assert.Equal(0x1234, frequency.Crc);
            var gap = Assert.IsType<PkeStatRecordBreak>(journal.Items[1]);
            Assert.Equal(journal.Header.StartTime.AddHours(1), gap.StartTime);
            Assert.Equal(0x55u, gap.Crc);
        }

        /// <summary>
        /// QNX time-correction table tdiff.tbl (TdiffTbl), records with milliseconds (30 bytes and more): an
        /// address below 0x8000 is a meter's correction (RecordCEE), above it the controller's (RecordKP); the
        /// records from the write index on come first, the ones before it after them.
        /// </summary>
        [Fact]
        public void TdiffTableTellsMeterFromControllerCorrections()
        {
            var before = new DateTime(2024, 3, 5, 10, 20, 30);
            var ms = new MemoryStream();
            var w = KdbHeader(ms, 0, 31, 2, 1);
            // Record 0: the controller (0x8001), set from a centre on channel 2 received on channel 1.
            w.Write((byte)0); w.Write((ushort)0x8001);
            w.Write(Packed(before)); w.Write((ushort)(250 | ((int)TdiffTblRecord.EModeSet.Set << 10) | ((int)ESeason.Winter << 14)));
            w.Write(Packed(before.AddSeconds(5))); w.Write((ushort)(100 | ((int)TdiffTblRecord.ESource.Center << 10)));
            w.Write((byte)(2 | (1 << 3) | ((int)RecordKP.FormatTime.CP56Time2a << 6))); w.Write((byte)0);
            w.Write((ushort)20); w.Write((ushort)TimeSources.SrcLCD); w.Write(new byte[8]);
            w.Write((byte)(4 | (3 << 4))); w.Write((byte)9);
            // Record 1: meter 12, its clock read 2 s behind, corrections allowed 01:05 to 23:50.
            w.Write((byte)0); w.Write((ushort)12);
            w.Write(Packed(before)); w.Write((ushort)0);
            w.Write(Packed(before.AddSeconds(2))); w.Write((ushort)((int)TdiffTblRecord.ESource.AutoJrn << 10));
            w.Write(Packed(before.AddSeconds(-2))); w.Write((ushort)(500 | (1 << 10) | (2 << 11)));
            w.Write(Packed(before.AddSeconds(2))); w.Write((ushort)(5 << 10));
            w.Write((uint)(1 | (5 << 5) | (23 << 11) | (50 << 16) | (7 << 24)));
            ms.Position = 0;

            var records = new TdiffTbl().GetRecords(ms).ToList();

            Assert.Equal(new[] { 1, 0 }, records.Select(r => r.Index));
            var meter = Assert.IsType<RecordCEE>(records[0]);
            Assert.Equal(12, meter.Address);
            Assert.Equal(before.AddSeconds(-2).AddMilliseconds(500), meter.TimeCEE);
            Assert.True(meter.IsRangeHour);
            Assert.Equal(new object[] { (byte)1, (byte)5, (byte)23, (byte)50 }, new object[] { meter.CorrBeginHour, meter.CorrBeginMin, meter.CorrEndHour, meter.CorrEndMin });
            Assert.Equal(new Version(2, 5, 7), meter.VerPO);
            var controller = Assert.IsType<RecordKP>(records[1]);
            Assert.Equal(before.AddMilliseconds(250), controller.TimeBefore);
            Assert.Equal(ESeason.Winter, controller.TimeBeforeSeason);
            Assert.Equal(TdiffTblRecord.EModeSet.Set, controller.ModeSet);
            Assert.Equal(before.AddSeconds(5).AddMilliseconds(100), controller.TimeMark);
            Assert.Equal(TdiffTblRecord.ESource.Center, controller.Source);
            Assert.Equal(new[] { 2, 1 }, new int[] { controller.Channel, controller.ChannelSubst });
            Assert.Equal(RecordKP.FormatTime.CP56Time2a, controller.Format);
            Assert.Equal(TimeSources.SrcLCD, controller.SourceTime);
            Assert.Equal(new Version(4, 3, 9), controller.VerPO);
        }

        /// <summary>
        /// A connection protocol table (EcontTbl): records with milliseconds, summer flag and UTC bias when the
        /// header says CRC records with milliseconds; an unknown event code is not a valid record.
        /// </summary>
        [Fact]
        public void EcontTableReadsEventsWithMillisecondsAndZone()
        {
            var at = new DateTime(2025, 1, 2, 3, 4, 5);
            var ms = new MemoryStream();
            var w = KdbHeader(ms, 0x02 | 0x04, 13, 2, 2);
            w.Write((byte)0x55); w.Write((ushort)0x8000); w.Write((ushort)IvkeEventCodes.EvKPPowerOff);
            w.Write(Packed(at)); w.Write((ushort)(999 | 0x400 | (3 << 11))); w.Write((ushort)0);
            w.Write((byte)0x55); w.Write((ushort)0x2454); w.Write((ushort)500);
            w.Write(Packed(at.AddMinutes(1))); w.Write((ushort)0); w.Write((ushort)0);
            ms.Position = 0;

            var records = new EcontTbl().GetRecords(ms).ToList();

            Assert.Equal(new[] { 2, 1 }, records.Select(r => r.Index));
            var power = records[1];
            Assert.Equal(0x8000, power.Address);
            Assert.Equal(at.AddMilliseconds(999), power.TimeStamp);
            Assert.True(power.IsSummer);
            Assert.Equal(3, power.UtcBias);
            Assert.True(power.IsValidErrorCode);
            Assert.Equal((ushort)EcontDevice.jevnModuleTS, records[0].Address);
            Assert.False(records[0].IsValidErrorCode);
        }

        /// <summary>
        /// A credential (commercial metering) archive 2.arc (CredentialArchive2arc): a 54-byte header, then fixed
        /// slots; a slot whose length is out of range is skipped and the next one still read at its boundary.
        /// </summary>
        [Fact]
        public void CredentialArchiveReadsSlotsAndSkipsABadOne()
        {
            var at = new DateTime(2023, 7, 14, 0, 30, 0);
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(54u); w.Write(1u); w.Write(80u); w.Write(3u); w.Write(294u);
            for (var i = 0; i < 3; i++) w.Write(0u);
            w.Write(100u); w.Write(3u); w.Write(new byte[12]); w.Write((ushort)0);
            foreach (var slot in new[] { 0, 1, 2 })
            {
                var start = ms.Position;
                w.Write(slot == 1 ? 7u : 49u);
                w.Write((ushort)(40 + slot)); w.Write(Packed(at)); w.Write((ushort)1);
                w.Write((byte)3); w.Write((byte)0); w.Write((ushort)5); w.Write((ushort)(100 + slot));
                w.Write((byte)1); w.Write((byte)20); w.Write(0UL);
                w.Write((byte)((int)EIndicationType.Day | (1 << 4) | ((int)ETypeTarifs.Tarif1 << 5)));
                w.Write(86400u); w.Write(12345u); w.Write(1.5); w.Write(2.25);
                w.Write(new byte[80 - (ms.Position - start)]);
            }
            ms.Position = 0;

            var records = new CredentialArchive2arc().GetRecords(ms).ToList();

            Assert.Equal(new uint[] { 0, 2 }, records.Select(r => r.Index));
            var last = records[1];
            Assert.Equal(42, last.Devnum);
            Assert.Equal(at, last.Time);
            Assert.Equal(102, last.Pinnum);
            Assert.Equal(20, last.COT);
            Assert.Equal(EIndicationType.Day, last.IndicationType);
            Assert.Equal(ETypeTarifs.Tarif1, last.TarifType);
            Assert.True(last.IsWinter);
            Assert.False(last.IsNotFull);
            Assert.Equal(12345u, last.Pokx);
            Assert.Equal(2.25, last.Pokz);
        }
    }
}
