namespace Melnoro.IKPBasis.GSM
{
    /// <summary>
    /// Перечисления режимов работы GSM-клиента OFF - GSM-клиент всегда выключен
    /// </summary>
    public enum ClientMode
    {
        /// <summary>
        /// OFF comes first in both enums, so it is 0 and the default.
        /// </summary>
        OFF, ON,
        Client = 2,
        Disabled = 3,
        ToCommutationServer1 = 4,
    }

    /// <summary>
    /// Перечисления режимов работы GSM-сервера ON - GSM-сервер работает при любых входящих IP-адресах
    /// </summary>
    public enum ServerMode
    {
        OFF, ON, ON_FILTER_IP,
        AddressOnly = 3,
        Disabled = 4,
        Enabled = 5,
        Limited = 6,
        None = 7,
    }
}
