using System.IO;
using System.IO.IsolatedStorage;

namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Файлы программы в изолированном хранилище пользователя.
    /// </summary>
    public class IsolatedStorageService
    {
        private readonly IsolatedStorageFile storage;

        public IsolatedStorageService(IsolatedStorageFile storage)
        {
            this.storage = storage;
        }

        public bool FileExists(string fileName)
        {
            return storage.FileExists(fileName);
        }

        /// <summary>
        /// Читает файл целиком; если файла нет, возвращает null.
        /// </summary>
        public byte[] ReadFile(string fileName)
        {
            if (!storage.FileExists(fileName))
                return null;

            using (var stream = storage.OpenFile(fileName, FileMode.Open, FileAccess.Read))
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Записывает файл во временный "newFileName" и только после полной записи заменяет им "fileName".
        /// </summary>
        public void WriteFile(byte[] data, string fileName, string newFileName)
        {
            if (storage.FileExists(newFileName))
                storage.DeleteFile(newFileName);

            using (var stream = storage.CreateFile(newFileName))
            {
                stream.Write(data, 0, data.Length);
            }

            if (storage.FileExists(fileName))
                storage.DeleteFile(fileName);

            storage.MoveFile(newFileName, fileName);
        }

        public void DeleteFile(string fileName)
        {
            if (storage.FileExists(fileName))
                storage.DeleteFile(fileName);
        }
    }
}
