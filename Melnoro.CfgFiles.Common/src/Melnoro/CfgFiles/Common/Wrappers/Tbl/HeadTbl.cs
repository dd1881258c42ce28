/*
 * Reads the header of a binary table file and positions the stream for record access. FromStream
 * parses a stream of at least 64 bytes whose id starts with "KDB", fills the public counters and
 * index marks, and seeks to the stored header length plus 4. For any other id it fills defaults
 * derived from the expected record size. SetPosition seeks to a record by its one-based write
 * index.
 */
using System;
using System.IO;
using System.Text;

namespace Melnoro.CfgFiles.Common.Wrappers.Tbl
{
	public class HeadTbl
	{
		#region Constants

		private const int CountIndexes = 8;
		private const uint SIZEOFHEAD = 64;

		#endregion

		private string IDBase;
		private uint CRC;
		private ushort LenHead;

		public MaskBits MaskBit;
		public ushort SizeRecord;
		public short SizeRecordAll;
		public uint MaxRecords;
		public uint ExistRecords;
		public uint IndexWrite;
		public readonly uint[] IndexLastMark;

		private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();


		public HeadTbl()
		{
			IndexLastMark = new uint[CountIndexes];
		}

		/// <summary>
		/// Returns true only for a "KDB" header whose two record sizes are both at least szRecord;
		/// a short or foreign stream is still seeked to LenHead, which stays 0 in those cases.
		/// </summary>
		internal bool FromStream(Stream stream, byte szRecord)
		{
			if (stream == null)
				return false;
			LenHead = 0;

			bool success = false;
			if (stream.Length < 64)
			{
				_logger.Error("[TBL] szFile={0} szRecord={1}", stream.Length, szRecord);
			}
			else
			{
				var bw = new BinaryReader(stream);
				IDBase = Encoding.ASCII.GetString(bw.ReadBytes(4));
				if (IDBase.StartsWith("KDB"))
				{
					CRC = bw.ReadUInt32();
					LenHead = (ushort)(bw.ReadUInt16() + 4); // 4 = Длина ключа KDB(4байта) + длина ID(2байта)
					MaskBit = (MaskBits)bw.ReadUInt16();
					SizeRecord = bw.ReadUInt16();
					SizeRecordAll = bw.ReadInt16(); // с маркером
					MaxRecords = bw.ReadUInt32();
					ExistRecords = bw.ReadUInt32();
					if (ExistRecords > MaxRecords)
					{
						// Ошибка?
						ExistRecords = MaxRecords;
					}
					IndexWrite = bw.ReadUInt32();
					// The write index is kept at least 1, matching the one-based index that
					// SetPosition expects.
					if (IndexWrite < 1)
						IndexWrite = 1;
					for (int i = 0; i < CountIndexes; i++)
						IndexLastMark[i] = bw.ReadUInt32();
					if (SizeRecord >= szRecord && SizeRecordAll >= szRecord)
					{
						success = true;
					}
					_logger.Info(String.Format("[TBL_{0}] szFile={1} szRec={2}({3})of {4} szHead={5} rec={6} of {7} nWrite={8} options={9}",
						IDBase, stream.Length, szRecord, SizeRecord, SizeRecordAll, LenHead, ExistRecords, MaxRecords, IndexWrite, MaskBit.ToString())
						+ " {0}", success ? "OK" : "FAIL!");
				}
				else
				{
					MaskBit = 0;
					IndexWrite = 1;
					SizeRecord = szRecord;
					// The full record size is the record size plus one byte; for example, szRecord
					// 9 on a 1000-byte stream gives SizeRecordAll 10 and MaxRecords 100.
					SizeRecordAll = ++szRecord;
					ExistRecords = 0;
					MaxRecords = (uint)(stream.Length / SizeRecordAll);
					_logger.Error("[TBL_{0}] szFile={1} szRecord={2} FAIL!", IDBase, stream.Length, szRecord);
				}
			}

			stream.Seek(LenHead, SeekOrigin.Begin);
			return success;
		}

		public static void SetPosition(Stream stream, uint idxWrite, ushort szRecordAll)
		{
			if (stream == null)
				return;

			// The index is one-based and 0 is treated like 1: idxWrite 3 with szRecordAll 10 seeks
			// to 64 + 2*10 = 84.
			if (idxWrite > 0)
				idxWrite--;

			stream.Seek(SIZEOFHEAD + idxWrite * szRecordAll, SeekOrigin.Begin);
		}
		#region Nested enums

		[Flags]
		public enum MaskBits : ushort
		{
			/// <summary>файл переполнен</summary>
			OverflowFile = 0x01,    
			// 1 - OverflowFile файл переполнен
			
			/// <summary>записи с crc16</summary>
			RecordsWithCRC = 0x02,  
			// 2 - RecordsWithCRC записи с crc16

			/// <summary>запись 9-байтная (без MS)</summary>
			UseCrc8AndMs = 0x04,   
			// 3 - UseCrc8AndMs 

			/// <summary>запись имеет заключительный CRC16</summary>
			UseEndCrc16 = 0x08,   

		}

		#endregion
	}
}
