namespace Melnoro.CfgFiles.Common.TUTbl
{
    /// <summary>
    /// Must keep the same values as the EcontDevice in EcontTbl and as IvkeTypesDevice.
    /// </summary>
    public enum EcontDevice:ushort
    {
        jevnDeviceCEE = 0,      //- тип устройства,
        jevnDeviceIU = 0x1f40,      //8000- тип устройства,
        jevnController = 0x8000,    //32768- вид устройства
        jevnDeviceNTP = 0x8100,
        jevnDeviceNTP_end = 0x8110,
        jevnControllerTM = 0x2328, //- вид устройства
        jevnSubblocTS3  = 0x238c, //- тип устройства,
        jevnModuleUSO = 0x23f0, //- тип устройства,
        jevnModuleTS  = 0x2454, //- тип устройства,
        jevnModuleTU  = 0x24b8, //- тип устройства,
        jevnModuleTIT = 0x251c, //- тип устройства,
        jevnSubblocTII= 0x2580,//- тип устройства,
        jevnSubblocTI = 0x25e4, //- тип устройства,
        jevnModuleXX  = 0x2648, //- тип устройства
        jevnDeviceHot = 0x2710,      //8000- тип устройства,
        jevn_end = 0x2af8
    }
}
