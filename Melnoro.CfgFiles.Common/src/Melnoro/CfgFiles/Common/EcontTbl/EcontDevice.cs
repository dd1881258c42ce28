namespace Melnoro.CfgFiles.Common.EcontTbl
{
    /// <summary>
    /// Values are kept within ushort. Device kinds run in steps of 100: 0x2328 = 9000, 0x238c =
    /// 9100, up to 0x2648 = 9800, then 0x2710 = 10000 and 0x2af8 = 11000.
    /// </summary>
    public enum EcontDevice : ushort
    {
        jevnDeviceCEE = 0,      //- тип устройства,
        jevnDeviceIU = 0x1f40,      //8000- тип устройства,
        jevnController = 0x8000,    //32768- вид устройства
        /// <summary>
        /// jevnDeviceNTP to jevnDeviceNTP_end is a range, 0x8100 to 0x8110 (33024 to 33040). It
        /// sits above jevnController = 32768.
        /// </summary>
        jevnDeviceNTP = 0x8100,
        jevnDeviceNTP_end = 0x8110,
        jevnControllerTM = 0x2328, //- вид устройства
        jevnSubblocTS3 = 0x238c, //- тип устройства,
        jevnModuleUSO = 0x23f0, //- тип устройства,
        jevnModuleTS = 0x2454, //- тип устройства,
        jevnModuleTU = 0x24b8, //- тип устройства,
        jevnModuleTIT = 0x251c, //- тип устройства,
        jevnSubblocTII = 0x2580,//- тип устройства,
        jevnSubblocTI = 0x25e4, //- тип устройства,
        jevnModuleXX = 0x2648, //- тип устройства
        jevnDeviceHot = 0x2710,      //8000- тип устройства,
        jevn_end = 0x2af8
    }
}
