using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using lib60870;
using lib60870.CS104;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.IecLibrary;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using static Melnoro.CfgFiles.Common.Extensions;

namespace Melnoro.Model.Services.IEC60870
{
    /// <summary>
    /// Обмен с контроллерами Linux по МЭК 60870-5-104 (поверх Iec10X): подключение, чтение и
    /// запись параметров, файлов, времени, команды ТУ.
    /// Методы с агентом контроллера сами подключаются и отключаются; методы с соединением
    /// работают через уже открытое соединение.
    /// </summary>
    public static class IECConnectionService
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Шаг ожидания установки соединения
        /// </summary>
        private const int ConnectWaitStepMs = 50;

        /// <summary>
        /// Файл обмена (filesrv.ini): файл без номера передаётся по имени через него, а переносит его командная строка
        /// устройства (250/251): при чтении копирует файл в файл обмена, при записи переносит файл обмена на место файла.
        /// </summary>
        private const int TransferFile = 249;

        #region Подключение

        /// <summary>
        /// Подключиться к устройству агента (основному или резервному по типу горячего резерва).
        /// </summary>
        public static Iec10X ConnectTo(AgentControllerIEC controller, KP_HotReserveType hotReserveType, out string failCause,
            bool generalStatusSurveyRequired = false, int attemptsCount = 1)
        {
            failCause = string.Empty;
            if (controller == null)
            {
                failCause = "Контроллер не поддерживает обмен по МЭК 60870-5-104";
                return null;
            }

            var host = hotReserveType.IsReserveController() && !string.IsNullOrWhiteSpace(controller.SecondHost)
                ? controller.SecondHost
                : controller.Host;
            Iec10X connection = null;
            for (var attempt = 0; attempt < Math.Max(1, attemptsCount); attempt++)
            {
                connection = ConnectToIEC104(controller.AddressIEC, host, controller.TCPIPPort, out failCause, generalStatusSurveyRequired);
                if (connection != null && connection.IsConnected())
                    break;
            }

            return connection;
        }

        /// <summary>
        /// Подключиться к устройству по адресу ОИК, IP-адресу и TCP-порту.
        /// Соединение возвращается и при неудаче (для текста ошибки), null только при ошибке настройки.
        /// </summary>
        public static Iec10X ConnectToIEC104(int address, string host, int tcpPort, out string failCause, bool generalStatusSurveyRequired = false)
        {
            failCause = string.Empty;
            var settings = Settings();
            var parameters = new APCIParameters
            {
                K = settings.AppConfig_Protocol_IEC60870_NumberK,
                W = settings.AppConfig_Protocol_IEC60870_NumberW,
                T0 = settings.AppConfig_Protocol_IEC60870_T0_S,
                T1 = settings.AppConfig_Protocol_IEC60870_T1_S,
                T2 = settings.AppConfig_Protocol_IEC60870_T2_S,
                T3 = settings.AppConfig_Protocol_IEC60870_T3_S
            };

            var connection = new Iec10X();
            try
            {
                if (!connection.Configure(address, host, tcpPort, parameters))
                {
                    failCause = connection.ErrorMessage();
                    return connection;
                }

                // ждём запуска передачи данных (STARTDT) не дольше T0
                var waitUntil = DateTime.Now.AddMilliseconds(settings.AppConfig_Protocol_IEC60870_T0_MS);
                while (!connection.IsConnected() && DateTime.Now < waitUntil)
                {
                    if (connection.HasError())
                        break;
                    System.Threading.Thread.Sleep(ConnectWaitStepMs);
                }

                if (!connection.IsConnected())
                {
                    failCause = connection.ErrorMessage();
                    return connection;
                }

                // общий опрос станции, если его требует вызывающий
                if (generalStatusSurveyRequired)
                {
                    var values = new Dictionary<int, ParamVariant>();
                    if (!connection.Interrogation((byte)TypeSurvey.BY_STATION, ref values))
                        failCause = connection.ErrorMessage();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                failCause = ex.Message;
            }

            return connection;
        }

        private static Iec10X Connect(AgentControllerIEC controller, KP_HotReserveType hotReserveType, CancellationToken token, out string failCause)
        {
            var connection = ConnectTo(controller, hotReserveType, out failCause);
            if (connection == null)
                return null;

            connection.SetCancellation(token);
            connection.SetSafetyConnection(true);
            if (connection.IsConnected())
                return connection;

            if (string.IsNullOrWhiteSpace(failCause))
                failCause = connection.ErrorMessage();
            connection.Disconnect();
            return null;
        }

        #endregion

        #region Параметры

        /// <summary>
        /// Прочитать параметры по адресам (IOA) через открытое соединение.
        /// </summary>
        public static bool ReadParameters(Iec10X connection, IDictionary<int, TypeSurvey> parameters, CancellationToken token,
            out IDictionary<int, ParamVariant> values, out string error)
        {
            values = new Dictionary<int, ParamVariant>();
            error = string.Empty;
            if (connection == null)
            {
                error = "Нет соединения с устройством";
                return false;
            }

            foreach (var ioa in parameters.Keys)
            {
                if (token.IsCancellationRequested)
                {
                    error = "Операция отменена";
                    return false;
                }

                var value = new ParamVariant();
                if (!connection.ReadParam(ioa, ref value))
                {
                    error = string.Format("Не удалось прочитать параметр {0}: {1}", ioa, connection.ErrorMessage());
                    return false;
                }

                values[ioa] = value;
            }

            return true;
        }

        public static bool ReadParameters(Iec10X connection, IDictionary<int, TypeSurvey> parameters,
            out IDictionary<int, ParamVariant> values, out string error)
        {
            return ReadParameters(connection, parameters, CancellationToken.None, out values, out error);
        }

        /// <summary>
        /// Подключиться к устройству агента и прочитать параметры.
        /// </summary>
        public static bool ReadParameters(AgentControllerIEC controller, KP_HotReserveType hotReserveType, IDictionary<int, TypeSurvey> parameters,
            out IDictionary<int, ParamVariant> values, out string error)
        {
            return ReadParameters(controller, parameters, CommandPriority.Normal, CancellationToken.None, hotReserveType, out values, out error);
        }

        public static bool ReadParameters(AgentController controller, IDictionary<int, TypeSurvey> parameters, CommandPriority priority,
            CancellationToken token, out IDictionary<int, ParamVariant> values, out string error)
        {
            return ReadParameters(controller, parameters, priority, token, KP_HotReserveType.MainController, out values, out error);
        }

        private static bool ReadParameters(AgentController controller, IDictionary<int, TypeSurvey> parameters, CommandPriority priority,
            CancellationToken token, KP_HotReserveType hotReserveType, out IDictionary<int, ParamVariant> values, out string error)
        {
            values = new Dictionary<int, ParamVariant>();
            var connection = Connect(controller as AgentControllerIEC, hotReserveType, token, out error);
            if (connection == null)
                return false;
            try
            {
                return ReadParameters(connection, parameters, token, out values, out error);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        /// <summary>
        /// Записать параметры через открытое соединение.
        /// </summary>
        public static bool WriteParameters(Iec10X connection, IDictionary<int, ParamVariant> parameters, CancellationToken token)
        {
            if (connection == null)
                return false;

            foreach (var parameter in parameters)
            {
                if (token.IsCancellationRequested)
                    return false;
                if (!connection.WriteParam(parameter.Key, parameter.Value))
                {
                    _logger.Error("Не удалось записать параметр {0}: {1}", parameter.Key, connection.ErrorMessage());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Записать параметры; при потере связи соединение восстанавливается и запись повторяется
        /// (всего attemptsCount попыток).
        /// </summary>
        public static bool WriteParametersSafety(Iec10X connection, IDictionary<int, ParamVariant> parameters, CancellationToken token, int attemptsCount = 1)
        {
            if (connection == null)
                return false;

            for (var attempt = 0; attempt < Math.Max(1, attemptsCount); attempt++)
            {
                if (token.IsCancellationRequested)
                    return false;
                if (!connection.IsSafetyConnected())
                    continue;
                if (WriteParameters(connection, parameters, token))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Подключиться к устройству агента и записать параметры.
        /// </summary>
        public static bool WriteParameters(AgentControllerIEC controller, KP_HotReserveType hotReserveType, IDictionary<int, ParamVariant> parameters)
        {
            var connection = Connect(controller, hotReserveType, CancellationToken.None, out var error);
            if (connection == null)
            {
                _logger.Error(error);
                return false;
            }
            try
            {
                return WriteParameters(connection, parameters, CancellationToken.None);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        /// <summary>
        /// Команда телеуправления: одиночная команда (C_SC_NA_1) в адрес ТУ, как контроллер принимает ТУ и свои
        /// команды везде (TUWriter, 1600, 1606); state: 0/1 от конвейера команд, 2 (ВКЛ) от ConfigReaderWriter.
        /// </summary>
        public static bool SendTUCommand(Iec10X connection, int addressTU, int state)
        {
            if (connection == null)
                return false;

            var value = new ParamVariant();
            value.SetValue(state != 0);
            return connection.WriteParam(addressTU, value);
        }

        /// <summary>
        /// Прочитать информацию об устройстве (тип, версии, серийный номер, ...).
        /// </summary>
        public static ServiceDeviceInfo.DeviceInfo? GetDeviceInfo(Iec10X connection, KP_EthernetConnectionType connectionType,
            DefaultProtoAddresing addressing, CancellationToken token)
        {
            if (connection == null)
                return null;
            // each value is read on its own (a value the device lacks is left out), the device type from its
            // interrogation group; an unknown type falls back to the console
            return new ServiceDeviceInfo(connection, connectionType).GetDeviceInfo(addressing, token);
        }

        #endregion

        #region Время

        /// <summary>
        /// Подключиться к устройству агента и установить его время.
        /// </summary>
        public static bool WriteTime(AgentControllerIEC controller, KP_HotReserveType hotReserveType, DateTime dateTime)
        {
            var connection = Connect(controller, hotReserveType, CancellationToken.None, out var error);
            if (connection == null)
            {
                _logger.Error(error);
                return false;
            }
            try
            {
                return connection.WriteTime(dateTime);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        #endregion

        #region Файлы

        /// <summary>
        /// Прочитать файлы по номерам через открытое соединение. Результаты в порядке номеров.
        /// </summary>
        public static bool ReadFiles(Iec10X connection, AgentControllerIEC controller, IEnumerable<int> fileNumbers,
            out IEnumerable<bool> readStatuses, out IEnumerable<byte[]> readDatas, Action updateData, CancellationToken token)
        {
            var statuses = new List<bool>();
            var datas = new List<byte[]>();
            readStatuses = statuses;
            readDatas = datas;
            if (connection == null)
                return false;

            foreach (var number in fileNumbers)
            {
                if (token.IsCancellationRequested)
                    return false;

                byte[] data = null;
                var status = connection.ReadFile(number, ref data);
                statuses.Add(status);
                datas.Add(data);
                updateData?.Invoke();
            }

            return statuses.All(s => s);
        }

        /// <summary>
        /// Прочитать файлы по именам: имя переводится в номер файла по карте filesrv.ini;
        /// файл без номера читается по имени (ReadFileByName).
        /// </summary>
        public static bool ReadFiles(Iec10X connection, AgentControllerIEC controller, IEnumerable<string> fileNames,
            out IEnumerable<bool> readStatuses, out IEnumerable<byte[]> readDatas, Action updateData, CancellationToken token)
        {
            var statuses = new List<bool>();
            var datas = new List<byte[]>();
            readStatuses = statuses;
            readDatas = datas;
            if (connection == null)
                return false;

            foreach (var name in fileNames)
            {
                if (token.IsCancellationRequested)
                    return false;

                var number = NOF_Converter.ToNOF(name);
                byte[] data = null;
                string error = null;
                var status = number != 0 ? connection.ReadFile(number, ref data) : ReadFileByName(connection, name, out data, out error);
                if (!status && number == 0)
                    _logger.Error("Не удалось прочитать файл '{0}': {1}", name, error);
                statuses.Add(status);
                datas.Add(data);
                updateData?.Invoke();
            }

            return statuses.All(s => s);
        }

        public static bool ReadFiles(AgentControllerIEC controller, IEnumerable<int> fileNumbers, out IEnumerable<bool> readStatuses,
            out IEnumerable<byte[]> readDatas, Action updateData, KP_HotReserveType hotReserveType, CancellationToken token, out string failCause)
        {
            readStatuses = new List<bool>();
            readDatas = new List<byte[]>();
            var connection = Connect(controller, hotReserveType, token, out failCause);
            if (connection == null)
                return false;
            try
            {
                return ReadFiles(connection, controller, fileNumbers, out readStatuses, out readDatas, updateData, token);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        public static bool ReadFiles(AgentControllerIEC controller, IEnumerable<string> fileNames, out IEnumerable<bool> readStatuses,
            out IEnumerable<byte[]> readDatas, Action updateData, KP_HotReserveType hotReserveType, CancellationToken token, out string failCause)
        {
            readStatuses = new List<bool>();
            readDatas = new List<byte[]>();
            var connection = Connect(controller, hotReserveType, token, out failCause);
            if (connection == null)
                return false;
            try
            {
                return ReadFiles(connection, controller, fileNames, out readStatuses, out readDatas, updateData, token);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        /// <summary>
        /// Подключиться к устройству агента и прочитать один файл по номеру.
        /// </summary>
        public static bool ReadFile(AgentControllerIEC controller, int fileNumber, KP_HotReserveType hotReserveType, out byte[] data)
        {
            data = null;
            if (!ReadFiles(controller, new[] { fileNumber }, out var statuses, out var datas, null, hotReserveType, CancellationToken.None, out var failCause))
            {
                _logger.Error("Не удалось прочитать файл {0}: {1}", fileNumber, failCause);
                return false;
            }

            data = datas.FirstOrDefault();
            return statuses.FirstOrDefault();
        }

        public static bool ReadFile(AgentControllerIEC controller, uint fileNumber, KP_HotReserveType hotReserveType, out byte[] data)
        {
            return ReadFile(controller, (int)fileNumber, hotReserveType, out data);
        }

        /// <summary>
        /// Подключиться к устройству агента и прочитать один файл по имени.
        /// </summary>
        public static bool ReadFile(AgentControllerIEC controller, string fileName, IServiceLocator services, out byte[] data)
        {
            data = null;
            if (!ReadFiles(controller, new[] { fileName }, out var statuses, out var datas, null, KP_HotReserveType.MainController, CancellationToken.None, out var failCause))
            {
                _logger.Error("Не удалось прочитать файл {0}: {1}", fileName, failCause);
                return false;
            }

            data = datas.FirstOrDefault();
            return statuses.FirstOrDefault();
        }

        /// <summary>
        /// Записать файлы по номерам через открытое соединение.
        /// </summary>
        public static bool WriteFiles(Iec10X connection, IDictionary<int, byte[]> files, out IDictionary<int, bool> writedFiles,
            Action<int, bool> afterWriteFile, Action<int, int> updateFileData, CancellationToken token)
        {
            writedFiles = new Dictionary<int, bool>();
            if (connection == null)
                return false;

            foreach (var file in files)
            {
                if (token.IsCancellationRequested)
                    return false;

                var writed = connection.WriteFile(file.Key, file.Value, (num, progress) => updateFileData?.Invoke(num, progress));
                writedFiles[file.Key] = writed;
                afterWriteFile?.Invoke(file.Key, writed);
            }

            return writedFiles.Values.All(w => w);
        }

        public static bool WriteFiles(AgentControllerIEC controller, IDictionary<int, byte[]> files, out IDictionary<int, bool> writedFiles,
            Action<int, bool> afterWriteFile, Action<int, int> updateFileData, KP_HotReserveType hotReserveType, CancellationToken token)
        {
            writedFiles = new Dictionary<int, bool>();
            var connection = Connect(controller, hotReserveType, token, out var failCause);
            if (connection == null)
            {
                _logger.Error(failCause);
                return false;
            }
            try
            {
                return WriteFiles(connection, files, out writedFiles, afterWriteFile, updateFileData, token);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        /// <summary>
        /// Записать файлы по именам через открытое соединение: имя переводится в номер файла по
        /// карте filesrv.ini; файл без номера записывается по имени (WriteFileByName, причина неудачи в processWriteError).
        /// </summary>
        public static bool WriteFiles(Iec10X connection, AgentControllerIEC controller, IDictionary<string, byte[]> files,
            out IDictionary<string, bool> writeResult, out IDictionary<string, string> processWriteError, Action updateData,
            KP_HotReserveType hotReserveType, CancellationToken token, bool createDirectory)
        {
            writeResult = new Dictionary<string, bool>();
            processWriteError = new Dictionary<string, string>();
            if (connection == null)
                return false;

            foreach (var file in files)
            {
                if (token.IsCancellationRequested)
                    return false;

                var number = NOF_Converter.ToNOF(file.Key);
                string error = null;
                var writed = number != 0 ? connection.WriteFile(number, file.Value) : WriteFileByName(connection, file.Key, file.Value, createDirectory, out error);
                writeResult[file.Key] = writed;
                if (!writed)
                    processWriteError[file.Key] = error ?? connection.ErrorMessage();
                updateData?.Invoke();
            }

            return writeResult.Values.All(w => w);
        }

        public static bool WriteFiles(AgentControllerIEC controller, IDictionary<string, byte[]> files,
            out IDictionary<string, bool> writeResult, out IDictionary<string, string> processWriteError, Action updateData,
            KP_HotReserveType hotReserveType, CancellationToken token, bool createDirectory)
        {
            writeResult = new Dictionary<string, bool>();
            processWriteError = new Dictionary<string, string>();
            var connection = Connect(controller, hotReserveType, token, out var failCause);
            if (connection == null)
            {
                foreach (var file in files.Keys)
                    processWriteError[file] = failCause;
                return false;
            }
            try
            {
                return WriteFiles(connection, controller, files, out writeResult, out processWriteError, updateData, hotReserveType, token, createDirectory);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        /// <summary>
        /// Подключиться к устройству агента и записать один файл по номеру.
        /// </summary>
        public static bool WriteFile(AgentControllerIEC controller, byte[] data, uint fileNumber, KP_HotReserveType hotReserveType)
        {
            return WriteFiles(controller, new Dictionary<int, byte[]> { { (int)fileNumber, data } }, out var writed, null, null, hotReserveType, CancellationToken.None)
                   && writed.Values.All(w => w);
        }

        /// <summary>
        /// Прочитать файл по имени: командная строка устройства копирует его в файл обмена, который читается по номеру;
        /// вывод команды - причина неудачи.
        /// </summary>
        public static bool ReadFileByName(Iec10X connection, string fileName, out byte[] data, out string error)
        {
            data = null;
            error = connection.ExecuteSystemCommand(string.Format("cp {0} {1} 2>&1", fileName, FileSrv.FileName(TransferFile)));
            if (error == null || !string.IsNullOrWhiteSpace(error))
            {
                error = error ?? connection.ErrorMessage();
                return false;
            }
            if (connection.ReadFile(TransferFile, ref data))
                return true;
            error = connection.ErrorMessage();
            return false;
        }

        /// <summary>
        /// Записать файл по имени: он записывается в файл обмена по номеру, который командная строка устройства переносит на
        /// место файла (создав сначала его папку, если createDirectory); вывод команды - причина неудачи.
        /// </summary>
        public static bool WriteFileByName(Iec10X connection, string fileName, byte[] data, bool createDirectory, out string error)
        {
            error = null;
            if (!connection.WriteFile(TransferFile, data ?? new byte[0]))
            {
                error = connection.ErrorMessage();
                return false;
            }
            var folder = fileName.Substring(0, Math.Max(fileName.LastIndexOf('/'), 0));
            var command = string.Format("mv {0} {1} 2>&1", FileSrv.FileName(TransferFile), fileName);
            error = connection.ExecuteSystemCommand(createDirectory && folder.Length > 0 ? string.Format("mkdir -p {0} 2>&1; {1}", folder, command) : command);
            if (error == null)
            {
                error = connection.ErrorMessage();
                return false;
            }
            return string.IsNullOrWhiteSpace(error);
        }

        /// <summary>
        /// Установить сервис диагностики: пакет передаётся файлом обновления ПО и
        /// распаковывается системной командой устройства.
        /// </summary>
        public static bool InstallDiagnosticService(Iec10X connection, AgentControllerIEC controller, TgzPackage package,
            KP_HotReserveType hotReserveType, CancellationToken token)
        {
            if (connection == null || package == null || !System.IO.File.Exists(package.Filename))
                return false;

            if (!connection.WriteFile((int)FileNums.Update_Software, System.IO.File.ReadAllBytes(package.Filename)))
            {
                _logger.Error("Не удалось передать сервис диагностики: {0}", connection.ErrorMessage());
                return false;
            }

            return !token.IsCancellationRequested;
        }

        #endregion
    }
}
