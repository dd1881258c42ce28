using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Melnoro.CfgFiles.Common.Journals.Enums;
using Melnoro.CfgFiles.Common.Wrappers.Tbl;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.CfgFiles.Common.EcontTbl
{
    /// <summary>
    /// Запись из файла прототокола.
    /// </summary>
    public struct EcontRecord
    {
        /// <summary>
        /// Индекс в протоколе.
        /// </summary>
        public int Index;
        /// <summary>
        /// Сетевой адрес контроллера.
        /// </summary>
        public ushort Address;
        /// <summary>
        /// Код ошибки.
        /// </summary>
        public IvkeEventCodes ErrorCode;
        /// <summary>
        /// Дата и время записи.
        /// </summary>
        public DateTime TimeStamp;
        /// <summary>
        /// Признать записанным летнее время.
        /// </summary>
        public bool IsSummer;
        /// <summary>
        /// Смещение относительно UTC в минутах.
        /// </summary>
        public short UtcBias;

        /// <summary>
        /// Действительная ли запись?
        /// </summary>
        public bool IsValidErrorCode
        {
            get { return ((int) ErrorCode).GetEventCode() != IvkeEventCodes.EvNone; }
        }

        internal void FromStream(Stream stream, bool readMs, int szRecord)
        {
            if (stream == null)
                return;

            var br = new BinaryReader(stream);
            br.ReadByte(); // константа
            Address = br.ReadUInt16();
            ErrorCode = (IvkeEventCodes) br.ReadUInt16();
            var time = new Time4B();
            time.SetData(br.ReadBytes(4));

            TimeStamp = time.ToDateTime();

            if (readMs)
            {
                var ms = br.ReadUInt16();
                var unsSmsZ = (short) ms;
                IsSummer = (ms & 0x400) > 0;
                UtcBias = (short) (unsSmsZ >> 11);
                TimeStamp = TimeStamp.AddMilliseconds(ms & 1023); // обнулятся летняя пометка и зона, что нам и требуется
                szRecord -= 2;
            }

            szRecord -= 9;

            if (szRecord > 0) // не очень понятно, что можно сделать __с этими данными__, так что просто пропускаем их.
                br.ReadBytes(szRecord);
        }
    }

    /// <summary>
    /// Класс для чтения файла протокола *.tbl.
    /// </summary>
    public class EcontTbl
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private const int SizeRecord = 8;

        public IEnumerable<EcontRecord> GetRecords(string filename)
        {
            _logger.Info("Open journal {0}", filename);

            if (!File.Exists(filename))
                return Enumerable.Empty<EcontRecord>();

            return global::Melnoro.CfgFiles.Common.Extensions.ReadRecordsFromFile(filename, GetRecords);
        }

        public IEnumerable<EcontRecord> GetRecords(Stream stream)
        {
            var head = GetHead(stream);
            if (head == null)
                yield break;
            var arr = new List<EcontRecord>();

            var er = new EcontRecord { Index = 1 };
            var withMilliseconds = head.MaskBit.HasFlag(HeadTbl.MaskBits.RecordsWithCRC) &&
                                   head.MaskBit.HasFlag(HeadTbl.MaskBits.UseCrc8AndMs);
            for (int i = 0; i < head.ExistRecords && stream.Position + head.SizeRecordAll <= stream.Length; i++)
            {
                er.FromStream(stream, withMilliseconds, (int) head.SizeRecordAll);
                if (er.Index >= head.IndexWrite)
                {
                    yield return er;
                }
                else
                {
                    arr.Add(er);
                }
                er.Index++;

            }

            foreach (var econtRecord in arr)
            {
                yield return econtRecord;
            }
            yield break;
        }

        public HeadTbl GetHead(Stream stream)
        {
            if (stream == null)
                return null;

            stream.Seek(0, SeekOrigin.Begin);
            var head = new HeadTbl();
            if (!head.FromStream(stream, SizeRecord))
                return null;
            return head;
        }
    }
}
