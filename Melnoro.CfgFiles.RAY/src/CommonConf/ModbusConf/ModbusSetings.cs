/*
 * Declares a Modbus settings version enum and a ModbusSettingCsv enum of five members numbered
 * from zero.
 */
namespace Melnoro.CfgFiles.RAY.CommonConf.ModbusConf
{
    public enum ModbusSetsVersion
    {
        MbVersion_begin,
        MbVersion_2016_07
    }

    public enum ModbusSettingCsv
    {
        Address,
        IuNumber,
        IecAddress,
        Type,
        Description
    }
}
