namespace Melnoro.Strings.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ".ResX" и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    public partial class Resources {
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отменено пользователем..
        /// </summary>
        public static string OperationWasCanceledByUser {
            get {
                return ResourceManager.GetString("OperationWasCanceledByUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При выполнении операции &quot;{0}&quot; на главном ПК {1} произошла непредвиденная ошибка. Инициализация перезапущена, пожалуйста повторите попытку ..
        /// </summary>
        public static string OperationWithServiceModeTemplate {
            get {
                return ResourceManager.GetString("OperationWithServiceModeTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При выполнении операции {0} на ПК {1} произошла непредвиденная ошибка..
        /// </summary>
        public static string OperationWithSetRoleInHSTemplate {
            get {
                return ResourceManager.GetString("OperationWithSetRoleInHSTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Опции.
        /// </summary>
        public static string Options {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Исходные данные.
        /// </summary>
        public static string OriginalData {
            get {
                return ResourceManager.GetString("OriginalData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Список осциллограм.
        /// </summary>
        public static string OscillogramList {
            get {
                return ResourceManager.GetString("OscillogramList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Осциллограммы.
        /// </summary>
        public static string Oscillograms {
            get {
                return ResourceManager.GetString("Oscillograms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Осциллографирование.
        /// </summary>
        public static string Oscillography {
            get {
                return ResourceManager.GetString("Oscillography", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Список осциллограм, где период.
        /// </summary>
        public static string OscListPeriod {
            get {
                return ResourceManager.GetString("OscListPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дополнительные параметры.
        /// </summary>
        public static string OtherParameters {
            get {
                return ResourceManager.GetString("OtherParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выходные данные.
        /// </summary>
        public static string OutputData {
            get {
                return ResourceManager.GetString("OutputData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправка команд ТУ для {0}.
        /// </summary>
        public static string OutputTu {
            get {
                return ResourceManager.GetString("OutputTu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Контроль переполнения.
        /// </summary>
        public static string OverflowControl {
            get {
                return ResourceManager.GetString("OverflowControl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметры связанные с объектом.
        /// </summary>
        public static string ParametersAssociatedWithObject {
            get {
                return ResourceManager.GetString("ParametersAssociatedWithObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка конфигурации начата [последняя попытка из {0} разрешенных].
        /// </summary>
        public static string ParseConfigPhase2 {
            get {
                return ResourceManager.GetString("ParseConfigPhase2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка конфигурации начата [попытка {0} из {1} разрешенных].
        /// </summary>
        public static string ParseConfigPhase3 {
            get {
                return ResourceManager.GetString("ParseConfigPhase3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись конфигурации прервана! Основной контроллер не отвечает. База конфигурации сохранена, но для вступления ее в действие потребуется рестарт всей системы..
        /// </summary>
        public static string ParseConfigPhase4 {
            get {
                return ResourceManager.GetString("ParseConfigPhase4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль основного контроллера (hex):.
        /// </summary>
        public static string Password2HEX {
            get {
                return ResourceManager.GetString("Password2HEX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Главные ПК:.
        /// </summary>
        public static string PChosts {
            get {
                return ResourceManager.GetString("PChosts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Периодизация выдачи статистики (мин).
        /// </summary>
        public static string PeriodForIssuingStatistics {
            get {
                return ResourceManager.GetString("PeriodForIssuingStatistics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на PermissionMask.
        /// </summary>
        public static string PermissionMask {
            get {
                return ResourceManager.GetString("PermissionMask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешить синхронизацию времени.
        /// </summary>
        public static string PermitClockSyncProp {
            get {
                return ResourceManager.GetString("PermitClockSyncProp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешить синхронизацию часов.
        /// </summary>
        public static string PermitClockSyncPropToolTip {
            get {
                return ResourceManager.GetString("PermitClockSyncPropToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешить команды телеуправления.
        /// </summary>
        public static string PermitCmdTUProp {
            get {
                return ResourceManager.GetString("PermitCmdTUProp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешить телеуправление.
        /// </summary>
        public static string PermitCmdTUPropToolTip {
            get {
                return ResourceManager.GetString("PermitCmdTUPropToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешить чтение/запись конфигурации.
        /// </summary>
        public static string PermitConfigProp {
            get {
                return ResourceManager.GetString("PermitConfigProp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешить чтение/запись конфигурации.
        /// </summary>
        public static string PermitConfigPropToolTip {
            get {
                return ResourceManager.GetString("PermitConfigPropToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешить чтение/запись настроек.
        /// </summary>
        public static string PermitSettingProp {
            get {
                return ResourceManager.GetString("PermitSettingProp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на allowReadWriteSetting.
        /// </summary>
        public static string PermitSettingPropToolTip {
            get {
                return ResourceManager.GetString("PermitSettingPropToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешить команды управления.
        /// </summary>
        public static string PermitSystemProp {
            get {
                return ResourceManager.GetString("PermitSystemProp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на allowEnableSystemOptions.
        /// </summary>
        public static string PermitSystemPropToolTip {
            get {
                return ResourceManager.GetString("PermitSystemPropToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возникла проблема при обработке второго списка от контроллера с IP {0}..
        /// </summary>
        public static string Phase2ProcessingFailed {
            get {
                return ResourceManager.GetString("Phase2ProcessingFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Напряжение.
        /// </summary>
        public static string PhaseV {
            get {
                return ResourceManager.GetString("PhaseV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Векторное изображение | .
        /// </summary>
        public static string PhasorDiagramTitle {
            get {
                return ResourceManager.GetString("PhasorDiagramTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Физический адрес.
        /// </summary>
        public static string PhysicalAddress {
            get {
                return ResourceManager.GetString("PhysicalAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Физическая замена FLASH-диска.
        /// </summary>
        public static string PhysicalReplacingFlashDisk {
            get {
                return ResourceManager.GetString("PhysicalReplacingFlashDisk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ping.
        /// </summary>
        public static string Ping {
            get {
                return ResourceManager.GetString("Ping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ping IP-адреса {0} завершился неудачей (код ответа {1}, время отклика {2} мс)..
        /// </summary>
        public static string PingFail {
            get {
                return ResourceManager.GetString("PingFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ping.
        /// </summary>
        public static string PingIP {
            get {
                return ResourceManager.GetString("PingIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ping IP-адреса {0} успешно завершен (максимальная задержка {1} мс, минимальная {2} мс, средняя {3} мс)..
        /// </summary>
        public static string PingSuccess {
            get {
                return ResourceManager.GetString("PingSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим чтения портов:.
        /// </summary>
        public static string PortReadMode {
            get {
                return ResourceManager.GetString("PortReadMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скрипт помечен на автоматическое обновление файлов, количество частей в файлах было изменено.
        /// </summary>
        public static string PostScriptHasBeenUpdatedForFilesPiecesTemplate {
            get {
                return ResourceManager.GetString("PostScriptHasBeenUpdatedForFilesPiecesTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Активная мощность прямого направления.
        /// </summary>
        public static string PowerActiveDirect {
            get {
                return ResourceManager.GetString("PowerActiveDirect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на кВт.
        /// </summary>
        public static string PowerActiveDirectUnit {
            get {
                return ResourceManager.GetString("PowerActiveDirectUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Активная мощность обратного направления.
        /// </summary>
        public static string PowerActiveReverse {
            get {
                return ResourceManager.GetString("PowerActiveReverse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на кВт.
        /// </summary>
        public static string PowerActiveReverseUnit {
            get {
                return ResourceManager.GetString("PowerActiveReverseUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Регистрация при кратковременном снятии рабочего напряжения.
        /// </summary>
        public static string PowerOffRecording {
            get {
                return ResourceManager.GetString("PowerOffRecording", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Профиль мощности [Подайте напряжение на U1.. U3 и ток на I1.. I3.].
        /// </summary>
        public static string PowerProfile1 {
            get {
                return ResourceManager.GetString("PowerProfile1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ПМ.
        /// </summary>
        public static string PowerProfile1_Abbrv {
            get {
                return ResourceManager.GetString("PowerProfile1_Abbrv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Профиль мощности [Подайте напряжение на U1.. U4 и ток на I1.. I4.].
        /// </summary>
        public static string PowerProfile2 {
            get {
                return ResourceManager.GetString("PowerProfile2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ПМ*.
        /// </summary>
        public static string PowerProfile2_Abbrv {
            get {
                return ResourceManager.GetString("PowerProfile2_Abbrv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Профиль мощности второй точки учета [Подайте напряжение на U1.. U3 и ток на I1.. I3.].
        /// </summary>
        public static string PowerProfile3 {
            get {
                return ResourceManager.GetString("PowerProfile3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ПМ2.
        /// </summary>
        public static string PowerProfile3_Abbrv {
            get {
                return ResourceManager.GetString("PowerProfile3_Abbrv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Профиль мощности второй точки учета [Подайте напряжение на U1.. U4 и ток на I1.. I4.].
        /// </summary>
        public static string PowerProfile4 {
            get {
                return ResourceManager.GetString("PowerProfile4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ПМ2*.
        /// </summary>
        public static string PowerProfile4_Abbrv {
            get {
                return ResourceManager.GetString("PowerProfile4_Abbrv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на запросить профили мощности.
        /// </summary>
        public static string PowerProfilesRequest_Genitive {
            get {
                return ResourceManager.GetString("PowerProfilesRequest_Genitive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Реактивная мощность прямого направления.
        /// </summary>
        public static string PowerReactiveDirect {
            get {
                return ResourceManager.GetString("PowerReactiveDirect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на кВар.
        /// </summary>
        public static string PowerReactiveDirectUnit {
            get {
                return ResourceManager.GetString("PowerReactiveDirectUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Реактивная мощность обратного направления.
        /// </summary>
        public static string PowerReactiveReverse {
            get {
                return ResourceManager.GetString("PowerReactiveReverse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на кВар.
        /// </summary>
        public static string PowerReactiveReverseUnit {
            get {
                return ResourceManager.GetString("PowerReactiveReverseUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подготовка базы данных....
        /// </summary>
        public static string PrepairingDataBase {
            get {
                return ResourceManager.GetString("PrepairingDataBase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подготовка данных не удалась для сборщика с IP {0}. Конфигурация будет пропущена..
        /// </summary>
        public static string PrepairingDataBaseFailed {
            get {
                return ResourceManager.GetString("PrepairingDataBaseFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подготовка данных....
        /// </summary>
        public static string PrepairingForCompress {
            get {
                return ResourceManager.GetString("PrepairingForCompress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подготовка логики ....
        /// </summary>
        public static string PrepairingLogic {
            get {
                return ResourceManager.GetString("PrepairingLogic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подготовка логики не удалась для сборщика с IP {0}[{1}]. Конфигурация будет пропущена..
        /// </summary>
        public static string PrepairingLogicFailed {
            get {
                return ResourceManager.GetString("PrepairingLogicFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подготовка модели для компактной конфигурации ....
        /// </summary>
        public static string PrepairingModel {
            get {
                return ResourceManager.GetString("PrepairingModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подготовка модели не удалась для сборщика с IP {0}[{1}]. Конфигурация будет пропущена..
        /// </summary>
        public static string PrepairingModelFailed {
            get {
                return ResourceManager.GetString("PrepairingModelFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подготовка контроллера.
        /// </summary>
        public static string PreparingControllerTitle {
            get {
                return ResourceManager.GetString("PreparingControllerTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подготовка к запуску сервиса Melnoro.
        /// </summary>
        public static string PreparingMelnoroServiceForRun {
            get {
                return ResourceManager.GetString("PreparingMelnoroServiceForRun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Предыдущие сутки.
        /// </summary>
        public static string PreviousDay {
            get {
                return ResourceManager.GetString("PreviousDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Первичные IP-адреса контроллера.
        /// </summary>
        public static string PrimaryControllerIPAddresses {
            get {
                return ResourceManager.GetString("PrimaryControllerIPAddresses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Первичный ток фаз.
        /// </summary>
        public static string PrimaryCurrent {
            get {
                return ResourceManager.GetString("PrimaryCurrent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Первичный IP-адрес.
        /// </summary>
        public static string PrimaryIPAddress {
            get {
                return ResourceManager.GetString("PrimaryIPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Первичный ток небаланса.
        /// </summary>
        public static string PrimaryIU {
            get {
                return ResourceManager.GetString("PrimaryIU", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Первичное напряжение фаз.
        /// </summary>
        public static string PrimaryVoltage {
            get {
                return ResourceManager.GetString("PrimaryVoltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Затроннутый объект.
        /// </summary>
        public static string ProblemAffectedObject {
            get {
                return ResourceManager.GetString("ProblemAffectedObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Свойство.
        /// </summary>
        public static string ProblemAffectedProperty {
            get {
                return ResourceManager.GetString("ProblemAffectedProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Входит в.
        /// </summary>
        public static string ProblemLinkedObject {
            get {
                return ResourceManager.GetString("ProblemLinkedObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Важность.
        /// </summary>
        public static string ProblemSeverity {
            get {
                return ResourceManager.GetString("ProblemSeverity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Критическая ошибка.
        /// </summary>
        public static string ProblemSeverityError {
            get {
                return ResourceManager.GetString("ProblemSeverityError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Рекомендация.
        /// </summary>
        public static string ProblemSeverityWarning {
            get {
                return ResourceManager.GetString("ProblemSeverityWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При установке конфигурации были найдены следующие проблемы:
        ///{0}.
        /// </summary>
        public static string ProblemsInstallingServiceTemplate {
            get {
                return ResourceManager.GetString("ProblemsInstallingServiceTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип.
        /// </summary>
        public static string ProblemType {
            get {
                return ResourceManager.GetString("ProblemType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Превышено количество серверов ({0}) данного типа на сборщике.
        /// </summary>
        public static string ProblemTypeExceededTheNumberDevicesOfType {
            get {
                return ResourceManager.GetString("ProblemTypeExceededTheNumberDevicesOfType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Превышено допустимое количество серверов ({0}).
        /// </summary>
        public static string ProblemTypeExceededTheNumberOfDevices {
            get {
                return ResourceManager.GetString("ProblemTypeExceededTheNumberOfDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Превышено допустимое количество под-блоков ({0}).
        /// </summary>
        public static string ProblemTypeExceededTheNumberOfSubBlock {
            get {
                return ResourceManager.GetString("ProblemTypeExceededTheNumberOfSubBlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Должен содержать хотя бы один канал.
        /// </summary>
        public static string ProblemTypeNoChannels {
            get {
                return ResourceManager.GetString("ProblemTypeNoChannels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отсутствует основной канал для резервирования.
        /// </summary>
        public static string ProblemTypeNoMainChannelForReserve {
            get {
                return ResourceManager.GetString("ProblemTypeNoMainChannelForReserve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выходит за пределы допустимого интервала.
        /// </summary>
        public static string ProblemTypeOutOfRange {
            get {
                return ResourceManager.GetString("ProblemTypeOutOfRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Должен отличаться от значения родительского.
        /// </summary>
        public static string ProblemTypeSameValues {
            get {
                return ResourceManager.GetString("ProblemTypeSameValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Превышена максимально допустимая длина.
        /// </summary>
        public static string ProblemTypeValueIsTooLong {
            get {
                return ResourceManager.GetString("ProblemTypeValueIsTooLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Недостаточная длина.
        /// </summary>
        public static string ProblemTypeValueIsTooShort {
            get {
                return ResourceManager.GetString("ProblemTypeValueIsTooShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Должно быть определено.
        /// </summary>
        public static string ProblemTypeValueMustBeSet {
            get {
                return ResourceManager.GetString("ProblemTypeValueMustBeSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не соответствует ни одному разрешенному типу интерфейса.
        /// </summary>
        public static string ProblemTypeWrongTypeInterface {
            get {
                return ResourceManager.GetString("ProblemTypeWrongTypeInterface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неправильное значение.
        /// </summary>
        public static string ProblemTypeWrongValue {
            get {
                return ResourceManager.GetString("ProblemTypeWrongValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значение.
        /// </summary>
        public static string ProblemValue {
            get {
                return ResourceManager.GetString("ProblemValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Событие.
        /// </summary>
        public static string Process {
            get {
                return ResourceManager.GetString("Process", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конфигурация контроллера....
        /// </summary>
        public static string ProcessingController {
            get {
                return ResourceManager.GetString("ProcessingController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конфигурация преображений....
        /// </summary>
        public static string ProcessingConversion {
            get {
                return ResourceManager.GetString("ProcessingConversion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обрабатывается файл {0}....
        /// </summary>
        public static string ProcessingCurrentDataFromFileOfBytesTemplate {
            get {
                return ResourceManager.GetString("ProcessingCurrentDataFromFileOfBytesTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка текущих данных завершена.
        /// </summary>
        public static string ProcessingCurrentDataIsCompleted {
            get {
                return ResourceManager.GetString("ProcessingCurrentDataIsCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка файла архива ....
        /// </summary>
        public static string ProcessingFileArchive {
            get {
                return ResourceManager.GetString("ProcessingFileArchive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка файлов первого списка и генерирование второго списка, например, списка требуемых файлов ....
        /// </summary>
        public static string ProcessingFilesOfFirstListAndGeneratingSecondList {
            get {
                return ResourceManager.GetString("ProcessingFilesOfFirstListAndGeneratingSecondList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка файлов второго списка и генерирование третьего списка, например, список файлов передачи ....
        /// </summary>
        public static string ProcessingFilesOfSecondListAndGeneratingThirdList {
            get {
                return ResourceManager.GetString("ProcessingFilesOfSecondListAndGeneratingThirdList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка списка файлов ....
        /// </summary>
        public static string ProcessingListFiles {
            get {
                return ResourceManager.GetString("ProcessingListFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конфигурация модуля....
        /// </summary>
        public static string ProcessingModule {
            get {
                return ResourceManager.GetString("ProcessingModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка subblock ($ DestAddr) ....
        /// </summary>
        public static string ProcessingSubblock {
            get {
                return ResourceManager.GetString("ProcessingSubblock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка файлов третьего списка ....
        /// </summary>
        public static string ProcessingThirdListFiles {
            get {
                return ResourceManager.GetString("ProcessingThirdListFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Состояние обработки.
        /// </summary>
        public static string ProcessState {
            get {
                return ResourceManager.GetString("ProcessState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Профиль.
        /// </summary>
        public static string Profile {
            get {
                return ResourceManager.GetString("Profile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время записи в архив..
        /// </summary>
        public static string Profile2WriteArhiv {
            get {
                return ResourceManager.GetString("Profile2WriteArhiv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущие сутки.
        /// </summary>
        public static string ProfileResetTypeCurrentDay {
            get {
                return ResourceManager.GetString("ProfileResetTypeCurrentDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущий месяц.
        /// </summary>
        public static string ProfileResetTypeCurrentMonth {
            get {
                return ResourceManager.GetString("ProfileResetTypeCurrentMonth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прошедшие 2 суток.
        /// </summary>
        public static string ProfileResetTypePrev2Day {
            get {
                return ResourceManager.GetString("ProfileResetTypePrev2Day", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прошедшие 2 месяца.
        /// </summary>
        public static string ProfileResetTypePrev2Month {
            get {
                return ResourceManager.GetString("ProfileResetTypePrev2Month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прошедшие 3 суток.
        /// </summary>
        public static string ProfileResetTypePrev3Day {
            get {
                return ResourceManager.GetString("ProfileResetTypePrev3Day", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прошедший 3 месяца.
        /// </summary>
        public static string ProfileResetTypePrev3Month {
            get {
                return ResourceManager.GetString("ProfileResetTypePrev3Month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прошедшие 4 суток.
        /// </summary>
        public static string ProfileResetTypePrev4Day {
            get {
                return ResourceManager.GetString("ProfileResetTypePrev4Day", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прошедшие 4 месяца.
        /// </summary>
        public static string ProfileResetTypePrev4Month {
            get {
                return ResourceManager.GetString("ProfileResetTypePrev4Month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прошедшие 5 суток.
        /// </summary>
        public static string ProfileResetTypePrev5Day {
            get {
                return ResourceManager.GetString("ProfileResetTypePrev5Day", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прошедшие 5 месяцев.
        /// </summary>
        public static string ProfileResetTypePrev5Month {
            get {
                return ResourceManager.GetString("ProfileResetTypePrev5Month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прошедшие сутки.
        /// </summary>
        public static string ProfileResetTypePrevDay {
            get {
                return ResourceManager.GetString("ProfileResetTypePrevDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прошедший месяц.
        /// </summary>
        public static string ProfileResetTypePrevMonth {
            get {
                return ResourceManager.GetString("ProfileResetTypePrevMonth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Протокол.
        /// </summary>
        public static string Protocol {
            get {
                return ResourceManager.GetString("Protocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Данные протокола.
        /// </summary>
        public static string ProtocolData {
            get {
                return ResourceManager.GetString("ProtocolData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на PriorityPTP.
        /// </summary>
        public static string PTPPriority {
            get {
                return ResourceManager.GetString("PTPPriority", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Требование.
        /// </summary>
        public static string Quering {
            get {
                return ResourceManager.GetString("Quering", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дополнительная информация.
        /// </summary>
        public static string QueryAux {
            get {
                return ResourceManager.GetString("QueryAux", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на запросить данные.
        /// </summary>
        public static string QueryData {
            get {
                return ResourceManager.GetString("QueryData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Первый профиль.
        /// </summary>
        public static string QueryFirstProfile {
            get {
                return ResourceManager.GetString("QueryFirstProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получение текущего времени контроллера ....
        /// </summary>
        public static string QueryingControllerCurrentTime {
            get {
                return ResourceManager.GetString("QueryingControllerCurrentTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Второй профиль.
        /// </summary>
        public static string QuerySecondProfile {
            get {
                return ResourceManager.GetString("QuerySecondProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы уверены, что хотите сбросить данные профиля для выбранного прибора учета?.
        /// </summary>
        public static string QuestionAreYouSureYouWantToResetDataOfProfileForSelectedMeters {
            get {
                return ResourceManager.GetString("QuestionAreYouSureYouWantToResetDataOfProfileForSelectedMeters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы уверены что хотите использовать команды телеуправления?.
        /// </summary>
        public static string QuestionAreYouSureYouWantToUseRemoteControl {
            get {
                return ResourceManager.GetString("QuestionAreYouSureYouWantToUseRemoteControl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешить телеуправление?.
        /// </summary>
        public static string QuestionEnableTelecontrol {
            get {
                return ResourceManager.GetString("QuestionEnableTelecontrol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Включить телеуправление для данного шаблона?.
        /// </summary>
        public static string QuestionEnableTelecontrolForTemplate {
            get {
                return ResourceManager.GetString("QuestionEnableTelecontrolForTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При записи конфигурации сетевых настроек пропала связь с ПК {0},
        ///выберите новый ПК с которым будет произведён обмен..
        /// </summary>
        public static string QuestionOnLostConnectionInProcessedWriteNetworkSettingsSelectNewHostTemplate {
            get {
                return ResourceManager.GetString("QuestionOnLostConnectionInProcessedWriteNetworkSettingsSelectNewHostTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номинальный ток.
        /// </summary>
        public static string RatedCurrent {
            get {
                return ResourceManager.GetString("RatedCurrent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номинальное напряжение.
        /// </summary>
        public static string RatedVoltage {
            get {
                return ResourceManager.GetString("RatedVoltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтение конфигурации....
        /// </summary>
        public static string ReadingConfig {
            get {
                return ResourceManager.GetString("ReadingConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтение конфигурации завершено.
        /// </summary>
        public static string ReadingConfigurationFinished {
            get {
                return ResourceManager.GetString("ReadingConfigurationFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтение сетевых настроек контроллеров....
        /// </summary>
        public static string ReadingControllersNetworkSettings {
            get {
                return ResourceManager.GetString("ReadingControllersNetworkSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнятеся чтение CRC файлов....
        /// </summary>
        public static string ReadingCrcOfFiles {
            get {
                return ResourceManager.GetString("ReadingCrcOfFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтение архива....
        /// </summary>
        public static string ReadingFileArchive {
            get {
                return ResourceManager.GetString("ReadingFileArchive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтение файла номер {0} из {1}....
        /// </summary>
        public static string ReadingFileNumberTemplate {
            get {
                return ResourceManager.GetString("ReadingFileNumberTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрос состояния резерва контроллеров....
        /// </summary>
        public static string ReadingHotStandbyStatus {
            get {
                return ResourceManager.GetString("ReadingHotStandbyStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтение списка осциллограмм....
        /// </summary>
        public static string ReadingListWaveforms {
            get {
                return ResourceManager.GetString("ReadingListWaveforms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на чтение профилей мощности.
        /// </summary>
        public static string ReadingPowerProfiles {
            get {
                return ResourceManager.GetString("ReadingPowerProfiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтение осциллограмм выбранных в списке ({0} байт).
        /// </summary>
        public static string ReadingSelectedWaveform {
            get {
                return ResourceManager.GetString("ReadingSelectedWaveform", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется чтение файлов отправленных сборщиком....
        /// </summary>
        public static string ReadingSentFiles {
            get {
                return ResourceManager.GetString("ReadingSentFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтение установленного количества МП в резерве....
        /// </summary>
        public static string ReadInstalledNumberMPInHotStandby {
            get {
                return ResourceManager.GetString("ReadInstalledNumberMPInHotStandby", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтение настроек учета.
        /// </summary>
        public static string ReadMeteringSettings {
            get {
                return ResourceManager.GetString("ReadMeteringSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется чтение номера текущей конфигурации... .
        /// </summary>
        public static string ReadMPNumber {
            get {
                return ResourceManager.GetString("ReadMPNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется установка соединения с сервером ....
        /// </summary>
        public static string ReadNetwork {
            get {
                return ResourceManager.GetString("ReadNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется чтение настроек... .
        /// </summary>
        public static string ReadSettings {
            get {
                return ResourceManager.GetString("ReadSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Готов отправить файл:\n\n{0}\n\nВы уверены, что хотите обновить конфигурацию?.
        /// </summary>
        public static string ReadyToSend {
            get {
                return ResourceManager.GetString("ReadyToSend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перераспределить номера.
        /// </summary>
        public static string ReallocateNumbers {
            get {
                return ResourceManager.GetString("ReallocateNumbers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При изменении параметров OS необходимо перезагрузить контроллер!.
        /// </summary>
        public static string RebootControllerAfterChangeOSPassword {
            get {
                return ResourceManager.GetString("RebootControllerAfterChangeOSPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на На сборщик были отправлены файлы, что значит будет обновлена конфигурация установленая в данный момент. Вы уверены что хотите продолжить?.
        /// </summary>
        public static string ReceiveFilesMeanConfigurationUpdate {
            get {
                return ResourceManager.GetString("ReceiveFilesMeanConfigurationUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Последние адресные пространства.
        /// </summary>
        public static string RecentAddressSpaces {
            get {
                return ResourceManager.GetString("RecentAddressSpaces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получается файл....
        /// </summary>
        public static string RecievingFile {
            get {
                return ResourceManager.GetString("RecievingFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется запись конфигурации учета....
        /// </summary>
        public static string RecordingAccountingConfiguration {
            get {
                return ResourceManager.GetString("RecordingAccountingConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется запись конфигурации сетевых настроек....
        /// </summary>
        public static string RecordingNetworkConfiguration {
            get {
                return ResourceManager.GetString("RecordingNetworkConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество записей в архиве.
        /// </summary>
        public static string RecordsCount {
            get {
                return ResourceManager.GetString("RecordsCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер записи.
        /// </summary>
        public static string RecordSize {
            get {
                return ResourceManager.GetString("RecordSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перезагрузка шаблона..
        /// </summary>
        public static string ReloadTemplate {
            get {
                return ResourceManager.GetString("ReloadTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запомнить пароль ».
        /// </summary>
        public static string RememberPassword {
            get {
                return ResourceManager.GetString("RememberPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дистанционное управление.
        /// </summary>
        public static string RemoteControl {
            get {
                return ResourceManager.GetString("RemoteControl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление.
        /// </summary>
        public static string RemoteControlRoles {
            get {
                return ResourceManager.GetString("RemoteControlRoles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалённый ключ.
        /// </summary>
        public static string RemoteKey {
            get {
                return ResourceManager.GetString("RemoteKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Команда &apos;Удалить группу&apos; выполнена.
        /// </summary>
        public static string RemovedGroupTemplate {
            get {
                return ResourceManager.GetString("RemovedGroupTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Команда &apos;Удалить шаблон&apos; выполнена.
        /// </summary>
        public static string RemovedTemplateTemplate {
            get {
                return ResourceManager.GetString("RemovedTemplateTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить модуль.
        /// </summary>
        public static string RemoveModule {
            get {
                return ResourceManager.GetString("RemoveModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы уверены, чо хотите удалить этот резервный агент?.
        /// </summary>
        public static string RemoveReserveAgentConfirmation {
            get {
                return ResourceManager.GetString("RemoveReserveAgentConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удаляется файл....
        /// </summary>
        public static string RemovingFile {
            get {
                return ResourceManager.GetString("RemovingFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется запись файла архива ....
        /// </summary>
        public static string RemovingFileArchive {
            get {
                return ResourceManager.GetString("RemovingFileArchive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество повторов:.
        /// </summary>
        public static string RepeatCount {
            get {
                return ResourceManager.GetString("RepeatCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Повторить доставку при обрыве.
        /// </summary>
        public static string RepeatDeliveryWhenBroken {
            get {
                return ResourceManager.GetString("RepeatDeliveryWhenBroken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мастер запуска замены FLASH-диска.
        /// </summary>
        public static string ReplacingFlashDiskWizard {
            get {
                return ResourceManager.GetString("ReplacingFlashDiskWizard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчёт о сравнении адресных пространств.
        /// </summary>
        public static string ReportAddrCompCommand {
            get {
                return ResourceManager.GetString("ReportAddrCompCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось сохранить отчет в файл &quot;{0}&quot;.
        /// </summary>
        public static string ReportGenerationFailedTemplate {
            get {
                return ResourceManager.GetString("ReportGenerationFailedTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчёт по измерениям.
        /// </summary>
        public static string ReportMeasuresCommand {
            get {
                return ResourceManager.GetString("ReportMeasuresCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчёты.
        /// </summary>
        public static string Reports {
            get {
                return ResourceManager.GetString("Reports", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчёт по составу конфигурации.
        /// </summary>
        public static string ReportSystemCompCommand {
            get {
                return ResourceManager.GetString("ReportSystemCompCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрос состояния резерва контроллеров....
        /// </summary>
        public static string RequestHotStandbyStatus {
            get {
                return ResourceManager.GetString("RequestHotStandbyStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрос состояния резерва контроллеров.
        /// </summary>
        public static string RequestHotStandbyStatusShort {
            get {
                return ResourceManager.GetString("RequestHotStandbyStatusShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрашивается необходимая дополнительная информация перед обработкой списка файлов для передачи....
        /// </summary>
        public static string RequestingAdditionalInformationBeforeProcessingThirdList {
            get {
                return ResourceManager.GetString("RequestingAdditionalInformationBeforeProcessingThirdList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется запрос списка осциллограмм[список для таблицы на тот случай если мы запускаем новый запрос]....
        /// </summary>
        public static string RequestListOscillograms {
            get {
                return ResourceManager.GetString("RequestListOscillograms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется запрос дополнительной информации....
        /// </summary>
        public static string RequestMoreInformation {
            get {
                return ResourceManager.GetString("RequestMoreInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрос осциллограмм выбранных в таблице....
        /// </summary>
        public static string RequestSelected {
            get {
                return ResourceManager.GetString("RequestSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Резервирование.
        /// </summary>
        public static string Reservation {
            get {
                return ResourceManager.GetString("Reservation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Резервовать.
        /// </summary>
        public static string Reserve {
            get {
                return ResourceManager.GetString("Reserve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Резервный канал.
        /// </summary>
        public static string ReserveChannel {
            get {
                return ResourceManager.GetString("ReserveChannel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Резерв канала.
        /// </summary>
        public static string ReserveOfChannel {
            get {
                return ResourceManager.GetString("ReserveOfChannel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Roles.
        /// </summary>
        public static string ReserveRole {
            get {
                return ResourceManager.GetString("ReserveRole", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбросить конфигурацию к настройкам по умолчанию.
        /// </summary>
        public static string ResetConfigurationToDefaultSettings {
            get {
                return ResourceManager.GetString("ResetConfigurationToDefaultSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбросить конфигурацию к заводским настройкам.
        /// </summary>
        public static string ResetConfigurationToFactorySettings {
            get {
                return ResourceManager.GetString("ResetConfigurationToFactorySettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Retrieve new data.
        /// </summary>
        public static string ResetEventLogQuery {
            get {
                return ResourceManager.GetString("ResetEventLogQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Очистить фильтры.
        /// </summary>
        public static string ResetFilters {
            get {
                return ResourceManager.GetString("ResetFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сброс (стирание) данных профиля.
        /// </summary>
        public static string ResetProfileQuery {
            get {
                return ResourceManager.GetString("ResetProfileQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на У вас есть файлы ресурса, которые имеют более позднюю дату, чем встроенные, пожалуйста, скопируйте их в папку x:\Users\имя\AppData\Roaming\Microsoft\Melnoro.Resources\.
        /// </summary>
        public static string Resources_en {
            get {
                return ResourceManager.GetString("Resources_en", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перезагрузка контроллера.
        /// </summary>
        public static string RestartCommandTitle {
            get {
                return ResourceManager.GetString("RestartCommandTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перезагрузить контроллер.
        /// </summary>
        public static string RestartController {
            get {
                return ResourceManager.GetString("RestartController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите перезагрузить контроллер?.
        /// </summary>
        public static string RestartControllerConfirmation {
            get {
                return ResourceManager.GetString("RestartControllerConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Таймаут перезагрузки при бездействии (Минуты):.
        /// </summary>
        public static string RestartOnIdleTimeoutMin {
            get {
                return ResourceManager.GetString("RestartOnIdleTimeoutMin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Восстановить резервную копию прошивки.
        /// </summary>
        public static string RestoreFirmwareBackup {
            get {
                return ResourceManager.GetString("RestoreFirmwareBackup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Результаты.
        /// </summary>
        public static string ResultProperties {
            get {
                return ResourceManager.GetString("ResultProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получение текущих данных....
        /// </summary>
        public static string RetrieveTheCurrentData {
            get {
                return ResourceManager.GetString("RetrieveTheCurrentData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получение списка файлов резервных копий....
        /// </summary>
        public static string RetrievingBackupFileList {
            get {
                return ResourceManager.GetString("RetrievingBackupFileList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ring ID.
        /// </summary>
        public static string RingID {
            get {
                return ResourceManager.GetString("RingID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Период обновления кольца (мс).
        /// </summary>
        public static string RingUpdatePeriodMS {
            get {
                return ResourceManager.GetString("RingUpdatePeriodMS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Роль.
        /// </summary>
        public static string Role {
            get {
                return ResourceManager.GetString("Role", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление ролями.
        /// </summary>
        public static string RoleManagement {
            get {
                return ResourceManager.GetString("RoleManagement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Маршруты.
        /// </summary>
        public static string Routes {
            get {
                return ResourceManager.GetString("Routes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Маршрутизация.
        /// </summary>
        public static string Routing {
            get {
                return ResourceManager.GetString("Routing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Политика маршрутизации.
        /// </summary>
        public static string RoutingPolicy {
            get {
                return ResourceManager.GetString("RoutingPolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки маршрутизации.
        /// </summary>
        public static string RoutingSettings {
            get {
                return ResourceManager.GetString("RoutingSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Соединение по RS232.
        /// </summary>
        public static string RS232Connection {
            get {
                return ResourceManager.GetString("RS232Connection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Связь по RS232 (требует подключения MiCOM Agents).
        /// </summary>
        public static string RS232TemplateName {
            get {
                return ResourceManager.GetString("RS232TemplateName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Связь по RS485 (требует подключения MiCOM Agents).
        /// </summary>
        public static string RS485TemplateName {
            get {
                return ResourceManager.GetString("RS485TemplateName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Источник синхронизации часов.
        /// </summary>
        public static string RTCTimeConfig {
            get {
                return ResourceManager.GetString("RTCTimeConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задержка для RTS.
        /// </summary>
        public static string RTSPause {
            get {
                return ResourceManager.GetString("RTSPause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется запуск сборщика с IP {0} с центрального контроллера....
        /// </summary>
        public static string RunningCollectorFromControllerCenterTemplate {
            get {
                return ResourceManager.GetString("RunningCollectorFromControllerCenterTemplate", resourceCulture);
            }
        }
    }
}
