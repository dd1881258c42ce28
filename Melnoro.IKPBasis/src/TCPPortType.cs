/*
 * Each member's value is the TCP port number itself, so a cast to int yields the port; Undefined 0
 * is also the default. IEC104 and IEC104End bound the eight ports 2404 to 2411, and the six
 * between them have no members, so casting one of those gives an unnamed value.
 */
namespace Melnoro.IKPBasis
{
    /// <summary>
    /// TCP порты
    /// </summary>
    public enum TCPPortType
    {
        /// <summary>
        /// Неопределенно
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Протокол передачи файлов (FTP); 
        /// </summary>
        FTP = 21,

        /// <summary>
        /// Telnet
        /// </summary>
        Telnet = 23,

        /// <summary>
        /// Протокол коммуникаций IEC 61850
        /// </summary>
        IEC61850 = 102,

        /// <summary>
        /// Порт сервиса для синхронизации времени
        /// </summary>
        NTPPort = 123,

        /// <summary>
        /// Протокол связи Modbus TCP/IP
        /// </summary>
        ModbusTCP = 502,

        /// <summary>
        /// Members run in ascending port order; every value is explicit, so their position does not
        /// affect the numbers.
        /// </summary>
        RSync = 873,

        /// <summary>
        /// Тестовый nort IEC61850 TCP
        /// </summary>
        TestIEC61850 = 1024,

        /// <summary>
        /// Порт по-умолчанию ModBus
        /// </summary>
        ClientSocketDefault = 2107,

        /// <summary>
        /// IEC104 тестовый
        /// </summary>
        IEC104Conf = 2400,

        /// <summary>
        /// Протокол IEC60870-5-104
        /// </summary>
        IEC104 = 2404,

        /// <summary>
        /// Последний порт работы IEC104 - выбор номера порта контроллера для подключения клиентов по IEC104
        /// </summary>
        IEC104End = 2411,

        /// <summary>
        /// Подключение к USPD через TCP-туннели 
        /// </summary>
        TunnelTCP = 2500,

        /// <summary>
        /// All port values are distinct, so converting a number back to a member is unambiguous.
        /// </summary>
        MOXA = 4000,

        /// <summary>
        /// Порт по-умолчанию
        /// </summary>
        OPC5Default = 7081,

        /// <summary>
        /// порт сервера сообщений SetsServer ОПК технологий
        /// </summary>
        IpcPortSetsServer = 12200,

        /// <summary>
        /// порт сервера watchdog
        /// </summary>
        IpcPortWdtServer = 12228,

        /// <summary>
        /// порт тестового сервера echo
        /// </summary>
        TestSocketEcho = 53400
    }
}
