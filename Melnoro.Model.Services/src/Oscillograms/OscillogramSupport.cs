/*
 * Decodes binary oscillogram files and turns them into per-channel sample lists. GetOscHeader
 * reads the fixed 116-byte header and advances a shared `ref position` cursor. The header's
 * OscType, TypeVal and Delta then decide which OSCIL_* record reader AnalogDataProcessing calls
 * for each sample, so records are read in file order from the same cursor. DiscreteDataProcessing
 * must start where the analog pass stopped: it reads one initial-state byte per discrete channel,
 * then CountRecD timestamped switch records. OscStartCauses and the ToString helpers build display
 * text from the header's source and cause bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Grid;
using System.Globalization;using System.CodeDom;

namespace Melnoro.Model.Services.Oscillograms
{
    /// <summary>
    /// Pairs a channel name with a channel number. Both constructors leave Channel at 0, so callers
    /// set it themselves.
    /// </summary>
    public class OscillogramChannelName
    {
        public OscillogramChannelName() { }
        public OscillogramChannelName(string name)
        {
            Name = name;
        }
        public string Name { get; set; }
        public uint Channel { get; set; }
    }

    /// <summary>
    /// Extension and helper methods that read each binary record type. Every reader takes the
    /// buffer and a `ref position` cursor and moves the cursor past what it consumed, so calls must
    /// follow the file's byte order.
    /// </summary>
    public static class OscillogramExtensions
    {
        #region Формат файла осциллограмм (cfg + dat)
        /// <summary>
        ///               FileOscillogram (внутри cfg)
        /// |----------------|----------------|-----------------|
        /// |  сигнал А_1    |  сигнал А_2    |  сигнал D_1     |
        /// |----------------|----------------|-----------------|
        /// |                |                |                 |
        /// |                |                |                 |
        /// |                |                |                 |
        ///        файл dat
        /// </summary>
        const string OscTypeSMP_RU = "Осциллограмма";
        const string OscTypeRMS_RU = "Огибающая";

        const string OscTypeSMP_EN = "Oscillogram";
        const string OscTypeRMS_EN = "Envelope";

        const string OscTypeSMPShort_EN = "osc";
        const string OscTypeRMSShort_EN = "rms";

        /// <summary>
        /// Each fractional-time field in the header is stored in nanoseconds; dividing by this
        /// yields whole milliseconds, and any remainder is dropped.
        /// </summary>
        const int NanosecondsInMillisecond = 1000000;
        public const int MicrosecondsInMillisecond = 1000;

        #endregion Формат файла осциллограмм (cfg + dat)

        /// <summary>
        /// Gives the English name of an oscillogram type, or the short form when isShortFormat is
        /// true. Any other enum value yields an empty string.
        /// </summary>
        public static string ToStringTypeEN(this OscType type, bool isShortFormat = false)
        {
            switch (type)
            {
                case OscType.otSMP: return (isShortFormat) ? OscTypeSMPShort_EN : OscTypeSMP_EN;
                case OscType.otRMS: return (isShortFormat) ? OscTypeRMSShort_EN : OscTypeRMS_EN;
                default: return String.Empty;
            }
        }

        /// <summary>
        /// Gives the Russian name of an oscillogram type. Values other than otSMP and otRMS yield
        /// an empty string.
        /// </summary>
        public static string ToStringType(this OscType type)
        {
            switch (type)
            {
                case OscType.otSMP: return OscTypeSMP_RU;
                case OscType.otRMS: return OscTypeRMS_RU;
                default: return String.Empty;
            }
        }
        /// <summary>
        /// Indexed directly by the header's source byte. Indexes 0 and 1 are empty, so for those
        /// sources the text comes from the cause table.
        /// </summary>
        static readonly string[] Sources = {
            "",
            "",
            "CAN",
            "Вручную",
            "АСУ",
            "WEB",
            "По питанию",
            "ЛС",
            "61850",
            "Дельта",
            "Порог 1",
            "Порог 2",
            "Порог 3",
            "Порог 4"
        };

        /// <summary>
        /// Indexed by the cause byte and holds 74 entries. Empty slots leave the text unchanged
        /// when OscStartCauses appends them.
        /// </summary>
        static readonly string[] COTs = {
            "", "", "", "", "", "", "", "", "", "",
            "", "", "", "", "", "",
            "Порог Ia",
            "Порог Ua",
            "Порог Ib",
            "Порог Ub",
            "Порог Ic",
            "Порог Uc",
            "Порог",

            "","","","",

            "","","","","","","","","",
            "Дельта Ia",
            "Дельта Ua",
            "Дельта Ib",
            "Дельта Ub",
            "Дельта Ic",
            "Дельта Uc",
            "Дельта",

            "","","","",

            "","","","","","","","","","",
            "ТС1", "ТС2", "ТС3", "ТС4", "ТС5", "ТС6", "ТС7", "ТС8",
            "",
            "2xTC1", "2xTC2", "2xTC3", "2xTC4", "", "", "", ""
        };
        /// <summary>
        /// Indexed by the cause byte when the source is 9 or above, which holds 34 entries. The
        /// chosen entry is appended in parentheses.
        /// </summary>
        static readonly string[] COTsDelta = {
            "Ia", "Ua", "Ib", "Ub", "Ic", "Uc", "In", "Sa", "Sb", "Sc", "Pa", "Pb", "Pc",
            "Qa", "Qb", "Qc", "Uab", "Ubc", "Uca", "F", "CosA", "CosB", "CosC", "P", "Q", "S",
            "T", "Cos", "I1", "I2", "I0", "U1", "U2", "U0"
        };

        /// <summary>
        /// Builds the start-cause text in up to four steps: source name, CAN bracket, cause name,
        /// and delta suffix. Example: source 9, cause 0, addrCAN 0 gives Sources[9] with no cause
        /// text, because the result is not blank and addrCAN is 0, and then " (Ia)" is appended. A
        /// source outside the table starts from an empty string, so the cause name is appended
        /// instead.
        /// </summary>
        public static string OscStartCauses(byte source, byte cause, byte addrCAN)
        {
            string res = String.Empty;
            if (0 <= source && source < Sources.Length)
                res = Sources[source];
            // For source 2 the bracket shows addrCAN when it is non-zero, otherwise the cause. For
            // example, cause 5 with addrCAN 0 appends "[ 5]".
            if (source == 2) res += String.Format("[ {0}]", (addrCAN > 0) ? addrCAN : cause);
            // The cause name is added only when nothing readable has been built yet, or when a CAN
            // address is present.
            if (string.IsNullOrWhiteSpace(res) || addrCAN != 0)
                if (0 <= cause && cause < COTs.Length)
                    res += COTs[cause];
            // This check is independent of the ones above, so a source of 9 or more can receive
            // both a cause name and the parenthesised delta channel.
            if (source >= 9 && 0 <= cause && cause < COTsDelta.Length)
                res += " (" + COTsDelta[cause] + ")";
            return res;
        }

        /// <summary>
        /// Reads one record with a type byte followed by little-endian 16-bit values, using the
        /// platform byte order of BitConverter. Only maxValuesSize values are read, clamped to 15,
        /// and the remaining slots stay 0. For example, maxValuesSize 4 consumes 9 bytes.
        /// </summary>
        internal static OSCIL_DMA_SHORT GetOscilDMAShort(byte[] data, ref int position, int maxValuesSize = 15)
        {
            // Returns null without moving the cursor when fewer bytes remain than the clamped
            // record size. The AnalogDataProcessing loop treats this as end of data.
            if (data.IsNullOrEmpty() || data.Length - position < OSCIL_DMA_SHORT.SizeDependingOn(maxValuesSize)) return null;
            var record = new OSCIL_DMA_SHORT();
            try
            {
                record.type_record = data[position];
                position++;
                for (int k = 0; k < record.values.Length && k < maxValuesSize; k++)
                {
                    record.values[k] = BitConverter.ToInt16(data, position);
                    position += 2;
                }
            }
            catch (ArgumentException)
            {
                // If reading fails partway, the cursor stays wherever it had reached while null is
                // returned.
                return null;
            }
            return record;
        }

        /// <summary>
        /// Same layout as the short reader, but each value is a 4-byte float. For example, 4
        /// channels consume 1 + 16 = 17 bytes.
        /// </summary>
        internal static OSCIL_DMA_FLOAT GetOscilDMAFloat(byte[] data, ref int position, int maxValuesSize = 15)
        {
            if (data.IsNullOrEmpty() || data.Length - position < OSCIL_DMA_FLOAT.SizeDependingOn(maxValuesSize)) return null;
            var record = new OSCIL_DMA_FLOAT();
            try
            {
                record.type_record = data[position];
                position++;
                for (int k = 0; k < record.values.Length && k < maxValuesSize; k++)
                {
                    record.values[k] = BitConverter.ToSingle(data, position);
                    position += 4;
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
            return record;
        }

        /// <summary>
        /// Reads a packed 12-bit record as raw bytes. The first maxValuesSize bytes hold the high 8
        /// bits of each channel, and the following bytes hold two 4-bit low parts each.
        /// AnalogDataProcessing reassembles the values.
        /// </summary>
        internal static OSCIL_DMA_12BIT GetOscilDMA12Bit(byte[] data, ref int position, int maxValuesSize = 15)
        {
            if (data.IsNullOrEmpty() || data.Length - position < OSCIL_DMA_12BIT.SizeDependingOn(maxValuesSize)) return null;
            var record = new OSCIL_DMA_12BIT();
            try
            {
                record.type_record = data[position];
                position++;
                // Copies every byte after the type byte. For 4 channels, SizeDependingOn gives 1 +
                // 4 + 2 = 7, so 6 data bytes are read: 4 high bytes followed by 2 low-nibble
                // bytes.
                for (int k = 0; k < record.values.Length && k < OSCIL_DMA_12BIT.SizeDependingOn(maxValuesSize) - 1; k++)
                {
                    record.values[k] = data[position];
                    position++;
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
            return record;
        }

        /// <summary>
        /// Reads a type byte followed by one unsigned byte per channel, clamped to 15 channels.
        /// </summary>
        internal static OSCIL_DMA_CHAR GetOscilDMAChar(byte[] data, ref int position, int maxValuesSize = 15)
        {
            if (data.IsNullOrEmpty() || data.Length - position < OSCIL_DMA_CHAR.SizeDependingOn(maxValuesSize)) return null;
            var record = new OSCIL_DMA_CHAR();
            try
            {
                record.type_record = data[position];
                position++;
                for (int k = 0; k < record.values.Length && k < maxValuesSize; k++)
                {
                    record.values[k] = data[position];
                    position++;
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
            return record;
        }

        /// <summary>
        /// Reads an envelope record that has its own time step. After the type byte comes a 4-byte
        /// microsecond increment and then one float per channel. AnalogDataProcessing adds that
        /// increment to the running sample time.
        /// </summary>
        internal static OSCIL_RMS_US GetOscilRMSUS(byte[] data, ref int position, int maxValuesSize = 15)
        {
            if (data.IsNullOrEmpty() || data.Length - position < OSCIL_RMS_US.SizeDependingOn(maxValuesSize)) return null;
            var record = new OSCIL_RMS_US();
            try
            {
                record.header_type_record = data[position];
                position++;
                record.header_inc_us = BitConverter.ToUInt32(data, position);
                position += 4;
                for (int k = 0; k < record.values.Length && k < maxValuesSize; k++)
                {
                    record.values[k] = BitConverter.ToSingle(data, position);
                    position += 4;
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
            return record;
        }

        /// <summary>
        /// Reads an envelope record without a time field: a type byte followed by one float per
        /// channel. The caller then uses a fixed time step.
        /// </summary>
        internal static OSCIL_RMS_NO_TIME GetOscilRMSNoTime(byte[] data, ref int position, int maxValuesSize = 15)
        {
            if (data.IsNullOrEmpty() || data.Length - position < OSCIL_RMS_NO_TIME.SizeDependingOn(maxValuesSize)) return null;
            var record = new OSCIL_RMS_NO_TIME();
            try
            {
                record.header_type_record = data[position];
                position++;
                for (int k = 0; k < record.values.Length && k < maxValuesSize; k++)
                {
                    record.values[k] = BitConverter.ToSingle(data, position);
                    position += 4;
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
            return record;
        }

        /// <summary>
        /// Reads an 8-byte discrete event: 4-byte Unix seconds, 2-byte milliseconds, a channel
        /// index byte and a state byte. Returns null when fewer than 8 bytes remain.
        /// </summary>
        internal static OSCIL_TS GetOscilTS(byte[] data, ref int position)
        {
            if (data.IsNullOrEmpty() || data.Length - position < OSCIL_TS.Size) return null;
            var record = new OSCIL_TS();
            try
            {
                record.ut = BitConverter.ToUInt32(data, position);
                position += 4;
                record.ms = BitConverter.ToUInt16(data, position);
                position += 2;
                record.TsIndex = data[position];
                position++;
                record.state = data[position];
                position++;
            }
            catch (ArgumentException)
            {
                return null;
            }
            return record;
        }

        /// <summary>
        /// Чтение заголовка осциллограммы
        /// </summary>
        public static OscillogramHeader GetOscHeader(this byte[] data, ref int position)
        {
            // The field reads below consume exactly Size bytes: 52 name + 4 + 8 coefficients + 24
            // times + 8 rate/count + 6 bytes + 2 + 2 + 8 reserved + 2 CRC = 116.
            if (data.IsNullOrEmpty() || data.Length - position < OscillogramHeader.Size) return null;
            var header = new OscillogramHeader();
            try
            {
                //1-52  Имя объекта
                byte[] bayNameBytes = new byte[OscillogramHeader.BayNameSize];
                Array.Copy(data, position, bayNameBytes, 0, OscillogramHeader.BayNameSize);
                // The name bytes are decoded as code page 1251, and trailing NUL padding is
                // removed. SetBayName then turns blank names into an empty string.
                header.SetBayName(Encoding.GetEncoding(1251).GetString(bayNameBytes).TrimEnd('\0'));
                position += OscillogramHeader.BayNameSize;

                header.Version = data[position];
                position++;
                byte source = data[position];
                position++;
                byte cause = data[position];
                position++;
                byte addrCAN = data[position];
                position++;
                header.Source = new SourceCause(source, cause, addrCAN);

                header.KuPrimary = BitConverter.ToUInt16(data, position);
                position += 2;
                header.KuSecondary = BitConverter.ToUInt16(data, position);
                position += 2;
                header.KiPrimary = BitConverter.ToUInt16(data, position);
                position += 2;
                header.KiSecondary = BitConverter.ToUInt16(data, position);
                position += 2;

                //Время: секунды Unix + наносекунды
                uint startSeconds = BitConverter.ToUInt32(data, position);
                position += 4;
                // Example: a nanosecond field of 1,500,000 gives 1 ms, so sub-millisecond
                // precision is lost.
                uint startMilliseconds = BitConverter.ToUInt32(data, position) / NanosecondsInMillisecond;
                position += 4;
                // Builds the time from a 1970-01-01 DateTime with unspecified Kind plus the
                // seconds and milliseconds read. The same pattern is used for trigger and end
                // times.
                header.TimeStart = new DateTime(1970, 1, 1).AddSeconds(startSeconds).AddMilliseconds(startMilliseconds);

                uint triggerSeconds = BitConverter.ToUInt32(data, position);
                position += 4;
                uint triggerMilliseconds = BitConverter.ToUInt32(data, position) / NanosecondsInMillisecond;
                position += 4;
                header.TimeTrigger = new DateTime(1970, 1, 1).AddSeconds(triggerSeconds).AddMilliseconds(triggerMilliseconds);

                uint endSeconds = BitConverter.ToUInt32(data, position);
                position += 4;
                uint endMilliseconds = BitConverter.ToUInt32(data, position) / NanosecondsInMillisecond;
                position += 4;
                header.TimeEnd = new DateTime(1970, 1, 1).AddSeconds(endSeconds).AddMilliseconds(endMilliseconds);

                // The sample rate and the analog sample count go into private fields.
                // num_samples_a later caps the count according to the oscillogram type.
                header.SetSampleRate(BitConverter.ToUInt32(data, position));
                position += 4;
                header.SetNumberSamplesA(BitConverter.ToUInt32(data, position));
                position += 4;

                //Бит 0 - наличие дельты времени, остальные - тип осциллограммы
                byte flags = data[position];
                // Bit 0 says whether envelope records carry their own time step, which selects
                // OSCIL_RMS_US over OSCIL_RMS_NO_TIME. The remaining bits give the oscillogram
                // type.
                header.Delta = (byte)(flags & 1);
                header.OscType = (osc_types)((flags >> 1) & 0xFF);
                position++;

                header.NumChannelsA = data[position];
                position++;
                header.TypeVal = data[position];
                position++;
                header.NumChannelsD = data[position];
                position++;
                header.CountRecD = BitConverter.ToUInt16(data, position);
                position += 2;
                header.KuPrim10n = data[position];
                position++;
                header.ConnectionScheme = data[position];
                position++;
                header.OscChannelsMask = BitConverter.ToUInt16(data, position);
                position += 2;
                // Skipping these 8 bytes keeps CRC at the last two header bytes.
                position += 8;//Зарезервировано
                header.CRC = BitConverter.ToUInt16(data, position);
                position += 2;
            }
            catch (ArgumentException)
            {
                return null;
            }
            return header;
        }

        /// <summary>
        /// Any is_binary value other than Yes selects the ASCII minimum.
        /// </summary>
        public static value_a min_value_a(is_binary b)
        {
            return b != is_binary.Yes ? value_a.value_a_min_ascii : value_a.value_a_min_bin;
        }

        public static value_a max_value_a(is_binary b)
        {
            return b != is_binary.Yes ? value_a.value_a_max_ascii : value_a.value_a_max_bin;
        }
        /// <summary>
        /// Clamps value into [min, max]; for example, (15, 0, 10) returns 10. min is tested first,
        /// so if min &gt; max a value below min still returns min.
        /// </summary>
        public static uint GetConstraint(uint value, uint min, uint max)
        {
            if (value < min) return min; else if (value > max) return max; else return value;
        }

        public static int GetConstraint(int value, int min, int max)
        {
            if (value < min) return min; else if (value > max) return max; else return value;
        }
    }

    /// <summary>
    /// Запись о значении (short)
    /// </summary>
    internal class OSCIL_DMA_SHORT
    {
        /// <summary>
        /// Equals SizeDependingOn(15): 1 type byte + 15 × 2.
        /// </summary>
        internal const int Size = 31;//1(тип)  +  15*2
        internal byte type_record { get; set; }//Тип записи
        internal Int16[] values { get; set; }//Значения датчиков

        //Конструктор
        internal OSCIL_DMA_SHORT()
        {
            type_record = 0;
            values = new Int16[15];//Значения датчиков
        }
        /// <summary>
        /// Размер структуры зависит от количества каналов (значений)
        /// </summary>
        /// <param name="maxValuesSize">Количество каналов (значений)</param>
        /// <returns>Связный размер структуры</returns>
        internal static int SizeDependingOn(int maxValuesSize = 15)
        { //описание 1(тип)  = 1  +  15*2
            // Out-of-range counts fall back to 15 rather than failing. For example, 20 or -1 both
            // give 31, while 0 gives 1, the type byte only.
            if (maxValuesSize > 15 || maxValuesSize < 0) maxValuesSize = 15;//15 каналов
            return 1 + maxValuesSize * 2;
        }
    };

    /// <summary>
    /// Запись о значении (float)
    /// </summary>
    internal class OSCIL_DMA_FLOAT
    {
        /// <summary>
        /// Equals SizeDependingOn(15): 1 + 15 × 4.
        /// </summary>
        internal const int Size = 61;//1(тип)  +  15*4
        internal byte type_record { get; set; }//Тип записи
        internal float[] values { get; set; }//Значения датчиков

        //Конструктор
        internal OSCIL_DMA_FLOAT()
        {
            type_record = 0;
            values = new float[15];//Значения датчиков
        }
        /// <summary>
        /// Размер структуры зависит от количества каналов (значений)
        /// </summary>
        /// <param name="maxValuesSize">Количество каналов (значений)</param>
        /// <returns>Связный размер структуры</returns>
        internal static int SizeDependingOn(int maxValuesSize = 15)
        { //описание 1(тип)  = 1  +  15*4
            if (maxValuesSize > 15 || maxValuesSize < 0) maxValuesSize = 15;//15 каналов
            return 1 + maxValuesSize * 4;
        }
    };

    /// <summary>
    /// Запись о текущем усредненном значении.
    /// Содержит дельту времени в мкс, после чего следуют усредненные значения каналов
    /// </summary>
    internal class OSCIL_RMS_US
    {
        /// <summary>
        /// Type byte plus the 4-byte microsecond increment, which are read before the values.
        /// </summary>
        internal const int SizeOfHeader = 5;//Заголовок 1(тип) + 4(время)  = 5
        internal const int Size = 65;//5 + 15*4
        internal byte header_type_record { get; set; }//Тип записи
        internal uint header_inc_us { get; set; }//Дельта времени в мкс
        internal float[] values { get; set; }//Значения датчиков

        //Конструктор
        internal OSCIL_RMS_US()
        {
            header_type_record = 0;
            header_inc_us = 0;
            values = new float[15];
        }
        //Размер структуры зависит от количества каналов (значений)
        internal static int SizeDependingOn(int maxValuesSize = 15)
        { //описание Заголовка 1(тип) + 4(время)  = 5 + 15 * 4
            if (maxValuesSize > 15 || maxValuesSize < 0) maxValuesSize = 15;//15 каналов
            return SizeOfHeader + maxValuesSize * 4;
        }
    };

    /// <summary>
    /// OSCIL_RMS_US без поля времени
    /// </summary>
    internal class OSCIL_RMS_NO_TIME
    {
        /// <summary>
        /// Only the type byte comes before the values, so the record is 4 bytes shorter than
        /// OSCIL_RMS_US.
        /// </summary>
        internal const int SizeOfHeader = 1;//Заголовок 1(тип) = 1
        internal const int Size = 61;//1(тип)  +  15*4
        internal byte header_type_record { get; set; }//Тип записи
        internal float[] values { get; set; }//Значения датчиков

        //Конструктор
        internal OSCIL_RMS_NO_TIME()
        {
            header_type_record = 0;
            values = new float[15];
        }
        //Размер структуры зависит от количества каналов (значений)
        internal static int SizeDependingOn(int maxValuesSize = 15)
        { //описание Заголовка 1(тип) + 15 * 4
            if (maxValuesSize > 15 || maxValuesSize < 0) maxValuesSize = 15;//15 каналов
            return SizeOfHeader + maxValuesSize * 4;
        }
    };

    /// <summary>
    ///Запись о значении с 12-разрядным АЦП в упакованном виде
    /// </summary>
    internal class OSCIL_DMA_12BIT
    {
        /// <summary>
        /// 1 type byte + 15 high bytes + 7 low-nibble bytes, the result of SizeDependingOn(15).
        /// </summary>
        internal const int Size = 23;
        internal byte type_record { get; set; }//Тип записи
        internal byte[] values { get; set; }//Значения датчиков

        //младшие 4 бита упакованных значений
        internal byte low_parts(uint NumChannels, int index)
        {
            // Low nibbles are stored right after the NumChannels high bytes, two channels per
            // byte. With 4 channels, index 0 reads values[4] and index 1 reads values[5]. Returns
            // 0 for a negative index or an offset past the array.
            long offset = (long)NumChannels + index;
            if (index < 0 || offset >= this.values.Length) return 0;
            return this.values[offset];
        }

        //Конструктор
        internal OSCIL_DMA_12BIT()
        {
            type_record = 0;
            // 22 bytes, enough for 15 high bytes and 7 shared low-nibble bytes.
            values = new Byte[15 + (15 / 2)];//Значения датчиков
        }
        /// <summary>
        /// Размер структуры зависит от количества каналов (значений)
        /// </summary>
        /// <param name="maxValuesSize">Количество каналов (значений)</param>
        /// <returns>Связный размер структуры</returns>
        internal static int SizeDependingOn(int maxValuesSize = 15)
        { //описание 1(тип)  = 1  +  15 + (15 Div 2)
            if (maxValuesSize > 15 || maxValuesSize < 0) maxValuesSize = 15;//15 каналов
            // Integer division gives the number of low-nibble bytes. For example, 5 channels give
            // 1 + 5 + 2 = 8.
            return 1 + maxValuesSize + (maxValuesSize / 2);
        }
    };

    /// <summary>
    /// Запись о значении (byte)
    /// </summary>
    internal class OSCIL_DMA_CHAR
    {
        /// <summary>
        /// Equals SizeDependingOn(15): 1 type byte + 15 value bytes.
        /// </summary>
        internal const int Size = 16;//1(тип)  +  15 
        internal byte type_record { get; set; }//Тип записи
        internal byte[] values { get; set; }//Значения датчиков

        //Конструктор
        internal OSCIL_DMA_CHAR()
        {
            type_record = 0;
            values = new Byte[15];//Значения датчиков
        }
        //Размер структуры зависит от количества каналов (значений)
        internal static int SizeDependingOn(int maxValuesSize = 15)
        { //описание 1(тип)  = 1  +  15
            if (maxValuesSize > 15 || maxValuesSize < 0) maxValuesSize = 15;//15 каналов
            return 1 + maxValuesSize;
        }
    };

    //Структура записи временной метки
    internal class OSCIL_TS
    {
        /// <summary>
        /// 4 (ut) + 2 (ms) + 1 (TsIndex) + 1 (state), matching the reads in GetOscilTS.
        /// </summary>
        internal const int Size = 8; //Размер структуры
        internal uint ut { get; set;}//Unix время в секундах
        internal ushort ms { get; set; } //Дробная часть в миллисекундах
        internal byte TsIndex { get; set; } //Индекс в массиве переключающихся параметров
        internal byte state {get ;set; }//Новое состояния бита в слове (число 1 или 0)
        internal OSCIL_TS()
        {
            ut = 0;
            ms = 0;
            TsIndex = 0;
            state = 0;
        }
        /// <summary>
        /// Возвращает метку времени события
        /// </summary>
        /// <returns>метка времени события</returns>
        internal DateTime Timestamp()
        {
            // Adds ut seconds and ms milliseconds to a 1970-01-01 DateTime with unspecified Kind,
            // the same base GetOscHeader uses. This keeps the subtraction from TimeStart in
            // DiscreteDataProcessing consistent.
            DateTime startTime = new DateTime(1970, 1, 1);
            startTime = startTime.AddSeconds(ut);
            return startTime.AddMilliseconds(ms);
        }
    };//end OSCIL_TS;

    /// <summary>
    /// A sample list that also tracks the largest absolute value pushed. Normalize uses that
    /// maximum to rescale the list, and MinValue/MaxValue report it as a symmetric range.
    /// </summary>
    public class ChannelSamples<T> : List<T>
    {
        public ChannelSamples() { init(); }

        public float mMaxValue { get; set; }

        /// <summary>
        /// Ignored unless T is TimedValueFloat. Integer and byte channel values arrive here through
        /// implicit conversion to float.
        /// </summary>
        public void Push(uint time, float Value)
        {
            if (typeof(T) != typeof(TimedValueFloat)) return;//...только для дaнных типа float

            // Stores the absolute value, so a channel with samples -300 and 200 ends with
            // mMaxValue 300.
            mMaxValue = Math.Max(mMaxValue, Math.Abs(Value));//Для вычислений в float-е значений максимумов
            var samples = this as List<TimedValueFloat>;
            if (samples != null) samples.Add(new TimedValueFloat(time, Value));
        }

        public void Push(uint time, bool Value)
        {
            if (typeof(T) != typeof(TimedValueBool)) return;//...только для дaнных типа bool
            var samples = this as List<TimedValueBool>;
            if (samples != null) samples.Add(new TimedValueBool(time, Value));
        }

        /// <summary>
        /// Scales every sample so the peak reaches MaxValue and reports the factor through Kf. The
        /// caller divides the channel coefficient by Kf, so value × coefficient is unchanged.
        /// Example: peak 200, MaxValue 1000, Ka 0.5 gives Kf 5. Samples are multiplied by 5 and the
        /// caller's Ka becomes 0.1, and 200 × 0.5 = 1000 × 0.1.
        /// </summary>
        public void Normalize(float Ka, ref float Kf, int MaxValue)
        {
            // An empty or all-zero channel, or a zero Kf, returns with Kf untouched. The caller
            // passes 1, so Ka stays as it was.
            if (mMaxValue == 0 || Kf == 0) return;
            // The result is float division, so Kf can be below 1 when the peak exceeds MaxValue.
            Kf = MaxValue / mMaxValue;
            if (Kf == 0) Kf = 1;
            // Keeps Ka/Kf at or just above 5e-05. For example, Ka 0.01 with Kf 1000 gives 1e-05,
            // so Kf becomes 199 and Ka/Kf is about 5.03e-05.
            if (Ka / Kf < 5e-05f) Kf = Ka / 5e-05f - 1;
            //Преобразование значений в соответствии с определенными при нормализации величинами
            foreach (var v in this)
            {
                var tv = v as TimedValueFloat;//При работе с данными типа float
                if (tv != null) tv.Value = tv.Value * Kf;
            }
            // Keeps the stored peak in step with the scaled samples so MinValue/MaxValue report
            // the new range.
            mMaxValue = mMaxValue * Kf;
        }

        /// <summary>
        /// Truncates the peak toward zero. For example, 999.7 gives 999.
        /// </summary>
        public value_a MaxValue()
        {
            return (value_a)(int)mMaxValue;
        }

        public value_a MinValue()
        {
            // The minimum is the negated truncated peak, giving a range symmetric about zero.
            return (value_a)(0 - (int)mMaxValue);
        }

        /// <summary>
        /// Two sample lists count as equal when their peak and their sample count match. The
        /// individual samples are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var a = obj as ChannelSamples<T>;
            if (a != null)
                return mMaxValue == a.mMaxValue && Count == a.Count;
            else
                return base.Equals(obj);
        }

        private void init() { mMaxValue = 0; }
    }

    /// <summary>
    /// Заголовок осциллограммы
    /// </summary>
    public class OscillogramHeader
    {
        //Размер заголовка
        public const int Size = 116;
        /// <summary>
        /// Размер имени диагностируемого объекта
        /// </summary>
        public const int BayNameSize = 52;

        /// <summary>
        /// Set only through SetSampleRate and read through SampleRate(). AnalogDataProcessing uses
        /// it to step SMP timestamps.
        /// </summary>
        private uint mSampleRate { get; set; }
        private uint mNumSamplesA { get; set; } 
        // 1-52 Имя объекта
        public string BayName { get; private set; }
        public byte Version { get; set; }
        public SourceCause Source { get; set; }
        
        public UInt16 KuPrimary { get; set; }
        public UInt16 KuSecondary { get; set; }
        public UInt16 KiPrimary { get; set; }
        public UInt16 KiSecondary { get; set; }
        public DateTime TimeStart { get; set; }
        public DateTime TimeTrigger { get; set; }
        public DateTime TimeEnd { get; set; }

        //Header
        //1-52  Имя объекта
        public void SetBayName(string bayName)
        {
            // Blank or whitespace names become empty, and longer names are cut to 52 characters.
            BayName = (String.IsNullOrWhiteSpace(bayName)) ? String.Empty :
                      (bayName.Length > BayNameSize) ? bayName.Substring(0, BayNameSize) : bayName;
        }
        public void SetSampleRate(UInt32 sampleRate)
        {
            this.mSampleRate = sampleRate;
        }
        public uint SampleRate() { return mSampleRate; }
        public void SetNumberSamplesA(UInt32 numberSamplesA)
        {
            this.mNumSamplesA = numberSamplesA;
        }

        /// <summary>
        /// Returns the header's sample count, capped by type: at most 480000 for SMP and 3000 for
        /// RMS. Other types return the value as read.
        /// </summary>
        public uint num_samples_a() //Получить
        {
            switch (OscType)
            {
                case osc_types.SMP: return Math.Min(mNumSamplesA, 480000);//SMP осциллограмма
                case osc_types.RMS: return Math.Min(mNumSamplesA, 3000); //RMS огибающая
            }
            return mNumSamplesA; //В остальных случаях из заголовка
        }

        /// <summary>
        /// Получить и высчитать размер семпла
        /// </summary>
        /// <returns>Размер семпла</returns>
        public uint SampleSize()
        {
            // Returns the byte size of one analog record for the current type. For a 12-bit SMP
            // with 3 channels this is 1 + 3 + 1 + 1 = 6, where the last term rounds up for an odd
            // count. Envelopes add 4 bytes when Delta is set.
            switch (OscType)
            {
                case osc_types.SMP:
                    switch (TypeVal)
                    {
                        case 0: return (uint)(1 + NumChannelsA * 2);                                                //short
                        case 1: return (uint)(1 + NumChannelsA * 4);                                                //float
                        case 2: return (uint)(1 + NumChannelsA + (NumChannelsA / 2) + (NumChannelsA % 2));          //12bit
                        case 3: return (uint)(1 + NumChannelsA);                                                    //char
                        default: return 1;
                    }
                default:
                    if (Delta > 0) return (uint)(5 + NumChannelsA * 4);//OSCIL_RMS_US
                    else return (uint)(1 + NumChannelsA * 4);//OSCIL_RMS_NO_TIME
            }
        }

        /// <summary>
        /// Проверяется, явлется ли тип соединения треугольником
        /// </summary>
        /// <returns>Значение, следует ли считать фазы соединенными треугольником</returns>
        public bool IsConnectionSchemeTriangle() { return 2 < ConnectionScheme && ConnectionScheme < 6; }

        public byte Delta { get; set; }
        public osc_types OscType { get; set; }
        public byte NumChannelsA { get; set; }
        public byte TypeVal { get; set; }
        public byte NumChannelsD { get; set; }
        public UInt16 CountRecD { get; set; }
        public byte KuPrim10n { get; set; }
        public byte ConnectionScheme { get; set; }
        public UInt16 OscChannelsMask { get; set; }
        public Int64 res2 { get; set; }
        //End Header
        /// <summary>
        /// Контрольная сумма для проверки целостности файла осциллограмм
        /// </summary>
        public ushort CRC { get; set; }

        /// <summary>
        /// Chooses between the low and high nibble of the shared byte when unpacking 12-bit values.
        /// </summary>
        bool is_odd(uint x) { return (x % 2) != 0; }

        bool is_even(uint x) { return !is_odd(x); }

        /// <summary>
        /// Limits a loop to the smallest of the name, sample-list and value counts, floored at 0.
        /// This stops indexing past any of the three collections.
        /// </summary>
        static uint ChannelCount(int names, int samples, int values)
        {
            return (uint)Math.Max(0, Math.Min(names, Math.Min(samples, values)));
        }

        /// <summary>
        /// Bit positions of 16 or more return false instead of shifting past the width of a short.
        /// </summary>
        bool bit_at(short value, ushort numberBit)
        {
            if (numberBit >= 16) return false;
            return ((value >> numberBit) & 1) > 0;
        }

        //Выполнение дополнительных инструкций структуры данных
        //  после чтения полей из файла осциллограмм
        public void AnalogDataProcessing(byte[] data, ref int position, ref ComtradeFile Comtrade,
            Dictionary<uint, OscillogramChannelName> NamesA, ref List<ChannelSamples<TimedValueFloat>> SamplesA, ref Dictionary<uint, float> CursorA)
        {
            // Reads the type-capped count, so at most this many records are consumed from the
            // buffer.
            uint num_samples_a = this.num_samples_a();

            // With no samples there is nothing to read or normalize, so the cursor stays put for
            // DiscreteDataProcessing.
            if (num_samples_a == 0) return;

            //timestamps to load comtrade data
            uint microSamples = 0;//начальное время
            uint i = 0;
            bool endOfData = false;

            // Timestamps are kept in microseconds in microSamples. The loop ends early once an SMP
            // reader returns null. A failed envelope read does not stop it; only that sample's
            // push and time step are skipped.
            for (uint j = 0; j != num_samples_a && !endOfData; j++)
            {

                switch (OscType)//Разбраться со структурой записи данных
                {
                    case osc_types.SMP://Осциллограмма
                        switch (TypeVal)//Тип значения
                        {
                            case 0://short
                                // Every call here passes the header's analog channel count as
                                // maxValuesSize, so each record is read at its true width.
                                var OSCIL_DMA_SHORT = OscillogramExtensions.GetOscilDMAShort(data, ref position, NumChannelsA);
                                if (OSCIL_DMA_SHORT == null) { endOfData = true; break; }
                                for (i = 0; i < ChannelCount(NamesA.Count, SamplesA.Count, OSCIL_DMA_SHORT.values.Length); i++)
                                    SamplesA[(int)i].Push(microSamples, OSCIL_DMA_SHORT.values[i]);
                                break;
                            case 1://float
                                var OSCIL_DMA_FLOAT = OscillogramExtensions.GetOscilDMAFloat(data, ref position, NumChannelsA);
                                if (OSCIL_DMA_FLOAT == null) { endOfData = true; break; }
                                for (i = 0; i < ChannelCount(NamesA.Count, SamplesA.Count, OSCIL_DMA_FLOAT.values.Length); i++)
                                    SamplesA[(int)i].Push(microSamples, OSCIL_DMA_FLOAT.values[i]);
                                break;
                            case 2:
                                //12-bit: младшие 4-бита записываются в младшие части байт после значений основных байт
                                var OSCIL_DMA_12BIT = OscillogramExtensions.GetOscilDMA12Bit(data, ref position, NumChannelsA);
                                if (OSCIL_DMA_12BIT == null) { endOfData = true; break; }

                                for (i = 0; i < ChannelCount(NamesA.Count, SamplesA.Count, OSCIL_DMA_12BIT.values.Length); i++)
                                {
                                    // Rebuilds a signed 12-bit value from the high byte (shifted
                                    // left 4) and the channel's low nibble.
                                    Int16 value = Convert.ToInt16(OSCIL_DMA_12BIT.values[i]);
                                    value <<= 4;

                                    // Channels 2k and 2k+1 share low-nibble byte k. Even channels
                                    // take bits 0-3 and odd channels take bits 4-7.
                                    UInt16 low = OSCIL_DMA_12BIT.low_parts(NumChannelsA, (int)(i / 2));
                                    if (is_odd(i)) low = (UInt16)(low >> 4);
                                    low &= 0xF;
                                    value |= (Int16)low;

                                    // Sign extension: if bit 11 is set, the top 4 bits are filled.
                                    // For example, high byte 0x80 with nibble 0 gives 0x800, which
                                    // becomes 0xF800, or -2048.
                                    if (bit_at(value, 11))
                                    {
                                        UInt16 extra = 0xF000;
                                        value |= (Int16)extra;
                                    }

                                    SamplesA[(int)i].Push(microSamples, value);
                                }
                                break;
                            case 3:
                                var OSCIL_DMA_CHAR = OscillogramExtensions.GetOscilDMAChar(data, ref position, NumChannelsA);
                                if (OSCIL_DMA_CHAR == null) { endOfData = true; break; }
                                for (i = 0; i < ChannelCount(NamesA.Count, SamplesA.Count, OSCIL_DMA_CHAR.values.Length); i++)
                                    SamplesA[(int)i].Push(microSamples, OSCIL_DMA_CHAR.values[i]);
                                break;
                        }
                        // Advances by one sample period in whole microseconds. For example, 4000
                        // Hz adds 250 and 3000 Hz adds 333. When the rate is 0 every sample gets
                        // the same time.
                        if (SampleRate() != 0) microSamples += 1000000 / SampleRate();//коррекция
                        break;

                    default://Огибающая
                        OSCIL_RMS_US US = null;
                        OSCIL_RMS_NO_TIME NO_TIME = null;
                        //данные записи огибающей
                        float[] SetSMP = new float[NumChannelsA];
                        if (Delta > 0)
                        {
                            US = OscillogramExtensions.GetOscilRMSUS(data, ref position, NumChannelsA);
                            // The copy needs at least NumChannelsA values. Because records hold 15
                            // slots, this is the case only for 15 channels or fewer.
                            if (US?.values != null && US.values.Length >= NumChannelsA)
                                Array.Copy(US?.values.ToArray(), 0, SetSMP, 0, NumChannelsA);                          
                        }
                        else
                        {
                            NO_TIME = OscillogramExtensions.GetOscilRMSNoTime(data, ref position, NumChannelsA);
                            if (NO_TIME?.values != null && NO_TIME.values.Length >= NumChannelsA)
                                Array.Copy(NO_TIME?.values.ToArray(), 0, SetSMP, 0, NumChannelsA);
                        }
                        // Samples are pushed, and time advances, only when a record was actually
                        // read.
                        if (!SetSMP.IsNullOrEmpty())
                            if ((US != null) || (NO_TIME != null))
                                {
                                    for (i = 0; i < ChannelCount(NamesA.Count, SamplesA.Count, SetSMP.Length); i++)
                                    {
                                        SamplesA[(int)i].Push(microSamples, SetSMP[i]);
                                    }
                                    // Uses the record's own microsecond increment when the
                                    // header's delta flag is set, otherwise a fixed 20000 µs.
                                    if (Delta > 0) microSamples += US.header_inc_us;
                                    else microSamples += 20000; //for 50 Герц
                                }
                        break;
                }//switch
            }//for j
            //Нормализуем
            for (i = 0; (i != NamesA.Count) && (i < Comtrade.ChannelsA.Count()) && (i < SamplesA.Count); i++)
            {
                // Starts at 1 so that a channel Normalize skips leaves Ka unchanged when divided
                // below.
                float Kf = 1; //Коэффициент перемасштабирования (нормализации)
                ChannelA channelA = Comtrade.ChannelsA.ElementAt((int)i);
                // The target peak is the file's analog maximum. Normalize rescales the samples to
                // it and returns the factor in Kf.
                SamplesA[(int)i].Normalize(channelA.Ka, ref Kf, (int)Comtrade.max_analog_value());
                // Dividing Ka by the factor that multiplied the samples keeps the physical value,
                // sample × Ka, unchanged.
                channelA.Ka /= Kf;
                channelA.Min = SamplesA[(int)i].MinValue();//Обновление теперь в структуре
                channelA.Max = SamplesA[(int)i].MaxValue();//Обновление теперь в структуре
                // The cursor starts at the first, already scaled, sample of the channel, or 0 when
                // the channel is empty.
                TimedValueFloat timedVal = SamplesA[(int)i].FirstOrDefault();                CursorA[i] = timedVal != null ? timedVal.Value : 0;
            }
        }//end AnalogDataProcessing

        /// <summary>
        /// Reads the discrete section, which must start where AnalogDataProcessing left the cursor.
        /// One initial-state byte per named channel fills CursorD, then CountRecD event records add
        /// timestamped state changes to SamplesD.
        /// </summary>
        public void DiscreteDataProcessing(byte[] data, ref int position, ref ComtradeFile Comtrade,
            Dictionary<uint, OscillogramChannelName> NamesD, ref List<ChannelSamples<TimedValueBool>> SamplesD,
            ref Dictionary<uint, bool> CursorD)
        {
            uint CountRecD = this.CountRecD;

            // Each non-zero byte means true. If the buffer is exhausted, the remaining channels
            // default to false and the cursor does not move.
            for (uint i = 0; i != NamesD.Count; i++)
            {
                if (position >= data.Length)
                    CursorD[i] = false;
                else
                {
                    CursorD[i] = BitConverter.ToBoolean(data, position);
                    position++;
                }
            }

            OSCIL_TS record_ts = null;

            //теперь дискретные сигналы по временным меткам
            for (uint k = 0; k != CountRecD; k++)
            {
                // A record that cannot be read is skipped, but the loop still runs all CountRecD
                // iterations.
                record_ts = OscillogramExtensions.GetOscilTS(data, ref position);
                if (record_ts != null)
                {
                    DateTime AbsoluteTime = record_ts.Timestamp();

                    //reading samples
                    if (record_ts.ut > 0)
                    {
                        // Records with a zero seconds field are ignored. The index picks the
                        // target channel list, and indexes beyond SamplesD are dropped.
                        int index = record_ts.TsIndex;
                        // The time is the offset from TimeStart: whole milliseconds times 1000,
                        // giving microseconds like the analog samples. For example, an event 1500
                        // ms after start is pushed at 1,500,000. Only bit 0 of state is used.
                        if (index < SamplesD.Count)
                            SamplesD[index].Push((uint)(AbsoluteTime - TimeStart).TotalMilliseconds * OscillogramExtensions.MicrosecondsInMillisecond, ((record_ts.state & 1) > 0) ? true : false);
                    }
                }
            }//for k
        }//end DiscreteDataProcessing
    }

    /// <summary>
    /// Describes an oscillogram by channel count, sample rate, duration and sample width, and
    /// derives the sample count from these.
    /// </summary>
    public struct OscillogramInfo
    {
        public OscillogramInfo(uint numChannels, uint numSamples, int durationMS,
            Melnoro.IKPBasis.Oscillograms.SampleBits sampleBits = Melnoro.IKPBasis.Oscillograms.SampleBits.E16)
        {
            NumChannels = (int)numChannels;
            SampleRate = numSamples;
            DurationMS = durationMS;
            OscBits = sampleBits;
        }

        /// <summary>
        /// Multiplies rate by duration in seconds and converts to uint with rounding. For example,
        /// 4000 Hz over 250 ms gives 1000. A negative product makes Convert.ToUInt32 throw
        /// OverflowException.
        /// </summary>
        public int NumSamples()
        {
            return (int)Convert.ToUInt32(SampleRate * DurationMS / 1000.0);
        }

        public int NumChannels { get; set; }
        public uint SampleRate { get; set; }
        public int DurationMS { get; set; }
        public Melnoro.IKPBasis.Oscillograms.SampleBits OscBits { get; set; }
    };

    /// <summary>
    /// Общая информация об осциллограмме
    /// </summary>
    public struct OscillogramCommonInformation
    {
        /// <summary>
        /// Pairs an oscillogram's ID with its type. Both are read-only outside the constructor.
        /// </summary>
        public OscillogramCommonInformation(uint oscID, OscType type)
        {
            OscID = oscID;
            Type = type;
        }
        /// <summary>
        /// Уникальный идентификатор осциллограммы
        /// </summary>
        public uint OscID { get; private set; }
        /// <summary>
        /// Тип осциллограммы
        /// </summary>
        public OscType Type { get; private set; }
    };

}
