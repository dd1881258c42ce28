namespace Melnoro.Model.Services.CommonFeatures
{
    /// <summary>
    /// Учитывать ли кавычки: разделители внутри "..." не делят строку (begin - не учитывать, по умолчанию)
    /// </summary>
    public enum quoted_tokens
    {
        begin,
        Yes
    }
}
