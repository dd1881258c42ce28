/*
 * Writes files to a controller over IEC 60870-5-104 as a staged service. Run connects, writes the
 * name-keyed file list and then the number-keyed dictionary, and in a finally block reports
 * completion and disconnects. Each constructor fills exactly one of _files or _filesByNums, so
 * only one write path does work per instance. Name-keyed files are split by NOF_Converter.ToNOF: a
 * nonzero result marks a file written by number, zero marks a file written by name, and numbered
 * files that fail are written again by name. Progress callbacks turn a file number and byte offset
 * into an overall position for the stage bar, and numbers that were written are collected for
 * IsWrited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grid;
using CommonServiceLocator;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.RAY;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Strings.Properties;
using Melnoro.Strings;
using Local = Melnoro.Model.KP.Objects;

namespace Melnoro.Model.Services.IEC60870
{
	/// <summary>
	/// Сервис записи файлов по протоколу МЭК104
	/// </summary>
	public class FileWriterIEC : ControllerIECServiceBase
	{
		/// <summary>
		/// Использовать переопределённое сообщение при записи файлов
		/// </summary>
		string _overridenStateWriteFiles;

        /// <summary>
        /// Писать файлы в первую очередь с номерами
        /// </summary>
        private readonly bool _writeFirstWithNum;

        /// <summary>
        /// Файлы для записи
        /// </summary>
        private readonly FileData[] _files;

        /// <summary>
        /// Файлы с номерами из списка файлов для записи
        /// </summary>
        private Dictionary<int, byte[]> _filesWithNums;

        /// <summary>
        /// Файлы с номерами
        /// </summary>
        private readonly Dictionary<int, byte[]> _filesByNums;

        /// <summary>
        /// Записанные файлы
        /// </summary>
        private readonly HashSet<int> _writedFiles;

        /// <summary>
        /// Начало записи: продолжительность в сообщениях о записи
        /// </summary>
        private DateTime _started;

		/// <summary>
        /// Допустимо завершение процесса записи, если пара файлов не была записана
        /// </summary>
        private bool _completeOnFail;

        /// <summary>
        /// Признак необходимости создания недостающих директорий при записи файлов
        /// </summary>
        private bool _createDirectory;

        /// <summary>
        /// Признак прямого соединения
        /// </summary>
        private bool _isDirect;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="controllerAgent">Объект управления</param>
        /// <param name="hotReserveType">Тип горячего резервирования</param>
        /// <param name="services">Локатор сервисов</param>
        /// <param name="files">Файлы с номерами для записи</param>
        /// <param name="stagesCount">Количество этапов для ProgressBarView</param>
        /// <param name="completeOnFail">Допустимо завершение процесса записи, если пара файлов не была записана</param>
        /// <param name="createDirectory">Признак необходимости создания недостающих директорий при записи файлов</param>
        public FileWriterIEC(Local::AgentControllerIEC controllerAgent, KP_HotReserveType hotReserveType,
			IServiceLocator services, IDictionary<int, byte[]> files, int stagesCount, bool completeOnFail = false, bool createDirectory = false)
            : base(controllerAgent, services, stagesCount, hotReserveType)
        {
            // Unlike the other constructor, this one leaves _writeFirstWithNum false and defaults
            // createDirectory to false; a null dictionary is rejected at once.
            if (files == null)
                throw new ArgumentNullException("files");

            // Copies the pairs into a new dictionary, so later changes to the caller's dictionary
            // do not change what is written; _files stays null, which makes Run skip the
            // name-based pass.
            _filesByNums = files.ToDictionary(f => f.Key, f => f.Value);
            _files = null;

            _writedFiles = new HashSet<int>();

            _completeOnFail = completeOnFail;
            _createDirectory = createDirectory;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="controllerAgent">Объект управления</param>
        /// <param name="services">Локатор сервисов</param>
        /// <param name="files">Файлы без номеров</param>
        /// <param name="stagesCount">Количество этапов для ProgressBarView</param>
        /// <param name="writeFirstWithNum">Писать файлы в первую очередь с номерами</param>
        /// <param name="completeOnFail">Допустимо завершение процесса записи, если пара файлов не была записана</param>
        /// <param name="createDirectory">Признак необходимости создания недостающих директорий при записи файлов</param>
		/// <param name="hotReserveType">Тип горячего резервирования</param>
        public FileWriterIEC(Local::AgentControllerIEC controllerAgent, IServiceLocator services,
			IEnumerable<FileData> files, int stagesCount, bool writeFirstWithNum = false, bool completeOnFail = false, bool createDirectory = true, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
            : base(controllerAgent, services, stagesCount, hotReserveType)
        {
            if (files == null)
                throw new ArgumentNullException("files");

            // Materialises the sequence once, since each later pass filters it again with Where;
            // _filesByNums stays null so Run skips the number-keyed pass.
            _files = files.ToArray();
            _filesByNums = null;

            _writedFiles = new HashSet<int>();

            _writeFirstWithNum = writeFirstWithNum;
            _completeOnFail = completeOnFail;
            _createDirectory = createDirectory;
        }

        /// <summary>
        /// Основной обработчик сервиса
        /// </summary>
        public override void Run()
        {
            // The start time is taken after base.Run and before connecting, so the durations
            // logged later include connection time.
            base.Run();
            _started = DateTime.Now;

            // A failed connection reports failure and returns before the try block, so Disconnect
            // is not called on this path.
            if (!TryConnect(false, false))
            {
                NotifyComplete(false);
                return;
            }

            Logger.Debug(Resources.StartingFileRecordingAccordingToIEC);

            // Both constructors leave exactly one collection non-null, so this starts as false; it
            // is what the finally block reports if a write throws before result is assigned.
            var result = _files == null && _filesByNums == null;
            try
            {
                // A failed name-based pass returns here; the return still runs the finally block,
                // which logs, reports failure and disconnects.
                if (_files != null)
                {
                    result = WriteFiles();
                    if (!result)
                        return;
                }

                // Checks for a stop request between the two passes; returning here reports the
                // current result through the finally block.
                if (IsStopRequestedNotify())
                    return;

                if (_filesByNums != null)
                    result = WriteFilesByNum();
            }
            finally
            {
                // Logs the outcome with the time elapsed since _started, then notifies completion
                // before disconnecting.
                var successMessage = result ? Resources.Successfully : Resources.Unsuccessfully;
                Logger.Debug(string.Format(Melnoro.Strings.Properties.Resources.WritingFilesViaIECWasTemplate, successMessage, DateTime.Now - _started));

                NotifyComplete(result);
                Disconnect();
            }
        }

        /// <summary>
        /// Был ли записан файл с текущим номером
        /// </summary>
        /// <param name="fileNum">Номер файла</param>
        /// <returns>True, если файл был записан</returns>
        public bool IsWrited(int fileNum)
        {
            // The set holds only numbers reported as written through AfterWriteFile, and it is
            // empty until a write pass runs.
            return !_writedFiles.IsNullOrEmpty() && _writedFiles.Contains(fileNum);
        }

        /// <summary>
        /// Установить тип соединения
        /// </summary>
        /// <param name="isDirect">Признак прямого соединения</param>
        public void SetDirectTypeConnection(bool isDirect)
        {
            // A direct connection turns off SaveInCache, so files written over it are not stored
            // in FileCache.
            _isDirect = isDirect;
        }

        /// <summary>
        /// Задать новое состояние передачи файлов
        /// </summary>
        /// <param name="state">Новое состояние передачи файлов</param>
		public void OverrideStateWriteFiles(string state)
		{
			// A null or blank state leaves WriteFilesByNum showing the default WriteFilesToDevice
			// text; only that pass reads this value.
			_overridenStateWriteFiles = state;
		}

        /// <summary>
        /// Сохранить записанный файл в кэш
        /// </summary>
        /// <param name="files">Данные файлов</param>
        private void SaveInCache(IEnumerable<FileData> files)
        {
            // Each file is saved under its CacheName for the agent's object.
            if (_isDirect)
                return;
            
            foreach (var file in files)
                FileCache.SaveFile(Agent.Object, file.CacheName, file.Content);
        }

        /// <summary>
        /// После записи файла
        /// </summary>
        /// <param name="fileNum">Номер файла</param>
        /// <param name="fileWrited">Файл записан</param>
        private void AfterWriteFile(int fileNum, bool fileWrited)
        {
            // Failed writes are not recorded, so IsWrited returns false for them.
            if (_writedFiles == null || !fileWrited)
                return;

            _writedFiles.Add(fileNum);
        }

        /// <summary>
        /// Records the result like AfterWriteFile and then advances the progress bar by one stage.
        /// </summary>
        private void UpdateData(int fileNum, bool fileWrited)
        {
            AfterWriteFile(fileNum, fileWrited);
            NextStage();
        }

		/// <summary>
		/// Advances one stage without recording a file number.
		/// </summary>
		private void UpdateData()
		{
			NextStage();
		}

        /// <summary>
        /// Converts a callback's file number and byte progress into an overall byte position for
        /// UpdateStage; with no files in either collection it does nothing.
        /// </summary>
        private void UpdateFileData(int idFile, int progress)
        {
            if (_filesByNums.IsNullOrEmpty() && _files.IsNullOrEmpty())
                return;

            var currentPos = CalculateSize(idFile, progress);
            UpdateStage(currentPos);
        }

        /// <summary>
        /// Sums the lengths of the files enumerated before numFile and adds progress. For example,
        /// with files 1 (100 bytes) and 2 (50 bytes) in that order, numFile 2 and progress 20 give
        /// 100 + 20 = 120. The order is the dictionary's enumeration order, and an unknown number
        /// gives 0.
        /// </summary>
        private int CalculateSizeFrom(Dictionary<int, byte[]> filesByNums, int numFile, int progress)
        {
            var pos = 0;
            if (!filesByNums.IsNullOrEmpty() && filesByNums.ContainsKey(numFile))
            {
                foreach (var file in filesByNums)
                {
                    if (file.Key == numFile)
                        break;
                    pos += file.Value.Length;
                }

                // A nonzero progress is also logged with the file number and the file's full
                // length.
                if (progress != 0)
                {
                    byte[] content;
                    if (filesByNums.TryGetValue(numFile, out content))
                    {
                        Logger.Debug(string.Format(Melnoro.Strings.Properties.Resources.FileNumberSendingProgressTemplate, numFile, progress, content.Length));
                    }
                }

				pos += progress;
                return pos;
            }
            return pos;
        }

		/// <summary>
		/// Looks in the constructor's number-keyed dictionary first and then in the numbered subset
		/// of _files built by WriteFiles(); a number found in neither gives position 0.
		/// </summary>
		private int CalculateSize(int numFile, int progress)
        {
            var pos = 0;
			if (!_filesByNums.IsNullOrEmpty() && _filesByNums.ContainsKey(numFile))
            {
                return CalculateSizeFrom(_filesByNums, numFile, progress);
            }
			else if (!_filesWithNums.IsNullOrEmpty() && _filesWithNums.ContainsKey(numFile))
            {
                return CalculateSizeFrom(_filesWithNums, numFile, progress);
            }
            return pos;
        }

        /// <summary>
        /// Writes the number-keyed dictionary in one call, recording successes through
        /// AfterWriteFile and reporting byte progress through UpdateFileData.
        /// </summary>
        private bool WriteFilesByNum()
        {
            var result = false;
            if (_filesByNums == null)
                return result;

            // Shows the overriding text when one has been set and is not blank.
            State = string.IsNullOrWhiteSpace(_overridenStateWriteFiles) ? Resources.WriteFilesToDevice : _overridenStateWriteFiles;

            IDictionary<int, bool> out_writedFiles;
			// Uses the overload taking the existing connection when GetConnection returns one,
			// otherwise the one taking the agent; GetConnection is called again for the argument.
			result = GetConnection() != null
				? IECConnectionService.WriteFiles(GetConnection(), _filesByNums, out out_writedFiles, AfterWriteFile, UpdateFileData, GetCancellationToken())
				: IECConnectionService.WriteFiles(AgentIEC, _filesByNums, out out_writedFiles, AfterWriteFile, UpdateFileData, fz, GetCancellationToken());
			// Logs one line per file result; a stop request ends the logging and makes the pass
			// return false even if the write itself succeeded.
			foreach (var pair in out_writedFiles)
            {
                if (IsStopRequestedNotify())
                    return false;

                var writeResultString = pair.Value ? Resources.Successfully : Resources.Unsuccessfully;
				var message = string.Format(Melnoro.Strings.Properties.Resources.WritingFileNumberWasTemplate, string.Empty, pair.Key, writeResultString, DateTime.Now - _started);
                Logger.Info(message);
            }

            var wrResString = result ? Resources.Successfully : Resources.Unsuccessfully;
			Logger.Info(string.Format(Melnoro.Strings.Properties.Resources.FilesHaveBeenWrittenTemplate, wrResString));

            // Without _completeOnFail a failed pass is handled as a connection error; with it the
            // failure is only logged and returned.
            if (!result && !_completeOnFail)
                HandleErrorWithConnection(Resources.FailedToSendFilesToDeviceViaIEC, true);
            return result;
        }

        /// <summary>
        /// Writes the files from _files whose name gives a nonzero NOF number, keyed by that
        /// number. It returns through notWritedFiles the name and content of each file reported as
        /// failed, so the caller can write it again by name. Two names with the same number make
        /// ToDictionary throw.
        /// </summary>
        private bool WriteFilesWithNumbers(out IDictionary<string, byte[]> notWritedFiles)
        {
			// filesWithNumbers is a deferred query, so ToNOF runs again for each of the two
			// dictionaries built from it.
			var filesWithNumbers =
				_files.Where(f => NOF_Converter.ToNOF(f.Name) != 0);
			var filesDict =
				filesWithNumbers.ToDictionary(f => NOF_Converter.ToNOF(f.Name), f => f.Content);
			var nameDict =
				filesWithNumbers.ToDictionary(f => NOF_Converter.ToNOF(f.Name), f => f.Name);

            IDictionary<int, bool> out_writedFiles;
			var result = GetConnection() != null
				? IECConnectionService.WriteFiles(GetConnection(), filesDict, out out_writedFiles, UpdateData, UpdateFileData, GetCancellationToken())
				: IECConnectionService.WriteFiles(AgentIEC, filesDict, out out_writedFiles, UpdateData, UpdateFileData, fz, GetCancellationToken());
            // The output dictionary is created after the write, so it is non-null on every return,
            // including a stop request.
            notWritedFiles = new Dictionary<string, byte[]>();
            foreach (var pair in out_writedFiles)
            {
                if (IsStopRequestedNotify())
                    return false;

                string name;
                // A result for a number missing from either dictionary ends the loop, so later
                // results are neither logged nor collected as failures.
                if (!nameDict.TryGetValue(pair.Key, out name))
                    break;

                byte[] bytes;
                if (!filesDict.TryGetValue(pair.Key, out bytes))
                    break;

                if (!pair.Value)
                    notWritedFiles[name] = bytes;

                var writeResult = pair.Value ? Resources.Successfully : Resources.Unsuccessfully;
				var stringToBinaryFile = string.Format(Melnoro.Strings.Properties.Resources.FileNumberWasWritedResultTemplate, name, pair.Key, writeResult);
                Logger.Info(stringToBinaryFile);
            }
            return result;
        }

        /// <summary>
        /// Writes files by name with the _createDirectory setting and logs each result, adding the
        /// device's error text for a failed file when that text is not empty.
        /// </summary>
        private bool WriteFiles(IDictionary<string, byte[]> dWNFiles)
        {
            IDictionary<string, bool> dWriteResult;
            IDictionary<string, string> processWriteError;

			var result = GetConnection() != null
				? IECConnectionService.WriteFiles(GetConnection(), AgentIEC, dWNFiles, out dWriteResult, out processWriteError, UpdateData, fz, GetCancellationToken(), _createDirectory)
				: IECConnectionService.WriteFiles(AgentIEC, dWNFiles, out dWriteResult, out processWriteError, UpdateData, fz, GetCancellationToken(), _createDirectory);
            foreach (var pairWrite in dWriteResult)
            {
                if (IsStopRequestedNotify())
                    return false;

				var wrRes = pairWrite.Value ? Resources.Successfully : Resources.Unsuccessfully;
				var resStr = string.Format(Melnoro.Strings.Properties.Resources.WritingFileWithoutNumberWasTemplate, pairWrite.Key, wrRes, DateTime.Now - _started);
                string errMsg;
                // Failed files with no entry in processWriteError, or an empty one, are logged
                // without an error suffix.
                if (!pairWrite.Value && processWriteError.TryGetValue(pairWrite.Key, out errMsg))
                {
                    if (errMsg.Length > 0)
                        resStr += ": " + errMsg;
                }
                Logger.Info(resStr);
            }
            return result;
        }

        /// <summary>
        /// Writes by name the files whose name gives NOF number 0.
        /// </summary>
        private bool WriteFilesWithoutNumbers()
        {
			var filesWithoutNumbers = _files.Where(f => NOF_Converter.ToNOF(f.Name) == 0);
			var filesDict = filesWithoutNumbers.ToDictionary(f => f.Name, f => f.Content);
			return WriteFiles(filesDict);
        }

        /// <summary>
        /// Merges the files to write again with the unnumbered files; an unnumbered file with the
        /// same name replaces the earlier entry in the merged dictionary.
        /// </summary>
        private bool WriteFilesWithoutNumbers(IDictionary<string, byte[]> firstToWrite)
        {
			var filesWithoutNumbers = _files.Where(f => NOF_Converter.ToNOF(f.Name) == 0);
            var dWNFilesForWrite = new Dictionary<string, byte[]>();
            foreach (var pair in firstToWrite)
                dWNFilesForWrite[pair.Key] = pair.Value;
			foreach (var pair in filesWithoutNumbers.ToDictionary(f => f.Name, f => f.Content))
                dWNFilesForWrite[pair.Key] = pair.Value;
            
            return WriteFiles(dWNFilesForWrite);
        }

        /// <summary>
        /// Runs the name-based pass in one of two orders set by _writeFirstWithNum, then either
        /// raises the connection error or saves all of _files to the cache.
        /// </summary>
        private bool WriteFiles()
        {
            var result = false;
            if (_files == null)
                return result;
			var filesWithNumbers = _files.Where(f => NOF_Converter.ToNOF(f.Name) != 0);
            // Kept in a field so CalculateSize can place progress for these numbers; it is built
            // before either order runs.
            _filesWithNums =
                filesWithNumbers.ToDictionary(f => NOF_Converter.ToNOF(f.Name), f => f.Content);

            if (_writeFirstWithNum)
            {
                IDictionary<string, byte[]> ignore;
                // The numbered write is not checked for a stop until it returns, and its failed
                // files come back in ignore. The overall result needs the by-name pass to succeed
                // and, as well, either the numbered pass to succeed or at least one failed file to
                // have been written again by name; a numbered failure that returns no failed files
                // gives false.
                var withNumsResult = WriteFilesWithNumbers(out ignore);
                if (IsStopRequestedNotify())
                    return false;
                // Numbered files that failed are written again under their names together with
                // the unnumbered files.
                result = WriteFilesWithoutNumbers(ignore) && (withNumsResult || ignore.Count > 0);
            }
            else
            {
                // Unnumbered files go first; the numbered pass runs after a 500 ms pause, and only
                // if they succeed.
                result = WriteFilesWithoutNumbers();
                if (IsStopRequestedNotify())
                    return false;
                if (result)
                {
                    System.Threading.Thread.Sleep(500);
                    IDictionary<string, byte[]> dNotWritedFilesWithNumbers;
                    // When the numbered pass succeeded, the by-name call still runs with whatever
                    // failures were reported, and its result replaces the numbered result.
                    result = WriteFilesWithNumbers(out dNotWritedFilesWithNumbers);
// ReSharper disable PossibleNullReferenceException
                    if (result ||
					    dNotWritedFilesWithNumbers != null && dNotWritedFilesWithNumbers.Count > 0)
						    result = WriteFiles(dNotWritedFilesWithNumbers);
// ReSharper restore PossibleNullReferenceException
                }
            }
            var res = result ? Resources.Successfully : Resources.Unsuccessfully;
			Logger.Info(string.Format(Melnoro.Strings.Properties.Resources.FilesHaveBeenWrittenTemplate, res));

            // The cache is written on success and also when a failure is tolerated by
            // _completeOnFail; SaveInCache skips it for a direct connection.
            if (!result && !_completeOnFail)
                HandleErrorWithConnection(Resources.FailedToSendSettingsToDeviceViaIEC, true);
            else
                SaveInCache(_files);
            return result;
        }
	}
}
