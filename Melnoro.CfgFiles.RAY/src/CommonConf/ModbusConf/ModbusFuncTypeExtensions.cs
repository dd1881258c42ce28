/*
 * Translates in both directions between ModbusFuncType values and the fixed human-readable labels
 * used in four-field CSV lines. A label written by ToDescriptionType is read back to the same
 * value by GetTypeByName.
 */
namespace Melnoro.CfgFiles.RAY.CommonConf.ModbusConf
{
    public static class ModbusFuncTypeExtensions
    {
        /// <summary>
        /// Each label is shared by the reading and writing side, so changing a label's text makes
        /// files written with the old text parse as None.
        /// </summary>
        private const string ModbusStringReadTU01 = @"Чтение ТУ (функция 0х01)";

        private const string ModbusStringWriteTU05 = @"Запись ТУ (функция 0х05)";

        private const string ModbusStringWriteShort06 = @"Запись регистра (функция 0х06)";

        private const string ModbusStringReadTS02 = @"Чтение ТС (функция 0х02)";

        private const string ModbusStringReadFloat04 = @"Чтение параметров (функция 0х04, плав. точка)";

        private const string ModbusStringReadInt04 = @"Чтение параметров (функция 0х04, 4 байта)";

        private const string ModbusStringReadShort04 = @"Чтение параметров (функция 0х04, 2 байта)";

        /// <summary>
        /// Matches the whole string exactly and case-sensitively. Any other text, including null or
        /// a label with extra spaces, gives None, which ModbusSetting.FromString takes as the cue
        /// to try a numeric type instead.
        /// </summary>
        public static ModbusFuncType GetTypeByName(string name)
        {
            switch (name)
            {
                case ModbusStringReadTU01:
                    return ModbusFuncType.mf_read_tu_01;
                case ModbusStringWriteTU05:
                    return ModbusFuncType.mf_write_tu_05;
                case ModbusStringReadTS02:
                    return ModbusFuncType.mf_read_ts_02;
                case ModbusStringReadInt04:
                    return ModbusFuncType.mf_read_int_04;
                case ModbusStringReadShort04:
                    return ModbusFuncType.mf_read_short_04;
                case ModbusStringReadFloat04:
                    return ModbusFuncType.mf_read_float_04;
                case ModbusStringWriteShort06:
                    return ModbusFuncType.mf_write_short_06;
                default:
                    return ModbusFuncType.None;
            }
        }

        /// <summary>
        /// Returns the label for each of the seven mapped values and an empty string for None or
        /// any other value, so a type cast from an unknown number is written with an empty fourth
        /// field.
        /// </summary>
        public static string ToDescriptionType(this ModbusFuncType type)
        {
            switch (type)
            {
                case ModbusFuncType.mf_read_tu_01:
                    return ModbusStringReadTU01;
                case ModbusFuncType.mf_write_tu_05:
                    return ModbusStringWriteTU05;
                case ModbusFuncType.mf_read_ts_02:
                    return ModbusStringReadTS02;
                case ModbusFuncType.mf_read_int_04:
                    return ModbusStringReadInt04;
                case ModbusFuncType.mf_read_short_04:
                    return ModbusStringReadShort04;
                case ModbusFuncType.mf_read_float_04:
                    return ModbusStringReadFloat04;
                case ModbusFuncType.mf_write_short_06:
                    return ModbusStringWriteShort06;
                default:
                    return string.Empty;
            }
        }
    }

}
