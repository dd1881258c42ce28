/*
 * Holds the status and error texts for oscillogram, oscillogram-list and journal transfers.
 * Entries whose names end in FORMAT are composite format strings meant for string.Format.
 */
namespace Melnoro.ViewModel.PageViewModels.Oscillograms
{
    public static class OscillogramMessages
    {
        public const string MSG_READ_FILE       = "Прием файла";
        public const string MSG_SEND_FILE       = "Передача файла";
        public const string MSG_COMTRADE_CONVERT_ERR = "Ошибка преобразования в COMTRADE";

        /// <summary>
        /// Takes two arguments, and {1} receives the ID. Passing only one argument makes
        /// string.Format throw FormatException.
        /// </summary>
        public const string MSG_OSC_READ_FROM_FORMAT = "Чтение осциллограммы из {0} ID={1}";
        public const string MSG_OSC_READ          = "Чтение осциллограммы";
        /// <summary>
        /// Takes one placeholder, {0}, for the ID. For example, the value 7 produces a text ending
        /// in "ID=7".
        /// </summary>
        public const string MSG_OSC_READ_CMD_FORMAT = "Получена команда чтения осциллограммы ID={0}";
        public const string MSG_OSC_READ_ERR_FORMAT = "Ошибка чтения осциллограммы ID={0}";
        public const string MSG_OSC_READY_FORMAT    = "Файл осциллограммы ID={0} готов к передаче";
        public const string MSG_OSC_RECEIVED_FORMAT = "Файл осциллограммы ID={0} принят";
        public const string MSG_OSC_NOT_FOUND_FORMAT = "Осциллограмма ID={0} не найдена";

        public const string MSG_OSC_READ_LIST     = "Получена команда чтения списка осциллограмм";
        public const string MSG_OSC_READ_LIST_ERR = "Ошибка чтения списка осциллограмм";
        public const string MSG_OSC_LIST_READY    = "Файл списка осциллограмм готов к передаче";
        public const string MSG_OSC_LIST_RECEIVED = "Принят файл списка осциллограмм";
        public const string MSG_OSC_LIST_QUERY_SEND = "Запрос списка осциллограмм отправлен на КП";
        public const string MSG_OSC_QUERY_FILE    = "Запрос файла осциллограммы";
        /// <summary>
        /// Plain word with no placeholders, named as the text for an unknown start cause.
        /// </summary>
        public const string MSG_OSC_START_CAUSE_UNKNOWN = "неизвестно";

        /// <summary>
        /// Journal texts contain no placeholders and can be shown as they are.
        /// </summary>
        public const string MSG_JRN_READ_CMD = "Получена команда чтения журнала";
        public const string MSG_JRN_READ_ERR = "Ошибка чтения журнала";
        public const string MSG_JRN_EMPTY = "Нет записей";
    }
}
