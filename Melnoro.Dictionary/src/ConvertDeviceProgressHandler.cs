namespace Melnoro.Dictionary
{
    /// <summary>
    /// Делегат прогресса при сохранении XML шаблонов.
    /// </summary>
    /// <param name="divicesCount">Количество устройств для сохранения.</param>
    /// <param name="currentPosition">Текущая позиция сохранения.</param>
    public delegate void ConvertDeviceProgressHandler(int divicesCount, int currentPosition);
}
