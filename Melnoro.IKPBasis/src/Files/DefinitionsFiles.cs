namespace Melnoro.IKPBasis.Files
{
    /// <summary>
    /// Идентификаторы специальных файлов QNX
    /// </summary>
    public enum KP_FN_QNX
    {
        /// <summary>
        /// Файл филесервера
        /// </summary>
        FilesrvIni = 30,

        /// <summary>
        /// Файл процессора 0100
        /// </summary>
        File0100 = 256,

        /// <summary>
        /// Файл процессора 0101
        /// </summary>
        File0101 = 257,

        /// <summary>
        /// Файл процессора 0102
        /// </summary>
        File0102 = 258,
        SystemCmdAnswer = 259,
        _30 = 260,
    }

    /// <summary>
    /// Идентификаторы специальных файлов Linux
    /// </summary>
    public enum KP_FN_Linux
    {
        /// <summary>
        /// Файл со строкой выполняемой команды
        /// </summary>
        RunCommand = 250,

        /// <summary>
        /// Файл с результатом выполнения команды
        /// </summary>
        AnswerCommand = 251,
    }
}
