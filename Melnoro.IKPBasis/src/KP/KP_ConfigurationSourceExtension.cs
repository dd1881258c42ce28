using System;
using System.Reflection;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Вспомогательные функции для работы с источником конфигурации
    /// </summary>
    public static class KP_ConfigurationSourceExtension
    {
        public const string MelnoroSourceName = "Феникс";

        public const string MelnoroSourceNameTemplate = "{0} v{1}";
        
        public const string PluginVersionOptionName = "PluginVersion";

        // разделитель записи
        private const char OptDelimeter = ',';

        // разделитель значения опции
        private const char ValueDelimeter = '=';
        
        // формирование имени источника конфигурации "Феникс"
        public static string GetMelnoroSourceName()
        {
            // получаем версию запускаемого приложения
            var ver = GetMelnoroVersion();

            // нет версии - асе просто
            if (string.IsNullOrWhiteSpace(ver)) return MelnoroSourceName;

            //в противном - накладываем
            return string.Format(MelnoroSourceNameTemplate, MelnoroSourceName, ver);
        }

        // Получение версии точки входа (запускаемого приложения)
        public static Version GetEntryVersion()
        {
            // GetEntryAssembly is null when hosted from unmanaged code, so the version may be
            // null.
            return Assembly.GetEntryAssembly()?.GetName()?.Version;
        }

        // Получение версии Феникса
        public static string GetMelnoroVersion()
        {
            var ver = GetEntryVersion();

            return ver == null ? string.Empty : ver.ToString();
        }

        // определение типа источника конфигурации по его имени
        public static KP_ConfigurationSource GetSourceTypeByName(string name)
        {
            return name.StartsWith(MelnoroSourceName)
                ? KP_ConfigurationSource.Melnoro
                : KP_ConfigurationSource.PluginTM;
        }

        // выдрать версию плагина из строки (например из rducfg)
        public static string GetPluginVersion(this string options)
        {
            var opts = options.Split(OptDelimeter);
            if (opts.IsNullOrEmpty()) return string.Empty;

            foreach (var opt in opts)
            {
                var trimmed = opt.Trim();
                var values  = trimmed.Split(ValueDelimeter);
                // Entries with no '=' are skipped.
                if (values.IsNullOrEmpty() || values.Length == 1)
                    continue; // skip
                
                // An exact key match is required, so a key that only starts with the name, like
                // "PluginVersionX", is ignored. Only the text between the first and second '=' is
                // returned.
                if (!trimmed.StartsWith(PluginVersionOptionName) || values[0] != PluginVersionOptionName) continue; 
                
                return values[1];
            }
            
            return string.Empty; // не найдено
        }

        public static uint ToUint(this KP_ConfigurationSource type) { return (uint)type; }
    }
}
