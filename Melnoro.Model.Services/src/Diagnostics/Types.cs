using System.Collections.Generic;
using System.Threading;
using Grid;
using Melnoro.Model.KP;

// ReSharper disable once CheckNamespace
namespace Melnoro.Model.Services.Diagnostics
{
    /// <summary>
    /// None is the default value (0), so a field that was never set reads as not started.
    /// </summary>
    public enum DiagnosticState
    {
        None,
        Started
    }

    /// <summary>
    /// Определяет тип проблемы объекта модели
    /// </summary>
    public enum ProblemType
    {
        /// <summary>
        /// Выход значения за допустимые пределы
        /// </summary>
        OutOfRange = 1,

        /// <summary>
        /// Значения совпадают
        /// </summary>
        SameValues = 2,

        /// <summary>
        /// Значения согласно логики должны быть другие
        /// </summary>
        WrongValue = 3,

        /// <summary>
        /// На объекте не установлены каналы связи, а они  должны быть
        /// </summary>
        NoChannels = 4,

        /// <summary>
        /// На объекте не установлены основные канала связи для резервного
        /// </summary>
        NoMainChannelForReserve = 5,

        /// <summary>
        /// Настройки объекта должны быть обязательные
        /// </summary>
        ValueMustBeSet = 6,

        /// <summary>
        /// Превышено количество охваченных устройств в объектах
        /// (из за указанных неправильных типов устройств в интерфейсе)
        /// </summary>
        ExceededTheNumberOfDevices = 7,

        /// <summary>
        /// Превышено количество подблоков в интерфейсах
        /// </summary>
        ExceededTheNumberOfSubBlock = 8,

        /// <summary>
        /// Неверный тип интерфейса
        /// </summary>
        WrongTypeInterface = 9,

        /// <summary>
        /// Превышено количество устройств указанного типа для охвата
        /// </summary>
        ExceededTheNumberDevicesOfType = 10,

        /// <summary>
        /// Слишком короткое значение у значения объекта
        /// </summary>
        ValueIsTooShort = 11,

        /// <summary>
        /// Слишком длинное значение у значения объекта
        /// </summary>
        ValueIsTooLong = 12,

        /// <summary>
        /// Указаны несовместимые устройства в интерфестах
        /// </summary>
        IncompatibleDevicesInInterfaces = 13,
        /// <summary>
        /// На канале связи может быть только один Центр Связи
        /// </summary>
        TheChannelShouldBeOnlyOneCommunicationCenter = 14,
        /// <summary>
        /// На канале связи может быть только один тип устройства
        /// </summary>
        TheChannelShouldBeOnlyOneTypeDevice = 15,

        /// <summary>
        /// Превышено время опроса канала
        /// </summary>
        ExceededTheNumberPollingPeriod = 16,
        /// <summary>
        /// Не совпадает модель и конфиг файлы
        /// </summary>
        ModelToConfigFiles = 17,
        /// <summary>
        /// Не совпадает конфиг файлы и модель
        /// </summary>
        ConfigFilesToModel = 18,

        /// <summary>
        /// DTUNA_CONFIG
        /// </summary>
        WrongDTUConfig = 19,
        /// <summary>
        /// DTUNA_CONFIG  Не определен параметр INPUT_ON
        /// </summary>
        WrongDTUConfigInputNotDefined = 20,
        /// <summary>
        /// DTUNA_CONFIG  Неверно указанный DEVICE_TYPE,DEVICE_ADDRESS
        /// </summary>
        WrongDTUConfigDeviceNotDefined = 21,
        /// <summary>
        /// DTUNA_CONFIG INPUT_OFF и INPUT_ON указаны одинаково
        /// </summary>
        WrongDTUConfigInputsAreEqual = 22,
        /// <summary>
        /// DTUNA_CONFIG DRU1_DEVICE_ADDRESS у DRUNA_DEVICE_ADDRESS одинаковые
        /// </summary>
        WrongDTUConfigAddressAreEqual = 23,
        /// <summary>
        /// DTUNA_CONFIG INPUT_OFF_choose уже содержится в INPUT_ON_choose
        /// </summary>
        WrongDTUConfigInputOffAlreadyUse = 24,
        /// <summary>
        /// DTUNA_CONFIG INPUT_ON_choose уже содержится в INPUT_OFF_choose
        /// </summary>
        WrongDTUConfigInputOnAlreadyUse = 25,

        /// <summary>
        /// Reported when the hot-reserve settings give the same TCP port for RS232 and LAN.
        /// </summary>
        HotReserveConfigSameTCPPortsForRS232AndLAN = 26,

        /// <summary>
        /// Values are numbered explicitly from 1; append new kinds after this one rather than
        /// renumbering, so stored numbers keep their meaning.
        /// </summary>
        CustomProblem = 27
    }

    /// <summary>
    /// Тип важности проблемы
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// Информационное сообщение
        /// </summary>
        Warning,

        /// <summary>
        /// Проблема устранение
        /// </summary>
        Error
    }

    /// <summary>
    /// Implementations should observe the token between checks; an object with no issues yields an
    /// empty sequence.
    /// </summary>
    public interface IProblemScanner
    {
        /// <summary>
        /// Yields the problems found on one model object.
        /// </summary>
        IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Maps a detected problem to the fixes that can be offered for it; a problem with none yields
    /// an empty sequence.
    /// </summary>
    public interface IProblemResolver
    {
        IEnumerable<Fix> FixesFor(Problem problem);
    }
}
