using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Grid;
using Grid.Commands;
using CommonServiceLocator;
using NLog;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Commands;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.Services.FileTransfer
{
    /// <summary>
    /// Сервис по вычислению контрольных сумм на файлы
    /// </summary>
    public class CrcCalculator : ControllerServiceBase
    {
        /// <summary>
        /// Максимальное количество минут для расчета контрольной суммы файлов
        /// </summary>
        private const int MaxMinutesForCalculateCRC = 1;

        /// <summary>
        /// Максимальное количество попыток чтения результата подсчета контрольных сумм
        /// </summary>
        private const int MaxCountTryToReadCRC = 5;

        /// <summary>
        /// Масштабированный таймаут ожидания при проблемах с чтением результата подсчета контрольных сумм
        /// </summary>
        private const int ScaledTimeoutToWaitReadCRCByIterationInMS = 40;

        /// <summary>
        /// Директория под файлы подсчета контрольных сумм
        /// </summary>
        private const string CrcDir = "/tmp/MelnoroCRC";

        /// <summary>
        /// Файл статуса подсчета контрольной суммы
        /// </summary>
        private const string CrcCalcStateFileName = "/tmp/MelnoroCRC/crc_calc_state.res";

        /// <summary>
        /// Файл временный статуса подсчета контрольной суммы
        /// </summary>
        private const string CrcCalcStateTmpFileName = "/tmp/MelnoroCRC/crc_calc_state.res.tmp";

        /// <summary>
        /// Файл результата подсчета контрольных сумм
        /// </summary>
        private const string CrcCalcResultFileName = "/tmp/MelnoroCRC/crc_calc.res";

        /// <summary>
        /// Временный файл результата подсчета контрольных сумм
        /// </summary>
        private const string CrcCalcResultTmpFileName = "/tmp/MelnoroCRC/crc_calc.res.tmp";
        
        /// <summary>
        /// Запись статуса
        /// </summary>
        private const string CrcCalcStateTmpCmdLine = "echo {0}/{1} > /tmp/MelnoroCRC/crc_calc_state.res.tmp\n";

        /// <summary>
        /// Запись статуса
        /// </summary>
        private const string CrcCalcStateCmdLine = "echo {0}/{1} > /tmp/MelnoroCRC/crc_calc_state.res\n";

        /// <summary>
        /// Команда для выполнения скрипта подсчета контрольных сумм
        /// </summary>
        private const string CrcCalcCmdLine = "/TM/melnoro -md5{0} >> /tmp/MelnoroCRC/crc_calc.res.tmp\n";

        /// <summary>
        /// Имена файлов для расчета контрольных сумм с путями
        /// </summary>
        private readonly string[] _fileNames;

        /// <summary>
        /// Контрольные суммы файлов
        /// Имя файла->контрольная сумма
        /// </summary>
        private Dictionary<string, string> _filesMd5;

        /// <summary>
        /// Количество попыток прочитать файл контрольных сумм
        /// </summary>
        private int _numberAttemps;

        /// <summary>
        /// Количество попыток переименовать фаил скрипта расчета контрольных сумм
        /// </summary>
        private int _numberAttempsRename;

        private Stopwatch _watchCalculateCRC;

        /// <summary>
        /// Конструктор сервиса вычисления контрольных сумм файлов
        /// </summary>
        /// <param name="controllerAgent">Контроллер-агент КП, на котором создается сервис</param>
        /// <param name="services">Локатор контейнер IoC</param>
        /// <param name="fileNames">Имена файлов для расчета контрольных сумм</param>
        public CrcCalculator(AgentController controllerAgent, IServiceLocator services, IEnumerable<string> fileNames)
            : base(controllerAgent, services, 5, KP_HotReserveType.MainController, ProgressType.SubService)
        {
            if (fileNames == null)
            {
                throw new ArgumentNullException("fileNames");
            }
            
            // Copied to an array so later changes to the caller's sequence do not alter the script
            // or the retry delay.
            _fileNames = fileNames.ToArray();
            _filesMd5 = new Dictionary<string, string>();
            _numberAttemps = 0;
            _numberAttempsRename = 0;
            _watchCalculateCRC = new Stopwatch();
        }

        #region ControllerServiceBase Members

        public override void Run()
        {
            base.Run();

            // With no files there is no script to run, so the service reports success at once with
            // an empty result.
            if (_fileNames.Length == 0)
            {
                // нечего делать, если файлов нет
                NotifyComplete(true);
                return;
            }

            // The previous result file is removed first so a stale result from an earlier run
            // cannot be read as this run's output.
            RunCommand(
                CommandFactory.CreateRemoveFileCommand(AddressSpace, Agent.Object, CrcCalcResultFileName),
                HotReserveType,
                OnLastCrcResultRemoved,
                true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Хэш сумма файлов
        /// Имя файла->контрольная сумма
        /// </summary>
        public Dictionary<string, string> FilesMd5
        {
            get { return _filesMd5; }
        }
        #endregion

        #region HandlerMethods

        /// <summary>
        /// Обработчик события окончания выполнения пакетной команды по удалению результата CRC предыдущего
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Параметры события</param>
        private void OnLastCrcResultRemoved(object sender, ObjectCommandCompleteEventArgs e)
        {
            if (IsStopRequestedNotify())
            {
                return;
            }

            if (e.Command.Result != CommandResult.Successed)
            {
                NotifyComplete(false);
                return;
            }

            NextStage();
            SendCrcCalculationScript();
        }
        #endregion


        /// <summary>
        /// Отправка скрипта для вычисления контрольных сумм
        /// </summary>
        private void SendCrcCalculationScript()
        {
            State = string.Format(Resources.SendingFile, FileSrv.BackgroundScriptPath);
            var srcCalcScript = GenerateCrcCalcScript();
            // The script is encoded in code page 1251, the same encoding used to decode the
            // result, so non-ASCII paths round-trip.
            byte[] backgroundScriptData = System.Text.Encoding.GetEncoding(1251).GetBytes(srcCalcScript);
            // The script is sent under the temporary path and only becomes the runnable script
            // after the rename.
            SendFile(FileSrv.BackgroundScriptTempPath, backgroundScriptData, HotReserveType, OnCrcCalcScriptSendResult);
        }

        /// <summary>
        /// Обработчик события окончания выполнения пакетной команды по передаче файла скрипта для вычесления контрольных сумм
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Параметры события</param>
        private void OnCrcCalcScriptSendResult(object sender, ObjectCommandCompleteEventArgs e)
        {
            if (e.Command.Result != CommandResult.Successed)
            {
                NotifyComplete(false);
                return;
            }
            NextStage();
            RenameBackgroundScript();
        }


        /// <summary>
        /// Переименовка скрипта для вычисления контрольных сумм
        /// </summary>
        private void RenameBackgroundScript()
        {
            _numberAttempsRename++;
            // Shares the read-retry limit of 5, so at most four rename commands are sent; the
            // fifth call fails without sending.
            if (_numberAttempsRename == MaxCountTryToReadCRC)
            {
                NotifyFail("Не удалось прочитать файл контрольных сумм: Переименовка скрипта не удалась.");
                return;
            }
            RunCommandLine(ControllerCommands.RenameFile(FileSrv.BackgroundScriptTempPath, FileSrv.BackgroundScriptPath), HotReserveType, OnCrcSrciptRenameResult);
        }

        /// <summary>
        /// Обработчик события окончания выполнения пакетной команды по переименованию файла скрипта для вычесления контрольных сумм
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Параметры события</param>
        private void OnCrcSrciptRenameResult(object sender, ObjectCommandCompleteEventArgs e)
        {
            if (e.Command.Result != CommandResult.Successed)
            {
                NotifyComplete(false);
                return;
            }

             string mvResultError = e.Command.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty);

            // если в результате переименовывания нет сообщения о перемещении скрипта, то он неуспешен
            if (!mvResultError.Contains("mv: Moving " +FileSrv.BackgroundScriptPath + ".tmp"))
            {
                LogManager.GetCurrentClassLogger().Trace("Результат переименовки скрипта не удался: " + mvResultError);
                //Переименовываем скрипт выполнения заново
                RenameBackgroundScript();
                return;
            }
        
            NextStage();
            ReadCrcCalcState(true);
        }

        /// <summary>
        /// Чтение статуса вычисления контрольных сумм
        /// </summary>
        private void ReadCrcCalcState(bool isStart = false)
        {
            // если произошла остановка, то выходим 
            if (StopRequested)
            {
                // On the first call the stopwatch has not been started yet, so there is nothing to
                // stop.
                if (!isStart)
                {
                    _watchCalculateCRC.Stop();    
                }
                NotifyComplete(false);
                return;
            }
            // The stopwatch restarts only on the first poll, so the one-minute limit covers the
            // whole polling loop rather than each read.
            if (isStart) // если это первый вызов ф-ии, то сбрасываем и стартуем таймер
            {
                _watchCalculateCRC.Reset();
                _watchCalculateCRC.Start();
            }
            State = Resources.CalculationCrcOfFiles;
            ReadFile(CrcCalcStateFileName, HotReserveType, OnCrcCalcStateReaded);
        }

        /// <summary>
        /// Обработчик события окончания выполнения пакетной команды по чтению статуса вычисления контрольных сумм
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Параметры события</param>
        private void OnCrcCalcStateReaded(object sender, ObjectCommandCompleteEventArgs e)
        {
            if (IsStopRequestedNotify())
            {
                _watchCalculateCRC.Stop();
                return;
            }

            if (e.Command.Result != CommandResult.Successed)
            {
                _watchCalculateCRC.Stop();
                NotifyComplete(false);
                return;
            }

            // The script deletes the status file as its very last step, so a missing file is read
            // as "run finished" rather than as an error. The status file is always replaced by
            // rename from a tmp file, so a read never sees it half written.
            if (!e.Command.ResultData[PropertyType.C_PropType_Configuration_Data].Assigned)
            {
                // если файла статуса нет, то скорее всего скрипт расчета контрольных сумм завершен
                _watchCalculateCRC.Stop();
                LogManager.GetCurrentClassLogger().Trace("Скрипт расчета контрольных сумм выполнен");
                NextStage();
                ReadCrcCalcResults();
                return;                
            }

        // Completion is checked before the timeout, so a run that ends after the minute has passed
        // still reaches the result read; the timeout only stops a run whose status file still
        // exists.
        if (_watchCalculateCRC.Elapsed.TotalMinutes > MaxMinutesForCalculateCRC)
        {
            NotifyFail(String.Format("Не удалось прочитать файл контрольных сумм: Подсчет контрольных сумм так и не был завершен. Вышло время ожидания {0} минута", MaxMinutesForCalculateCRC));
            _watchCalculateCRC.Stop();
            return;
        }

        LogManager.GetCurrentClassLogger().Trace("Читаем файл статуса расчета контрольных сумм повторно.");
        ReadCrcCalcState();
        }

        /// <summary>
        /// Чтение результата вычисления контрольных сумм
        /// </summary>
        private void ReadCrcCalcResults()
        {
            // если произошла остановка, то выходим 
            if (IsStopRequestedNotify())
            {
                return;
            }
            
            State = Resources.ReadingCrcOfFiles;
            ReadFile(CrcCalcResultFileName, HotReserveType, OnCrcCalcResultReaded);
        }

        /// <summary>
        /// Обработчик события окончания выполнения пакетной команды по чтению результата вычисления контрольных сумм
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Параметры события</param>
        private void OnCrcCalcResultReaded(object sender, ObjectCommandCompleteEventArgs e)
        {
            // если произошла остановка, то выходим 
            if (IsStopRequestedNotify())
            {
                return;
            }

            if (e.Command.Result != CommandResult.Successed)
            {
                NotifyComplete(false);
                return;
            }
            if (!e.Command.ResultData[PropertyType.C_PropType_Configuration_Data].Assigned)
            {
                _numberAttemps++;
                // Four empty reads are retried; the fifth fails the service.
                if (_numberAttemps == MaxCountTryToReadCRC)
                {
                    NotifyFail("Не удалось прочитать файл контрольных сумм");
                    return;
                }
                var countFile = _fileNames.IsNullOrEmpty() ? 0 : _fileNames.Length;
                LogManager.GetCurrentClassLogger().Trace("Читаем файл контрольных сумм повторно. Попытка №" + _numberAttemps); 
                // Backoff grows with the attempt number and the file count, e.g. attempt 3 with 10
                // files sleeps 40*3*10 = 1200 ms. This blocks the calling thread.
                System.Threading.Thread.Sleep(ScaledTimeoutToWaitReadCRCByIterationInMS*_numberAttemps * countFile);
                ReadCrcCalcResults();
                return;
            }
            
            var data = e.Command.ResultData.Get(PropertyType.C_PropType_Configuration_Data, EmptyArray);
            var reader = new System.IO.StringReader(System.Text.Encoding.GetEncoding(1251).GetString(data));
            try
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (IsStopRequestedNotify())
                    {
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    // Expected line form is three space-separated tokens with the name second and
                    // the sum third; any other token count, including names with spaces, is
                    // skipped.
                    var tokens = line.Split(' ');
                    if (tokens.Length != 3)
                    {
                        continue;
                    }

                    var filename = tokens[1].Trim();
                    var md5 = tokens[2].Trim();

                    // если контрольной суммы нет, то файл, видимо, не найден
                    if (md5 == "-")
                        continue;

                    // A repeated file name keeps the last sum read.
                    _filesMd5[filename] = md5;
                }

                NotifyComplete(true);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex);
                NotifyComplete(false);
            }
        }

        /// <summary>
        /// Сгенерировать скрипт вычисления контрольных сумм на устройстве Телемеханика
        /// </summary>
        private string GenerateCrcCalcScript()
        {
            var sb = new System.Text.StringBuilder();

            sb.Append("#!/bin/sh\n");
            sb.Append("cd /\n");
            // создаем директорию, в которой будут сохраняться файлы md5
            sb.Append("mkdir -p /tmp/MelnoroCRC\n");
            // пишем количество файлов для контрольного подсчета
            sb.Append(String.Format(CrcCalcStateCmdLine, 0, _fileNames.Length));
            //удаляем файл результата, если он существует
            sb.Append(ControllerCommands.RemoveFile(CrcCalcResultTmpFileName, true, false));
            for (int i = 0; i < _fileNames.Length; i++)
            {
                if (IsStopRequestedNotify())
                {
                    // An empty script is returned on stop; the caller still sends it.
                    return String.Empty;
                }

                // Each file appends its line to the tmp result, so the final result file appears
                // only once all files are done.
                sb.Append(String.Format(CrcCalcCmdLine, _fileNames[i]));
                // выводим состояние в файл состояния подсчета контрольных сумм
                sb.Append(String.Format(CrcCalcStateTmpCmdLine, i + 1, _fileNames.Length));
                // переименовываем его
                sb.Append(ControllerCommands.RenameFile(CrcCalcStateTmpFileName, CrcCalcStateFileName));
            }
            // переименовываем временный файл результата в основной
            sb.Append(ControllerCommands.RenameFile(CrcCalcResultTmpFileName, CrcCalcResultFileName));
            // удаляем файл статуса контрольного подсчета, чтобы показать, что расчет окончен
            sb.Append(ControllerCommands.RemoveFile(CrcCalcStateFileName, true, false));

            return sb.ToString();
        }
    }
}
