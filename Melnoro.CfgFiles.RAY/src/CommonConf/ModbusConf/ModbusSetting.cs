/*
 * Represents one Modbus mapping line that links a Modbus address, an IUNumber and an IEC address
 * to a function type. It converts the line to and from semicolon-separated text in a four-field
 * and a five-field layout.
 */
namespace Melnoro.CfgFiles.RAY.CommonConf.ModbusConf
{
    public class ModbusSetting
    {
        private const string ConfigCsvVersion0 = "{0};{1};{2};{3}";

        private const string ConfigCsvVersion1 = "{0};{1};{2};{3};{4}";

        private const char CsvDelimeter = ';';

        private const int CsvVersion0Size = 4;

        private const int CsvVersion1Size = 5;

        /// <summary>
        /// The defaults matter to callers: ModbusCsv treats IUNumber 0 as a line that produced no
        /// setting.
        /// </summary>
        public ModbusSetting()
        {
            Type = ModbusFuncType.mf_read_int_04;
            Address = 0;
            IUNumber = 0;
            IECAddress = 0;
            Description = string.Empty;
        }

        public int Address { get; set; }

        public int IUNumber { get; set; }

        public int IECAddress { get; set; }

        public ModbusFuncType Type { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Fills the properties in place from one text line. Blank input, or a line with fewer than
        /// four fields, leaves the current values unchanged.
        /// </summary>
        public void FromString(string value, ModbusSetsVersion version)
        {
            if (string.IsNullOrWhiteSpace(value))
                return;
            var pairs = value.Split(CsvDelimeter);
            switch (version)
            {
                case ModbusSetsVersion.MbVersion_begin:
                    if (pairs.Length < CsvVersion0Size)
                        return;
                    int address;
                    // Each numeric field is parsed on its own, and a field that fails keeps its
                    // previous value. For "10;3;2001;7" Address becomes 10, IUNumber 3 and
                    // IECAddress 2001, and any fields after the fourth are ignored.
                    if (int.TryParse(pairs[0], out address))
                        Address = address;
                    int number;
                    if (int.TryParse(pairs[1], out number))
                        IUNumber = number;
                    int ioa;
                    if (int.TryParse(pairs[2], out ioa))
                        IECAddress = ioa;
                    // The fourth field is tried first as a label and then as the enum's integer
                    // value, so the type field of both ToStringVer0 and ToStringVer1 output is
                    // accepted.
                    Type = ModbusFuncTypeExtensions.GetTypeByName(pairs[3]);
                    int type;
                    if (Type == ModbusFuncType.None && int.TryParse(pairs[3], out type))
                        Type = (ModbusFuncType)type;
                    break;
                case ModbusSetsVersion.MbVersion_2016_07:
                    break;
            }
        }

        /// <summary>
        /// Writes the four-field layout with the type as its label and leaves Description out.
        /// </summary>
        public string ToStringVer0()
        {
            return string.Format(ConfigCsvVersion0, Address, IUNumber, IECAddress, ModbusFuncTypeExtensions.ToDescriptionType(Type));
        }

        /// <summary>
        /// Writes the five-field layout with the type as its integer value, followed by
        /// Description.
        /// </summary>
        public string ToStringVer1()
        {
            return string.Format(ConfigCsvVersion1, Address, IUNumber, IECAddress, (int)Type, Description);
        }
    }
}
