namespace Melnoro.CfgFiles.Common.CryptoAlgorithms
{
    /// <summary>
    /// Описывает базовый интерфейс для дешифрования
    /// </summary>
    public interface IDecryptable
    {
        /// <summary>
        /// Декодировать строку (закодированную в base64)
        /// </summary>
        /// <param name="data">Строка для декодирования</param>
        /// <param name="key">Ключ</param>
        /// <param name="isParallel">Использовать параллельный алгоритм декодирования</param>
        /// <returns>Декодированная строка</returns>
        string Decode(string data, string key, bool isParallel = false);

        /// <summary>
        /// Декодировать массив байт, возвращает массив байт
        /// </summary>
        /// <param name="data">Данные для декодирования</param>
        /// <param name="key">Ключ</param>
        /// <param name="isParallel">Использовать параллельный алгоритм декодирования</param>
        /// <returns>Декодированные данные</returns>
        byte[] Decode(byte[] data, string key, bool isParallel = false);

        /// <summary>
        /// Декодировать массив байт, возвращает массив байт
        /// </summary>
        /// <param name="data">Данные для декодирования</param>
        /// <param name="key">Ключ</param>
        /// <param name="isParallel">Использовать параллельный алгоритм декодирования</param>
        /// <returns>Декодированные данные</returns>
        byte[] Decode(byte[] data, byte[] key, bool isParallel = false);
    }
}
