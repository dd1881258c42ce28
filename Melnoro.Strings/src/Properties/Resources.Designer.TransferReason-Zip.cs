namespace Melnoro.Strings.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder средствами
    // наподобие ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX, а затем перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    public partial class Resources {

        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестный адрес объекта {0}.
        /// </summary>
        public static string TransferReasonUnknownObjectAddress {
            get {
                return ResourceManager.GetString("TransferReasonUnknownObjectAddress", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестная причина передачи {0}.
        /// </summary>
        public static string TransferReasonUnknownTransReason {
            get {
                return ResourceManager.GetString("TransferReasonUnknownTransReason", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Коэффициент трансформации.
        /// </summary>
        public static string TransformationRatio {
            get {
                return ResourceManager.GetString("TransformationRatio", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Перевод.
        /// </summary>
        public static string Transition {
            get {
                return ResourceManager.GetString("Transition", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим радиоканала.
        /// </summary>
        public static string TransparentMode {
            get {
                return ResourceManager.GetString("TransparentMode", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Перезапустраить приложение с правами администратора?.
        /// </summary>
        public static string TryRestartingConfiguratorWithAdministratorRights {
            get {
                return ResourceManager.GetString("TryRestartingConfiguratorWithAdministratorRights", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Базовый адрес ТС24.
        /// </summary>
        public static string TS24BaseAddress {
            get {
                return ResourceManager.GetString("TS24BaseAddress", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Базовый адрес ТС.
        /// </summary>
        public static string TSBaseAddress {
            get {
                return ResourceManager.GetString("TSBaseAddress", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Фиксированный период.
        /// </summary>
        public static string TSFixPeriod {
            get {
                return ResourceManager.GetString("TSFixPeriod", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим опроса.
        /// </summary>
        public static string TSQueryMode {
            get {
                return ResourceManager.GetString("TSQueryMode", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Базовый адрес ТУ.
        /// </summary>
        public static string TUBaseAddress {
            get {
                return ResourceManager.GetString("TUBaseAddress", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на ТУ.
        /// </summary>
        public static string TUEntry {
            get {
                return ResourceManager.GetString("TUEntry", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на ТУ {0}.
        /// </summary>
        public static string TUEntryTemplate {
            get {
                return ResourceManager.GetString("TUEntryTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметры радиомодема ТУ.
        /// </summary>
        public static string TuModemParametrs {
            get {
                return ResourceManager.GetString("TuModemParametrs", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Тепловая энергия.
        /// </summary>
        public static string TypeEnergy {
            get {
                return ResourceManager.GetString("TypeEnergy", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} {1}: адрес {2:X}: конфигуратор этого типа данных не поддерживает.
        /// </summary>
        public static string TypeProtocol {
            get {
                return ResourceManager.GetString("TypeProtocol", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип резервирования.
        /// </summary>
        public static string TypeReserve {
            get {
                return ResourceManager.GetString("TypeReserve", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип станции.
        /// </summary>
        public static string TypeStation {
            get {
                return ResourceManager.GetString("TypeStation", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип шаблона.
        /// </summary>
        public static string TypeTemplate {
            get {
                return ResourceManager.GetString("TypeTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Обнаружены несохраненные изменения в разделах:\n\n{0}\nПродолжение операции приведет к их потере. Продолжить?.
        /// </summary>
        public static string UnconfirmedChangesDetectedWithPrefix {
            get {
                return ResourceManager.GetString("UnconfirmedChangesDetectedWithPrefix", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Не определен.
        /// </summary>
        public static string Undefined {
            get {
                return ResourceManager.GetString("Undefined", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Система единого времени.
        /// </summary>
        public static string UniversalTimeSystem {
            get {
                return ResourceManager.GetString("UniversalTimeSystem", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестный.
        /// </summary>
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Неуспешно.
        /// </summary>
        public static string Unsuccessfully {
            get {
                return ResourceManager.GetString("Unsuccessfully", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Неуспешно skip.
        /// </summary>
        public static string UnsuccessfullySkip {
            get {
                return ResourceManager.GetString("UnsuccessfullySkip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Неподдерживаемый тип команды.
        /// </summary>
        public static string UnsupportedCommandType {
            get {
                return ResourceManager.GetString("UnsupportedCommandType", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление системного и прикладного программного обеспечения контроллера.
        /// </summary>
        public static string UpdatingControllerApplicationSoftware {
            get {
                return ResourceManager.GetString("UpdatingControllerApplicationSoftware", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление настроек системы.
        /// </summary>
        public static string UpdatingSystemSettings {
            get {
                return ResourceManager.GetString("UpdatingSystemSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновить ПО прибора.
        /// </summary>
        public static string UpgradeFirmware {
            get {
                return ResourceManager.GetString("UpgradeFirmware", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление ПО прибора.
        /// </summary>
        public static string UpgradeFirmwareTitle {
            get {
                return ResourceManager.GetString("UpgradeFirmwareTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите устройство.
        /// </summary>
        public static string USBSelectIdentification {
            get {
                return ResourceManager.GetString("USBSelectIdentification", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Контролировать CRC на приеме.
        /// </summary>
        public static string UseControlCRC {
            get {
                return ResourceManager.GetString("UseControlCRC", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Занято.
        /// </summary>
        public static string UsedAddress {
            get {
                return ResourceManager.GetString("UsedAddress", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Занято и свободно памяти по шаблону задания.
        /// </summary>
        public static string UsedMemoryAndFreeMemoryByTemplateTask {
            get {
                return ResourceManager.GetString("UsedMemoryAndFreeMemoryByTemplateTask", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Команды пользователь.
        /// </summary>
        public static string UserCommands {
            get {
                return ResourceManager.GetString("UserCommands", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль пользователя.
        /// </summary>
        public static string UserPassword {
            get {
                return ResourceManager.GetString("UserPassword", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Шаблон ИУ с заданным именем уже существует.
        /// </summary>
        public static string UserTemplateIUAlreadyExist {
            get {
                return ResourceManager.GetString("UserTemplateIUAlreadyExist", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Входные каналы ТИИ в УСПД.
        /// </summary>
        public static string UspdInputTii {
            get {
                return ResourceManager.GetString("UspdInputTii", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Входные каналы ТС в УСПД.
        /// </summary>
        public static string UspdInputTs {
            get {
                return ResourceManager.GetString("UspdInputTs", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Входные каналы ТС/ТЦС в УСПД.
        /// </summary>
        public static string UspdInputTsCts {
            get {
                return ResourceManager.GetString("UspdInputTsCts", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на 
        ///Данные векторной диаграммы.
        /// </summary>
        public static string VectogramData {
            get {
                return ResourceManager.GetString("VectogramData", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Шаблон виртуальных каналов.
        /// </summary>
        public static string VirtualChannelTemplateName {
            get {
                return ResourceManager.GetString("VirtualChannelTemplateName", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Трансформаторы напряжения.
        /// </summary>
        public static string VoltageTransformers {
            get {
                return ResourceManager.GetString("VoltageTransformers", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Объем архивных записей.
        /// </summary>
        public static string VolumeArchiveRecords {
            get {
                return ResourceManager.GetString("VolumeArchiveRecords", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Объем записей журнала событий.
        /// </summary>
        public static string VolumeEventLogEntries {
            get {
                return ResourceManager.GetString("VolumeEventLogEntries", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Объем памяти, занятый прикладным ПО.
        /// </summary>
        public static string VolumeOccupiedByApplicationSoftware {
            get {
                return ResourceManager.GetString("VolumeOccupiedByApplicationSoftware", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Объем памяти, занятый системным ПО.
        /// </summary>
        public static string VolumeOccupiedBySystemSoftware {
            get {
                return ResourceManager.GetString("VolumeOccupiedBySystemSoftware", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Объем памяти, отведенный под записи журнала событий.
        /// </summary>
        public static string VolumeUTSLogRecords {
            get {
                return ResourceManager.GetString("VolumeUTSLogRecords", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Ожидание ....
        /// </summary>
        public static string WaitingFor {
            get {
                return ResourceManager.GetString("WaitingFor", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на WEB-сервер имеет приоритет над протоколом.
        /// </summary>
        public static string WEBPriority {
            get {
                return ResourceManager.GetString("WEBPriority", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Прочитано контрольных сумм для файлов в контроллере в кол-ве {0} шт..
        /// </summary>
        public static string WeReadChecksumForFilesOnControllerInAmountOfPieces {
            get {
                return ResourceManager.GetString("WeReadChecksumForFilesOnControllerInAmountOfPieces", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на При нарушении граничного условия.
        /// </summary>
        public static string WhenCrossingEmergencyThreshold {
            get {
                return ResourceManager.GetString("WhenCrossingEmergencyThreshold", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на При пересечении предельного значения.
        /// </summary>
        public static string WhenCrossingWarningThreshold {
            get {
                return ResourceManager.GetString("WhenCrossingWarningThreshold", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на При изменении состояния ТС.
        /// </summary>
        public static string WhenStateChangesTS {
            get {
                return ResourceManager.GetString("WhenStateChangesTS", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Зима.
        /// </summary>
        public static string Winter {
            get {
                return ResourceManager.GetString("Winter", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Месяц перехода на зимнее время.
        /// </summary>
        public static string WinterMonth {
            get {
                return ResourceManager.GetString("WinterMonth", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Зимний-Летний переход.
        /// </summary>
        public static string WinterSummerTransition {
            get {
                return ResourceManager.GetString("WinterSummerTransition", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Час перехода на зимнее время.
        /// </summary>
        public static string WinterTransitionHour {
            get {
                return ResourceManager.GetString("WinterTransitionHour", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Трехпроводное прямое включение (2-элементное).
        /// </summary>
        public static string Wired3DirectInclusion2TT {
            get {
                return ResourceManager.GetString("Wired3DirectInclusion2TT", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Трехпроводная схема открытый треугольник (2-элементное).
        /// </summary>
        public static string Wired3OpenTriangle2TT {
            get {
                return ResourceManager.GetString("Wired3OpenTriangle2TT", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Трехпроводная схема звезда (2-элементное).
        /// </summary>
        public static string Wired3Star2TT {
            get {
                return ResourceManager.GetString("Wired3Star2TT", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Трехпроводная схема звезда (3-элементное).
        /// </summary>
        public static string Wired3Star3TT {
            get {
                return ResourceManager.GetString("Wired3Star3TT", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Трехпроводная схема треугольник (2-элементное).
        /// </summary>
        public static string Wired3Triangle2TT {
            get {
                return ResourceManager.GetString("Wired3Triangle2TT", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Трехпроводная схема треугольник (3-элементное).
        /// </summary>
        public static string Wired3Triangle3TT {
            get {
                return ResourceManager.GetString("Wired3Triangle3TT", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Четырехпроводное прямое включение (3-элементное).
        /// </summary>
        public static string Wired4DirectInclusion3TT {
            get {
                return ResourceManager.GetString("Wired4DirectInclusion3TT", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Четырехпроводная схема звезда (3-элементное).
        /// </summary>
        public static string Wired4Star3TT {
            get {
                return ResourceManager.GetString("Wired4Star3TT", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на (с ошибкой).
        /// </summary>
        public static string WithAnError {
            get {
                return ResourceManager.GetString("WithAnError", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на с.
        /// </summary>
        public static string WithCoeff {
            get {
                return ResourceManager.GetString("WithCoeff", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись файла:{0}.
        /// </summary>
        public static string WriteArchiveFileTemplate {
            get {
                return ResourceManager.GetString("WriteArchiveFileTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись файлов в устройство.
        /// </summary>
        public static string WriteFilesToDevice {
            get {
                return ResourceManager.GetString("WriteFilesToDevice", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись параметров учета.
        /// </summary>
        public static string WriteMeteringSettings {
            get {
                return ResourceManager.GetString("WriteMeteringSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки сети.
        /// </summary>
        public static string WriteNetwork {
            get {
                return ResourceManager.GetString("WriteNetwork", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Записать выделенные.
        /// </summary>
        public static string WriteSelected {
            get {
                return ResourceManager.GetString("WriteSelected", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Записать настройки.
        /// </summary>
        public static string WriteSettings {
            get {
                return ResourceManager.GetString("WriteSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись настроек: эта функциональность не поддерживается прибором Сектор {0}.
        /// </summary>
        public static string WriteSettingsThisFunctionalityIsNotSupportedCOTTemplate {
            get {
                return ResourceManager.GetString("WriteSettingsThisFunctionalityIsNotSupportedCOTTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись файла ({0}) номер- {1}.
        /// </summary>
        public static string WritingFileNumberTemplate {
            get {
                return ResourceManager.GetString("WritingFileNumberTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись файла ({0}) c номером- {1} прошла {2} с {3}.
        /// </summary>
        public static string WritingFileNumberWasTemplate {
            get {
                return ResourceManager.GetString("WritingFileNumberWasTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Удачно записано файлов через IEC ({0}) - продолжительность составила {1}.
        /// </summary>
        public static string WritingFilesViaIECWasTemplate {
            get {
                return ResourceManager.GetString("WritingFilesViaIECWasTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на  Запись файла{0} прошла {1} с {2}.
        /// </summary>
        public static string WritingFileWithoutNumberWasTemplate {
            get {
                return ResourceManager.GetString("WritingFileWithoutNumberWasTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись параметра ({0}).
        /// </summary>
        public static string WritingParameter {
            get {
                return ResourceManager.GetString("WritingParameter", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись параметра ({0}) выполнена успешно.
        /// </summary>
        public static string WritingParameterCompleted {
            get {
                return ResourceManager.GetString("WritingParameterCompleted", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись параметра ({0}) завершилась ошибкой.
        /// </summary>
        public static string WritingParameterFailed {
            get {
                return ResourceManager.GetString("WritingParameterFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка конфигурации DTU.
        /// </summary>
        public static string WrongDTUConfig {
            get {
                return ResourceManager.GetString("WrongDTUConfig", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Нельзя сконфигурировать DTU:\nадреса "Вкл" и "Откл" каналов {0} равны на {1} могут принимать его значения.
        /// </summary>
        public static string WrongDTUConfigAddressAreEqual {
            get {
                return ResourceManager.GetString("WrongDTUConfigAddressAreEqual", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Нельзя сконфигурировать DTU: не определен опрашиваемый прибор..
        /// </summary>
        public static string WrongDTUConfigDeviceNotDefined {
            get {
                return ResourceManager.GetString("WrongDTUConfigDeviceNotDefined", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Нельзя сконфигурировать DTU:\nне определен вход/выход опрашиваемого прибора соответствующий этому каналу.
        /// </summary>
        public static string WrongDTUConfigInputNotDefined {
            get {
                return ResourceManager.GetString("WrongDTUConfigInputNotDefined", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Нельзя сконфигурировать DTU:\nбуфер "Откл" каналов {0} равны на {1} были использованы.
        /// </summary>
        public static string WrongDTUConfigInputOffAlreadyUse {
            get {
                return ResourceManager.GetString("WrongDTUConfigInputOffAlreadyUse", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Нельзя сконфигурировать DTU:\nбуфер "Вкл" каналов {0} равны на {1} были использованы.
        /// </summary>
        public static string WrongDTUConfigInputOnAlreadyUse {
            get {
                return ResourceManager.GetString("WrongDTUConfigInputOnAlreadyUse", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Нельзя сконфигурировать DTU:\nвходы "Вкл" и "Откл" каналов {0} равны на {1} могут принимать его значения.
        /// </summary>
        public static string WrongDTUConfigInputsAreEqual {
            get {
                return ResourceManager.GetString("WrongDTUConfigInputsAreEqual", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Файлы архивов (*.zip)|*.zip.
        /// </summary>
        public static string ZipArchiveTypeFilter {
            get {
                return ResourceManager.GetString("ZipArchiveTypeFilter", resourceCulture);
            }
        }
    }
}
