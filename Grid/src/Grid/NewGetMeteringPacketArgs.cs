using System;

namespace Grid
{
	/// <summary>
	/// Аргументы обратного вызова при поступлении новой порции измерений (нового пакета)
	/// </summary>
	public class NewGetMeteringPacketArgs : EventArgs
	{
		public readonly MeteringPacket Packet;

		/// <summary>
		/// The packet is stored as given and may be null.
		/// </summary>
		public NewGetMeteringPacketArgs(MeteringPacket packet)
		{
			Packet = packet;
		}
	}
}
