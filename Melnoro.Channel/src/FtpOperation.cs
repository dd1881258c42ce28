namespace Melnoro.Channel
{
    /// <summary>
    /// Маркер ftp-операции
    /// </summary>
    public enum FtpOperation
    {
        /// <summary>
        /// Download
        /// </summary>
        Download,

        /// <summary>
        /// Upload
        /// </summary>
        Upload,

        /// <summary>
        /// Remove
        /// </summary>
        Remove
    }
}
