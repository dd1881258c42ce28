namespace Melnoro.Dictionary
{
    /// <summary>
    /// Ids of the OPC properties that DeviceInfoXmlReader reads from the objects of a device
    /// template file (the Property ID attribute). ASUTP_DESCR is the OPC description (2641);
    /// DICTEMPLATENAME is the template's CSV name (6010, the property OpcXMLLargeFileLoader finds
    /// templates by and the "6010" column of the sets CSV); the others are the template properties
    /// of the shipped dictionary, numbered from 9801 (clear of OPCBase.PropertyType).
    /// </summary>
    public static class EntityParameter
    {
        public const int ASUTP_DESCR = 2641;
        public const int AMOUNT_WORD_CORRECT = 9801;
        public const int COLUMN_BYTE_INFORMATION = 9802;
        public const int NUMERIC_CORRECT_COMPARISON = 9803;
        public const int VALUE_MEASURE = 9804;
        public const int VALUE_FORMAT = 9805;
        public const int DEVIDEADDRESS = 9806;
        public const int DICTEMPLATENAME = 6010;
        public const int ASUTP_TYPIED = 9808;
        public const int ASUTP_NAME_TS = 9809;
        public const int DEVICE_CION = 9810;
    }
}
