using System;
using System.Collections.Generic;
using System.Runtime.Caching;

namespace Melnoro.Dictionary.Cache
{
    /// <summary>
    /// Класс кэширует объекты шаблонов ИУ
    /// </summary>
    /// <typeparam name="T">Объект кэширования</typeparam>
    public class CacheIUTemplates<T> : IDisposable
    {
        private MemoryCache _cache;

        /// <summary>
        /// Конструктор кэширования шаблонов ИУ
        /// </summary>
        public CacheIUTemplates()
        {
            // Each instance makes its own named MemoryCache, so two instances never share entries,
            // and Dispose releases only that instance's store.
            _cache = new MemoryCache("templatesIU");
        }


        /// <summary>
        /// Проверяем кеширован ли шаблон
        /// </summary>
        /// <param name="templateCsv">Имя шаблона в верхнем регистре</param>
        public bool Contains(string templateCsv)
        {
            return _cache.Contains(templateCsv);
        }

        /// <summary>
        /// Загрузить шаблон из кэша
        /// </summary>
        /// <param name="templateCsv">Имя шаблона в верхнем регистре</param>
        /// <returns>Устройство</returns>
        public T Get(string templateCsv)
        {
            // A missing key gives null from MemoryCache, which turns into default(T) for reference
            // types and throws on cast for value types.
            return (T)_cache.Get(templateCsv);
        }

        /// <summary>
        /// Кэширует шаблон
        /// </summary>
        /// <param name="templateCsv">Имя шаблона в верхнем регистре</param>
        /// <param name="data">Кэшируемый объект</param>
        public void Set(string templateCsv, T data)
        {
            var item = new CacheItem(templateCsv, data);
            // The default policy sets no expiration, so entries live until the cache is disposed
            // or trims itself under memory pressure.
            var policy = new CacheItemPolicy();
            try
            {
                // An ArgumentException from Set is swallowed, so an invalid key leaves the
                // template uncached without telling the caller.
                _cache.Set(item, policy);
            }
            catch (ArgumentException) { }
        }

        public void Dispose()
        {
            // After Dispose the field is null, and any later call on this instance throws
            // NullReferenceException.
            _cache.Dispose();
            _cache = null;
        }
    }
}
