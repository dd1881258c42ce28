/*
 * Models one subblock section of a UF file and converts it to and from bytes. Serialize writes a
 * length, which is one byte or a zero byte followed by a ushort when it exceeds 255. It then
 * writes an address byte packing type and address nibbles, the data, and a CRC16_CCITT_X25 over
 * everything before it. GetPartsFromUf walks a stream's sections in the same layout, unpacking
 * type and address and collecting the data. Filename builds a per-type name from Type and Address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Melnoro.CfgFiles.Common.Wrappers.Uf
{
    /// <summary>
    /// 	Временной субблок. Для хранения прошивок не подходит!
    /// </summary>
    [DebuggerDisplay("Субблок {Type} #A{Address}")]
    public class UfPartCP2 : IUfPart
    {
        #region Fields and Properties			                                                            

        public byte[] FileData { get; set; }
        public byte Address;
        public SubblokType Type;

        /// <summary>
        /// For example, Type TU with Address 3 gives "s_tu_Adr3.bin"; CP2 gets a fixed name
        /// whatever its Address.
        /// </summary>
        public string Filename
        {
            get
            {
                switch (Type)
                {
                    case SubblokType.TIT:
                        return string.Format("s_tit_Adr{0}.bin", Address);
                    case SubblokType.TU:
                        return string.Format("s_tu_Adr{0}.bin", Address);
                    case SubblokType.TS2:
                        return string.Format("s_ts_Adr{0}.bin", Address);
                    case SubblokType.TS3:
                        return string.Format("s_ts3_Adr{0}.bin", Address);
                    case SubblokType.TI:
                        return string.Format("s_ti_Adr{0}.bin", Address);
                    case SubblokType.TII2:
                        return string.Format("s_tii_Adr{0}.bin", Address);
                    case SubblokType.CP2:
                        return "s_cp2.bin";
                    default:
                        return "s_unknown.bin";
                }
            }
        }

        #endregion

        #region Methods (public)                                                                            

        public byte[] Serialize()
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            byte[] data = FileData ?? new byte[0];
            int length = 2 + data.Length + 2; // без размера блока!

            // For example, 10 data bytes give length 14 in one byte. 300 data bytes give length
            // 304, written as 0x00 then 306, so the stored value also counts the zero byte and the
            // ushort bytes.
            if (length <= 255)
            {
                bw.Write((byte) length);
            }
            else
            {
                bw.Write((byte) 0x00);
                bw.Write((ushort) (length + 2));
            }

            // Address is one-based in memory but zero-based in the nibble, so 3 becomes 2, and
            // both 0 and 1 become 0. Only the low four bits of the address and of Type survive the
            // packing into one byte.
            int newAddr = Address > 0 ? Address - 1 : 0;
            // в старом алгоритме для субблоков не было единицы, адрес 0 отвечал 1 субблоку
            var addr = (byte) (((byte) Type << 4) | (newAddr & 0x0F));

            bw.Write(addr);

            bw.Write(data);

            // Длинна блока без CRC
            byte[] arr = ExtensionsCrc.CRC16_CCITT_X25(ms.ToArray());

            bw.Write(arr);
            return ms.ToArray();
        }

        /// <summary>
        /// Интерпретатор для файлов субблоков
        /// </summary>
        public static List<IUfPart> GetPartsFromUf(Stream stream, UfHeader header)
        {
            if (stream == null)
                return null;

            var logger = NLog.LogManager.GetCurrentClassLogger();

            var lst = new List<IUfPart>();

            // A header.LengthData of 10 or less yields an empty list.
            if (header.LengthData <= 10)
                return lst;

            var bw = new BinaryReader(stream);
            for (int curLen = 0; curLen < header.LengthData;)
            {
                long start = stream.Position;

                ushort length = bw.ReadByte(); // Возможно надо 2 байта читать тут.

                int lenData;
                // A zero first byte means a ushort length follows, so the section holds three
                // length bytes, the address byte and two trailing bytes, giving lenData = length -
                // 6. Otherwise one length byte gives length - 4; for example, 14 leaves 10 data
                // bytes.
                if (length == 0)
                {
                    length = bw.ReadUInt16();
                    lenData = length - 6;
                }
                else
                {
                    lenData = length - 4;
                }

                logger.Trace("Секция {0}: позиция={1} длина={2} данных={3}", lst.Count, stream.Position, length, lenData);
                if (lenData >= 0)
                {
                    var s1 = new UfPartCP2();

                    byte addr = bw.ReadByte();
                    // Inverse of Serialize's packing: nibble 2 becomes Address 3, and a data
                    // length of 0 leaves FileData null.
                    s1.Address = (byte) ((addr & 0x0F) + 1); //преобразованиее адреса. 
                    s1.Type = (SubblokType) (addr >> 4);

                    logger.Trace(" Тип={0} Адрес={1}", s1.Type, s1.Address);

                    if (lenData > 0)
                    {
                        s1.FileData = bw.ReadBytes(lenData);
                    }
                    lst.Add(s1);
                }

                bw.ReadByte(); // CRC 8
                bw.ReadByte(); // checker

                stream.Position = start;

                if (length > 2) // 8 бит CRC на блок инверитирован  
                {
                    var buf = new byte[length - 2];
                    stream.Read(buf, 0, length - 2);
                    ExtensionsCrc.CRC16_CCITT_X25(buf);
                }


                // The next section starts at start + length whether or not a part was added; a
                // zero length only advances the counter by 2.
                if (length > 0)
                {
                    stream.Position = start + length;
                    curLen += length;
                }
                else
                {
                    curLen += 2;
                }
            }

            return lst;
        }

        #endregion
    }
}
