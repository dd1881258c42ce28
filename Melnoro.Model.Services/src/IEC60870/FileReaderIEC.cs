/*
 * Reads files from a device over an IEC connection and keeps the results, working either from a
 * list of file numbers or from a list of file names. Run connects, picks the number path when
 * numbers were given and the name path otherwise, and always completes and disconnects in its
 * finally block. The name path first reads the names that NOF_Converter maps to a nonzero number,
 * then reads by name the names that map to zero, plus, unless _readOnlyByNumbers is set, the names
 * that failed by number. Files read by name are saved to the file cache, either in a folder or
 * under the agent object depending on SetSettingsFolder. The number path stores its results in
 * ReadedByNumbersData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grid;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Strings.Properties;
using Melnoro.CfgFiles.RAY;
using Melnoro.Model.KP;

namespace Melnoro.Model.Services.IEC60870
{
	public class FileReaderIEC : ControllerIECServiceBase
	{
		/// <summary>
		/// Each constructor fills exactly one of these two arrays; the other stays null.
		/// </summary>
		private readonly string[] _fileNames;
		private readonly int[] _fileNumbers;

		private IEnumerable<string> _readedFileNames;
		/// <summary>
		/// Created only by the number constructor, so it stays null for readers built from names.
		/// </summary>
		private Dictionary<int, byte[]> _readedByNumbersData;
		/// <summary>
		/// When true, names whose read by number failed are not retried by name.
		/// </summary>
		private bool _readOnlyByNumbers;
		/// <summary>
		/// When true, any failed read makes the run an error; otherwise it is an error only when
		/// nothing at all was read.
		/// </summary>
		private bool _errOnAnyNotRead;

		private bool _isDirectPath;
		/// <summary>
		/// Separate from the base class's private field of the same name; only SetSettingsFolder
		/// sets this one, and this class's SettingsFolderPath property hides the base property.
		/// </summary>
		private string _settingsFolderPath;

		public FileReaderIEC(AgentControllerIEC controllerAgent, IServiceLocator services, IEnumerable<string> fileNames, int stagesCount, bool readOnlyByNumbers = false, bool errOnAnyNotRead = false, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
			: base(controllerAgent, services, stagesCount, hotReserveType)
		{
			if (fileNames == null) throw new ArgumentNullException("fileNames");

			_fileNames = fileNames.ToArray();
			_readOnlyByNumbers = readOnlyByNumbers;
			_errOnAnyNotRead = errOnAnyNotRead;
		}

		public FileReaderIEC(AgentControllerIEC controllerAgent, IServiceLocator services, IEnumerable<int> fileNumbers, int stagesCount, bool errOnAnyNotRead = false, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
			: base(controllerAgent, services, stagesCount, hotReserveType)
		{
			if (fileNumbers == null) throw new ArgumentNullException("fileNumbers");

			_fileNumbers = fileNumbers.ToArray();
			_errOnAnyNotRead = errOnAnyNotRead;

			_readedByNumbersData = new Dictionary<int, byte[]>();
		}

		public override void Run()
		{
			base.Run();

			// A failed TryConnect has already been reported, because it is not called in silent
			// mode.
			if (!TryConnect())
			{
				NotifyComplete(false);
				return;
			}

			Logger.Debug("Запуск чтения файлов по МЭК");

			var succeded = false;
			try
			{
				// With no file numbers the reader works from names; this also covers a reader
				// built from names, where _fileNumbers is null.
				if (_fileNumbers.IsNullOrEmpty())
				{
					succeded = ReadFiles();
					// Returning inside try still runs the finally block below.
					return;
				}
				succeded = ReadFilesByNumber();
			}
			finally
			{
				// NotifyComplete already disconnects the owned connection, so the Disconnect after
				// it has nothing left to close.
				NotifyComplete(succeded);
				Logger.Debug("Чтение файлов по МЭК завершено: " + (succeded ? Resources.Successfully : Resources.Unsuccessfully));
				Disconnect();
			}
		}

		/// <summary>
		/// До подключения в Run
		/// </summary>
		/// <param name="settingsFolder"></param>
		public void SetSettingsFolder(string settingsFolder, bool isDirectPath = true)
		{
			_settingsFolderPath = settingsFolder;
			_isDirectPath = isDirectPath;
		}

		public string SettingsFolderPath
		{
			get { return _settingsFolderPath; }
		}

		/// <summary>
		/// Removes each named file from the same cache location that SaveInCache writes to.
		/// </summary>
		private void ClearInCache(IEnumerable<string> fileNames)
		{
			foreach (var fileName in fileNames)
			{
				if (_isDirectPath)
				{
					FileCache.RemoveDirectFile(_settingsFolderPath, fileName);
				}
				else
				{
					FileCache.RemoveFile(Agent.Object, fileName);
				}
			}
		}

		private void SaveInCache(IDictionary<string, byte[]> files)
		{
			if (files.IsNullOrEmpty())
				return;

			foreach (var file in files)
			{
				if (_isDirectPath)
				{
					FileCache.SaveDirectFile(_settingsFolderPath, file.Key, file.Value);
				}
				else
				{
					FileCache.SaveFile(Agent.Object, file.Key, file.Value);
				}
			}
		}

		/// <summary>
		/// Passed to IECConnectionService.ReadFiles as a callback; each call advances the progress
		/// by one stage.
		/// </summary>
		private void UpdateData()
		{
			NextStage();
		}
			
		public IDictionary<int, byte[]> ReadedByNumbersData
		{
			get { return _readedByNumbersData; }
		}

		private bool ReadFilesByNumber()
		{
			var succeded = false;
			var failCause = string.Empty;

			// Results from a previous run are dropped before reading.
			_readedByNumbersData.Clear();

			// По цифровому номеру
			IEnumerable<bool> readStatuses;
			IEnumerable<byte[]> readDatas;
			// When a connection is available it is used; otherwise the agent-based overload
			// handles the connection itself and returns failCause.
			succeded = GetConnection() != null ? IECConnectionService.ReadFiles(GetConnection(), AgentIEC, _fileNumbers, out readStatuses, out readDatas, UpdateData, GetCancellationToken()) :
					IECConnectionService.ReadFiles(AgentIEC, _fileNumbers, out readStatuses, out readDatas, UpdateData, fz, GetCancellationToken(), out failCause);
			
			// Statuses and data line up by index with _fileNumbers, and only successful reads are
			// stored.
			for (int index = 0; index < readStatuses.Count(); index++)
			{
				if (IsStopRequestedNotify())
					return false;

				var fileNumber = _fileNumbers[index];
				var status = readStatuses.ElementAt(index);
				var data = readDatas.ElementAt(index);

			  if (status)
					_readedByNumbersData.Add(fileNumber, data);

				string message = string.Format("Чтение файла под номером {0} прошла {1}", fileNumber, (status ? Resources.Successfully : Resources.Unsuccessfully));
				Logger.Info(message);
			}

			var resultReading = succeded ? Resources.Successfully : Resources.Unsuccessfully;
			Logger.Info("Чтение файлов прошло " + resultReading + ":");
			// Partial success counts as success. Example: three numbers requested, two read, and
			// ReadFiles returns false; without _errOnAnyNotRead the method returns true with two
			// entries.
			if (!succeded)
			{
				if (_errOnAnyNotRead || _readedByNumbersData.IsNullOrEmpty())
				{
					HandleErrorWithConnection("Не удалось прочитать файлы с устройства по МЭК");
					return succeded;
				}
			}

			succeded = true;
			return succeded;
		}

		private bool ReadFiles()
		{
			var succeded = false;
			var failCause = string.Empty;

			// A NOF value of 0 marks a name as having no number. fileNames and fileNumbers stay
			// aligned by index. Example: for names A, B and C that map to 5, 0 and 7, the first
			// pass reads 5 and 7.
			var fileNames = _fileNames.Where(f => NOF_Converter.ToNOF(f) != 0).ToList();
			var fileNumbers = fileNames.Select(f => NOF_Converter.ToNOF(f)).ToList();

			// Читаем файлы моделей по номерам
			IEnumerable<bool> readStatuses;
			IEnumerable<byte[]> readDatas;
			succeded = GetConnection() != null ? IECConnectionService.ReadFiles(GetConnection(), AgentIEC, fileNumbers, out readStatuses, out readDatas, UpdateData, GetCancellationToken()) :
					IECConnectionService.ReadFiles(AgentIEC, fileNumbers, out readStatuses, out readDatas, UpdateData, fz, GetCancellationToken(), out failCause);

			var readedData = new Dictionary<string, byte[]>();
			var unreadedFileNames = new List<string>();

			for (int index = 0; index < readStatuses.Count(); index++)
			{
				if (IsStopRequestedNotify())
					return false;

				var fileName = fileNames[index];
				var fileNumber = fileNumbers[index];
				var status = readStatuses.ElementAt(index);
				var data = readDatas.ElementAt(index);

				if (status)
					readedData.Add(fileName, data);
				else
					unreadedFileNames.Add(fileName);

				string message = string.Format("Чтение файла {0} под номером {1} прошла {2}", fileName, fileNumber, (status ? Resources.Successfully : Resources.Unsuccessfully));
				Logger.Info(message);
			}

			if (IsStopRequestedNotify())
				return false;

			// Waits 500 ms between the pass by number and the pass by name.
			System.Threading.Thread.Sleep(500);

			// Читаем файлы моделей без номеров
			var fileNamesWithoutNumbers = _fileNames.Where(f => NOF_Converter.ToNOF(f) == 0).ToList();
			if (!_readOnlyByNumbers)
				fileNamesWithoutNumbers.AddRange(unreadedFileNames);

			// The result of the first pass is overwritten here, so it only decides which names are
			// retried.
			succeded = GetConnection() != null ? IECConnectionService.ReadFiles(GetConnection(), AgentIEC, (IEnumerable<string>)fileNamesWithoutNumbers, out readStatuses, out readDatas, UpdateData, GetCancellationToken()) : 
					IECConnectionService.ReadFiles(AgentIEC, fileNamesWithoutNumbers, out readStatuses, out readDatas, UpdateData, fz, GetCancellationToken(), out failCause);

			// Объединяем список прочитанных
			var unreadedNames = new List<string>();
			for (int index = 0; index < readStatuses.Count(); index++)
			{
				if (IsStopRequestedNotify())
				{
					return false;
				}

				var fileName = fileNamesWithoutNumbers[index];
				var status = readStatuses.ElementAt(index);
				var data = readDatas.ElementAt(index);

				if (status)
					readedData.Add(fileName, data);
				else
					unreadedNames.Add(fileName);

				string message = string.Format("Чтение файла {0} без номера прошла {1}", fileName,
					(status ? Resources.Successfully : Resources.Unsuccessfully));
				Logger.Info(message);
			}

			// Only names that failed in the pass by name are removed from the cache; names skipped
			// because of _readOnlyByNumbers stay cached.
			ClearInCache(unreadedNames);

			_readedFileNames = readedData.Select(d => d.Key).ToList();

			var resultReading = succeded ? Resources.Successfully : Resources.Unsuccessfully;
			Logger.Info("Чтение файлов прошло " + resultReading + ":");
			// Error only when _errOnAnyNotRead is set or no name was read; otherwise a partial
			// read counts as success.
			if (!succeded)
			{
				if (_errOnAnyNotRead || _readedFileNames.IsNullOrEmpty())
				{
					HandleErrorWithConnection("Не удалось прочитать файлы с устройства по МЭК");
					return succeded;
				}
			}

			succeded = true;

			// Сохраняем в кеш
			SaveInCache(readedData);
			
			return succeded;
		}
	}
}
