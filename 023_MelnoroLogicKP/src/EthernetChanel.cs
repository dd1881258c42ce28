namespace Melnoro.Logic.KP
{
    /// <summary>
    /// Номер Ethernet-канала, через который идет обмен с КП (ServiceDeviceInfo.ReadAddresingIec, GetAddresing):
    /// UNDEFINED - канал не выбран, обмен через текущее соединение. Значение выведено (values inferred).
    /// </summary>
    public static class EthernetChanel
    {
        public const int UNDEFINED = -1;
    }
}
