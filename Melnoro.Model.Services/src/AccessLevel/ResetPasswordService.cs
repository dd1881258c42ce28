namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Хранение пары ключей восстановления доступа: XML, зашифрованный CryptService,
    /// в изолированном хранилище.
    /// </summary>
    public class ResetPasswordService
    {
        private readonly StorageService storageService;

        public ResetPasswordService(CryptService cryptService, XmlService xmlService, IsolatedStorageService isolatedStorageService)
        {
            // Пара ключей хранится так же, как пользователи: XML, зашифрованный, в изолированном хранилище.
            this.storageService = new StorageService(xmlService, cryptService, isolatedStorageService);
        }

        /// <summary>
        /// Загрузка пары ключей.
        /// </summary>
        /// <returns>FALSE - пара не сохранялась</returns>
        public bool Load(string fileName, out RsaKeys keys)
        {
            return storageService.Load(fileName, out keys);
        }

        /// <summary>
        /// Сохранение пары ключей.
        /// </summary>
        public void Save(string fileName, RsaKeys keys)
        {
            storageService.Save(keys, fileName, fileName + ".new");
        }
    }
}
