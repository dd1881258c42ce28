/*
 * Reads and writes a binary container whose fixed header carries a type, a state, a six-byte MAC,
 * a validity window, the payload length and a CRC, followed by serialized parts. UfHeader encodes
 * and checks that header; UfParser builds the container from its IUfPart list or loads one from
 * disk, choosing the part parser from the header's type and handing it the stream positioned just
 * after the header. Saving serializes the parts first so the header can carry their total length.
 */
namespace Melnoro.CfgFiles.Common.Wrappers.Uf
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Text;
  using NLog;
  using static Melnoro.CfgFiles.Common.Extensions;

  [DebuggerDisplay("Type={TypeConfig} State={State} Len={LengthData}")]
  public class UfHeader
  {
    public TypeUf TypeConfig;

    public StateUf State;

    public int LengthData;

    /// <summary>
    /// Only the first six bytes are written; a shorter value is padded with zeros.
    /// </summary>
    public byte[] MAC;

    /// <summary>
    /// Read takes the first byte as the header length; the fields written here take 29 bytes,
    /// followed by the CRC that Read checks as two bytes.
    /// </summary>
    public byte[] GetBytes()
    {
      MemoryStream memoryArray = new MemoryStream();
      BinaryWriter bw = new BinaryWriter(memoryArray);

      bw.Write((byte)31);
      // The state byte depends only on whether LengthData is zero, so LengthData must be set
      // before calling.
      bw.Write(LengthData == 0 ? (byte)0x47 : (byte)0x89);
      bw.Write((byte)TypeConfig);
      bw.Write(new byte[7]);
      var mac = new byte[6];
      if (MAC != null)
      {
        Array.Copy(MAC, 0, mac, 0, Math.Min(6, MAC.Length));
      }
      bw.Write(mac);
      // Validity window: a fixed start time, and uint.MaxValue as the end.
      bw.Write((uint)new System.DateTime(2000, 1, 1).ToUnixTime());
      bw.Write(uint.MaxValue);

      bw.Write(LengthData);
      bw.Write((byte)0);

      // The CRC covers every byte written so far, so it has to be the last field.
      var crc = memoryArray.ToArray().CRC16_CCITT_X25();
      bw.Write(crc);

      return memoryArray.ToArray();
    }

    /// <summary>
    /// Expects the header at the start of a seekable stream: it seeks to 0 to recompute the CRC
    /// over the first hlen-2 bytes, then leaves the stream at offset hlen, where the part parsers
    /// begin. Returns hlen on success, -1 when the stored CRC differs and 0 for a null stream; the
    /// fields are filled in before the CRC check either way.
    /// </summary>
    public int Read(Stream stream)
    {
      if (stream == null)
      {
        return 0;
      }

      BinaryReader br = new BinaryReader(stream);

      byte hlen = br.ReadByte();
      State = (StateUf)br.ReadByte();
      TypeConfig = (TypeUf)br.ReadByte();
      br.ReadBytes(7);
      MAC = br.ReadBytes(6);
      DateTime startDate = ExtensionsTime.FromUnixTime(br.ReadInt32());
      DateTime endDate = ExtensionsTime.FromUnixTime(br.ReadInt32());
      LengthData = br.ReadInt32();
      br.ReadByte();
      byte cs1 = br.ReadByte();
      byte cs2 = br.ReadByte();

      stream.Seek(0, SeekOrigin.Begin);
      byte[] crcRec = br.ReadBytes(hlen - 2).CRC16_CCITT_X25();
      // The stored bytes are compared in order, the first checksum byte against crcRec[0].
      bool successCrc = crcRec[0] == cs1 && crcRec[1] == cs2;

      stream.Seek(hlen, SeekOrigin.Begin);
      Logger logger = LogManager.GetCurrentClassLogger();
      logger.Trace(
        $"UD контейнер {this.TypeConfig} {(State == StateUf.Empty ? "пустой" : State == StateUf.Present ? "с данными" : State.ToString("X"))}: заголовок={hlen} данных={LengthData}");

      logger.Trace(
        $" Разрешение: MAC={MAC[0]:X2}{MAC[1]:X2}{MAC[2]:X2}{MAC[3]:X2}{MAC[4]:X2}{MAC[5]:X2} [{startDate}]-[{endDate}]");

      logger.Trace($" CRC: {cs2:X2}{cs1:X2}{(successCrc ? "=" : "!=")}{crcRec[1]:X2}{crcRec[0]:X2}");
      if (!successCrc)
      {
        return -1;
      }

      return hlen;
    }
  }

  /// <summary>
  /// TypeConfig and Data form the whole state; LoadFile replaces both, and the save methods write
  /// TypeConfig into the header followed by each part's serialized bytes in list order.
  /// </summary>
  [DebuggerDisplay("Uf-пакет {TypeConfig} Устройств={Data.Count}")]
  public class UfParser
  {
    /// <summary>
    /// Тип данных пакета
    /// </summary>
    public TypeUf TypeConfig;

    /// <summary>
    /// Данные пакета
    /// </summary>
    public IList<IUfPart> Data;

		public UfParser()
    {
			this.Data = new List<IUfPart>();
		}

    /// <summary>
    /// Сохраняет пакет в файл
    /// </summary>
    /// <param name="filename">
    /// Имя файла для сохранения
    /// </param>
    public bool SaveFile(string filename)
    {
      var directory = Path.GetDirectoryName(filename);
      if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
      {
        Directory.CreateDirectory(directory);
      }

      File.WriteAllBytes(filename, this.SaveToArray().ToArray());
      return true;
    }

    /// <summary>
    /// Сохраняет пакет в поток
    /// </summary>
    public System.IO.Stream SaveToStream()
    {
      // The returned MemoryStream is left positioned at its end, so callers must rewind it before
      // reading, as UfPackage.SavePackage does; its bytes match SaveToArray.
      var stream = new MemoryStream();
      UfHeader header = new UfHeader { TypeConfig = this.TypeConfig, LengthData = 0 };

      var dataParts = new List<byte[]>();
      foreach (var part in this.Data)
      {
        var bytes = part.Serialize();
        dataParts.Add(bytes);
        header.LengthData += bytes.Length;
      }

      var bytesHeader = header.GetBytes();
      stream.Write(bytesHeader, 0, bytesHeader.Length);

      foreach (var bytes in dataParts)
      {
        stream.Write(bytes, 0, bytes.Length);
      }

      return stream;
    }

    /// <summary>
    /// Выделяет из пакета файлов и сохраняет их в заданной директории
    /// </summary>
    /// <param name="filename">Загружаемый файл</param>
    /// <param name="dirSave">директория содержания файлов</param>
    public bool ExtractFiles(string filename, string dirSave)
    {
      // Stops only when loading fails; after one part fails to save the rest are still saved, and
      // any failure makes the result false.
      var success = this.LoadFile(filename);
      if (success)
      {
        foreach (var ufPart in this.Data)
        {
          if(!ufPart.SaveToDir(dirSave))
            success = false;
        }
      }

      return success;
    }

    /// <summary>
    /// Загрузить из файла
    /// </summary>
    public bool LoadFile(string filename)
    {
      if (!File.Exists(filename))
      {
        return false;
      }

      var bytesFile = File.ReadAllBytes(filename);

      MemoryStream stream = new MemoryStream(bytesFile);
      Logger logger = LogManager.GetCurrentClassLogger();
      logger.Trace("UF Загружаем {0}: размер={1}", Path.GetFileName(filename), bytesFile.Count());
      var header = new UfHeader();
      // On a CRC mismatch TypeConfig and Data keep their previous values.
      if (header.Read(stream) < 0)
      {
        return false;
      }

      this.TypeConfig = header.TypeConfig;

      // From here on the old parts are gone even if the type turns out to be unknown, in which
      // case Data stays empty and false is returned.
      this.Data.Clear();
      switch (header.TypeConfig)
      {
        // список CSV-параметров
        case TypeUf.ASUTP:
        case TypeUf.ACCOUNT:
        case TypeUf.TELPO:
        case TypeUf.TM_CP2:
          {
            this.Data = UfPartCsv.GetPartsFromUf(stream, header);
            break;
          }
        // устройства и их конфигурации ТМ-МП04
        case TypeUf.TM_MP04:
          {
            // For TM_MP04, a file name starting with "udmp" selects the CSV part parser instead of
            // the MP04 one.
            if (Path.GetFileName(filename).StartsWith("udmp"))
            {
              this.Data = UfPartCsv.GetPartsFromUf(stream, header);
            }
            else
            {
              this.Data = UfPartMP04.GetPartsFromUf(stream, header);
            }

            break;
          }
        // уставки
        case TypeUf.SB_TS:
        case TypeUf.SB_TI:
        case TypeUf.SB_TU:
        case TypeUf.SB_TIT:
        case TypeUf.SB_TS3:
        case TypeUf.SB_TII2:	
          {
            this.Data = UfPartCP2.GetPartsFromUf(stream, header);
            break;
          }
        default:
          logger.Error("Неизвестный тип уставок {0:X2}", header.TypeConfig);
          return false;
      }

      return true;
    }

    /// <summary>
    /// Same layout as SaveToStream: parts are serialized first so the header's LengthData equals
    /// their total size, then the header bytes are inserted in front.
    /// </summary>
    private byte[] SaveToArray()
    {
      var data = new List<byte>();

      foreach (var part in this.Data)
      {
        data.AddRange(part.Serialize());
      }

      var header = new UfHeader() { TypeConfig = this.TypeConfig, LengthData = data.Count() };
      data.InsertRange(0, header.GetBytes());

      return data.ToArray();
    }
  }
}
