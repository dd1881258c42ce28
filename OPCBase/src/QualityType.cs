/*
 * Quality codes for a value, with no data contract attributes and not in numeric order, since Good
 * comes after NA1.
 */
namespace OPCBase
{
    public enum QualityType
    {
        /// <summary>
        /// Bad is zero, so an unset QualityType field reads as Bad.
        /// </summary>
        Bad = 0,
        ConfigError = 0x04,
        NotConnected = 0x08,
        DeviceFailure = 0x0C,
        SensorFailure = 0x10,
        LastKnownValue = 0x14,
        CommFailure = 0x18,
        OutOfService = 0x1C,
        Uncertain = 0x40,
        LastUsableValue = 0x44,
        SensorNotAccurate = 0x50,
        EngineeringUnitsExceeded = 0x54,
        SubNormal = 0x58,
        NA = 0x80,
        NA1 = 0x0800,
        Good = 0xC0,
        LocalOverride = 0xD8,
        CurrentData = 0xDC,
        QueueData = 0xE0,
    }

}
