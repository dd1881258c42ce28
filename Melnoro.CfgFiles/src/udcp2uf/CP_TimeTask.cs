/*
 * Serializes one scheduled task record. The record holds an index, flags, a buffer count, a start
 * time with either an end time or a repeat interval, and a TII bit mask, with a length byte before
 * the record and before each variable section.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.CfgFiles.udcp2uf
{
	public class CP_TimeTask
	{
		public byte Index;
		public bool Active;
		public byte Priority;
		public byte CountBuffers;
		public DateTime TimeQuery;
		public DateTime TimeEndQuery;
		public int TimeInterval;
		public BitArray MaskTII;

		public byte[] GetBytes()
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				//запись
				writer.Write(Index);
				// Bit 0 is Active and bit 1 marks a time range (start differs from end). Bits 5-6
				// hold the priority, and bit 7 is always set.
				byte value1 = (byte)(Active.ToInt(false) | (Priority & 3) << 5 | (TimeQuery != TimeEndQuery ? 1 : 0) << 1 | 1 << 7);
				writer.Write(value1);
				writer.Write(CountBuffers);
				// 0x09 and 0x0D count the length byte itself plus two or three four-byte fields,
				// which matches the limits Read checks.
				if (TimeQuery == TimeEndQuery)
				{
					writer.Write((byte)0x09);
					writer.Write(TimeQuery.ToUnixTime());
					writer.Write(TimeInterval);
				}
				else
				{
					writer.Write((byte)0x0D);
					writer.Write(TimeQuery.ToUnixTime());
					writer.Write(TimeEndQuery.ToUnixTime());
					writer.Write(TimeInterval);
				}

				//тии включенные битовые
				int countBytes = MaskTII.Length / 8;
				// The mask is rounded up to whole bytes. For example, 10 bits need 2 bytes and
				// give a mask length byte of 3.
				if (countBytes * 8 < MaskTII.Length)
					countBytes++;

				var bytes = new byte[countBytes];
				MaskTII.CopyTo(bytes, 0);

				writer.Write((byte)(countBytes + 1));
				writer.Write(bytes);

				var data = stream.ToArray();
				// The leading length includes itself, so a record with one time and a 2-byte mask
				// is 16 bytes.
				int countBytesAll = 1 + data.Length;

				return (new byte[] { (byte)countBytesAll }).Concat(data).ToArray();
			}
		}

		public void Read(Stream stream)
		{
			if (stream == null)
				return;
			long pos = stream.Position;
			var reader = new BinaryReader(stream);
			byte length = reader.ReadByte(); //2
			Index = reader.ReadByte(); //3
			byte info = reader.ReadByte(); //4
			Active = (info & 1) > 0;
			Priority = (byte)((info >> 5) & 3);
			CountBuffers = (byte)(reader.ReadByte() & 0x1F); //5

			// When bit 7 is set, the buffer count is read as 0.
			if ((info & 0x80) > 0)
				CountBuffers = 0; //6
			byte lengthTimes = reader.ReadByte(); //7
			if (lengthTimes >= 0x05)
				TimeEndQuery = TimeQuery = reader.ReadInt32().FromUnixTime(); //8

			// Type 1 (a range) reads the end time and then the interval. Any other type reads the
			// interval and skips a fourth field.
			byte type = (byte)((info >> 1) & 0x0F);
			if (type == 1)
			{
				if (lengthTimes >= 0x09)
					TimeEndQuery = reader.ReadInt32().FromUnixTime(); //12
				TimeInterval = lengthTimes >= 0x0D ? reader.ReadInt32() : 0;
			}
			else
			{
				if (lengthTimes >= 0x09)
					TimeInterval = reader.ReadInt32(); //12
				if (lengthTimes >= 0x0D)
					reader.ReadUInt32(); //16
			}
			byte length2 = reader.ReadByte();
			MaskTII = length2 > 1 ? new BitArray(reader.ReadBytes(length2 - 1)) : new BitArray(0);
			// Seeking to the start plus the record length skips any bytes the fields above did not
			// consume, so the stream must be seekable.
			stream.Position = pos + length;
		}
	}
}
