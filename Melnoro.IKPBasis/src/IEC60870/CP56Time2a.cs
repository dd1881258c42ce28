using System;
using System.Linq;

namespace Melnoro.IKPBasis.IEC60870
{
    /// <summary>
    /// Время CP56Time2a по IEC60870-5-101 стандарту. Протоколы 101 и 104
    /// </summary>
    internal class CP56Time2a
    {
        /// <summary>
        /// Миллисекунды, диапазон 0...999
        /// </summary>
        public ushort Milliseconds;
        /// <summary>
        /// Секунды, диапазон 0...59
        /// </summary>
        public Byte Seconds;
        /// <summary>
        /// Минуты, диапазон 0...59
        /// </summary>
        public Byte Minutes;
        /// <summary>
        /// Часы, диапазон 0...23
        /// </summary>
        public Byte Hour;
        /// <summary>
        /// День, диапазон 1...31
        /// </summary>
        public Byte Day;
        /// <summary>
        /// Месяц, диапазон 1...12
        /// </summary>
        public Byte Month;
        /// <summary>
        /// Год
        /// </summary>
        public ushort Year;
        /// <summary>
        /// Неверно - true, если часы не точные
        /// </summary>
        public bool Invalid;
        /// <summary>
        /// Летнее время - false, если стандартное
        /// </summary>
        public bool Summer;
        /// <summary>
        /// Поле «Резерв» составного объекта телеметрии (CP56Time2a): ЦП - 1, УСПД - 0
        /// </summary>
        public bool TimeDevice;
        /// <summary>
        /// День недели, диапазон 1 (понедельник) – 7(воскресенье)
        /// </summary>
        public Byte WeekDay;

        /// <summary>
        /// Builds a mask of the low 'bits' bits and returns that field after shifting right by
        /// 'offset'. Example: bits=3 gives mask 0b111, and offset=5 then takes bits 5..7.
        /// </summary>
        private Byte GetBits(Byte bt, Int32 offset, Int32 bits)
        {
            var msk = 1;
            // A 'bits' value of 0 or less still leaves a one-bit mask.
            while (bits - 1 > 0)
            {
                msk = (msk << 1) | 0x1;
                bits--;
            }

            if (offset > 0) bt = (Byte)(bt >> offset);

            return (Byte)(bt & msk);
        }


        /// <summary>
        /// Decodes the seven-byte CP56Time2a layout. Any other length returns false and leaves the
        /// fields as they were.
        /// </summary>
        public bool SetData(Byte[] dat)
        {
            if (dat.Count() != GetSize()) return false;

            // The first two bytes hold milliseconds within the minute in little-endian order,
            // split here into seconds and milliseconds. Example: 0x61 0xEA gives 60001, which is
            // 60 s and 1 ms, so Seconds can go past 59 on bad input.
            var ms = BitConverter.ToUInt16(dat, 0);
            Seconds = (Byte)(ms / 1000);
            Milliseconds = (ushort)(ms % 1000);

            Minutes = GetBits(dat[2], 0, 6);
            // Bit 6 of the minute byte is not read.
            Invalid = (GetBits(dat[2], 7, 1) > 0);

            Hour = GetBits(dat[3], 0, 5);
            // Bit 5 of the hour byte is not read.
            TimeDevice = GetBits(dat[3], 6, 1) > 0;
            Summer = GetBits(dat[3], 7, 1) > 0;

            Day = GetBits(dat[4], 0, 5);
            // The top three bits hold the weekday, so 0 comes back when the sender leaves it
            // unset.
            WeekDay = GetBits(dat[4], 5, 3);
            
            Month = GetBits(dat[5], 0, 4);

            // Only the low seven bits of the year byte (0..99) are passed on for conversion to a
            // full year.
            Year = ExtensionsTime.GET_YEAR_CONSIDER_1970(GetBits(dat[6], 0, 7));

            return true;
        }

        public static Int32 GetSize()
        {
            return 7;
        }

        public override string ToString()
        {
            return $"{Day:d2}.{Month:d2}.{Year:d4} {Hour:d2}:{Minutes:d2}:{Seconds:d2}.{Milliseconds:d3}";
        }

        /// <summary>
        /// Конвертация в DateTime
        /// </summary>
        /// <returns></returns>
        public System.DateTime ToDateTime()
        {
            // A zero month or day cannot form a DateTime, so MinValue marks an empty timestamp.
            // Other out-of-range fields, such as Seconds above 59, still throw here.
            if (Month == 0 || Day == 0) return System.DateTime.MinValue;

            return new System.DateTime(Year, Month, Day, Hour, Minutes, Seconds, Milliseconds);
        }
    }
}
