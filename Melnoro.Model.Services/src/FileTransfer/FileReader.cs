using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Strings;
using Grid.Commands;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.IecLibrary;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Model.Services.OPC;
using Melnoro.Strings;
using Properties = Melnoro.Strings.Properties;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace Melnoro.Model.Services.FileTransfer
{
	/// <summary> Сервис для чтения файлов с устройства </summary>
	public class FileReader : ControllerServiceBase
	{
		private readonly Logger _logger;

		private readonly string[] _readingList;

		/// <summary>
		/// This field is filled only by the constructor that takes numbers; _readingList is left
		/// null in that case.
		/// </summary>
		private readonly int[] _readingListNumbers;

		private readonly FileReaderIEC DirectReadByIECService;

		private readonly FileReaderOPC ReadByOPCService;


		/// <summary> Генерация ошибки при отсутствии файла </summary>
		private bool _errOnAnyNotRead;

		/// <summary>
		/// With an OPC connection, checksums are used only when more than this many files are
		/// requested.
		/// </summary>
		private const int _minCountValuesForCRC = 2;


		private string _settingsFolderPath;

		public FileReader(AgentController controllerAgent, IServiceLocator services, IEnumerable<string> readingList, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
			: base(controllerAgent, services, 2, hotReserveType, ProgressType.SubService)
		{
			this._readingList = readingList.ToArray();
		}

		internal FileReader(Iec10X connection, AgentController agent, KP_HotReserveType hotReserveType, IServiceLocator services, IEnumerable<string> readingList, bool errOnAnyNotRead = false)
			: base(agent, services, readingList.IsNullOrEmpty() ? 0 : readingList.Count(), hotReserveType, ProgressType.Step)
		{
			_readingList = readingList.ToArray();

			_logger = LogManager.GetCurrentClassLogger();

			_errOnAnyNotRead = errOnAnyNotRead;

			AgentControllerIEC iecAgentController;
			// The IEC path is chosen either when an IEC agent exists on Linux or when an explicit
			// connection is given. In the second case iecAgentController may be null.
			if (agent.OnLinux(out iecAgentController) && iecAgentController != null ||
				connection != null)
			{
				var isMp = agent.IsMPControllerType();

				// SetIecConnection подготовит сервис и будут использованы одни и те же данные для работы сервиса
				DirectReadByIECService = new FileReaderIEC(iecAgentController, services, readingList,
					readingList.IsNullOrEmpty() ? 0 : readingList.Count(), isMp, _errOnAnyNotRead, HotReserveType);
				// The IEC sub-service receives the caller's connection, so no new one is opened
				// for this read.
				DirectReadByIECService.SetIecConnection(connection);
				return;
			}

			// чтение через OPC
			ReadByOPCService = new FileReaderOPC(agent, services, readingList,
				readingList.IsNullOrEmpty() ? 0 : readingList.Count(), !_errOnAnyNotRead, hotReserveType);
		}

		public FileReader(Iec10X connection, AgentController agent, KP_HotReserveType hotReserveType, IServiceLocator services, IEnumerable<int> readingList, bool errOnAnyNotRead = false)
			: base(agent, services, readingList.IsNullOrEmpty() ? 0 : readingList.Count(), hotReserveType, ProgressType.Step)
		{
			_readingListNumbers = readingList.ToArray();

			_logger = LogManager.GetCurrentClassLogger();

			_errOnAnyNotRead = errOnAnyNotRead;

			AgentControllerIEC iecAgentController;
			// Unlike the constructor that takes names, this one ignores a non-null connection when
			// there is no IEC agent and falls back to OPC.
			if (agent.OnLinux(out iecAgentController) && iecAgentController != null)
			{
				// SetIecConnection подготовит сервис и будут использованы одни и те же данные для работы сервиса
				DirectReadByIECService = new FileReaderIEC(iecAgentController, services, readingList,
					readingList.IsNullOrEmpty() ? 0 : readingList.Count(), _errOnAnyNotRead, HotReserveType);
				DirectReadByIECService.SetIecConnection(connection);
				return;
			}

			// чтение через OPC
			ReadByOPCService = new FileReaderOPC(agent, services, readingList,
				readingList.IsNullOrEmpty() ? 0 : readingList.Count(), !_errOnAnyNotRead, hotReserveType);
		}

		/// <summary> Прочитанные данные </summary>
		public IDictionary<int, byte[]> ReadedByNumbersData
		{
			get
			{
				// IEC results take priority. The property returns null when neither sub-service
				// exists, which happens with the public constructor that takes names.
				if (DirectReadByIECService == null)
				{
					return ReadByOPCService == null
					? null
					: ReadByOPCService.ReadedByNumbersData;
				}

				return DirectReadByIECService.ReadedByNumbersData;
			}
		}

		public override void Run()
		{
			// A sub-service chosen in a constructor replaces the whole checksum and archive
			// pipeline below it.
			base.Run();

			// если чтение производится IEC, то этот сервис не в приоритете, перенаправляем в Additional
			if (DirectReadByIECService != null)
			{
				RunSubservice(DirectReadByIECService,
					(sender, e) => OnReadCompleted(sender as ControllerServiceBase), !_errOnAnyNotRead);
				return;
			}

			//если чтение производится через OPC, то этот сервиса не в приоритете, перенаправляем в Additional
			if (ReadByOPCService != null)
			{
				RunSubservice(ReadByOPCService,
					(sender, e) => OnReadCompleted(sender as ControllerServiceBase), !_errOnAnyNotRead);
				return;
			}

			//Если нет файлов для чтения, закончим
			if (_readingList.Length == 0)
			{
				NotifyComplete(true);
				return;
			}

			PrepareControllerAndReadFiles();
		}

		public void SetSettingsFolder(string settingsFolder, bool isDirectPath = true)
		{
			_settingsFolderPath = settingsFolder;
			if (DirectReadByIECService != null)
				DirectReadByIECService.SetSettingsFolder(settingsFolder, isDirectPath);
		}

		private void PrepareControllerAndReadFiles()
		{
			ReadFiles();
		}

		private void ReadFiles()
		{
			//Если линух и оть крц, то через нее читаем, если это контроллер, то только если включен опрос
			// ProcessID Для контроллеров типа загрузчик нет информации, все архивируем
			if (!Agent.OnLinuxWithOPCChannel() && UseFileCRC())
			{
				LogManager.GetCurrentClassLogger().Info(string.Format("Формируем архив на устройстве, для чтения файлов в количестве {0} шт", _readingList.Length));
				// The checksums also cover /bin/tar and /bin/gzip, so the CRC result can tell
				// whether the device is able to build an archive.
				var crcCalculator = new CrcCalculator(Agent, Services, _readingList.Concat(new[] { "/bin/tar", "/bin/gzip" }));
				RunSubservice(crcCalculator, (sender, e) => OnCrcCalculated(sender as CrcCalculator), false);
			}
			else
			{
				ReadFiles(_readingList, null);
			}
		}

		/// <summary> Проверка необходимости CRC </summary>
		/// <returns></returns>
		private bool UseFileCRC()
		{
			return Agent != null && Agent.UseFileCRC 
				&& (!Agent.HasOPCConnection() || (Agent.HasOPCConnection() && _readingList.Length > _minCountValuesForCRC));
		}

		private void OnCrcCalculated(CrcCalculator crcCalculator)
		{
			if (StopRequested || !crcCalculator.Succeded)
			{
				NotifyComplete(false);
				return;
			}

			//Проверим какие файлы из запрошенных надо читать
			var optimizedList = FileTransferUtils.OptimizeReadingList(Agent.Physical, crcCalculator, _readingList);

			// Files whose cached copy matches the device checksum are skipped. ReadFiles then
			// finishes immediately if nothing is left to read.
			ReadFiles(optimizedList, crcCalculator);
		}

		private void ReadFiles(IEnumerable<string> optimizedList, CrcCalculator crcCalculator)
		{
			//Если оптимизированный список пуст, значит все из кеша прочитано
			if (optimizedList.Count() == 0)
			{
				NotifyComplete(true);
				return;
			}

			//Проверим есть ли в списке на чтение tar
			IObjectCommand[] binaryFilesCommands;

			// A null calculator, as on the non-CRC path, is passed through here too; the chosen
			// reader follows from what IsCompressionAvailable returns.
			if (!FileArchiveReader.IsCompressionAvailable(crcCalculator))
			{
				LogManager.GetCurrentClassLogger().Info(string.Format("Подготовка для чтения файлов в количестве {0} шт", _readingList.Length));
				//Создадим команды для чтения
				binaryFilesCommands = FileTransferUtils.CreateFileReadCommands(optimizedList, AddressSpace, Agent.Object).ToArray();
				var readCommands = new CommandQueue(Agent, HotReserveType, Services, binaryFilesCommands, true);
				RunSubservice(readCommands, (sender, e) => OnReadCompleted(sender as ControllerServiceBase), !_errOnAnyNotRead);
			}
			else
			{
				LogManager.GetCurrentClassLogger().Info(string.Format("Подготовка для чтения архива файлов в количестве {0} шт", _readingList.Length));
				var fileCompress = new FileArchiveReader(Agent, Services, optimizedList);
				RunSubservice(fileCompress, (sender, e) => OnReadCompressedCompleted(sender as FileArchiveReader), false);
			}
		}

		/// <summary> Обработчик результата чтения архив </summary>
		/// <param name="fileCompress"></param>
		private void OnReadCompressedCompleted(FileArchiveReader fileCompress)
		{
			if (fileCompress == null || !fileCompress.Succeded || StopRequested)
			{
				NotifyComplete(false);
				return;
			}

			State = Properties.Resources.ProcessingFileArchive;

			try
			{
				//Распакуем и сложим файлы в кеш
				if (fileCompress.Archive != null)
				{
					using (var stream = new MemoryStream(fileCompress.Archive))
					{
						// The outer archive is the gzip and holds a single entry, the tar stream,
						// which is then read entry by entry.
						using (var reader = ArchiveFactory.Open(stream, new ReaderOptions { LeaveStreamOpen = true }))
						{
							if (reader != null && !reader.Entries.IsNullOrEmpty())
							{
								using (var entryStream = reader.Entries.First().OpenEntryStream())
								{
									using (var binReader = ReaderFactory.Open(entryStream, new ReaderOptions { LeaveStreamOpen = true }))
									{
										while (binReader.MoveToNextEntry())
										{
											if (!binReader.Entry.IsDirectory)
											{
												// Entries whose path would leave the cache folder
												// are skipped, while the rest of the archive is
												// still processed.
												if (!IsEntryKeyWithinCache(binReader.Entry.Key))
												{
													LogManager.GetCurrentClassLogger().Warn(string.Format("Пропущен файл архива с недопустимым путем: {0}", binReader.Entry.Key));
													continue;
												}
												// The entry size is used as the initial capacity; a
												// size above int.MaxValue would overflow this cast.
												var mem = new MemoryStream((int)binReader.Entry.Size);
												binReader.WriteEntryTo(mem);
												FileCache.SaveFile(Agent.Physical, binReader.Entry.Key, mem.ToArray());
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при обработке архива");
				NotifyComplete(false);
				return;
			}

			NotifyComplete(true);
		}

		/// <summary> Проверка, что путь файла из архива не выходит за пределы кеша </summary>
		/// <param name="key"> Путь файла в архиве </param>
		/// <returns></returns>
		private static bool IsEntryKeyWithinCache(string key)
		{
			// A colon is rejected because it could make a drive or rooted path on Windows. For
			// example, "../etc/x" and "a\\..\\b" are rejected, while "etc/x" is accepted.
			if (string.IsNullOrEmpty(key) || key.IndexOf(':') >= 0)
				return false;
			return !key.Split('/', '\\').Any(part => part.Trim() == "..");
		}

		/// <summary> Обработчик результата чтения </summary>
		/// <param name="service"></param>
		private void OnReadCompleted(ControllerServiceBase service)
		{
			NotifyComplete(service.Succeded);
		}
	}
}
