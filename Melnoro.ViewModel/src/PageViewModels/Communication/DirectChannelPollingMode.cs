namespace Melnoro.ViewModel.PageViewModels.Communication
{
    /// <summary>
    /// Value encodes port type and number: hundreds give the interface (2 for RS232, 4 for RS485)
    /// and the low digits the port, e.g. 405 is RS485 port 5; 0 is automatic selection.
    /// </summary>
    public enum DirectChannelPollingMode
    {
        Auto = 0, // авто
        RS232_1 = 201, // RS232 + 1
        RS232_2 = 202, // RS232 + 2

        RS485_1 = 401, // RS485 + 1
        RS485_2 = 402, // RS485 + 2
        RS485_3 = 403, // RS485 + 3
        RS485_4 = 404, // RS485 + 4
        RS485_5 = 405, // RS485 + 5
        RS485_6 = 406, // RS485 + 6
        RS485_7 = 407, // RS485 + 7
        RS485_8 = 408, // RS485 + 8
        RS485_9 = 409, // RS485 + 9
        RS485_10 = 410, // RS485 + 10
    }
}
