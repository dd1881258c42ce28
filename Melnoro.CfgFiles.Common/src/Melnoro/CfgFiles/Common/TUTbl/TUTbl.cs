/*
 * Reads the telecontrol journal table into KPTURecord values. GetHead seeks to the start and
 * parses the header, which gives the record count, the record size, the write index and the flag
 * bits. GetRecords(Stream) then reads the records sequentially after the header. It reorders them
 * so that the records at or after the write index come first and the earlier ones follow, turning
 * the table back into chronological order. The file overload returns an empty sequence for a
 * missing file.
 */
using System.Collections.Generic;
using System.IO;
using Melnoro.CfgFiles.Common.Wrappers.Tbl;
using Melnoro;
using NLog;
using Melnoro.Model.KP;
using Melnoro.CfgFiles.Common.Wrappers;

namespace Melnoro.CfgFiles.Common.TUTbl
{
    /// <summary>
    /// Класс для работы с журналом ТУ модуля
    /// </summary>
    public class TUTbl
    {
        /// <summary>
        /// This size is passed to HeadTbl.FromStream when the header is parsed.
        /// </summary>
        const int SizeRecord = 8;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Заполняет список из файла
        /// </summary>
        /// <param name="filename">Путь к таблице</param>
        /// <returns></returns>
        public IEnumerable<KPTURecord> GetRecords(string filename)
        {
            _logger.Info("Open journal {0}", filename);
            if (!File.Exists(filename))
                return System.Linq.Enumerable.Empty<KPTURecord>();

            // The file overload hands the stream overload to the shared file reader.
            return global::Melnoro.CfgFiles.Common.Extensions.ReadRecordsFromFile(filename, GetRecords);
        }

        /// <summary>
        /// Заполняет список из файла
        /// </summary>
        /// <param name="stream">Поток</param>
        /// <returns></returns>
        public IEnumerable<KPTURecord> GetRecords(Stream stream)
        {
            // This is an iterator: the header is read only when enumeration starts, and the stream
            // must stay open until it ends.
            var head = GetHead(stream);
            if (head == null)
                yield break;
            var kpRecordList = new List<KPTURecord>();

            var item = new KPTURecord { Index = 1 };
            var readMs = head.MaskBit.HasFlag(HeadTbl.MaskBits.RecordsWithCRC) && head.MaskBit.HasFlag(HeadTbl.MaskBits.UseCrc8AndMs);
            int count = 0;
            // Reading stops after ExistRecords records, or earlier when fewer than SizeRecordAll
            // bytes remain, so a truncated last record is dropped.
            while (count < head.ExistRecords && stream.Position + head.SizeRecordAll <= stream.Length)
            {
                item.FromStream(stream, readMs, head.SizeRecordAll);
                // The index compared here is the one read from the record. For example, with
                // IndexWrite = 3 and records 1 to 4, records 3 and 4 are yielded first, then 1 and
                // 2. Because the struct is added to the list, each deferred record is a separate
                // copy.
                if (item.Index < head.IndexWrite)
                    kpRecordList.Add(item);
                else
                    yield return item;
                item.Index++;
                count++;
            }

            foreach (var record in kpRecordList)
                yield return record;
        }

        /// <summary>
        /// Читает заголовок из потока
        /// </summary>
        /// <param name="stream">поток</param>
        /// <returns></returns>
        public HeadTbl GetHead(Stream stream)
        {
            if (stream == null) return null;
            // The header is always read from the beginning, whatever the stream's current
            // position.
            stream.Seek(0, SeekOrigin.Begin);
            var head = new HeadTbl();
            // A header that fails to parse makes GetRecords yield nothing.
            if (!head.FromStream(stream, SizeRecord))
                return null;
            return head;
        }
    }
}
