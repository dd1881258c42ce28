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
            var data = isolatedStorageService.ReadFile(fileName);
            if (data == null)
            {
                users = new List<User>();
                return false;
            }

            users = xmlService.Deserialize<List<User>>(cryptService.Decrypt(data));
            return true;
        }

        public void SaveUsers(IEnumerable<User> users, string fileName, string newFileName)
        {
            var data = xmlService.Serialize(users.ToList());
            isolatedStorageService.WriteFile(cryptService.Encrypt(data), fileName, newFileName);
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
