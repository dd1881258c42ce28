namespace Melnoro.Model.Services.Backup
{
    using System;

    /// <summary>
    /// Права доступа к файлу (одна тройка rwx)
    /// </summary>
    [Flags]
    public enum FileModes
    {
        Execute = 1,
        Write = 2,
        Read = 4
    }
}
