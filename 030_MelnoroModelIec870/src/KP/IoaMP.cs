namespace Melnoro.Model.Iec870.KP
{
    /// <summary>
    /// Служебные адреса МЭК контроллера МП (параметры обмена, которые пишет ExtensionProtocolExchange):
    /// порт NTP, адреса хоста горячего резерва (SW_exchVSAddress и следующий за ним - второй хост),
    /// адреса LAN основного и резервного КП. Блок служебных адресов тот же, что у КПР (0xFF1000);
    /// смещения выведены (values inferred).
    /// </summary>
    public enum IoaMP
    {
        SW_exchProtocolAddress = 0xFF1000,
        SW_exchNTPportAddress = SW_exchProtocolAddress + 320,
        SW_exchVSAddress = SW_exchProtocolAddress + 321,
        SW_exchLanAddressMainAddress = SW_exchProtocolAddress + 323,
        SW_exchLanAddressReserveAddress = SW_exchProtocolAddress + 324,
    }
}
