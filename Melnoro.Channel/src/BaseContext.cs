namespace Melnoro.Channel
{
    /// <summary>
    /// Класс базового контекста операции
    /// </summary>
    public class BaseContext
    {
        /// <summary>
        /// Внешний идентификатор операции
        /// </summary>
        public readonly int Id;

        /// <summary>
        /// Создает базовый контекст операции
        /// </summary>
        /// <param name="id">Внешний идентификатор операции</param>
        public BaseContext(int id)
        {
            // Id comes from the caller and is passed back unchanged in every callback, so the
            // caller can match results to its own requests.
            Id = id;
        }
    }
}
