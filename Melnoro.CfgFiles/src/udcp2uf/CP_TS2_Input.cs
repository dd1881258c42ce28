using System.IO;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.CfgFiles.udcp2uf
{
	/// <summary>
	/// Three-byte record for one discrete input.
	/// </summary>
	public class CP_TS2_Input
	{
		public byte Index;
		public byte HoldTime; //время удержания
		public bool PrioHigh;

		public byte[] GetBytes()
		{
			return new[] { Index, HoldTime, (byte) PrioHigh.ToInt(false) };
		}

		public void Read(Stream stream)
		{
			if (stream == null)
				return;

			Index = (byte)stream.ReadByte();
			// The full hold time byte is kept on read.
			HoldTime = (byte)stream.ReadByte();
			PrioHigh = (stream.ReadByte() & 1) > 0;
		}
	}
}
