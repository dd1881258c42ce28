/*
 * Parses one fixed-size slot of a binary archive into a record. FromStream reads a 4-byte length
 * and rejects out-of-range values. It then reads 49 bytes of little-endian fields and unpacks the
 * packed time and the SFlag bit fields. Whether or not a record is returned, the stream ends
 * maxSize bytes later at the start of the next slot, so callers can loop over slots.
 */
using System;
using System.IO;

namespace Melnoro.CfgFiles.Common.CredentialArchive2arc
{
    public class CredentialArchiveRecord
    {
        /// <summary>
        /// Equals the bytes read after the length field: 2+4+2+1+1+2+2+1+1+8+1+4+4+8+8.
        /// </summary>
        private const int MinDataSize = 49;

        public uint Index { get; set; }
        public uint Len { get; private set; }
        public ushort Devnum { get; private set; }
        public uint TimeVal { get; private set; }
        public DateTime Time { get; private set; }
        public ushort CountRecord { get; private set; }
        public byte COT { get; private set; }
        public DateTime DataDateTime { get; private set; }
        public byte TaskId { get; private set; }
        public byte SubType { get; private set; }
        public ushort DevNumIn { get; private set; }
        public ushort Pinnum { get; private set; }
        public byte GDT { get; private set; }

        public byte SFlag { get; private set; }
        public EIndicationType IndicationType { get; private set; }
        public ETypeTarifs TarifType { get; private set; }
        public bool IsNotFull { get; private set; }
        public bool IsWinter { get; private set; }
        public uint PeriodS { get; private set; }
        public uint Pokx { get; private set; }
        public Double Pokv { get; private set; }
        public Double Pokz { get; private set; }

        public static CredentialArchiveRecord FromStream(Stream stream, uint maxSize)
        {
            // If fewer than maxSize bytes remain, the method returns null and leaves the position
            // untouched.
            if (stream == null || stream.Length - stream.Position < maxSize)
                return null;

            var reader = new BinaryReader(stream);
            var lenVal = reader.ReadUInt32();
            if (lenVal < MinDataSize || lenVal > maxSize - 4)
            {
                // A bad length skips the rest of the slot, so this null means "skip this slot"
                // rather than end of data.
                stream.Seek(maxSize - 4, SeekOrigin.Current);
                return null;
            }

            var rec = new CredentialArchiveRecord {
                Len = lenVal,
                Devnum = reader.ReadUInt16(),
                TimeVal = reader.ReadUInt32()
            };
            rec.Time = GetDateTime((int) rec.TimeVal);
            rec.CountRecord = reader.ReadUInt16();
            rec.TaskId = reader.ReadByte();
            rec.SubType = reader.ReadByte();
            rec.DevNumIn = reader.ReadUInt16();
            rec.Pinnum = reader.ReadUInt16();
            rec.GDT = reader.ReadByte();
            rec.COT = reader.ReadByte();
            // Eight bytes are consumed and discarded.
            reader.ReadUInt64();
            rec.SFlag = reader.ReadByte();
            rec.PeriodS = reader.ReadUInt32();
            rec.Pokx = reader.ReadUInt32();
            rec.Pokv = reader.ReadDouble();
            rec.Pokz = reader.ReadDouble();
            rec.IndicationType = GetIndicationType(rec.SFlag);
            rec.TarifType = GetTarifType(rec.SFlag);
            rec.IsNotFull = GetIsNotFull(rec.SFlag);
            rec.IsWinter = GetIsWinter(rec.SFlag);

            // Len is not used for positioning; the slot size alone decides where the next record
            // begins.
            stream.Seek(maxSize - 4 - MinDataSize, SeekOrigin.Current);
            return rec;
        }

        /// <summary>
        /// Bit layout from low to high is seconds 6, minutes 6, hours 5, day 5, month 4 and years
        /// since 2000 6; a zero day or month makes the DateTime constructor throw.
        /// </summary>
        private static DateTime GetDateTime(int ttime4bValue)
        {
            //разбираем значение
            int sec = (ttime4bValue & 0x3F); //секунды
            int min = ((ttime4bValue >> 6) & 0x3F); //минуты
            int hour = ((ttime4bValue >> 12) & 0x1F); //часы
            int day = ((ttime4bValue >> 17) & 0x1F);//день
            int mon = ((ttime4bValue >> 22) & 0x0F);//месяц
            int year = ((ttime4bValue >> 26) & 0x3F);//год

            //полученные переменные записываем в дату и время
            return new DateTime(2000 + year, mon, day, hour, min, sec);
        }

        /// <summary>
        /// In SFlag, bits 0-2 give the indication type, bit 3 the not-full flag, bit 4 the winter
        /// flag and bits 5-7 the tariff type.
        /// </summary>
        private static EIndicationType GetIndicationType(byte sFlag)
        {
            return (EIndicationType) (sFlag & 0x07);
        }

        private static ETypeTarifs GetTarifType(byte sFlag)
        {
            return (ETypeTarifs)((sFlag >> 5) & 0x07);
        }

        private static bool GetIsNotFull(byte sFlag)
        {
            return ((sFlag >> 3) & 0x01) == 1;
        }

        private static bool GetIsWinter(byte sFlag)
        {
            return ((sFlag >> 4) & 0x01) == 1;
        }
    }
}
