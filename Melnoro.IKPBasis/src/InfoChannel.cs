using Melnoro.IKPBasis.KP;

namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Класс информации о канале связи для передачи в KPListener
    /// </summary>
    public class InfoChannel
    {
        /// <summary>
        /// Признак проверки занятости канала
        /// </summary>
        public bool CheckBusyChannel;

        /// <summary>
        /// Признак использования SwitchSpeed
        /// </summary>
        public bool SwitchSpeed;

        /// <summary>
        /// Скорость обмена
        /// </summary>
        public int BaudRate;

        /// <summary>
        /// Интерфейс обмена
        /// </summary>
        public KP_Interface SelectInterface;

        /// <summary>
        /// Таймаут
        /// </summary>
        public int TimeOut;

        /// <summary>
        /// Количество попыток
        /// </summary>
        public int CountRepeats;

         /// <summary>
        /// Количество бит стоп
        /// </summary>
        public int StopBits;

        /// <summary>
        /// Количество бит данных
        /// </summary>
        public int DataBits;

        /// <summary>
        /// Defaults are 2 stop bits, 7 data bits and no parity. The other fields keep their zero or
        /// null values until they are set.
        /// </summary>
        public InfoChannel()
        {
            StopBits = DefaultStopBits;
            DataBits = DefaultDataBits;
            Parity = ParityN;
        }

        /// <summary>
        /// Количество бит стоп в значении по-умолчанию
        /// </summary>
        private const int DefaultStopBits = 2;

        /// <summary>
        /// True only when StopBits is exactly 2.
        /// </summary>
        public bool IsDefaultStopBits
        {
            get {
                return StopBits == DefaultStopBits;
            }
            set {
                // Setting false stores 1, not whatever value was there before. Any other stop-bit
                // count must be written to StopBits directly.
                StopBits = value ? DefaultStopBits : DefaultStopBits - 1;
            }
        }
        
        /// <summary>
        /// Количество бит данных в значении по-умолчанию
        /// </summary>
        private const int DefaultDataBits = 7;

        /// <summary>
        /// True only when DataBits is exactly 7.
        /// </summary>
        public bool IsDefaultDataBits
        {
            get {
                return DataBits == DefaultDataBits;
            }
            set {
                // Setting false stores 8. Setting true restores 7.
                DataBits = value ? DefaultDataBits : DefaultDataBits + 1;
            }
        }

        /// <summary>
        /// Паритет
        /// </summary>
        public int Parity;

        /// <summary>
        /// Константа без контроля паритетности
        /// </summary>
        private const int ParityN = 0;
        /// <summary>
        /// Константа с контролем на четность
        /// </summary>
        private const int ParityE = 1;
        /// <summary>
        /// Константа с контролем на нечетность
        /// </summary>
        private const int ParityO = 3;
        /// <summary>
        /// Константа в строковом виде без контроля паритетности
        /// </summary>
        private const string ParityNStr = "N";
        /// <summary>
        /// Константа в строковом виде с контролем на четность
        /// </summary>
        private const string ParityEStr = "E";
        /// <summary>
        /// Константа в строковом виде с контролем на нечетность
        /// </summary>
        private const string ParityOStr = "O";

        /// <summary>
        /// Преобразование параметра паритетности в десятичный код
        /// </summary>
        /// <param name="parity">строковый параметр паритетности</param>
        /// <returns>десятичный код паритетности</returns>
        public static int ParityToInt(string parity)
        {
            // The match is exact and case-sensitive. "E" gives 1 and "O" gives 3, while "e", null
            // or any other string gives 0 (no parity).
            switch (parity)
            {
                case ParityEStr:
                    return ParityE;
                case ParityOStr:
                    return ParityO;
                default:
                    return ParityN;
            }
        }

        /// <summary>
        /// Преобразование десятичного кода паритетности в строковый в параметр паритетности
        /// </summary>
        /// <param name="parity">десятичный код паритетности</param>
        /// <returns>строковый параметр паритетности</returns>
        public static string ParityToString(int parity)
        {
            // Only codes 1 and 3 have their own letters. Any other code, such as 2, gives "N".
            switch (parity)
            {
                case ParityE:
                    return ParityEStr;
                case ParityO:
                    return ParityOStr;
                default:
                    return ParityNStr;
            }
        }

        /// <summary>
        /// IP адрес
        /// </summary>
        public string IpAddress;

        /// <summary>
        /// Номер TCP порта
        /// </summary>
        public ushort TcpPort;
    }
}
