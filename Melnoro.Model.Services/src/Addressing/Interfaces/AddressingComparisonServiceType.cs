namespace Melnoro.Model.Services.Addressing.Interfaces
{
    /// <summary>
    /// Работа сервиса сравнения адресации.
    /// </summary>
    public enum AddressingComparisonServiceType
    {
        /// <summary>
        /// Сформировать адресацию контроллера и сохранить её в файл *.json
        /// </summary>
        GenerateAddressingDataAndSaveToFileJson,
        /// <summary>
        /// Сравнить два блока адресации
        /// </summary>
        CompareAddressingBlockDatas,
        /// <summary>
        /// Отфильтровать данные двух блоков адресации
        /// </summary>
        FilterExistBlockOfAddres
    }
}
