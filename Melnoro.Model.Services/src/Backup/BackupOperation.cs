namespace Melnoro.Model.Services.Backup
{
    /// <summary>
    /// Операция с файловой системой контроллера
    /// </summary>
    public enum BackupOperation
    {
        /// <summary>
        /// Резервное копирование
        /// </summary>
        Backup,
        /// <summary>
        /// Восстановление из резервной копии
        /// </summary>
        Restore,
        /// <summary>
        /// Полное резервное копирование
        /// </summary>
        FullBackup,
        /// <summary>
        /// Резервное копирование в архив
        /// </summary>
        BackupArchive
    }
}
