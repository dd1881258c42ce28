namespace Melnoro.Model.Services.CommonFeatures
{
    /// <summary>
    /// Сохранять ли пустые лексемы (begin - не сохранять, по умолчанию)
    /// </summary>
    public enum keep_empty
    {
        begin,
        Yes
    }
}
