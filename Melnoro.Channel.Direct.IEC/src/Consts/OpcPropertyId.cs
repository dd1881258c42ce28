namespace Melnoro.Channel.Direct.IEC.Consts
{
    internal enum OpcPropertyId
    {
        QualityConnectionPropertyId = 0x19a,
        ConnectionFaultPropertyId = 0x193,
        ReqestParameterPropertyId = 0x5e,
        AcceptCommandTUPropertyID = 0x745,
        ParameterWriteStatusPropertyId = 0x693,
        HostPropertyId = 0x2e6,
        PortPropertyId = 0x2e7,
        AddressPropertyId = 0x680,
        AddressValuePropertyId = 0x78e,
        TuParamsGroupObjectUserID = 610,
        ConfigDataPropertyId = 740,
        FileLengthPropertyId = 0x2ff,
        FilePointerPropertyId = 0x300,
        GroupRequestPropertyId = 0x6a3,
        RequestIntervalPropertyId = 0x6f9,
        ActivityPropertyId = 0x41,
        ValueTypePropertyId = 0x67f
    }
}
