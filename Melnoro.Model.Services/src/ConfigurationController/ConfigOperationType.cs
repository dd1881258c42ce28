namespace Melnoro.Model.Services.ConfigurationController
{
    /// <summary>
    /// Операция чтения/записи конфигурации контроллера.
    /// </summary>
    public enum ConfigOperationType
    {
        /// <summary>Идентификация контроллера</summary>
        IdentificateCP,
        /// <summary>Опрос состояния</summary>
        StatusPoll,
        /// <summary>Чтение конфигурации</summary>
        ReadConfig,
        /// <summary>Чтение только настроек горячего резерва</summary>
        ReadOnlyHotStandbyConfig,
        /// <summary>Чтение только сетевых настроек</summary>
        ReadOnlyNetworkConfig,
        /// <summary>Чтение общей информации с сетевыми настройками</summary>
        ReadCommonInfoWithNetworkConfig,
        /// <summary>Запись конфигурации</summary>
        WriteConfig,
        /// <summary>Запись конфигурации без подготовки</summary>
        WriteConfigDirectly,
        /// <summary>Запись конфигурации во все устройства</summary>
        WriteConfigToAllDevices,
        /// <summary>Запись настроек горячего резерва</summary>
        WriteHotStandbyConfig,
        /// <summary>Запись настроек горячего резерва без подготовки</summary>
        WriteHotStandbyConfigDirectly,
        /// <summary>Запись настроек горячего резерва во все устройства</summary>
        WriteHotStandbyConfigToAllDevices,
        /// <summary>Запись сетевых настроек</summary>
        WriteNetworkConfig,
        /// <summary>Запись конфигурации учёта</summary>
        WriteAccountingConfig,
        /// <summary>Запись отдельных параметров</summary>
        WriteCustomParameters,
        /// <summary>Чтение отдельных параметров</summary>
        ReadCustomParameters,
        /// <summary>Выполнение команды</summary>
        RunCommand,
        /// <summary>Обновление системных настроек (sysinit)</summary>
        UpdateSystemSettings,
        /// <summary>Запись журнала РДУ</summary>
        WriteRDULog,
        /// <summary>Чтение информации об устройстве</summary>
        ReadControllerInfo,
        /// <summary>Чтение параметров СОЕВ</summary>
        ReadControllerTimeInfo,
        /// <summary>Чтение параметров учёта</summary>
        ReadControllerAccountingInfo,
        /// <summary>Выключение горячего резерва</summary>
        HotReserveDisable,
        /// <summary>Включение горячего резерва</summary>
        HotReserveEnable,
        /// <summary>Состояние горячего резерва</summary>
        HotReserveInfo,
    }
}
