namespace Melnoro.UDPclient {
    /// <summary>
    /// Типы команд
    /// </summary>
    public enum CmdType {
        /// <summary>
        /// Zero marks a request; the other values are reply outcomes.
        /// </summary>
        QUERY = 0,
        REPLY_OK = 1,
        REPLY_NO = 2,
        CMD_UNKNOWN = 3
    }

    /// <summary>
    /// тип контроллера при инициализации
    /// </summary>
    enum TypeDevice {
        Controller = 0,
        /// <summary>
        /// The _OLD values (254, 255) are alternative codes for the same two device kinds.
        /// </summary>
        Controller_OLD = 254,
        KPR_01 = 1,
        KPR_01_OLD = 255
    }
}
