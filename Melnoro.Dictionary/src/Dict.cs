namespace Melnoro.Dictionary
{
    /// <summary>
    /// Codes of the OPC dictionary that DeviceInfoXmlReader compares with a device template:
    /// CONST_ID is the DicUserID (one of the configuration kinds, ExtensionMain.IsConfigDicObject) of the objects that hold a constant, ASUTP_UNIT the
    /// id of the property that holds the unit code of the device (numbered with EntityParameter).
    /// </summary>
    public static class Dict
    {
        public const int CONST_ID = 744;
        public const int ASUTP_UNIT = 9811;
    }
}
