/*
 * Models a UF section describing one module and converts it to and from bytes. Serialize writes a
 * ushort total length, the Devnum, Address, Type and CAN bytes, and the data, with no checksum.
 * GetPartsFromUf reads sections in the same layout until the end of the stream and keeps only
 * those whose CAN and Type pass a range check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Melnoro.CfgFiles.Common.Wrappers.Uf
{
	[DebuggerDisplay("Модуль №{Devnum} {Type} #A{Address} CAN-{CAN}")]
	public class UfPartMP04 : IUfPart
	{
		#region Fields and Properties			                                                            

		public byte[] FileData { get; set; }
		public byte Devnum;
		public byte Address;
		public ModuleType Type;
		public byte CAN;

		/// <summary>
		/// For example, Type TU, Address 5, Devnum 2 and CAN 1 give "m_tu_Adr5_Idx2_CAN1.bin",
		/// because Address fills the first placeholder and Devnum the second.
		/// </summary>
		public string Filename
		{
			get
			{
				switch (Type)
				{
					case ModuleType.TIT:
						return string.Format("m_tit_Adr{1}_Idx{0}_CAN{2}.bin", Devnum, Address, CAN);
					case ModuleType.TU:
						return string.Format("m_tu_Adr{1}_Idx{0}_CAN{2}.bin", Devnum, Address, CAN);
					case ModuleType.TS:
						return string.Format("m_ts_Adr{1}_Idx{0}_CAN{2}.bin", Devnum, Address, CAN);
					case ModuleType.USO:
						return string.Format("m_uso_Adr{1}_Idx{0}_CAN{2}.bin", Devnum, Address, CAN);
					case ModuleType.MP04:
						return "m_mp04.bin";
					default:
						return "m_unknown.bin";
				}
			}
		}

		#endregion

		#region Methods (public)                                                                            

		public byte[] Serialize()
		{
			var ms = new MemoryStream();
			var bw = new BinaryWriter(ms);
			// The length is a ushort that counts its own 2 bytes plus the four id bytes. Data over
			// 65529 bytes cannot be stored in one section.
			var data = FileData ?? new byte[0];
			if (data.Length > ushort.MaxValue - 6)
				throw new InvalidOperationException("Module data is too large for a UF section.");
			bw.Write((ushort)(6 + data.Length)); // длинна
			bw.Write(Devnum);
			bw.Write(Address);
			bw.Write((byte)Type);
			bw.Write(CAN);
			bw.Write(data);
			return ms.ToArray();
		}

		/// <summary>
		/// На входе поток UF-файла с координатами  блоков модулей
		/// </summary>
		public static List<IUfPart> GetPartsFromUf(Stream stream, UfHeader header)
		{
			if (stream == null)
				return null;

			var logger = NLog.LogManager.GetCurrentClassLogger();

			var lst = new List<IUfPart>();

			if (header.LengthData <= 10)
				return lst;

			var bw = new BinaryReader(stream);
			try
			{
				while (stream.Position < stream.Length)
				{
					long start = stream.Position;
					ushort length = bw.ReadUInt16();
					// The length counts its own two bytes and the four id bytes, so 16 leaves 10
					// data bytes, and 0 data bytes leave FileData null.
					int lenData = length - 6;

					logger.Trace("Секция {0}: позиция={1} длина={2} данных={3}", lst.Count, start, length, lenData);
					if (lenData >= 0)
					{
						var s1 = new UfPartMP04
						{
							Devnum = bw.ReadByte(),
							Address = bw.ReadByte(),
							Type = (ModuleType)bw.ReadByte(),
							CAN = bw.ReadByte(),
						};

						logger.Trace(" Тип={0} Адрес={1} ID={2} CAN={3}", s1.Type, s1.Address, s1.Devnum, s1.CAN);

						if (lenData > 0)
						{
							s1.FileData = bw.ReadBytes(lenData);
						}

						// A section is kept only with CAN 0 to 2 and a Type byte of 1 to 4 or of
						// 144 and above. The data is read before this check, so a skipped section
						// still advances the stream.
						if (s1.CAN > 2 || (byte)s1.Type < 1 || ((byte)s1.Type > 4 && (byte)s1.Type < 144))
						{
							logger.Trace(" Пропуск секции");
						}
						else
						{
							lst.Add(s1);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A read past the end or any other failure is logged, and the parts gathered so
				// far are returned.
				logger.Error("Исключение: {0}", ex.Message);
			}

			return lst;
		}

		#endregion
	}
}
