namespace Melnoro.Channel.Direct.IEC.Consts
{
    /// <summary>
    /// Файлы используемые в системных целях
    /// </summary>
    internal enum FileNumbers
    {
        /// <summary>
        /// Файл системной команды
        /// </summary>
        SystemCommandFileNumber = 250,

        /// <summary>
        /// Файл результата системной команды
        /// </summary>
        SystemCommandResultFileNumber = 251
    }
}
