using System;
using System.IO;
using System.Linq;
using System.Collections;

namespace Melnoro.CfgFiles.CntCfg
{
    /// <summary>
    /// Holds a raw binary memory image in BodyFile and reads or writes values at byte or bit
    /// offsets within it.
    /// </summary>
    public class MemBinFile
    {
        // Считывает часть файловых данных в виде значения
        public static T ReadFromMem<T>(byte[] source, int offsetBytes, int lenBytes)
        {
            //Конвертируем считанную битовую последовательность в целевой тип данных
            return (T)Convert.ChangeType(BytesToValue(ReadFromMem(source, offsetBytes, lenBytes), typeof(T)), typeof(T));
        }
        // Builds a value of the given type from its BitConverter byte image
        private static object BytesToValue(byte[] bytes, Type type)
        {
            byte[] buf = new byte[Math.Max(bytes.Length, 8)];
            Array.Copy(bytes, buf, bytes.Length);
            if (type == typeof(byte)) return buf[0];
            if (type == typeof(sbyte)) return unchecked((sbyte)buf[0]);
            if (type == typeof(bool)) return BitConverter.ToBoolean(buf, 0);
            if (type == typeof(short)) return BitConverter.ToInt16(buf, 0);
            if (type == typeof(ushort)) return BitConverter.ToUInt16(buf, 0);
            if (type == typeof(int)) return BitConverter.ToInt32(buf, 0);
            if (type == typeof(uint)) return BitConverter.ToUInt32(buf, 0);
            if (type == typeof(long)) return BitConverter.ToInt64(buf, 0);
            if (type == typeof(ulong)) return BitConverter.ToUInt64(buf, 0);
            if (type == typeof(float)) return BitConverter.ToSingle(buf, 0);
            if (type == typeof(double)) return BitConverter.ToDouble(buf, 0);
            return bytes;
        }
        // Считывает часть файловых данных в виде последовательности байт
        public static byte[] ReadFromMem(byte[] source, int offsetBytes, int lenBytes)
        {
            // A zero length is rejected along with a negative offset, so an empty read always
            // throws instead of returning an empty array.
            if (offsetBytes < 0 || lenBytes <= 0)
                throw new Exception(messageAccessMemory);
            // With a valid range, for example a 10-byte source, offset 8 and length 2, the read is
            // allowed; offset 8 and length 3 throws.
            if ((offsetBytes + lenBytes) > source.Count())
                throw new Exception(messageAccessMemory);
            byte[] res = new byte[lenBytes];
            Array.Copy(source, offsetBytes, res, 0, lenBytes);
            return res;
        }
        // Считывает часть файловых данных в виде последовательности бит
        public static BitArray ReadBitsFromMem(byte[] source, int offsetBits, int lenBits)
        {
            // Bits are numbered least significant first within each byte, as BitArray does: bit 9
            // is bit 1 of byte 1.
            if (offsetBits < 0 || lenBits <= 0)
                throw new Exception(messageAccessMemory);
            // The bound is in bits: a 2-byte source allows offset plus length up to 16.
            if ((lenBits + offsetBits) > (source.Length * 8))
                throw new Exception(messageAccessMemory);
            BitArray ba_res = new BitArray(lenBits);
            BitArray ba_source = new BitArray(source);
            for (int i = 0; i < lenBits; i++)
                ba_res.Set(i, ba_source.Get(i + offsetBits));
            return ba_res;
        }

        // Возвращает необходимое количество бит из целого числа
        protected static BitArray GetBitsFromInt(int value, int countBits)
        {
            // BitConverter gives the platform byte order, little-endian on usual hardware, so the
            // low bits of the value come first.
            return GetBitsFromBytes(BitConverter.GetBytes(value), countBits);
        }
        // Возвращает необходимое количество бит из массива байт
        protected static BitArray GetBitsFromBytes(byte[] bytes, int countBits)
        {
            // countBits must not exceed bytes.Length * 8, or the indexer throws.
            BitArray srcBits = new BitArray(bytes);
            BitArray retBits = new BitArray(countBits);
            for (int i = 0; i < countBits; i++)
                retBits[i] = srcBits[i];
            return retBits;
        }

        // Записывает переменную высотой type.Size байт в определенное место файловых данных
        protected void WriteType(byte[] dest, int offsetBytes, double value)
        {
            // All the WriteType overloads write the BitConverter byte image of the value, so the
            // width is the size of the argument's type: 8 bytes for double, 2 for short.
            WriteBytes(dest, offsetBytes, BitConverter.GetBytes(value));
        }
        // Записывает переменную высотой type.Size байт в определенное место файловых данных
        protected void WriteType(byte[] dest, int offsetBytes, float value)
        {
            WriteBytes(dest, offsetBytes, BitConverter.GetBytes(value));
        }
        // Записывает переменную высотой type.Size байт в определенное место файловых данных
        protected void WriteType(byte[] dest, int offsetBytes, byte value)
        {
            WriteBytes(dest, offsetBytes, new byte[] { value });
        }
        // Записывает переменную высотой type.Size байт в определенное место файловых данных
        protected void WriteType(byte[] dest, int offsetBytes, short value)
        {
            WriteBytes(dest, offsetBytes, BitConverter.GetBytes(value));
        }
        // Записывает переменную высотой type.Size байт в определенное место файловых данных
        protected void WriteType(byte[] dest, int offsetBytes, ushort value)
        {
            WriteBytes(dest, offsetBytes, BitConverter.GetBytes(value));
        }
        // Записывает переменную высотой type.Size байт в определенное место файловых данных
        protected void WriteType(byte[] dest, int offsetBytes, uint value)
        {
            WriteBytes(dest, offsetBytes, BitConverter.GetBytes(value));
        }
        // Записывает переменную высотой type.Size байт в определенное место файловых данных
        protected void WriteType(byte[] dest, int offsetBytes, int value)
        {
            WriteBytes(dest, offsetBytes, BitConverter.GetBytes(value));
        }
        // Записывает булевское значение в определенное место файловых данных
        protected void WriteBool(byte[] dest, int offsetBits, bool value)
        {
            // Writes exactly one bit, leaving the other seven bits of that byte unchanged.
            WriteBits(dest, offsetBits, new BitArray(new bool[] { value }));
        }
        // Записывает последовательность байт в определенное место файловых данных
        protected static void WriteBytes(byte[] dest, int offsetBytes, byte[] byteVal)
        {
            // A negative offset is not checked here and fails later with an index exception
            // instead.
            if ((byteVal.Length + offsetBytes) > dest.Length)
                throw new Exception("Попытка записать данные за пределом файловых данных");
            foreach (byte b in byteVal)
                dest[offsetBytes++] = b;
        }
        // Записывает последовательность бит в определенное место файловых данных
        protected static void WriteBits(byte[] dest, int offsetBits, BitArray bitVal)
        {
            // The whole buffer is expanded to bits and copied back, so the cost grows with the
            // buffer size and not with the size of the write.
            if ((bitVal.Length + offsetBits) > (dest.Length * 8))
                throw new Exception("Попытка записать данные за пределом файловых данных");
            //Конвертируем массив байт в массив бит
            BitArray ba_dest = new BitArray(dest);
            //Перезаписываем последовательность бит в полученном массиве
            for (Int32 i = 0; i < bitVal.Length; i++)
                ba_dest.Set(i + offsetBits, bitVal[i]);
            //Помещаем полученную последовательность в буфер    
            ba_dest.CopyTo(dest, 0);
        }
        // Считываем данные шлюза из файла
        public bool LoadFile(string filename)
        {
            try
            {
                // A missing file, like any read error, gives false and leaves BodyFile as it was.
                if (!File.Exists(filename)) return false;
                BodyFile = File.ReadAllBytes(filename);
                return true;
            }
            catch { return false; }
        }
        // Записываем данные шлюза в файл
        public bool SaveFile(string filename)
        {
            try
            {
                // A bare file name has no directory part, so no directory is created and the file
                // goes to the current directory.
                string directoryPath = Path.GetDirectoryName(filename);
                if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                    Directory.CreateDirectory(directoryPath);
                // FileMode.Create truncates an existing file. If Write throws, Close is skipped
                // and the handle stays open until finalization.
                var file = new BinaryWriter(File.Open(filename, FileMode.Create));
                file.Write(BodyFile);
                file.Close();
                return true;
            }
            catch { return false; }
        }

        private const string messageAccessMemory = "Попытка считать данные за пределом файловых данных";
        protected byte[] BodyFile;
    }
}
