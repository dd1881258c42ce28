namespace Melnoro.IKPBasis.Routing
{
    /// <summary>
    /// Тип интерфейса ЦКО
    /// </summary>
    public enum TranspModeCenterInterface
    {
        /// <summary>
        /// For RS-485 the low nibble is always 3 and the value grows by 4 per port: 0x03, 0x07,
        /// 0x0B.
        /// </summary>
        NotSet = 0,
        /// <summary>
        /// интерфейс RS-485 COM1
        /// </summary>
        RS485_1 = 0x03,
        /// <summary>
        /// интерфейс RS-485 COM2
        /// </summary>
        RS485_2 = 0x07,
        /// <summary>
        /// интерфейс RS-485 COM3
        /// </summary>
        RS485_3 = 0x0B,

        /// <summary>
        /// GSM Клиент 1 - исходящее и ТУ
        /// </summary>
        GSMClient1 = 0x11,
        /// <summary>
        /// GSM Клиент 2 - исходящее и ТУ
        /// </summary>
        GSMClient2 = 0x21,
        /// <summary>
        /// GSM Клиент 3 - исходящее и ТУ
        /// </summary>
        GSMClient3 = 0x31,
        /// <summary>
        /// GSM Клиент 4 - исходящее и ТУ
        /// </summary>
        GSMClient4 = 0x41,
        /// <summary>
        /// GSM Сервер 1 - входящее
        /// </summary>
        GSMServer1 = 0x51,
        /// <summary>
        /// GSM Сервер 2 - входящее
        /// </summary>
        GSMServer2 = 0x71,
        /// <summary>
        /// GSM Сервер 3 - входящее
        /// </summary>
        GSMServer3 = 0x81,
        /// <summary>
        /// GSM Сервер 4 - входящее
        /// </summary>
        GSMServer4 = 0x91,
        Disabled = 146,
        EthernetClientS1 = 147,
        EthernetClientS2 = 148,
        EthernetClientS3 = 149,
        EthernetClientS4 = 150,
        Local = 151,
        NetSocketClient1 = 152,
        NetSocketClient2 = 153,
        NetSocketClient3 = 154,
        NetSocketClient4 = 155,
        None = 156,
        SerialPortClient1 = 157,
        SerialPortClient2 = 158,
        SerialPortClient3 = 159,
    }
}
