/*
 * Holds one TIT threshold, made of a 12-bit value and a timeout byte that carries a direction
 * flag, and reads and writes both packed forms.
 */
using System;
using System.IO;

namespace Melnoro.CfgFiles.udcp2uf
{
	public class CP_TIT_Threshold
	{
		public short Value;
		public byte Timeout;
		public bool ArrowHigh;

		public byte[] GetBytes()
		{
			return BitConverter.GetBytes((ushort)(Value & 0xFFF));
		}

		/// <summary>
		/// Bit 7 marks that another timeout follows. A zero timeout writes 0 with no flags.
		/// </summary>
		public byte TimeoutGetBytes(bool isEndTimeout)
		{
			if (Timeout != 0)
				return (byte)(((Timeout & 0x3F) | (ArrowHigh ? 0x40 : 0)) | (isEndTimeout ? 0 : 0x80));
			return 0;
		}

		public void Read(Stream stream, ref int countThresholds)
		{
			if (stream == null)
				return;
			var reader = new BinaryReader(stream);
			// Two 12-bit values share three bytes, so the caller's counter must start at 0 and be
			// shared across the run. For bytes AB CD EF, the first read gives 0xDAB; the second
			// steps back to CD and gives 0xEFC.
			if (((countThresholds++) & 1) > 0)
			{
				stream.Position--;
				Value = (short)(reader.ReadUInt16() >> 4);
			}
			else
				Value = (short)(reader.ReadInt16() & 0xFFF);
		}

		public bool ReadTimeout(Stream stream)
		{
			if (stream == null)
				return false;
			int info = stream.ReadByte();
			Timeout = (byte)(info & 0x3F);
			ArrowHigh = (info & 0x40) > 0;
			return (info & 0x80) != 0;
		}
	}
}
