using Melnoro.Model.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Хранение пользователей (в зашифрованном виде) и имени последнего вошедшего пользователя.
    /// </summary>
    public class StorageService
    {
        private readonly XmlService xmlService;
        private readonly CryptService cryptService;
        private readonly IsolatedStorageService isolatedStorageService;

        public StorageService(XmlService xmlService, CryptService cryptService, IsolatedStorageService isolatedStorageService)
        {
            this.xmlService = xmlService;
            this.cryptService = cryptService;
            this.isolatedStorageService = isolatedStorageService;
        }

        /// <summary>
        /// Читает список пользователей. Если файла нет, список пуст и возвращается false.
        /// </summary>
        public bool LoadUsers(string fileName, out IEnumerable<User> users)
        {
            List<User> list;
            var loaded = Load(fileName, out list);
            users = list ?? new List<User>();
            return loaded;
        }

        public void SaveUsers(IEnumerable<User> users, string fileName, string newFileName)
        {
            Save(users.ToList(), fileName, newFileName);
        }

        /// <summary>
        /// Читает файл хранилища, расшифровывает и восстанавливает значение из XML.
        /// Если файла нет, возвращается false.
        /// </summary>
        public bool Load<T>(string fileName, out T value) where T : class
        {
            var data = isolatedStorageService.ReadFile(fileName);
            if (data == null)
            {
                value = null;
                return false;
            }

            value = xmlService.Deserialize<T>(cryptService.Decrypt(data));
            return true;
        }

        /// <summary>
        /// Записывает значение в XML, зашифрованным, в файл хранилища (через newFileName).
        /// </summary>
        public void Save<T>(T value, string fileName, string newFileName)
        {
            isolatedStorageService.WriteFile(cryptService.Encrypt(xmlService.Serialize(value)), fileName, newFileName);
        }

        public string LoadLastLogonUsername(string fileName)
        {
            var data = isolatedStorageService.ReadFile(fileName);
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        public void SaveLastLogonUsername(string username, string fileName)
        {
            isolatedStorageService.WriteFile(Encoding.UTF8.GetBytes(username ?? string.Empty), fileName, fileName + ".new");
        }
    }
}
