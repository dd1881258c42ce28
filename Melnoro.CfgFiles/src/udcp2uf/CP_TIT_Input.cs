/*
 * Holds one TIT input's settings and packs them to and from a single configuration byte. It also
 * appends threshold values as 12-bit fields to a bit array.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Melnoro.CfgFiles.udcp2uf
{
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class CP_TIT_Input
	{
		public bool HaveTimeouts;
		public bool Activity;
		public byte Deviation;
		public bool Range5mA;
		public readonly List<CP_TIT_Threshold> Thresholds;

		public CP_TIT_Input()
		{
			Thresholds = new List<CP_TIT_Threshold>();
		}

		/// <summary>
		/// Bits 0-2 hold 0 for an inactive input, 7 for an active input with no thresholds, and
		/// otherwise the threshold count. Bit 3 flags timeouts, bits 4-6 hold the deviation and bit
		/// 7 the 5 mA range. Example: active, two thresholds with one nonzero timeout,
		/// supportTimeouts set, deviation 3 and 5 mA give 2|8|0x30|0x80 = 0xBA.
		/// </summary>
		public byte GetByte(bool supportTimeouts)
		{
			byte value;
			if (Activity == false)
				value = 0;
			else if (Thresholds.Any() == false)
				value = 0x07;
			else
			{
				value = (byte)Thresholds.Count;
				if (supportTimeouts)
					value |= (byte)(Thresholds.Any(thr => thr.Timeout != 0) ? 8 : 0);
			}
			value |= (byte)((Deviation & 7) << 4);
			if (Range5mA)
				value |= 0x80;

			return value;
		}

		public void Read(Stream stream)
		{
			if (stream == null)
				return;

			int info = stream.ReadByte();
			byte type = (byte)(info & 7);

			Activity = type > 0;
			HaveTimeouts = (info & 8) > 0;
			Thresholds.Clear();
			// Counts 5 to 7 leave the input active with no thresholds. Thresholds created here
			// stay empty until their values are read separately.
			if (type >= 1 && type <= 4)
				for (byte i = 0; i < type; i++)
					Thresholds.Add(new CP_TIT_Threshold());

			Deviation = (byte)((info >> 4) & 7);
			Range5mA = (info & 0x80) > 0;
		}

		public void AddThresholds12Bit(BitArray array, CP_TIT_Threshold[] thresholds)
		{
			// New fields start after the existing bits. Each field takes the low 12 bits of a
			// threshold's value, least significant bit first, so two thresholds add 24 bits.
			int startBit = array.Count;
			int thresholdCount = thresholds.Count();
			array.Length = array.Length + thresholdCount * 12;
			for (int i = 0; i < thresholdCount; i++)
			{
				var bits = new BitArray(thresholds[i].GetBytes());
				for (int j = 0; j < 12; j++)
				{
					array[startBit + i * 12 + j] = bits[j];
				}
			}
		}

		private string DebuggerDisplay
		{
			get { return string.Format(@"{0} {1} мА", Activity ? "Активный" : "Отключен", Range5mA ? 5 : 20); }
		}
	}
}
