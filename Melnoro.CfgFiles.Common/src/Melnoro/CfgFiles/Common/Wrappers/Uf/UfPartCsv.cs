/*
 * Models a UF section that carries a named CSV file and converts it to and from bytes. Serialize
 * writes an Int32 section size, a name-block length, the Ident byte, an 8-byte Windows-1251 name,
 * the data and a CRC32 of all preceding bytes. GetPartsFromUf reads sections in that layout,
 * rebuilds the file name with an extension derived from the header's TypeConfig, and logs whether
 * each stored CRC matches. RestoreFlename maps a truncated name back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

namespace Melnoro.CfgFiles.Common.Wrappers.Uf
{
	[DebuggerDisplay("{Filename}: Тип {Ident}")]
	public class UfPartCsv : IUfPart
	{
		#region Fields and Properties			                                                            


		public string Filename { get; set; }
		public byte[] FileData { get; set; }
		public ETypeFile Ident;

		#endregion
		#region Methods (public)                                                                            

		/// <summary>
		/// Сериализиовать секцию файла
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "<Ожидание>")]
		public byte[] Serialize()
		{
			const int daltaCrc = 8;
			// Размер кфг файла(полюса)
			const int lenBlkSize = 8;
			const int lenBlkNameAndIdent = 2;
			const int lenEmpty = 0;

			var ms = new MemoryStream();
			var bw = new BinaryWriter(ms);

			// Both extensions are stripped, so "parameters.0.csv" becomes "parameters"; the name
			// is then cut to 8 bytes or padded with zero bytes.
			string allFilename = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(Filename));
			byte[] mbytes = Encoding.GetEncoding(1251).GetBytes(allFilename);
			var filename = new byte[8];
			Array.Copy(mbytes, 0, filename, 0, Math.Min(mbytes.Count(), 8));
			int lenBlkFlie = lenBlkNameAndIdent + filename.Count(); //значение "2" - прочитан из ПО Полюс, подтверждения нет

			// For example, 100 data bytes give size 8 + 10 + 100 = 118, which is the count the
			// reader later uses to find the data and the next section.
			int size = daltaCrc + lenBlkFlie + (FileData == null ? 0 : FileData.Count());

			bw.Write(size);
			bw.Write((byte)lenBlkFlie);
			bw.Write((byte)Ident);
			bw.Write(filename);
			if (FileData != null)
				bw.Write(FileData);

			// Длинна блока без CRC
			byte[] arr = ExtensionsCrc.CRC32(ms.ToArray());

			bw.Write(arr);
			return ms.ToArray();
		}

		/// <summary>
		/// Интерпретатор блока csv-файлов (parameters.csv, ...)
		/// </summary>
		public static List<IUfPart> GetPartsFromUf(Stream stream, UfHeader header)
		{
			if (stream == null)
				return null;

			var logger = NLog.LogManager.GetCurrentClassLogger();

			var lst = new List<IUfPart>();

			if (header.LengthData <= 10)
				return lst;

			// Типовое расширение .0.csv .1.csv ...
			string fileExtension = String.Format(".{0}.csv", (int)header.TypeConfig - 144);

			// For the extension just built, TypeConfig 145 gives ".1.csv", which is appended to
			// every file name under this header.
			var bw = new BinaryReader(stream);
			long end = header.LengthData;
			for (int curLen = 0; curLen < end;)
			{
				long posOffset = stream.Position;
				int length = bw.ReadInt32();

				byte namelength = bw.ReadByte();
				// The name-block length counts its own byte and the Ident byte, so 10 leaves 8
				// name bytes; with length 118 this leaves 100 data bytes.
				int lengthData = length - 8 - namelength;
				logger.Trace("Секция {0}: позиция={1} длина={2} заголовок={3} данных={4}", lst.Count, posOffset, length, namelength, lengthData);
				if (lengthData >= 0)
				{
					var s1 = new UfPartCsv { FileData = new byte[0] };

					s1.Ident = (ETypeFile)bw.ReadByte();
					s1.Filename = Encoding.GetEncoding(1251).GetString(bw.ReadBytes(namelength - 2)).TrimEnd('\0', '\n') + fileExtension;
					s1.Filename = RestoreFlename(s1.Filename);

					if (lengthData > 0)
					{
						s1.FileData = bw.ReadBytes(lengthData);
					}

					uint crcHwf = bw.ReadUInt32();
					long mhwfPos1 = stream.Position;

					logger.Trace(" ID={0} Файл={1}", s1.Ident, s1.Filename);

					// crc
					stream.Position = posOffset;
					// Recomputes CRC32 over the first length - 4 bytes of the section, then
					// returns the stream to just past the stored CRC.
					uint temp = BitConverter.ToUInt32(ExtensionsCrc.CRC32(bw.ReadBytes(length - 4)), 0);
					logger.Trace(" CRC: {0:X}{1}{2:X2}", crcHwf, crcHwf == temp ? "=" : "!=", temp);
					stream.Position = mhwfPos1;

					// A CRC mismatch is only logged; the part is added either way.
					lst.Add(s1);
				}

				curLen += length;
			}

			return lst;
		}

		#endregion
		#region Methods (private)                                                                           

		/// <summary>
		/// Сервисный метод для выявления оригинального имени файла без проблельных символов
		/// Проверка выявлена на "calculat/ te.csv" в дистрибутиве версии 2.4.21
		/// </summary>
		private static string RestoreFlename(string filenamePartFromUf)
		{
			// The 8-byte name field cuts "calculate" to "calculat", so any name with that prefix
			// is returned as "calculate.csv", without the numbered extension.
			if (filenamePartFromUf.StartsWith("calculat"))
				return "calculate.csv";
			return filenamePartFromUf;
		}

		#endregion
	}
}
