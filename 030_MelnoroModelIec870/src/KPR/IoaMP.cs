namespace Melnoro.Model.Iec870.KPR
{
    /// <summary>
    /// IOA служебных параметров обмена контроллеров МП (Linux), которые передаются вместе с параметрами IoaKpr
    /// (ExtensionProtocolExchange): они продолжают блок SW_exch* после SW_exchDhcpNameAddress.
    /// </summary>
    public enum IoaMP
    {
        /// <summary> Порт NTP </summary>
        SW_exchNTPportAddress = IoaKpr.SW_exchDhcpNameAddress + 1,
        /// <summary> Адрес ВС основного комплекта; следующий адрес (+1) - резервного </summary>
        SW_exchVSAddress = IoaKpr.SW_exchDhcpNameAddress + 2,
        /// <summary> Адрес LAN основного комплекта в горячем резерве </summary>
        SW_exchLanAddressMainAddress = IoaKpr.SW_exchDhcpNameAddress + 4,
        /// <summary> Адрес LAN резервного комплекта в горячем резерве </summary>
        SW_exchLanAddressReserveAddress = IoaKpr.SW_exchDhcpNameAddress + 5,
    }
}
