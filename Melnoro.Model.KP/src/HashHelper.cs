namespace Melnoro.Model.KP
{
    /// <summary>
    /// Хэш-код набора значений (для сравнения объектов по нескольким полям).
    /// </summary>
    public static class HashHelper
    {
        /// <summary>
        /// Сочетает хэш-коды значений по порядку; null дает 0.
        /// </summary>
        public static int GetHashCode(params object[] values)
        {
            unchecked
            {
                int hash = 17;
                foreach (var value in values)
                    hash = hash * 31 + (value?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
