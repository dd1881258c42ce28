namespace Melnoro.Model.Iec870.KP
{
    /// <summary>
    /// Служебные адреса МЭК контроллера МП (параметры обмена, которые пишет ExtensionProtocolExchange):
    /// порт NTP, адреса хостов горячего резерва (SW_exchVSAddress и следующий за ним - второй хост),
    /// адреса связи основного и резервного КП. Это ячейки уставок контроллера из IoaKpr
    /// (SOEV_NTP_TCP_Port, HS_EthIpMp1/2, HS_LinkIpMp1/2), 16-битные, как их несёт iecsets.bin.
    /// </summary>
    public enum IoaMP
    {
        SW_exchNTPportAddress = (int)Melnoro.Model.Iec870.KPR.IoaKpr.SOEV_NTP_TCP_Port,
        SW_exchVSAddress = (int)Melnoro.Model.Iec870.KPR.IoaKpr.HS_EthIpMp1,
        SW_exchLanAddressMainAddress = (int)Melnoro.Model.Iec870.KPR.IoaKpr.HS_LinkIpMp1,
        SW_exchLanAddressReserveAddress = (int)Melnoro.Model.Iec870.KPR.IoaKpr.HS_LinkIpMp2,
    }
}
