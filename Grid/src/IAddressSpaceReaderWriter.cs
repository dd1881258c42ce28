namespace Grid
{
    /// <summary>
    /// Интерфейс записи/загрузки адресного пространства
    /// </summary>
    public interface IAddressSpaceReaderWriter
    {
        /// <summary>
        /// Перекрестная инициализация AS и записывателя-считывателя
        /// </summary>
        /// <param name="addressSpace">адресное пространство</param>
        /// <param name="readerWriterPoint">точка записи-считывания</param>
        void SetReaderWriterPoint(IAddressSpace2 addressSpace, IAddressSpaceReaderWriterPoint readerWriterPoint);

        /// <summary>
        /// Загрузка адресного пространства
        /// </summary>
        void Load();

        /// <summary>
        /// Сохранение адресного пространства
        /// </summary>
        void Save();
    }
}
