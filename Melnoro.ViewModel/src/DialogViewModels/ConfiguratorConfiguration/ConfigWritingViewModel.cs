/*
 * Binds the configurator's general settings window to the project configuration settings object,
 * grouping values into main, OPC v5 channel, TCP, IEC 60870 and debug sections. Each property
 * keeps a backing field, and most setters write the new value into the settings object, read it
 * back into the field and raise a change notification. The constructor builds the log-level and
 * language lists, then calls one refresh method per section to load the fields. Each reset command
 * asks for confirmation, calls the settings object's matching reset and then that section's
 * refresh. SaveSettings writes the settings object to the project configuration path.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Grid;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.MelnoroProject;
using Melnoro.Model.Services;
using Melnoro.Strings;
using Melnoro.ViewModel.Utils;

namespace Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration
{
    /// <summary> Представление окна общих настроек конфигуратора </summary>
    public class ConfigWritingViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        #region Пременные

        /// <summary>
        /// Main section fields, loaded by RefreshMainSettings; _Language must be set before
        /// ItemsLanguage is built because the language items take it as the current language.
        /// </summary>
        private LanguageType _Language;
        private bool _IU;
        private bool _CEE;
        private bool _ThermalEngineering;
        private bool _TM;
        private bool _Other;
        private bool _TuClearEvents;

        /// <summary>
        /// Debug section fields, loaded by RefreshDebugSettings; _Diagnostic and
        /// _SeparateInternalAddresses belong to the main section instead, despite sitting here.
        /// </summary>
        private bool _LogAddressSpace;
        private bool _Diagnostic;
        private bool _SeparateInternalAddresses;
        private bool _DebugCurrentData;
        private LogIEC60870Level _LogIEC60870Level;

        /// <summary>
        /// IEC 60870 section fields, loaded together by RefreshProtocolIEC60870Settings and reset
        /// together by SetProtocolIEC60870ToDefault.
        /// </summary>
        private int _Protocol_IEC60870_NumberK;
        private int _Protocol_IEC60870_NumberW;
        private int _Protocol_IEC60870_T0_S;
        private int _Protocol_IEC60870_T1_S;
        private int _Protocol_IEC60870_T2_S;
        private int _Protocol_IEC60870_T3_S;
        private int _Protocol_TCP_Timeout_S;
        private int _Protocol_FTP_PortNumber;
        private int _Protocol_Telnet_PortNumber;

        /// <summary>
        /// OPC v5 channel host and port, loaded and reset as one section.
        /// </summary>
        private string _OPC5Channel_Host;
        private int _OPC5Channel_PortNumber;

        /// <summary>
        /// Command fields start null and are filled on first access of the matching property, so
        /// every binding gets the same command instance.
        /// </summary>
        private ICommand _setMainSettingsToDefaultCommand;
        private ICommand _setOPC5ChannelToDefaultCommand;
        private ICommand _setProtocolTCPToDefaultCommand;
        private ICommand _setProtocolIEC60870ToDefaultCommand;
        private ICommand _setDebugToDefaultCommand;

        #endregion

        #region Свойства

        /// <summary> Используемый язык </summary>
        public LanguageType Language
        {
            get { return _Language; }
            // The setter does not raise a change for Language itself; it relies on
            // UpdateLanguageNames, which re-localises the list items and raises a change for
            // ItemsLanguage.
            set
            {
                Settings.AppConfig_Language = value;
                // Reading back from the settings object keeps the field equal to what the settings
                // object holds after the assignment.
                _Language = Settings.AppConfig_Language;
                // Must run after _Language is updated, since UpdateLanguageNames passes the
                // Language getter's value to each item.
                UpdateLanguageNames();
            }
        }

        /// <summary> Список языков </summary>
        public List<LanguageItem> ItemsLanguage { get; }

        /// <summary> Единицы измерения </summary>
        public bool IU
        {
            get { return _IU; }
            set
            {
                // Write first, then read back: the field and the notified value come from the
                // settings object, not straight from the binding. The notification is raised last
                // so listeners read the stored value.
                Settings.AppConfig_IU = value;
                _IU = Settings.AppConfig_IU;
                RaisePropertyChanged(() => IU);
            }
        }

        /// <summary> Инженерные единицы измерения </summary>
        public bool CEE
        {
            get { return _CEE; }
            set
            {
                Settings.AppConfig_CEE = value;
                _CEE = Settings.AppConfig_CEE;
                RaisePropertyChanged(() => CEE);
            }
        }

        /// <summary> Теплоэнергетика </summary>
        public bool ThermalEngineering
        {
            get { return _ThermalEngineering; }
            set
            {
                // The settings object names this value AppConfig_Teplo, unlike the property name.
                Settings.AppConfig_Teplo = value;
                _ThermalEngineering = Settings.AppConfig_Teplo;
                RaisePropertyChanged(() => ThermalEngineering);
            }
        }

        /// <summary> Телемеханика </summary>
        public bool TM
        {
            get { return _TM; }
            set
            {
                Settings.AppConfig_TM = value;
                _TM = Settings.AppConfig_TM;
                RaisePropertyChanged(() => TM);
            }
        }

        /// <summary> Иное </summary>
        public bool Other
        {
            get { return _Other; }
            set
            {
                Settings.AppConfig_Other = value;
                _Other = Settings.AppConfig_Other;
                RaisePropertyChanged(() => Other);
            }
        }

        /// <summary> ТУ очистка событных файлов </summary>
        public bool TuClearEvents
        {
            get { return _TuClearEvents; }
            set
            {
                Settings.AppConfig_TuClearEvents = value;
                _TuClearEvents = Settings.AppConfig_TuClearEvents;
                RaisePropertyChanged(() => TuClearEvents);
            }
        }

        /// <summary> Логирование адресного пространства </summary>
        public bool LogAddressSpace
        {
            get { return _LogAddressSpace; }
            set
            {
                // Belongs to the debug section, so RefreshDebugSettings, not RefreshMainSettings,
                // reloads it.
                Settings.AppConfig_LogAddressSpace = value;
                _LogAddressSpace = Settings.AppConfig_LogAddressSpace;

                RaisePropertyChanged(() => LogAddressSpace);
            }
        }

        /// <summary> Диагностика </summary>
        public bool Diagnostic
        {
            get { return _Diagnostic; }
            set
            {
                Settings.AppConfig_Diagnostic = value;
                // Unlike the neighbouring setters, the field takes the passed value directly
                // instead of reading it back from the settings object.
                _Diagnostic = value;
                RaisePropertyChanged(() => Diagnostic);
            }
        }

        /// <summary> Показывать отдельную кнопку Внутренний адрес </summary>
        public bool SeparateInternalAddresses
        {
            get { return _SeparateInternalAddresses; }
            set
            {
                Settings.AppConfig_SeparateInternalAddresses = value;
                _SeparateInternalAddresses = Settings.AppConfig_SeparateInternalAddresses;
                RaisePropertyChanged(() => SeparateInternalAddresses);
            }
        }

        /// <summary> Параметр k протокола МЭК 60870-5-104 </summary>
        public int Protocol_IEC60870_NumberK
        {
            get { return _Protocol_IEC60870_NumberK; }
            set
            {
                // Same write-then-read-back pattern as the other setters; the IEC 60870 values are
                // plain ints with no range check in this class.
                Settings.AppConfig_Protocol_IEC60870_NumberK = value;
                _Protocol_IEC60870_NumberK = Settings.AppConfig_Protocol_IEC60870_NumberK;
                RaisePropertyChanged(() => Protocol_IEC60870_NumberK);
            }
        }

        /// <summary> Параметр w протокола МЭК 60870-5-104 </summary>
        public int Protocol_IEC60870_NumberW
        {
            get{ return _Protocol_IEC60870_NumberW; }
            set
            {
                Settings.AppConfig_Protocol_IEC60870_NumberW = value;
                _Protocol_IEC60870_NumberW = Settings.AppConfig_Protocol_IEC60870_NumberW;
                RaisePropertyChanged(() => Protocol_IEC60870_NumberW);
            }
        }
        /// <summary> Таймаут подключения соединения по протоколу МЭК 60870-5-104 /// </summary>
        public int Protocol_IEC60870_T0_S
        {
            get{ return _Protocol_IEC60870_T0_S; }
            set
            {
                Settings.AppConfig_Protocol_IEC60870_T0_S = value;
                _Protocol_IEC60870_T0_S = Settings.AppConfig_Protocol_IEC60870_T0_S;
                RaisePropertyChanged(() => Protocol_IEC60870_T0_S);
            }
        }

        /// <summary> Таймаут параметра t1 протокола МЭК 60870-5-104 /// </summary>
        public int Protocol_IEC60870_T1_S
        {
            get{ return _Protocol_IEC60870_T1_S; }
            set
            {
                Settings.AppConfig_Protocol_IEC60870_T1_S = value;
                _Protocol_IEC60870_T1_S = Settings.AppConfig_Protocol_IEC60870_T1_S;
                RaisePropertyChanged(() => Protocol_IEC60870_T1_S);

            }
        }

        /// <summary> Таймаут автоматически посылаемых S-кадров /// </summary>
        public int Protocol_IEC60870_T2_S
        {
            get{ return _Protocol_IEC60870_T2_S; }
            set
            {
                Settings.AppConfig_Protocol_IEC60870_T2_S = value;
                _Protocol_IEC60870_T2_S = Settings.AppConfig_Protocol_IEC60870_T2_S;
                RaisePropertyChanged(() => Protocol_IEC60870_T2_S);
            }
        }

        /// <summary> Таймаут посылки подтверждающего U-кадра в режиме готовности /// </summary>
        public int Protocol_IEC60870_T3_S
        {
            get{ return _Protocol_IEC60870_T3_S; }
            set
            {
                Settings.AppConfig_Protocol_IEC60870_T3_S = value;
                _Protocol_IEC60870_T3_S = Settings.AppConfig_Protocol_IEC60870_T3_S;
                RaisePropertyChanged(() => Protocol_IEC60870_T3_S);
            }
        }

        /// <summary> Таймаут (с) TCP подключения по умолчанию </summary>
        public int Protocol_TCP_Timeout_S
        {
            get { return _Protocol_TCP_Timeout_S; }
            set
            {
                Settings.AppConfig_Protocol_TCP_Timeout_S = value;
                _Protocol_TCP_Timeout_S = Settings.AppConfig_Protocol_TCP_Timeout_S;
                RaisePropertyChanged(() => Protocol_TCP_Timeout_S);
            }
        }

        /// <summary> Порт FTP подключения по умолчанию </summary>
        public int Protocol_FTP_PortNumber
        {
            get { return _Protocol_FTP_PortNumber; }
            set
            {
                // The port goes to the settings object as given; no bounds are applied in this
                // setter.
                Settings.AppConfig_Protocol_FTP_PortNumber = value;
                _Protocol_FTP_PortNumber = Settings.AppConfig_Protocol_FTP_PortNumber;
                RaisePropertyChanged(() => Protocol_FTP_PortNumber);
            }
        }

        /// <summary> Порт по умолчанию для Телнет </summary>
        public int Protocol_Telnet_PortNumber
        {
            get { return _Protocol_Telnet_PortNumber; }
            set
            {
                Settings.AppConfig_Protocol_Telnet_PortNumber = value;
                _Protocol_Telnet_PortNumber = Settings.AppConfig_Protocol_Telnet_PortNumber;
                RaisePropertyChanged(() => Protocol_Telnet_PortNumber);
            }
        }

        /// <summary> IP-адрес/доменное имя сервера v5 </summary>
        public string OPC5Channel_Host
        {
            get { return _OPC5Channel_Host; }
            set
            {
                // The host is stored as the raw string, with no address or name validation here.
                Settings.AppConfig_OPCChannelV5_Host = value;
                _OPC5Channel_Host = Settings.AppConfig_OPCChannelV5_Host;
                RaisePropertyChanged(() => OPC5Channel_Host);
            }
        }

        /// <summary> Порт сервера v5 по умолчанию </summary>
        public int OPC5Channel_PortNumber
        {
            get { return _OPC5Channel_PortNumber; }
            set
            {
                // Settings property name is AppConfig_OPCChannelV5_PortNumber, pairing with the
                // host above.
                Settings.AppConfig_OPCChannelV5_PortNumber = value;
                _OPC5Channel_PortNumber = Settings.AppConfig_OPCChannelV5_PortNumber;
                RaisePropertyChanged(() => OPC5Channel_PortNumber);
            }
        }

        /// <summary> Считывание текущих данных в отладчике по умолчанию </summary>
        public bool DebugCurrentData
        {
            get { return _DebugCurrentData; }
            set
            {
                Settings.AppConfig_DebugCurrentData = value;
                _DebugCurrentData = Settings.AppConfig_DebugCurrentData;
                // Also raises a change on the settings object under its own property name, so
                // anything bound to the settings object rather than to this view model sees the
                // new value. Only this setter and LogIEC60870Level do this.
                Settings.RaisePropertyChanged("AppConfig_DebugCurrentData");
                RaisePropertyChanged(() => DebugCurrentData);
            }
        }

        /// <summary> Вывод информации по экземплярам 104 сессии /// </summary>
        public LogIEC60870Level LogIEC60870Level
        {
            get { return _LogIEC60870Level; }
            set
            {
                Settings.AppConfig_LogIEC60870Level = value;
                _LogIEC60870Level = Settings.AppConfig_LogIEC60870Level;
                // Same extra notification on the settings object as DebugCurrentData, using the
                // settings property name as a string.
                Settings.RaisePropertyChanged("AppConfig_LogIEC60870Level");
                RaisePropertyChanged(() => LogIEC60870Level);
            }
        }

        /// <summary> Выбор настройки логирования </summary>
        public List<IEC60870LogLevelItem> ItemsLogIEC60870Level { get; }
#endregion
 
        #region Конструктор

        /// <summary> Создание нвого экземпляра объекта <see cref="ConfigWritingViewModel"/> </summary>
        public ConfigWritingViewModel()
        {
            // Заполнение списка уровней логирования
            ItemsLogIEC60870Level = new List<IEC60870LogLevelItem>();
            // The list order, Off, Minimum, Messages, Full, is the order the choices appear in a
            // bound list.
            ItemsLogIEC60870Level.Add(new IEC60870LogLevelItem(LogIEC60870Level.Off));
            ItemsLogIEC60870Level.Add(new IEC60870LogLevelItem(LogIEC60870Level.Minimum));
            ItemsLogIEC60870Level.Add(new IEC60870LogLevelItem(LogIEC60870Level.Messages));
            ItemsLogIEC60870Level.Add(new IEC60870LogLevelItem(LogIEC60870Level.Full));
            // Raised after all four items are added, so a bound view reads the complete list.
            RaisePropertyChanged(() => ItemsLogIEC60870Level);

            // Заполнение списка языков
            _Language = Settings.AppConfig_Language;
            // Built after _Language is read from the settings object, because each LanguageItem
            // uses the Language getter to name itself in the current language.
            ItemsLanguage = new List<LanguageItem>();
            // Only one language entry, RU, is offered.
            ItemsLanguage.Add(new LanguageItem(LanguageType.RU, Language));

            // Обновление значений свойств
            RefreshMainSettings();
            // RefreshMainSettings, above, needs ItemsLanguage to exist because it renames the
            // language items; the remaining sections are independent and can load in any order.
            RefreshOPC5ChannelSettings();
            RefreshProtocolTCPSettings();
            RefreshProtocolIEC60870Settings();
            RefreshDebugSettings();
        }

        #endregion

        #region Команды

        /// <summary> Сбросить основные настройки конфигуратора на значения по умолчанию </summary>
        public ICommand SetMainSettingsToDefaultCommand
        {
            // Each command property creates its command once and caches it in the matching field;
            // later reads return the cached instance.
            get { return _setMainSettingsToDefaultCommand ?? (_setMainSettingsToDefaultCommand = new MelnoroCommand(SetMainSettingsToDefault)); }
        }

        /// <summary> Сбросить настройки OPC канала v5 на значения по умолчанию </summary>
        public ICommand SetOPC5ChannelToDefaultCommand
        {
            get { return _setOPC5ChannelToDefaultCommand ?? (_setOPC5ChannelToDefaultCommand = new MelnoroCommand((SetOPC5ChannelToDefault))); }
        }

        /// <summary> Сбросить настройки TCP подключения на значения по умолчанию </summary>
        public ICommand SetProtocolTCPToDefaultCommand
        {
            get { return _setProtocolTCPToDefaultCommand ?? (_setProtocolTCPToDefaultCommand = new MelnoroCommand(SetProtocolTCPToDefault)); }
        }

        /// <summary> Сбросить настройки протокола МЭК60870 на значения по умолчанию </summary>
        public ICommand SetProtocolIEC60870ToDefaultCommand
        {
            get { return _setProtocolIEC60870ToDefaultCommand ?? (_setProtocolIEC60870ToDefaultCommand = new MelnoroCommand(SetProtocolIEC60870ToDefault)); }
        }

        /// <summary> Сбросить настройки отладки на значения по умолчанию </summary>
        public ICommand SetDebugToDefaultCommand
        {
            get { return _setDebugToDefaultCommand ?? (_setDebugToDefaultCommand = new MelnoroCommand(SetDebugToDefault)); }
        }

        #endregion

        #region Открытые методы

        /// <summary> Сохранить изменения конфигурационного файла </summary>
        public void SaveSettings()
        {
            // Writes the whole settings object to the project configuration path; the property
            // setters only assign values on the settings object, and this call is the one that
            // saves to that path.
            Settings.Save(CfgFiles.Common.Extensions.PathConfigProject);
        }

        #endregion

        #region Приватные методы

        /// <summary> Обновить значения свойств настроек Основные </summary>
        private void RefreshMainSettings()
        {
            // Refresh methods assign backing fields directly instead of going through the
            // properties, because the setters would write each value straight back into the
            // settings object.
            _Language = Settings.AppConfig_Language;
            // Called once _Language holds the new value, because it passes the Language getter's
            // value to each language item.
            UpdateLanguageNames();
            _IU = Settings.AppConfig_IU;
            _CEE = Settings.AppConfig_CEE;
            _ThermalEngineering = Settings.AppConfig_Teplo;
            _TM = Settings.AppConfig_TM;
            _Other = Settings.AppConfig_Other;
            _TuClearEvents = Settings.AppConfig_TuClearEvents;
            
            // Diagnostic and SeparateInternalAddresses are part of this section even though their
            // fields are declared among the debug fields.
            _Diagnostic = Settings.AppConfig_Diagnostic;
            _SeparateInternalAddresses = Settings.AppConfig_SeparateInternalAddresses;

            // Оповещаем об изменении свойств
            RaisePropertyChanged(() => Language);
            // Notifications are raised after all fields are loaded, so a bound view never sees a
            // mix of old and new values within this section.
            RaisePropertyChanged(() => IU);
            RaisePropertyChanged(() => CEE);
            RaisePropertyChanged(() => ThermalEngineering);
            RaisePropertyChanged(() => TM);
            RaisePropertyChanged(() => Other);
            RaisePropertyChanged(() => TuClearEvents);
            RaisePropertyChanged(() => Diagnostic);
            RaisePropertyChanged(() => SeparateInternalAddresses);
        }

        /// <summary> Сбросить основные настройки конфигуратора на значения по умолчанию </summary>
        private void SetMainSettingsToDefault()
        {
            // Asks for confirmation first. Example: the user picks No, dialogResult is No, the
            // check below returns and neither the settings object nor the fields change.
            var dialogResult = DialogServiceExtentions.MessageBox("Сбросить основные настройки конфигуратора на значения по умолчанию?", string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK);
            // Any result other than Yes leaves everything unchanged.
            if (dialogResult != MessageBoxResult.Yes) return;

            // Resets the section inside the settings object; the refresh after it copies those
            // values into the fields and notifies the view, since the reset itself does not touch
            // this view model.
            Settings.SetMainSettingsToDefault();

            // Обновляем значения свойств
            RefreshMainSettings();
        }

        /// <summary> Обновить значения свойств настроек OPC канала v5 </summary>
        private void RefreshOPC5ChannelSettings()
        {
            // Loads only the OPC v5 host and port, so resetting this section leaves the other
            // sections' fields as they were.
            _OPC5Channel_Host = Settings.AppConfig_OPCChannelV5_Host;
            _OPC5Channel_PortNumber = Settings.AppConfig_OPCChannelV5_PortNumber;

            // Оповещаем об изменении свойств
            RaisePropertyChanged(() => OPC5Channel_Host);
            RaisePropertyChanged(() => OPC5Channel_PortNumber);
        }

        /// <summary> Сбросить настройки OPC канала v5 на значения по умолчанию </summary>
        private void SetOPC5ChannelToDefault()
        {
            // Same confirm-then-reset sequence as the main section: only Yes proceeds.
            var dialogResult = DialogServiceExtentions.MessageBox("Сбросить настройки OPC канала v5 на значения по умолчанию?", string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK);
            if (dialogResult != MessageBoxResult.Yes) return;

            // Settings object resets the OPC v5 values; RefreshOPC5ChannelSettings then pulls them
            // into the fields.
            Settings.SetOPC5ChannelToDefault();

            // Обновляем значения свойств
            RefreshOPC5ChannelSettings();
        }

        /// <summary> Обновить значения свойств настроек протокола TCP </summary>
        private void RefreshProtocolTCPSettings()
        {
            // Covers the TCP timeout together with the FTP and Telnet ports, all reset by one
            // command.
            _Protocol_TCP_Timeout_S = Settings.AppConfig_Protocol_TCP_Timeout_S;
            _Protocol_FTP_PortNumber = Settings.AppConfig_Protocol_FTP_PortNumber;
            _Protocol_Telnet_PortNumber = Settings.AppConfig_Protocol_Telnet_PortNumber;

            // Оповещаем об изменении свойств
            RaisePropertyChanged(() => Protocol_TCP_Timeout_S);
            RaisePropertyChanged(() => Protocol_FTP_PortNumber);
            RaisePropertyChanged(() => Protocol_Telnet_PortNumber);
        }

        /// <summary> Сбросить настройки TCP подключения на значения по умолчанию </summary>
        private void SetProtocolTCPToDefault()
        {
            // Only a Yes answer leads to SetProtocolTCPToDefault and the refresh.
            var dialogResult = DialogServiceExtentions.MessageBox("Сбросить настройки TCP подключения на значения по умолчанию?", string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK);
            if (dialogResult != MessageBoxResult.Yes) return;

            Settings.SetProtocolTCPToDefault();

            // Обновляем значения свойств
            RefreshProtocolTCPSettings();
        }

        /// <summary> Обновить значения свойств настроек протокола МЭК60870 </summary>
        private void RefreshProtocolIEC60870Settings()
        {
            // All six IEC 60870 values are loaded before any notification is raised.
            _Protocol_IEC60870_NumberK = Settings.AppConfig_Protocol_IEC60870_NumberK;
            _Protocol_IEC60870_NumberW = Settings.AppConfig_Protocol_IEC60870_NumberW;
            _Protocol_IEC60870_T0_S = Settings.AppConfig_Protocol_IEC60870_T0_S;
            _Protocol_IEC60870_T1_S = Settings.AppConfig_Protocol_IEC60870_T1_S;
            _Protocol_IEC60870_T2_S = Settings.AppConfig_Protocol_IEC60870_T2_S;
            _Protocol_IEC60870_T3_S = Settings.AppConfig_Protocol_IEC60870_T3_S;

            // Оповещаем об изменении свойств
            RaisePropertyChanged(() => Protocol_IEC60870_NumberK);
            RaisePropertyChanged(() => Protocol_IEC60870_NumberW);
            RaisePropertyChanged(() => Protocol_IEC60870_T0_S);
            RaisePropertyChanged(() => Protocol_IEC60870_T1_S);
            RaisePropertyChanged(() => Protocol_IEC60870_T2_S);
            RaisePropertyChanged(() => Protocol_IEC60870_T3_S);
        }

        /// <summary> Сбросить настройки протокола МЭК60870 на значения по умолчанию </summary>
        private void SetProtocolIEC60870ToDefault()
        {
            // Only a Yes answer reaches the settings reset and RefreshProtocolIEC60870Settings.
            var dialogResult = DialogServiceExtentions.MessageBox("Сбросить настройки протокола МЭК60870 на значения по умолчанию?", string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK);
            if (dialogResult != MessageBoxResult.Yes) return;

            Settings.SetProtocolIEC60870ToDefault();

            // Обновляем значения свойств
            RefreshProtocolIEC60870Settings();
        }

        /// <summary> Обновить значения свойств настроек отлады </summary>
        private void RefreshDebugSettings()
        {
            // Loads the debug fields directly; the settings-object notifications that the
            // DebugCurrentData and LogIEC60870Level setters raise are not repeated here.
            _LogAddressSpace = Settings.AppConfig_LogAddressSpace;
            _DebugCurrentData = Settings.AppConfig_DebugCurrentData;
            _LogIEC60870Level = Settings.AppConfig_LogIEC60870Level;

            // Оповещаем об изменении свойств
            RaisePropertyChanged(() => LogAddressSpace);
            RaisePropertyChanged(() => DebugCurrentData);
            RaisePropertyChanged(() => LogIEC60870Level);
        }

        /// <summary> Сбросить настройки отладки на значения по умолчанию </summary>
        private void SetDebugToDefault()
        {
            // Only a Yes answer reaches SetDebugToDefault and RefreshDebugSettings.
            var dialogResult = DialogServiceExtentions.MessageBox("Сбросить настройки отладки на значения по умолчанию?", string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK);
            if (dialogResult != MessageBoxResult.Yes) return;

            Settings.SetDebugToDefault();

            // Обновляем значения свойств
            RefreshDebugSettings();
        }

        /// <summary> Обновить наименования языков </summary>
        private void UpdateLanguageNames()
        {
            // Returns early while the list is empty, so no notification is raised in that case.
            if (ItemsLanguage.IsNullOrEmpty()) return;
            foreach (var item in ItemsLanguage)
            {
                // Each item keeps its own language value and only recomputes Name and FullName as
                // spoken in the current language.
                item.UpdateNames(Language);
            }
            // The change is raised by string name for the list property so a bound list re-reads
            // the renamed items.
            RaisePropertyChanged("ItemsLanguage");
        }

        #endregion

        #region Свойства

        /// <summary> Настройки конфигурационного файла проекта </summary>
        private CfgFiles.Common.Wrappers.MelnoroProject.ConfigurationProject Settings
        {
            // No settings instance is cached in this class; every read of Settings calls the
            // Extensions.Settings() accessor again, so setters, refreshes, resets and SaveSettings
            // all work on the object that accessor returns at that moment.
            get { return CfgFiles.Common.Extensions.Settings(); }
        }
        #endregion
    }
}
