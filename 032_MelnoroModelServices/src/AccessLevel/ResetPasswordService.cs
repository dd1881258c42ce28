namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Хранение пары ключей восстановления доступа: XML, зашифрованный CryptService,
    /// в изолированном хранилище.
    /// </summary>
    public class ResetPasswordService
    {
        private readonly CryptService cryptService;
        private readonly XmlService xmlService;
        private readonly IsolatedStorageService isolatedStorageService;

        public ResetPasswordService(CryptService cryptService, XmlService xmlService, IsolatedStorageService isolatedStorageService)
        {
            this.cryptService = cryptService;
            this.xmlService = xmlService;
            this.isolatedStorageService = isolatedStorageService;
        }

        /// <summary>
        /// Загрузка пары ключей.
        /// </summary>
        /// <returns>FALSE - пара не сохранялась</returns>
        public bool Load(string fileName, out RsaKeys keys)
        {
            var data = isolatedStorageService.ReadFile(fileName);
            if (data == null)
            {
                keys = null;
                return false;
            }

            keys = xmlService.Deserialize<RsaKeys>(cryptService.Decrypt(data));
            return true;
        }

        /// <summary>
        /// Сохранение пары ключей.
        /// </summary>
        public void Save(string fileName, RsaKeys keys)
        {
            isolatedStorageService.WriteFile(cryptService.Encrypt(xmlService.Serialize(keys)), fileName, fileName + ".new");
        }
    }
}
