namespace Melnoro.Model.Services
{
    /// <summary>
    /// Сезон времени, устанавливаемого счётчикам (usettime)
    /// </summary>
    public enum Season
    {
        NoSeason,
        Winter,
        Summer
    }
}
