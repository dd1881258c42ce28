namespace Melnoro.Model.Services.Data
{
    /// <summary>
    /// Канал опроса текущих данных: канал конфигурации или один из восьми каналов передачи
    /// </summary>
    public enum InterrogationChannel
    {
        ConfigurationChannel = 0,
        Channel1,
        Channel2,
        Channel3,
        Channel4,
        Channel5,
        Channel6,
        Channel7,
        Channel8
    }
}
