using System;
using System.IO;
using System.Linq;
using Melnoro.CfgFiles.Common.Journals.Utils;
using Valnevia.Melnoro.Journals;
using Xunit;

namespace Melnoro.Tests.CfgFiles
{
    public class JournalsTests
    {
        internal static byte[] KpJournalBytes(int secondEvent = 0x0202)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)2); w.Write((byte)1); w.Write(new byte[2]);
            for (var i = 0; i < 8; i++) w.Write(i);
            w.Write(1);      // last record
            w.Write(20);     // record size
            w.Write(100);    // max records
            w.Write(2);      // count
            w.Write(new byte[14]);
            w.Write((ushort)0xBEEF);
            // record 1: 1.5 s after 1600000000, summer, local, zone +3
            w.Write(1600000000u); w.Write((ushort)500);
            w.Write((byte)0xA3);  // Su=1 Dev=0 IsLocal=1 SelfTz=0 TzValue=3
            w.Write((byte)0x00);
            w.Write(7); w.Write((0x0012 << 16) | 0x0101); w.Write(0xCAFEu);
            // record 2
            w.Write(1600000060u); w.Write((ushort)0); w.Write((byte)0); w.Write((byte)0);
            w.Write(8); w.Write(secondEvent); w.Write(0u);
            return ms.ToArray();
        }

        [Fact]
        public void KpJournalReadsHeaderAndRingOrderedRecords()
        {
            var journal = KpJournal.FromFile(KpJournalBytes());
            Assert.Equal(2, journal.Header.Version);
            Assert.Equal(7, journal.Header.FirstRecord[7]);
            Assert.Equal(0xBEEF, journal.Header.Crc);
            Assert.Equal(2, journal.Items.Count);

            var first = journal.Items[0];
            Assert.Equal(1600000000u, first.TimeRecord.Ut);
            Assert.Equal(500, first.TimeRecord.Ms);
            Assert.True(first.TimeRecord.Su);
            Assert.False(first.TimeRecord.Dev);
            Assert.True(first.TimeRecord.IsLocal);
            Assert.Equal(3ul, first.TimeRecord.TzValue);
            Assert.Equal(7, first.SourceCode);
            Assert.Equal(0x0101, first.Code);
            Assert.Equal(0x12, first.CodeData);
            // Slots count back from the last record and wrap to the end of the ring.
            Assert.Equal(1, first.Id);
            Assert.Equal(100 + 1 - 1, journal.Items[1].Id);
            Assert.Null(KpJournal.FromFile((byte[])null));
        }

        [Fact]
        public void IvkeJournalDecodesPackedDateOfItsEvents()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(new byte[] { 1, 2, 3, 4 }); w.Write(0u); w.Write((ushort)64);
            w.Write((ushort)6);   // events only
            w.Write((ushort)11); w.Write((ushort)11); w.Write(10u);
            w.Write(1u);          // one record
            w.Write(0u);
            for (var i = 0; i < 8; i++) w.Write(0u);
            w.Write(new byte[3]); w.Write((byte)0);
            // event: 2024-05-17 13:45:30, then 250 ms, summer
            w.Write((byte)0x5A); w.Write((ushort)0x0102); w.Write((ushort)9);
            uint packed = 30u | (45u << 6) | (13u << 12) | (17u << 17) | (5u << 22) | (24u << 26);
            w.Write(packed);
            w.Write((ushort)(250 | (1 << 10)));

            var journal = IvkeJournal.FromFile(ms.ToArray());
            Assert.Null(journal.CorrItems);
            var item = Assert.Single(journal.Items);
            Assert.Equal(0x0102, item.Address);
            Assert.Equal(new DateTime(2024, 5, 17, 13, 45, 30), TimeX.Parse4b(item.Time4b));
            Assert.Equal(250ul, item.MsAndSeason.Msec);
            Assert.True(item.MsAndSeason.Su);
        }

        /// <summary>
        /// The journal page's text of an event (KpEvent.Event) whose code is in a named range but past the end of that
        /// range's name table (peripheral 0x10F, the autodetect thread's restart 0x512 and close 0x532, CRC error 0x307):
        /// the code's name is shown, the page does not fail.
        /// </summary>
        [Theory]
        [InlineData(0x10F)]
        [InlineData(0x512)]
        [InlineData(0x532)]
        [InlineData(0x307)]
        public void KpEventPastItsNameTableIsShownByItsCode(int code)
        {
            var journal = KpJournal.FromFile(KpJournalBytes(code));
            Assert.Equal(((Melnoro.CfgFiles.Common.Journals.Enums.EventCodes)code).ToString(), new Melnoro.CfgFiles.Common.Journals.Wrappers.KpEvent(journal.Items[1]).Event);
        }

        [Fact]
        public void ShortJournalFailsInsteadOfInventingRecords()
        {
            var bytes = KpJournalBytes();
            Array.Resize(ref bytes, bytes.Length - 5);
            Assert.Throws<EndOfStreamException>(() => KpJournal.FromFile(bytes));
        }

        /// <summary>
        /// QNX TU journal tu.tbl (TUTbl): a KDB header and 41-byte records; the records from the write index on
        /// come first, the ones before it (the ring's older part wrapped to the start) after them.
        /// </summary>
        [Fact]
        public void TuTableReadsRecordsInRingOrder()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(System.Text.Encoding.ASCII.GetBytes("KDB1")); w.Write(0u);
            w.Write((ushort)56);           // header length without the signature: 60 bytes
            w.Write((ushort)0);            // options
            w.Write((ushort)41); w.Write((short)41);
            w.Write(10u); w.Write(2u);     // max and present records
            w.Write(2u);                   // write index
            for (var i = 0; i < 8; i++) w.Write(0u);
            foreach (var index in new[] { 1, 2 })
            {
                w.Write((byte)0); w.Write(1600000000u + (uint)index); w.Write((ushort)250); w.Write((byte)0); w.Write((byte)0);
                w.Write(index); w.Write((byte)3); w.Write((byte)(10 + index)); w.Write((short)0); w.Write(0);
                w.Write(100 * index); w.Write(0); w.Write(0); w.Write(7); w.Write(0);
            }
            ms.Position = 0;

            var records = new Melnoro.CfgFiles.Common.TUTbl.TUTbl().GetRecords(ms).ToList();
            Assert.Equal(new[] { 2, 1 }, records.Select(r => r.Index));
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(1600000002).AddMilliseconds(250), records[0].TimeStamp);
            Assert.Equal(12, (int)records[0].code);
            Assert.Equal(200, records[0].data1);
            Assert.Equal(3, (int)records[1].protoSource);
            Assert.Equal(100, records[1].data1);
            Assert.Equal(7, records[1].value);
        }

        /// <summary>
        /// The data monitor's log (rdulog, RduLog.Parse) gives each entry, the one whose times have no fraction
        /// of a second too.
        /// </summary>
        [Fact]
        public void RduLogGivesEntriesWithAndWithoutFractionOfASecond()
        {
            var lines = new[] { "09.123", "09" }.SelectMany(s => new[]
            {
                "Адрес объекта информации: 4097",
                "Value: 1    05/03/21 14:07:" + s,
                "Type (1): M_SP_NA_1",
                "Reason (3): spontaneous",
                "Size: 1",
                "TS 1 (1.1.1.1.1.1)",
                "Time: 05/03/21 14:07:" + s,
                "",
            });
            var records = global::Melnoro.CfgFiles.Rdulog.RduLog.Parse(lines).ToList();
            Assert.Equal(2, records.Count);
            Assert.Equal(new DateTime(2021, 3, 5, 14, 7, 9), records[1].Timestamp);
            Assert.Equal(new DateTime(2021, 3, 5, 14, 7, 9), records[1].ControllerTime);
        }
    }
}
