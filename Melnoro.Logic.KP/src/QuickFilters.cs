namespace Melnoro.Logic.KP
{
    public static class QuickFilters
    {
        /// <summary>
        /// Создает фильтр для выгрузки и загрузки всех настроек без фильтраци.
        /// </summary>
        public static FilterConfigurationAddresses Full()
        {
            return FilterConfigurationAddresses.All;
        }

        /// <summary>
        /// Создает фильтр по исключению настроек сетей.
        /// </summary>
        public static FilterConfigurationAddresses Common()
        {
            // Everything except the network settings, so the name describes what remains.
            return FilterConfigurationAddresses.WithoutNetworkSettings;
        }

        /// <summary>
        /// Создает фильтр для выбора только настроек сетей.
        /// </summary>
        public static FilterConfigurationAddresses Network()
        {
            // Network settings alone are selected by excluding the common ones, hence the
            // inverse-looking enum name.
            return FilterConfigurationAddresses.WithoutCommonSettings;
        }

        /// <summary>
        /// Создает фильтр для выбора только настроек Hot Standby.
        /// </summary>
        public static FilterConfigurationAddresses HotStandby()
        {
            return FilterConfigurationAddresses.OnlyHotStandbySettings;
        }
    }
}
