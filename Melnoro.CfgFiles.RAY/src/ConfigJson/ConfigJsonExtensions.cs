/*
 * Converts a device configuration text file to and from dictionaries of ParamVariant keyed by
 * integer IEC address, using Windows code page 1251 for all text. Reading goes through
 * LoadParametersFrom, which splits the text on commas and colons rather than with a JSON parser.
 * It hands quoted values to LoadStringParameters, which expands IP addresses, array blocks and
 * passwords into one or more addressed parameters. Writing runs the other way: LoadIecParameters
 * first has LoadStringIecParameters collapse those same ranges back into single text or IP
 * entries, then adds the remaining entries by value type, and GenerateJsonConfigFile serialises
 * the list behind a leading crc32 entry. IPAddressesConfiguration and IsStringIecParameterAddress
 * are used in both directions to decide which addresses get IP conversion and which are skipped in
 * the plain type-based pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Grid;
using lib60870;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Logic.KP;
using Melnoro.Model.Iec870;
using Melnoro.Model.Iec870.KPR;

namespace Melnoro.CfgFiles.RAY.ConfigJson
{
    /// <summary>
    /// Методы расширения для работы с файлом ConfigApp.KPR
    /// </summary>
    public static class ConfigJsonExtensions
    {
        /// <summary>
        /// Первый символ файла. Используется для проверки целостности файла.
        /// </summary>
        public const char StartJsonFile = '{';

        /// <summary>
        /// Последний символ файла. Используется для проверки целостности файла.
        /// </summary>
        public const char EndJsonFile = '}';

        /// <summary>
        /// Версия json файла в котором хранятся настройки
        /// </summary>
        private const int Version = 1;

        /// <summary>
        /// Заголовок параметра в котором указывается версия файла настроек
        /// </summary>
        private const string VersionName = "version";

        /// <summary>
        /// Разделитель значений в шестнадцатеричнм строковом представлении числа. 
        /// </summary>
        private const string DefaultHexDelimeter = "-";

        /// <summary>
        /// Символ заполнения пространства для строковых значений 
        /// </summary>
        private const char EndStringValueSymbol = (char)0;

        /// <summary>
        /// Максимальный размер строки
        /// </summary>
        private const int PasswordMaxSize = 16;

        /// <summary>
        /// Заголовок параметра в котором хранится контрольная сумма crc32
        /// </summary>
        public const string Crc32Name = "crc32";

        /// <summary>
        /// Формат начала файла с параметром контрольной суммы
        /// </summary>
        private const string FirstCrcParameter = "{0}\n\"crc32\":\"{1}\"";

        /// <summary>
        /// Параметры IP адресов, хранящиеся как целочисленные значения. Все остальные, 
        /// хранящиеся в настройках как целочисленные значения - строковые
        /// </summary>
        private static readonly IoaKpr[] IPAddressesConfiguration = new[]
        {
            //уровень 1
            IoaKpr.DBO_IP_ADDRESS,
            IoaKpr.DBO_IP_MASK,
            IoaKpr.RNO_IP_ADDRESS,
            IoaKpr.RNO_IP_MASK,
            IoaKpr.NTP_IP_ADDRESS,
            IoaKpr.NTP_IP_MASK,
            IoaKpr.DBO_Alt_IP_ADDRESS,
            IoaKpr.DBO_Alt_IP_MASK,
            IoaKpr.WIFI_IP_ADDRESS,
            IoaKpr.WIFI_IP_MASK,
            //уровень 2
            IoaKpr.E_DPATH_DBDP_Address,
            IoaKpr.E_PROG_Ctrl_IpAddress,
            //уровень 3
            IoaKpr.E_DPATH_FileTransfer_IpAddressFtp,
            IoaKpr.E_DPATH_ControlServer_Main_IpAddressFtp,
            IoaKpr.E_DPATH_ControlServer_Reserve_IpAddressFtp,
            IoaKpr.E_DPATH_DBDP_Main_IpAddressFtp,
            IoaKpr.E_DPATH_DBDP_Reserve_IpAddressFtp,
            IoaKpr.E_DPATH_FileSync1_IpAddress,
            IoaKpr.E_DPATH_FileSync2_IpAddress,
            IoaKpr.E_DPATH_FileSync3_IpAddress,
            IoaKpr.E_DPATH_FileSync4_IpAddress,
            IoaKpr.E_DPATH_FileSync5_IpAddress,
            IoaKpr.E_DPATH_FileSync6_IpAddress,
            //уровень 4
            IoaKpr.E_DPATH_ControlServer_Main_MagistraleChannel_IpAddressTransmission,
            IoaKpr.E_DPATH_ControlServer_Main_RadioChannel_IpAddressTransmission,
            IoaKpr.E_DPATH_ControlServer_Main_Idle1_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle1_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle1_Additional_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle1_Additional_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle1_ClientMmsAddress,
            IoaKpr.E_DPATH_ControlServer_Main_Idle2_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle2_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle2_Additional_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle2_Additional_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle2_ClientMmsAddress,
            IoaKpr.E_DPATH_ControlServer_Main_Idle3_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle3_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle3_Additional_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle3_Additional_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle3_ClientMmsAddress,
            IoaKpr.E_DPATH_ControlServer_Main_Idle4_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle4_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle4_Additional_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle4_Additional_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle4_ClientMmsAddress,
            IoaKpr.E_DPATH_ControlServer_Main_Idle5_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle5_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle5_Additional_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle5_Additional_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle5_ClientMmsAddress,
            IoaKpr.E_DPATH_ControlServer_Main_Idle6_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle6_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle6_Additional_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle6_Additional_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle6_ClientMmsAddress,
            IoaKpr.E_DPATH_ControlServer_Main_Idle7_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle7_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle7_Additional_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle7_Additional_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle7_ClientMmsAddress,
            IoaKpr.E_DPATH_ControlServer_Main_Idle8_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle8_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle8_Additional_IpAddressOut,
            IoaKpr.E_DPATH_ControlServer_Main_Idle8_Additional_IpAddressIn,
            IoaKpr.E_DPATH_ControlServer_Main_Idle8_ClientMmsAddress,
        };

        /// <summary>
        /// Every string-to-byte conversion in this class goes through this code page: loading,
        /// saving and the CRC. The file must therefore be read and written with page 1251. On .NET
        /// Core and later, GetEncoding(1251) works only after CodePagesEncodingProvider has been
        /// registered.
        /// </summary>
        public static Encoding Encoding()
        {
            return System.Text.Encoding.GetEncoding(1251);
        }

        /// <summary>
        /// Получение контрольной суммы 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string GetCRC32(IEnumerable<byte> data)
        {
            // The sequence is enumerated once for Count and again by ToArray in the overload, and
            // the whole of it is checksummed. GenerateJsonConfigFile calls this on the body it has
            // built so far, before the CRC prefix is inserted.
            return GetCRC32(data, 0, data.Count());
        }

        /// <summary>
        /// Получение контрольной суммы 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetCRC32(this IEnumerable<byte> data, int offset, int length)
        {
            // CRC32_IEEE works on the slice from offset for length bytes of the copied array. A
            // null or empty checksum gives an empty string.
            var dataCrc32 = data.ToArray().CRC32_IEEE(offset, length);
            if (dataCrc32.IsNullOrEmpty()) return string.Empty;
            var result = string.Empty;
            foreach (var b in dataCrc32)
            {
                // Each checksum byte becomes two uppercase hex digits, in the order CRC32_IEEE
                // returns them, with no separator. For example, bytes 0x1A and 0x05 give "1A05".
                result += b.ToString("X2");
            }
            return result;
        }

        /// <summary>
        /// Загрузить параметры .ini. Реализует первый этап загрузки параметров.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="decodeParam"></param>
        /// <returns></returns>
        public static Dictionary<int, ParamVariant> LoadParametersFrom(this byte[] data, Func<byte[], byte[]> decodeParam = null)
        {
            // The result is never null, and an entry that fails any check below is dropped without
            // being reported.
            var result = new Dictionary<int, ParamVariant>();
            var jsonFile = Encoding().GetString(data); //строка
            // Outer whitespace and newlines are removed, then the wrapping braces, and the text is
            // split on every comma, including commas inside quoted values. For example,
            // {"5":"a,b"} gives the pieces "5":"a and b". The quoted-string branch below rejoins
            // such pieces.
            var lines = jsonFile.Trim().Trim('\n')
                .TrimEnd(EndJsonFile).TrimStart(StartJsonFile)
                .Split(','); //разобьем по строкам

            if (lines.IsNullOrEmpty())
                return result;

            for (var i = 0; i < lines.Length; i++)
            {
                string[] pair;
                int keyNum;
                // The key must parse as Int32 once spaces and quotes are removed. Non-numeric keys
                // such as crc32 are therefore skipped, as are pieces with no colon at all.
                pair = lines[i].Split(':');
                if (pair.IsNullOrEmpty() || pair.Length < 2
                    || !Int32.TryParse(pair[0].Trim().Trim('\"'), out keyNum)) continue; //проверка целостности файла: должен содержать 2-3 элемента 

                var value = string.Empty;
                // Everything after the first colon is rejoined with colons, so a value that
                // contains colons survives. For example, "7":"12:30" splits into three parts and
                // becomes "12:30" again, still in quotes.
                for (var j = 1; j < pair.Length; j++)
                {
                    value += pair[j];
                    if (j != pair.Length - 1)
                        value += ":"; //значения записаны через двоеточие, например IP адрес
                }

                value = value.Trim();
                var valueWithoutQuotes = value.Trim('\"');
                // A value quoted at both ends was not cut by a comma, so it goes whole to
                // LoadStringParameters with its quotes removed.
                if (value.StartsWith("\"") && value.EndsWith("\""))
                {
                    LoadStringParameters(keyNum, valueWithoutQuotes, decodeParam, ref result);
                    continue;
                }

                // An opening quote with no closing one means the string contained commas. The
                // following pieces are consumed, advancing i so the outer loop skips them, and
                // joined with commas until one ends in a quote or the last piece is reached. For
                // example, the pieces "a, b and c" (with the quotes at the ends) become a,b,c.
                if (value.StartsWith("\""))
                {
                    var curr = new StringBuilder(valueWithoutQuotes);
                    string nextValue;
                    do
                    {
                        i++;
                        nextValue = lines[i].TrimEnd();
                        var nextValueWithoutQuotes = nextValue.TrimEnd('"');
                        curr.Append(',');
                        curr.Append(nextValueWithoutQuotes);
                    } while (!nextValue.EndsWith("\"") && i < lines.Length - 1);
                    valueWithoutQuotes = curr.ToString();
                    LoadStringParameters(keyNum, valueWithoutQuotes, decodeParam, ref result);
                    continue;
                }

                // Any unquoted value that contains a dot is treated as floating point and parsed
                // with the invariant culture, so the dot is always the decimal separator. If
                // parsing fails, for example a dotted address written without quotes, the entry is
                // dropped rather than tried as an integer.
                if (valueWithoutQuotes.Contains("."))
                {
                    double valDouble;
                    if (Double.TryParse(valueWithoutQuotes, NumberStyles.Float, CultureInfo.InvariantCulture, out valDouble))
                    {
                        var param = new ParamVariant();
                        param.SetValue(valDouble);
                        result[keyNum] = param;
                    }
                    continue;
                }

                int valInt;
                // Values that fit Int32 are stored as int. The exception is keys listed in
                // IPAddressesConfiguration: their value is converted to UInt32 and passed through
                // InversedIPData first. A negative number for such a key makes Convert.ToUInt32
                // throw OverflowException.
                if (Int32.TryParse(valueWithoutQuotes, out valInt))
                {
                    var param = new ParamVariant();
                    if (IsStringIPParameterAddress(keyNum))
                    {
                        var convetedInt32 = Convert.ToUInt32(valInt).InversedIPData();
                        param.SetValue(convetedInt32);
                    }
                    else
                        param.SetValue(valInt);
                    // Numeric values are assigned by index, so a repeated numeric key keeps its
                    // last value. Text values go through Dictionary.Add in LoadStringParameters
                    // instead.
                    result[keyNum] = param;
                    continue;
                }
                uint valUInt;
                // This branch is reached only when the text is not a valid Int32. For example,
                // 3232235521 is above Int32.MaxValue (2147483647) but fits UInt32. IP keys get the
                // same InversedIPData step here. Text that fits neither type, such as true or
                // -3000000000, is dropped.
                if (UInt32.TryParse(valueWithoutQuotes, out valUInt))
                {
                    var param = new ParamVariant();
                    if (IsStringIPParameterAddress(keyNum))
                        valUInt = valUInt.InversedIPData();
                    param.SetValue(valUInt);
                    result[keyNum] = param;
                }
            }

            return result;
        }

        /// <summary>
        /// Expands one unquoted text value by switching on its address as an IoaKpr. IP addresses
        /// become a single numeric value, and array and password settings are handed to
        /// LoadArrayDataInUInt32Parameters as byte blocks. FTP passwords are hex-decoded when a
        /// decoder is given, and anything else is kept as a StringZ. The entries added directly
        /// here use Dictionary.Add, so an address already present in the dictionary throws
        /// ArgumentException.
        /// </summary>
        public static void LoadStringParameters(int address, string value, Func<byte[], byte[]> decodeParam, ref Dictionary<int, ParamVariant> parameters)
        {
            // The value is encoded to code page 1251 bytes up front, but only the array and
            // password branches use these bytes.
            var bytes = Encoding().GetBytes(value);
            var ioa = (IoaKpr)address;
            switch (ioa)
            {
                // These case labels are kept separately from IPAddressesConfiguration, so editing
                // one list does not change the other.
                case IoaKpr.DBO_IP_ADDRESS:
                case IoaKpr.DBO_IP_MASK:
                case IoaKpr.RNO_IP_ADDRESS:
                case IoaKpr.RNO_IP_MASK:
                case IoaKpr.NTP_IP_ADDRESS:
                case IoaKpr.NTP_IP_MASK:
                case IoaKpr.DBO_Alt_IP_ADDRESS:
                case IoaKpr.DBO_Alt_IP_MASK:
                case IoaKpr.WIFI_IP_ADDRESS:
                case IoaKpr.WIFI_IP_MASK:
                case IoaKpr.E_DPATH_DBDP_Address:
                case IoaKpr.E_PROG_Ctrl_IpAddress:
                case IoaKpr.E_DPATH_FileTransfer_IpAddressFtp:
                case IoaKpr.E_DPATH_ControlServer_Main_IpAddressFtp:
                case IoaKpr.E_DPATH_ControlServer_Reserve_IpAddressFtp:
                case IoaKpr.E_DPATH_DBDP_Main_IpAddressFtp:
                case IoaKpr.E_DPATH_DBDP_Reserve_IpAddressFtp:
                case IoaKpr.E_DPATH_FileSync1_IpAddress:
                case IoaKpr.E_DPATH_FileSync2_IpAddress:
                case IoaKpr.E_DPATH_FileSync3_IpAddress:
                case IoaKpr.E_DPATH_FileSync4_IpAddress:
                case IoaKpr.E_DPATH_FileSync5_IpAddress:
                case IoaKpr.E_DPATH_FileSync6_IpAddress:
                case IoaKpr.E_DPATH_ControlServer_Main_MagistraleChannel_IpAddressTransmission:
                case IoaKpr.E_DPATH_ControlServer_Main_MagistraleChannel_IpAddressReception:
                case IoaKpr.E_DPATH_ControlServer_Main_RadioChannel_IpAddressTransmission:
                case IoaKpr.E_DPATH_ControlServer_Main_RadioChannel_IpAddressReception:
                case IoaKpr.E_DPATH_ControlServer_Main_ClientMmsAddress:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle1_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle1_IpAddressIn:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle1_Additional_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle1_Additional_IpAddressIn:                
            	case IoaKpr.E_DPATH_ControlServer_Main_Idle2_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle2_IpAddressIn:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle2_Additional_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle2_Additional_IpAddressIn:
            	case IoaKpr.E_DPATH_ControlServer_Main_Idle3_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle3_IpAddressIn:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle3_Additional_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle3_Additional_IpAddressIn:
            	case IoaKpr.E_DPATH_ControlServer_Main_Idle4_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle4_IpAddressIn:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle4_Additional_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle4_Additional_IpAddressIn:
            	case IoaKpr.E_DPATH_ControlServer_Main_Idle5_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle5_IpAddressIn:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle5_Additional_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle5_Additional_IpAddressIn:
            	case IoaKpr.E_DPATH_ControlServer_Main_Idle6_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle6_IpAddressIn:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle6_Additional_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle6_Additional_IpAddressIn:
            	case IoaKpr.E_DPATH_ControlServer_Main_Idle7_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle7_IpAddressIn:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle7_Additional_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle7_Additional_IpAddressIn:
            	case IoaKpr.E_DPATH_ControlServer_Main_Idle8_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle8_IpAddressIn:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle8_Additional_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle8_Additional_IpAddressIn:
            	case IoaKpr.E_DPATH_ControlServer_Main_Idle9_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle9_IpAddressIn:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle9_Additional_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle9_Additional_IpAddressIn:
            	case IoaKpr.E_DPATH_ControlServer_Main_Idle10_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle10_IpAddressIn:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle10_Additional_IpAddressOut:
                case IoaKpr.E_DPATH_ControlServer_Main_Idle10_Additional_IpAddressIn:
                {
                    // GetIPData with false turns the quoted address text into the stored number.
                    // When saving, LoadStringIPAddressIecParameter writes such values back with
                    // GetIPString(true).
                    var convertValue = value.GetIPData(false);
                    var param = new ParamVariant();
                    param.SetValue(convertValue);
                    parameters.Add(address, param);
                    break;
                }
                case IoaKpr.RUD_DESTINATION_TYPE_PARAMS:
                    {
                        // One quoted string holds the whole RUD_DESTINATION_TYPE array. Its bytes
                        // are passed in 24-byte elements with RUD_DESTINATION_TYPE as the base
                        // address. This is the reverse of what LoadStringIecParameters reads from
                        // the range RUD_DESTINATION_TYPE to RUD_DESTINATION_TYPE_PARAMS_END.
                        var sizeOfElementInBytes = 24;
                        ExtensionProtocolExchange.LoadArrayDataInUInt32Parameters(IoaKpr.RUD_DESTINATION_TYPE.AsInt32(), bytes, sizeOfElementInBytes, ref parameters);
                        break;
                    }
                case IoaKpr.E_HMI_ScreenSetItems:
                    {
                        // The screen set uses the same scheme with 56-byte elements, based at
                        // E_HMI_ScreenSet. LoadStringIecParameters reads it back from
                        // E_HMI_ScreenSet to E_HMI_ScreenSetItems40.
                        var sizeOfElementInBytes = 56;
                        ExtensionProtocolExchange.LoadArrayDataInUInt32Parameters(IoaKpr.E_HMI_ScreenSet.AsInt32(), bytes, sizeOfElementInBytes, ref parameters);
                        break;
                    }
                //пароли локальные - CSO
                case IoaKpr.E_PASSWORD_RTU_Bay_Control:
                case IoaKpr.E_PASSWORD_RTU_Main_CB_Control:
                case IoaKpr.E_PASSWORD_RTU_Main_CB_Blocking:
                case IoaKpr.E_PASSWORD_RTU_Main_CB_Settings:
                case IoaKpr.E_PASSWORD_RTU_Main_TS_Control:
                case IoaKpr.E_PASSWORD_RTU_Main_TS_Blocking:
                case IoaKpr.E_PASSWORD_RTU_Main_TS_Settings:
                case IoaKpr.E_PASSWORD_RTU_Main_EMERGENCY_CONTROL:
                {
                    // The slot is the case's distance from E_PASSWORD_RTU_Bay_Control, so the
                    // eight case values must be consecutive in IoaKpr. Each slot spans
                    // PasswordMaxSize (16) addresses from E_PASSWORD_Fkm and is given as 64 bytes.
                    // For example, an address 3 above Bay_Control loads at E_PASSWORD_Fkm + 48.
                    var startAddress = address - IoaKpr.E_PASSWORD_RTU_Bay_Control.AsInt32();
                    var sizeElement = PasswordMaxSize;
                    var sizeElementInBytes = sizeElement * 4;
                    ExtensionProtocolExchange.LoadArrayDataInUInt32Parameters(IoaKpr.E_PASSWORD_Fkm.AsInt32() + sizeElement * startAddress, bytes, sizeElementInBytes, ref parameters);
                    break;
                }
                //пароли удаленные - CSO
                case IoaKpr.E_PASSWORD_RTU_Bay_Control_Dist:
                case IoaKpr.E_PASSWORD_RTU_Main_CB_Control_Dist:
                case IoaKpr.E_PASSWORD_RTU_Main_CB_Blocking_Dist:
                case IoaKpr.E_PASSWORD_RTU_Main_CB_Settings_Dist:
                case IoaKpr.E_PASSWORD_RTU_Main_TS_Control_Dist:
                case IoaKpr.E_PASSWORD_RTU_Main_TS_Blocking_Dist:
                case IoaKpr.E_PASSWORD_RTU_Main_TS_Settings_Dist:
                case IoaKpr.E_PASSWORD_RTU_Main_EMERGENCY_CONTROL_Dist:
                {
                    var startAddress = address - IoaKpr.E_PASSWORD_RTU_Bay_Control_Dist.AsInt32();
                    var sizeElement = PasswordMaxSize;
                    var sizeElementInBytes = sizeElement*4;

                    // Remote slots are rotated before use: offsets 0 to 5 map to slots 2 to 7, and
                    // offsets 6 and 7 map to slots 0 and 1. Each slot is 16 addresses wide from
                    // E_PASSWORD_Mnemo_NZI. For example, E_PASSWORD_RTU_Bay_Control_Dist (offset
                    // 0) lands at E_PASSWORD_Mnemo_NZI + 32.
                    startAddress = startAddress >= 6
                        ? (startAddress - 6)
                        : (startAddress + 2);
                    ExtensionProtocolExchange.LoadArrayDataInUInt32Parameters(IoaKpr.E_PASSWORD_Mnemo_NZI.AsInt32() + sizeElement*startAddress, bytes, sizeElementInBytes,
                        ref parameters);
                    break;
                }
                //пароли FTP
                case IoaKpr.E_PASSWORD_FTP_read:
                case IoaKpr.E_PASSWORD_FTP_write:
                    // With a decoder, the stored text must be an even-length run of hex digit
                    // pairs, as LoadStringIecEncodedParameter writes it; an odd length makes
                    // Substring throw. For example, "4A6F" becomes bytes 0x4A and 0x6F.
                    // decodeParam turns these into bytes whose 1251 text has its trailing NUL
                    // characters trimmed. Empty text becomes an empty StringZ.
                    if (decodeParam != null)
                    {
                        var decodeValue = string.Empty; 
                        if (value.Length > 0)
                        {
                            var encodedValues = Enumerable.Range(0, value.Length)
                                .Where(x => x % 2 == 0)
                                .Select(x => Convert.ToByte(value.Substring(x, 2), 16)).ToArray();
                            decodeValue = Encoding().GetString(decodeParam(encodedValues)).TrimEnd(EndStringValueSymbol);
                        }
                        var param = new ParamVariant();
                        param.SetValue(new StringZ(decodeValue));
                        parameters.Add(address, param);
                        break;
                    }
                    goto default;
                // Any other address is stored as its text in a StringZ, and so is an FTP password
                // when no decoder is given.
                default:
                {
                    var param = new ParamVariant();
                    param.SetValue(new StringZ(value));
                    parameters.Add(address, param);
                    break;
                }

            }
        }

        #region Сохранение JsonIecParameter

        /// <summary>
        /// Генерация файла config.json 
        /// </summary>
        public static byte[] GenerateJsonConfigFile(this IEnumerable<JsonIecParameter> parameters)
        {
            // The body is built first, without the opening brace: a comma, the version pair, the
            // parameters, then the closing brace. The CRC covers exactly these bytes, and only
            // afterwards are the brace and the crc32 pair inserted in front. A reader checking the
            // file must therefore checksum from the comma after the crc32 value to the end.
            var result = new List<byte>();
            var jsonFile = new JsonIntegerParameter(0, VersionName, Version);

            var part2 = ",\n" + jsonFile.GetPairNameValue() + ",\n";
            result.AddRange(Encoding().GetBytes(part2));

            // A HashSet drops duplicates under JsonIecParameter's own equality before the set is
            // sorted by Id. With no parameters, the output ends in the version pair, a comma, a
            // newline and the closing brace.
            if (!parameters.IsNullOrEmpty())
            {
                var setParameters = new HashSet<JsonIecParameter>(parameters);
                var setParametersOrdered = setParameters.OrderBy(p => p.Id);
                foreach (var setParameter in setParametersOrdered)
                {
                    var parameterInText = setParameter.GetPairNameValue();

                    // Comparing against the sorted sequence's Last element decides the comma, so
                    // every pair except the final one is followed by one.
                    if (setParameter != setParametersOrdered.Last())
                        parameterInText += ",";
                    parameterInText += "\n";
                    result.AddRange(Encoding().GetBytes(parameterInText));
                }
            }

            result.AddRange(Encoding().GetBytes(EndJsonFile.ToString()));

            var crc = GetCRC32(result);
            // FirstCrcParameter produces the opening brace, a newline and "crc32":"<hex>" with no
            // trailing comma. The comma at the start of the body separates it from the version
            // pair.
            var part1 = String.Format(FirstCrcParameter, StartJsonFile, crc);
            result.InsertRange(0, Encoding().GetBytes(part1));

            return result.ToArray();
        }
        public static void LoadIecParameters(this IDictionary<int, ParamVariant> keyValuePairs, bool ipAsString, Func<byte[], byte[]> encodeParam, ref List<JsonIecParameter> iecParameters, bool isShiftedAddress = false)
        {
            if (keyValuePairs.IsNullOrEmpty() || iecParameters == null)
                return;

            LoadStringIecParameters(keyValuePairs, ipAsString, encodeParam, ref iecParameters);

            foreach (var pair in keyValuePairs)
            {
                //пропускаем строковые параметры - они уже сохранены
                if (IsStringIecParameterAddress(pair.Key))
                    continue;
                var ioa = pair.Key;
                // isShiftedAddress remaps, through IoaCommonLinux.ToShifted, only the addresses
                // handled in this loop. Entries already added by LoadStringIecParameters keep
                // their unshifted addresses.
                var address = isShiftedAddress ? Model.Iec870.IoaCommonLinux.ToShifted(ioa) : ioa;
                var type = pair.Value.Type;
                // A continue inside the switch moves to the next pair, so matched types never
                // reach the text fallback below.
                switch (type)
                {
                    //целочисленные параметры
                    case PVType.Unsigned2Byte:
                    case PVType.Int:
                    case PVType.UInt32:
                    case PVType.Int32:
                    case PVType.UInt:
                        var setIntItem = new JsonIntegerParameter(address, address.ToString(), pair.Value.ToInt());
                        iecParameters.Add(setIntItem);
                        continue;
                    case PVType.Float:
                    case PVType.Unsigned:
                        var setDoubleItem = new JsonDoubleParameter(address, address.ToString(), pair.Value.ToDouble());
                        iecParameters.Add(setDoubleItem);
                        continue;
                }
                //прочее - только строки, должно быть в keyValuePairs только 2 типа: PVType.Int и PVType.TStringZ
                var setStringItem = new JsonStringParameter(address, address.ToString(), pair.Value.ToString());
                iecParameters.Add(setStringItem);
            }
        }

        /// <summary>
        /// Записать в iecParameters все параметры из keyValuePairs строкового типа
        /// </summary>
        /// <param name="keyValuePairs"></param>
        /// <param name="ipAsString"></param>
        /// <param name="encodeParam"></param>
        /// <param name="iecParameters"></param>
        public static void LoadStringIecParameters(IDictionary<int, ParamVariant> keyValuePairs, bool ipAsString, Func<byte[], byte[]> encodeParam, ref List<JsonIecParameter> iecParameters)
        {
            // Does the reverse of LoadStringParameters: each IP address, array and password group
            // is read from the dictionary and written as one entry under the key the loader
            // switches on. The IP pass walks IPAddressesConfiguration, and ipAsString picks the
            // output form for all of them: text through LoadStringIPAddressIecParameter or a
            // number through LoadIPDataFromIPParameter.
            if (keyValuePairs.IsNullOrEmpty() || iecParameters == null)
                return;

            //ip параметры
            if (!IPAddressesConfiguration.IsNullOrEmpty())
            {
                foreach (var ipAddressAddress in IPAddressesConfiguration)
                {
                    if (ipAsString)
                        LoadStringIPAddressIecParameter(ipAddressAddress, keyValuePairs, ref iecParameters);
                    else
                        LoadIPDataFromIPParameter(ipAddressAddress, keyValuePairs, ref iecParameters);
                }
            }

            //Ф1 RUD_DESTINATION_TYPE
            LoadStringIecParameter(IoaKpr.RUD_DESTINATION_TYPE_PARAMS, IoaKpr.RUD_DESTINATION_TYPE, IoaKpr.RUD_DESTINATION_TYPE_PARAMS_END, keyValuePairs, ref iecParameters);

            //Ф2 Предопределенная структура мнемосхемы E_HMI_ScreenSet
            LoadStringIecParameter(IoaKpr.E_HMI_ScreenSetItems, IoaKpr.E_HMI_ScreenSet, IoaKpr.E_HMI_ScreenSetItems40, keyValuePairs, ref iecParameters);

            //пароли локальные
            //CSO
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Bay_Control, IoaKpr.E_PASSWORD_Fkm, IoaKpr.E_PASSWORD_Fkm_FKM, keyValuePairs, ref iecParameters);
            // Each local password is read from its own range, such as E_PASSWORD_Vpu to
            // E_PASSWORD_Vpu_VPU. It is written under the matching E_PASSWORD_RTU key, which
            // LoadStringParameters maps to E_PASSWORD_Fkm plus 16 addresses per slot.
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_CB_Control, IoaKpr.E_PASSWORD_Vpu, IoaKpr.E_PASSWORD_Vpu_VPU, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_CB_Blocking, IoaKpr.E_PASSWORD_Apu, IoaKpr.E_PASSWORD_Apu_APU, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_CB_Settings, IoaKpr.E_PASSWORD_Noi, IoaKpr.E_PASSWORD_Noi_NOI, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_TS_Control, IoaKpr.E_PASSWORD_Zd, IoaKpr.E_PASSWORD_Zd_ZD, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_TS_Blocking, IoaKpr.E_PASSWORD_Pdz, IoaKpr.E_PASSWORD_Pdz_PDZ, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_TS_Settings, IoaKpr.E_PASSWORD_Nzi, IoaKpr.E_PASSWORD_Nzi_NZI, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_EMERGENCY_CONTROL, IoaKpr.E_PASSWORD_Av, IoaKpr.E_PASSWORD_Av_AV, keyValuePairs, ref iecParameters);

            //пароли удаленные
            //мнемосхема
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Bay_Control_Dist, IoaKpr.E_PASSWORD_Mnemo, IoaKpr.E_PASSWORD_Mnemo_FKM, keyValuePairs, ref iecParameters);
            // Remote passwords follow the same pattern with the Mnemo ranges, keyed by the _Dist
            // addresses whose slots the loader rotates.
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_CB_Control_Dist, IoaKpr.E_PASSWORD_Mnemo_VPU, IoaKpr.E_PASSWORD_Mnemo_VPU_VPU, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_CB_Blocking_Dist, IoaKpr.E_PASSWORD_Mnemo_APU, IoaKpr.E_PASSWORD_Mnemo_APU_APU, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_CB_Settings_Dist, IoaKpr.E_PASSWORD_Mnemo_NOI, IoaKpr.E_PASSWORD_Mnemo_NOI_NOI, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_TS_Control_Dist, IoaKpr.E_PASSWORD_Mnemo_ZD, IoaKpr.E_PASSWORD_Mnemo_ZD_ZD, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_TS_Blocking_Dist, IoaKpr.E_PASSWORD_Mnemo_PDZ, IoaKpr.E_PASSWORD_Mnemo_PDZ_PDZ, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_TS_Settings_Dist, IoaKpr.E_PASSWORD_Mnemo_NZI, IoaKpr.E_PASSWORD_Mnemo_NZI_NZI, keyValuePairs, ref iecParameters);
            LoadStringIecParameter(IoaKpr.E_PASSWORD_RTU_Main_EMERGENCY_CONTROL_Dist, IoaKpr.E_PASSWORD_Mnemo_AV, IoaKpr.E_PASSWORD_Mnemo_AV_AV, keyValuePairs, ref iecParameters);

            //FTP
            LoadStringIecEncodedParameter(IoaKpr.E_PASSWORD_FTP_read, PasswordMaxSize, keyValuePairs, encodeParam, ref iecParameters);
            // FTP passwords are padded to PasswordMaxSize (16) bytes and written as encoded hex.
            // Nothing is written for them when encodeParam is null.
            LoadStringIecEncodedParameter(IoaKpr.E_PASSWORD_FTP_write, PasswordMaxSize, keyValuePairs, encodeParam, ref iecParameters);
        }

        /// <summary>
        /// Сохранение в файл конфигурации строковой первой основной ip настройки, которая хранит массив данных
        /// </summary>
        /// <param name="iecAddress"></param>
        /// <param name="keyValuePairs"></param>
        /// <param name="iecParameters"></param>
        public static void LoadStringIPAddressIecParameter(IoaKpr iecAddress, IDictionary<int, ParamVariant> keyValuePairs, ref List<JsonIecParameter> iecParameters)
        {
            // Passes the enum value on as its integer address.
            LoadStringIPAddressIecParameter(iecAddress.AsInt32(), keyValuePairs, ref iecParameters);
        }

        /// <summary>
        /// Сохранение в файл конфигурации строковой первой основной ip настройки, которая хранит массив данных
        /// </summary>
        /// <param name="iecAddress"></param>
        /// <param name="keyValuePairs"></param>
        /// <param name="iecParameters"></param>
        public static void LoadStringIPAddressIecParameter(int iecAddress, IDictionary<int, ParamVariant> keyValuePairs, ref List<JsonIecParameter> iecParameters)
        {
            ParamVariant keyValuePair;
            // Only UInt and StringZ entries are written; a missing address or any other type adds
            // nothing. StringZ text is copied as it is, while a UInt is turned into text by
            // GetIPString(true).
            if (keyValuePairs.IsNullOrEmpty() || iecParameters == null || !keyValuePairs.TryGetValue(iecAddress, out keyValuePair)
                || ((keyValuePair.Type != PVType.UInt) && (keyValuePair.Type != PVType.StringZ))) return;
            var value = keyValuePair.Type == PVType.StringZ ? keyValuePair.ToString() : keyValuePair.ToUInt().GetIPString(true);
            var addressOut = iecAddress;
            var ipItem = new JsonStringParameter(addressOut, addressOut.ToString(), value);
            iecParameters.Add(ipItem);
        }

        /// <summary>
        /// Сохранение в файл конфигурации целочисленной первой основной ip настройки, которая хранит массив данных
        /// </summary>
        /// <param name="iecAddress"></param>
        /// <param name="keyValuePairs"></param>
        /// <param name="iecParameters"></param>
        public static void LoadIPDataFromIPParameter(IoaKpr iecAddress, IDictionary<int, ParamVariant> keyValuePairs, ref List<JsonIecParameter> iecParameters)
        {
            // Passes the enum value on as its integer address.
            LoadIPDataFromIPParameter(iecAddress.AsInt32(), keyValuePairs, ref iecParameters);
        }

        /// <summary>
        /// Сохранение в файл конфигурации целочисленной первой основной ip настройки, которая хранит массив данных
        /// </summary>
        /// <param name="iecAddress"></param>
        /// <param name="keyValuePairs"></param>
        /// <param name="iecParameters"></param>
        public static void LoadIPDataFromIPParameter(int iecAddress, IDictionary<int, ParamVariant> keyValuePairs, ref List<JsonIecParameter> iecParameters)
        {
            ParamVariant keyValuePair;
            if (keyValuePairs.IsNullOrEmpty() || iecParameters == null || !keyValuePairs.TryGetValue(iecAddress, out keyValuePair)
                || ((keyValuePair.Type != PVType.UInt) && (keyValuePair.Type != PVType.StringZ))) return;
            // Makes the opposite choice to the text form: a UInt is written unchanged, and StringZ
            // text is converted with GetIPData(true). The number written is later passed through
            // InversedIPData by LoadParametersFrom, because the address is in
            // IPAddressesConfiguration.
            var value = keyValuePair.Type == PVType.UInt ? keyValuePair.ToUInt() : keyValuePair.ToString().GetIPData(true);
            var item = new JsonUIntegerParameter(iecAddress, iecAddress.ToString(), value);
            iecParameters.Add(item);
        }

        /// <summary>
        /// Загрузка строковой настройки в строковое представление
        /// </summary>
        /// <param name="iecAddress"></param>
        /// <param name="startAddress"></param>
        /// <param name="endAddress"></param>
        /// <param name="keyValuePairs"></param>
        /// <param name="iecParameters"></param>
        public static void LoadStringIecParameter(IoaKpr iecAddress, IoaKpr startAddress, IoaKpr endAddress, IDictionary<int, ParamVariant> keyValuePairs, ref List<JsonIecParameter> iecParameters)
        {
            ParamVariant keyValuePair;
            // Nothing is written if the start address of the range is absent. Otherwise
            // ExtensionProtocolExchange.GetStringValue builds one code page 1251 string from the
            // values between startAddress and endAddress, and it is stored under iecAddress.
            if (keyValuePairs.IsNullOrEmpty() || iecParameters == null || !keyValuePairs.TryGetValue(startAddress.AsInt32(), out keyValuePair))
                return;

            var stringValue = ExtensionProtocolExchange.GetStringValue(startAddress, endAddress, keyValuePairs, Encoding());
            var addressOut = (int)iecAddress;
            var item = new JsonStringParameter(addressOut, addressOut.ToString(), stringValue);
            iecParameters.Add(item);
        }

        /// <summary>
        /// Загрузка строковой настройки в закодированном строковом представлении
        /// </summary>
        /// <param name="iecAddress"></param>
        /// <param name="encodedSize"></param>
        /// <param name="keyValuePairs"></param>
        /// <param name="encodeParam">Функция шифрования</param>
        /// <param name="iecParameters"></param>
        public static void LoadStringIecEncodedParameter(IoaKpr iecAddress, int encodedSize, IDictionary<int, ParamVariant> keyValuePairs, Func<byte[], byte[]> encodeParam, ref List<JsonIecParameter> iecParameters)
        {
            var address = (int)iecAddress;
            ParamVariant paramVariant;
            // Nothing is written without an encoder, with a size of zero or less, or when the
            // address is absent.
            if (encodeParam == null || encodedSize <= 0 || !keyValuePairs.TryGetValue(address, out paramVariant))
                return;

            var bytes = paramVariant.ToBytes();
            // The value's bytes are cut or zero-padded to exactly encodedSize. With size 16, a
            // three-byte value gets thirteen zero bytes added, while a 20-byte value keeps only
            // its first 16 bytes.
            var bytesDataForEncode = new byte[encodedSize];
            for (var i = 0; i < encodedSize; i++)
            {
                if (i >= bytes.Length)
                    bytesDataForEncode[i] = 0;
                else
                    bytesDataForEncode[i] = bytes[i];
            }
            // BitConverter.ToString gives pairs such as "4A-6F". Removing the dashes leaves
            // "4A6F", the even-length uppercase hex that LoadStringParameters parses back two
            // digits at a time.
            var encodeValue = BitConverter.ToString(encodeParam(bytesDataForEncode)).Replace(DefaultHexDelimeter, String.Empty);
            var item = new JsonStringParameter(address, address.ToString(), encodeValue);
            iecParameters.Add(item);
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает true, если параметр с переданным адресом является строковым настроечным параметром типа "IP адрес"
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static bool IsStringIPParameterAddress(int address)
        {
            // Searches IPAddressesConfiguration one item at a time. LoadParametersFrom uses the
            // result to decide which unquoted numbers get InversedIPData.
            var ioa = (IoaKpr)address;
            return IPAddressesConfiguration.Contains(ioa);
        }

        /// <summary>
        /// Возвращает true, если параметр с переданным адресом является строковым настроечным параметром
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static bool IsStringIecParameterAddress(int address)
        {
            // LoadIecParameters skips every address for which this returns true, because
            // LoadStringIecParameters has already written those ranges as single entries. The
            // password spans cover 8 slots from E_PASSWORD_Fkm and 10 slots from
            // E_PASSWORD_Mnemo_NZI, each PasswordMaxSize addresses wide. An address added to a
            // string range must also be covered here, or it is written a second time by the
            // type-based pass.
            var ioa = (IoaKpr) address;
            if (IsStringIPParameterAddress(address))
                return true;
            if (ioa.in_interval(IoaKpr.RUD_DESTINATION_TYPE, IoaKpr.RUD_DESTINATION_TYPE_PARAMS_END))
                return true;
            if (ioa.in_interval(IoaKpr.E_HMI_ScreenSet, IoaKpr.E_HMI_ScreenSetItems40))
                return true;
            if (ioa.in_range(IoaKpr.E_PASSWORD_Fkm, IoaKpr.E_PASSWORD_Fkm + PasswordMaxSize * 8))
                return true;
            if (ioa.in_range(IoaKpr.E_PASSWORD_Mnemo_NZI, IoaKpr.E_PASSWORD_Mnemo_NZI + PasswordMaxSize * 10))
                return true;
            if (ioa.in_interval(IoaKpr.E_PASSWORD_FTP_read, IoaKpr.E_PASSWORD_FTP_write))
                return true;
            return false;
        }

        #endregion
    }
}
