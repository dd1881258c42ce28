using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Grid;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.CntCfg;
using Melnoro.CfgFiles.ConfigIni;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.AsutpCsv;
using Melnoro.CfgFiles.Common.Lorap;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.GodblessIni;
using Melnoro.CfgFiles.LinkIni;
using Melnoro.CfgFiles.MaxtimeIni;
using Melnoro.CfgFiles.Netstart;
using Melnoro.CfgFiles.UspdIni;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.Files;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Logic.KP.Commands;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.Iec870;
using Melnoro.Model.Iec870.Uchet;
using Melnoro.Strings;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace Melnoro.CfgFiles
{
	public class ModelConverterQnx
	{
		#region Константы

		/// <summary>
		/// Файл отчета, который отправляем на контроллер
		/// </summary>
		private const string ReportWriteConfig = ReportDir + "/writeConfig.txt";

		/// <summary>
		/// Файл отчета, полученный с контроллера
		/// </summary>
		public const string ReportFactoryConfig = ReportDir + "/factoryConfig.txt";

		/// <summary>
		/// Префикс для файлов при передаче их с контроллера и обратно
		/// </summary>
		private const string PrefixReplacedFiles = CONFIG_DIR;

		/// <summary>
		/// Файл сведений системы
		/// </summary>
		public const string ReportDir = "/tmp/MelnoroRep";

		/// <summary>
		/// Временная папка на контроллере для обновления конфигурации 
		/// </summary>
		private const string CONFIG_DIR = "/tmp/MelnoroCfg";

		/// <summary>
		/// Файл md5 переданных файлов
		/// </summary>
		private const string SendedFilesMD5 = "/tmp/sended_files.md5";

		/// <summary>
		/// Файл результата выполнения команд cp mv
		/// </summary>
		private const string ResultCopyOrMoveFileName = "/tmp/log_mv_cp";

		/// <summary>
		/// Логгер
		/// </summary>
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		#endregion
	
		/// <summary>
		/// Список прочитанных файлов
		/// </summary>
		private HashSet<string> FilesRead;

		/// <summary>
		/// Список имен файлов CSV синфазных величин
		/// </summary>
		private IList<string> _separateCsvAsutp;

		/// <summary>
		/// Номер сессии конфигурирования для синхронизации загрузки файлов с контроллера
		/// </summary>
		private static int sessionConfig = 0;

		/// <summary>
		/// Номер сессии конфигурирования для синхронизации загрузки файлов с контроллера
		/// </summary>
		private static int sessionFactory = 0;

		/// <summary>
		/// Конструктор
		/// </summary>
		public ModelConverterQnx()
		{
			Init();
		}

		/// <summary>
		/// Установить список имен файлов CSV синфазных величин
		/// </summary>
		/// <param name="files"></param>
		public void SetSeparateCsvAsutp(IEnumerable<string> files)
		{
			_separateCsvAsutp = files.ToList();
		}

		/// <summary>
		/// Начальные установки
		/// </summary>
		private void Init()
		{
			_separateCsvAsutp = new List<string>();
		}

		/// <summary>
		/// Генерация файла (скрипта) опроса типа резервирования
		/// </summary>
		/// <param name="kp"></param>
		/// <param name="type"></param>
		/// <param name="isNetworkSettings"></param>
		/// <param name="isHotStandbySettings"></param>
		/// <returns></returns>
		private byte[] GeneratePredScript(Controller kp, KP_HotReserveType type, bool isNetworkSettings = false, bool isHotStandbySettings = false)
		{
			var predScript = QNXCommands.GeneratePredScript(sessionConfig, kp, type, isNetworkSettings, isHotStandbySettings);

			return Encoding.GetEncoding(1251).GetBytes(predScript);
		}

		/// <summary>
		/// Генерация файла (скрипта) опроса типа резервирования
		/// </summary>
		/// <returns></returns>
		public static FileData GenerateFactoryPredScript()
		{
			var predScript = QNXCommands.GenerateFactoryPredScript(sessionFactory);

			return new FileData() { Content = Encoding.GetEncoding(1251).GetBytes(predScript), Name = "/tmp/ph_factory.cmd" };
		}

		/// <summary>
		/// Генерация файла (скрипта) постопроса заводских настроек
		/// </summary>
		/// <returns></returns>
		public static FileData GenerateFactoryPostScript()
		{
			var postScript = QNXCommands.GenerateFactoryPostScript(sessionFactory);

			return new FileData() { Name = "/tmp/ph_factoryFinish.cmd", Content = Encoding.GetEncoding(1251).GetBytes(postScript.ToString()) };
		}

		/// <summary>
		/// Генерация файла (скрипта) пост-опроса для системных настроек
		/// </summary>
		/// <param name="kp"></param>
		/// <param name="files"></param>
		/// <param name="hasSysFile"></param>
		/// <returns></returns>
		public static FileData GenerateSystemSettingsPostScript(Controller kp, IEnumerable<FileData> files, bool hasSysFile = false)
		{
			var postScript = QNXCommands.GenerateSystemSettingsPostScript(kp, files.Select(f => f.Name), hasSysFile);

			var data = Encoding.GetEncoding(1251).GetBytes(postScript);
			return new FileData() { Name = "/tmp/ph_postScript.cmd", Content = data };
		}

		/// <summary>
		/// Генерация файла (скрипта) пост-опроса для сетевых настроек
		/// </summary>
		/// <param name="kp"></param>
		/// <param name="files"></param>
		/// <param name="hasSysFile"></param>
		/// <returns></returns>
		public static FileData GenerateNetworkPostScript(Controller kp, IEnumerable<FileData> files, bool hasSysFile = false)
		{
			var postScript = QNXCommands.GenerateNetworkPostScript(kp, files.Select(f => f.Name), hasSysFile);

			var data = Encoding.GetEncoding(1251).GetBytes(postScript);
			return new FileData() { Name = "/tmp/ph_postScript.cmd", Content = data };
		}

		/// <summary>
		/// Генерация файла (скрипта) пост-опроса для стандартных И4 + уставок Учета
		/// </summary>
		/// <param name="kp"></param>
		/// <param name="files"></param>
		/// <returns></returns>
		public static FileData GeneratePostScript(Controller kp, IEnumerable<FileData> files)
		{
			var fileNames = files.Select(f => f.Name).ToList();
			return GeneratePostScript(kp, fileNames);
		}

		/// <summary>
		/// Генерация файла (скрипта) пост-опроса для уставок Учета
		/// </summary>
		/// <returns></returns>
		public static FileData GenerateAccountingPostScript(Controller kp, IEnumerable<string> fileNames)
		{
			var settings = Extensions.Settings();
			var activity = QNXConfigurationActivity.None;
			if (settings.AppConfig_CEE) activity |= QNXConfigurationActivity.Config_CEE;
			var isNew = kp.IsNewQnxVersion14();
			var predScript = isNew
				? QNXCommands.GeneratePostScriptNS(kp, fileNames, activity, sessionConfig)
				: QNXCommands.GeneratePostScriptOS(kp, fileNames, activity, sessionConfig);

			var data = Encoding.GetEncoding(1251).GetBytes(predScript);
            if (data != null)
				return new FileData() { Name = "/tmp/ph_postScript.cmd", Content = data };
            return null;
		}

		/// <summary>
		/// Генерация файла (скрипта) пост-опроса для стандартных И4
		/// </summary>
		/// <returns></returns>
		public static FileData GeneratePostScript(Controller kp, IEnumerable<string> fileNames)
		{
			var settings = Extensions.Settings();
			var activity = QNXConfigurationActivity.None;
			if (settings.AppConfig_IU) activity |= QNXConfigurationActivity.Config_IU;
			if (settings.AppConfig_CEE) activity |= QNXConfigurationActivity.Config_CEE;
			if (settings.AppConfig_TM) activity |= QNXConfigurationActivity.Config_TM;
			if (settings.WriteRducfgIni) activity |= QNXConfigurationActivity.RducfgIni;
			if (settings.WriteAddrconvIni) activity |= QNXConfigurationActivity.AddrconvIni;
			var isNew = kp.IsNewQnxVersion14();
			var predScript = (isNew) 
				? QNXCommands.GeneratePostScriptNS(kp, fileNames, activity, sessionConfig) 
				: QNXCommands.GeneratePostScriptOS(kp, fileNames, activity, sessionConfig);

			var data = Encoding.GetEncoding(1251).GetBytes(predScript);
            if (data != null)
                return new FileData() { Name = "/tmp/ph_postScript.cmd", Content = data };
            return null;
		}

		/// <summary>
		/// Добавить chmod etc файлов 
		/// </summary>
		/// <param name="scriptPost"></param>
		private static void ChmodEtcFiles(StringBuilder scriptPost)
		{
			scriptPost.Append("chmod 0777 /etc/userinit /etc/appinit /etc/netstart\n");
		}

		/// <summary>
		/// Сгенерировать копирование и удаление файлов
		/// </summary>
		/// <param name="fileNames"></param>
		/// <param name="scriptPost"></param>
		/// <param name="filePathResult"></param>
		/// <param name="sysinitFilePath"></param>
		private static void GenerateMoveFromTmp(IEnumerable<string> fileNames, StringBuilder scriptPost, string filePathResult, string sysinitFilePath)
		{
			bool first = true;
			var pathSysinit = !string.IsNullOrWhiteSpace(sysinitFilePath) ? sysinitFilePath: "/etc/config/sysinit";
			foreach (var file in fileNames)
			{
				// The first command truncates the result log with ">" and every later one appends
				// with ">>", so the log holds only this run. With an empty result path, no
				// redirection is added at all.
				var pipeLine = (!filePathResult.IsNullOrEmpty()) ? ((first) ? ">" : ">>") + filePathResult + " 2>&1" : string.Empty;
				if (first)
					first = false;
				// Startup scripts and sysinit are copied rather than moved, so the uploaded copy
				// stays in the temporary folder. They are made executable first, because the shell
				// runs them at boot.
				if (file.EndsWith(pathSysinit) || file.EndsWith("/etc/userinit") || file.EndsWith("/etc/appinit") || file.EndsWith("/etc/netstart") || file.EndsWith("/etc/netstartOptions"))
				{
					scriptPost.Append("chmod 0777 " + file + "\n");
					//Временно только копируем без удаления. Из-за ошибок чтения из кеша.
					scriptPost.AppendFormat("cp {0} {1}{2}\n", file, file.Substring(PrefixReplacedFiles.Length), pipeLine);
				}
				else if (file.StartsWith(PrefixReplacedFiles))
				{
					// For ".uf" files, the old copy in /TM and its companion with a trailing "b"
					// are removed before the new file is moved in.
					if (file.EndsWith(".uf"))
					{
						var modFileTM = ExtensionsPath.CombineUnix("/TM/", Path.GetFileName(file));
						scriptPost.AppendFormat("rm " + modFileTM + "\n");
						scriptPost.AppendFormat("rm " + modFileTM + "b\n");
					}
					scriptPost.AppendFormat("mv -v -f {0} {1}{2}\n", file, file.Substring(PrefixReplacedFiles.Length), pipeLine);
				}
			}
		}
		
		/// <summary>
		/// Подготовить файлы конфигурации для записи на контроллер
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// dir - каталог, в который записываются все сформированные файлы, перед отправкой
		/// </remarks>
		public FileData[] FromModelRDU(string dir, Controller kp)
		{
			// The static session counter is shared by all instances. It is increased once per
			// preparation so that the scripts built afterwards carry the number of this session.
			sessionConfig++;
			_logger.Trace("[{0}] Подготовка файлов для записи на контроллер [Сессия {1}]", kp.Name, sessionConfig);
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			var tm = ExtensionsPath.CombineWin(dir, "/TM");
			if (!Directory.Exists(tm)) Directory.CreateDirectory(tm);

			var facade = new FacadeWriteCfgQnx(dir, kp, null);
			facade.RdulogIni();

			var filesData = facade.FileData();
			_logger.Trace("[{0}] Файлы готовы для отправки на контроллер, количество {1}", kp.Name, filesData.Count());
			return filesData.ToArray();
		}

		/// <summary>
		/// Сгенерировать скрипт плюс контрольные суммы
		/// </summary>
		/// <param name="fileNames"></param>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public byte[] GenerateCRCScrypt(List<string> fileNames, string filePath)
		{
			var predScript = QNXCommands.GenerateCRCScript(fileNames, filePath, sessionConfig);
			return Encoding.GetEncoding(1251).GetBytes(predScript);
		}

		/// <summary>
		/// Подготовить файлы конфигурации для записи на контроллер
		/// </summary>
		/// <param name="dir"></param>
		/// <param name="kp"></param>
		/// <param name="hotReserveType"></param>
		/// <param name="filter"></param>
		/// <param name="predScript"></param>
		/// <param name="postScript"></param>
		/// <param name="crcScript"></param>
		/// <returns></returns>
		public FileData[] FromModelWithCheckCRC(string dir, Controller kp, KP_HotReserveType hotReserveType, FilterConfigurationAddresses filter, out FileData predScript, out FileData postScript, out FileData crcScript)
		{
			var filesData = FromModel(dir, kp, hotReserveType, out predScript, out postScript, filter);
			var fileNames = filesData.Select(f => f.Name).ToList();
			var data = GenerateCRCScrypt(fileNames, SendedFilesMD5);
			crcScript = null;
            if (data != null)
            {
                crcScript = new FileData { Name = "/tmp/ph_crcScript.cmd", Content = data };
            }
			return filesData;
		}

		/// <summary>
		/// Подготовить файлы конфигурации уставок Учета для записи на контроллер с проверкой целостности
		/// </summary>
		/// <param name="dir"></param>
		/// <param name="kp"></param>
		/// <param name="predScript"></param>
		/// <param name="postScript"></param>
		/// <param name="crcScript"></param>
		/// <returns></returns>
		public FileData[] FromModelAccountingWithCheckCRC(string dir, Controller kp, out FileData predScript, out FileData postScript, out FileData crcScript)
		{
			var filesData = FromModelAccounting(dir, kp, out predScript, out postScript);
			var fileNames = filesData.Select(f => f.Name).ToList();
			var data = GenerateCRCScrypt(fileNames, SendedFilesMD5);
			crcScript = null;
			if (data != null)
			{
				crcScript = new FileData {Name = "/tmp/ph_crcScript.cmd", Content = data};
			}
			return filesData;
		}

		/// <summary>
		/// Подготовить файлы конфигурации для записи на контроллер
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// dir - каталог, в который записываются все сформированные файлы, перед отправкой
		/// </remarks>
		public FileData[] FromModel(string dir, Controller kp, KP_HotReserveType hotReserveType, out FileData predScript, out FileData postScript, FilterConfigurationAddresses filter)
		{
			// The session number must change before the pre- and post-scripts are generated below,
			// because both embed it.
			sessionConfig++;
			_logger.Trace("[{0}] Подготовка файлов для записи на контроллер [Сессия {1}]", kp.Name, sessionConfig);
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
			var etc = ExtensionsPath.CombineWin(dir, "etc"); if (!Directory.Exists(etc)) Directory.CreateDirectory(etc);
			var tm = ExtensionsPath.CombineWin(dir, "/TM"); if (!Directory.Exists(tm)) Directory.CreateDirectory(tm);
			var dirInDev = ExtensionsPath.CombineWin(dir, "/InDev"); if (!Directory.Exists(dirInDev)) Directory.CreateDirectory(dirInDev);

			// The model is prepared and old property problems are cleared before the facade writes
			// anything, so problems found now belong only to this write.
			kp.PrepareToSave();
			kp.CfgPropProblems.Clear();
			var settings = Extensions.Settings();
			var facade = new FacadeWriteCfgQnx(dir, kp, settings);

			// A network-only write produces hotserver, link and godbless files only for MP
			// controllers on the new QNX version. For any other controller it produces no files,
			// only the scripts.
			if (filter.HasFlag(FilterConfigurationAddresses.WithoutCommonSettings))
			{
				if (kp.IsNewQnxVersion14() && kp.IsMPControllerType())
				{
					facade.Mp04_HotserverIni();
					facade.LinkIni();
					facade.GodblessIni();
				}
			}
			else
			{
				if (kp.IsNewQnxVersion14())
				{
					if (kp.IsMPControllerType())
					{
						if (settings.AppConfig_TM)
						{
							facade.Mp04_Modules();
							facade.Mp04_InEventIni();
						}
						if (settings.AppConfig_IU) facade.Asutp();
						facade.Mp04_HotserverIni();
						facade.Mp04_JcdIni();
					}
					else if (kp.IsCPControllerType())
					{
						if (settings.AppConfig_TM) facade.CP2_Subbloks();
						if (settings.AppConfig_IU) facade.Asutp();
					}
					else if (kp.IsUSPDControllerType())
					{
						if (settings.AppConfig_CEE) facade.Uspd_Utstii();
					}
					facade.IeccfgIni();
					facade.TrdtIni();

					// Addressing is built before the log, storage and archive files; the facade
					// keeps this order of calls.
					facade.AddressingIni(settings.OrderByValueRducfg);
					facade.RdulogIni();
					facade.StorageCalculate();

					facade.EventsIni();
					facade.ArchIni();
					facade.PrdataIni();
					if (settings.AppConfig_CEE) facade.UchetCsv();
					var files = new List<string> { "mnem.cfg" };
					facade.Templates(files.ToArray());
				}
				else
				{
					if (kp.IsCPControllerType())
					{
						if (settings.AppConfig_TM) facade.CP2_Subbloks();
						if (settings.AppConfig_IU) facade.Asutp();
					}
					else if (kp.IsUSPDControllerType())
					{
						if (settings.AppConfig_CEE) facade.Uspd_Utstii();
						facade.Uspd_EmbIni();
					}
					facade.PrvIni();

					facade.Templates(new string[]{"iecdefs.ini"});
				}
				if (settings.AppConfig_CEE) facade.Uchet();
				facade.AccsrvIni();
				facade.LogIni();
				facade.LinkIni();
				facade.GodblessIni();
				facade.Sysinit();

				facade.MelnoroCsv();
				facade.ConfigDat();
				// The System filter leaves netstart out, so network startup settings on the
				// controller stay untouched.
				if (!filter.HasFlag(FilterConfigurationAddresses.WithoutNetworkSettings))
				{
					facade.Netstart();
				}
			}

			var filesData = facade.FileData();

			foreach (var fileData in filesData)
			{
				_logger.Trace("Файл конфигурации " + fileData.Name);
			}
			
			// Only files with these suffixes are routed through the temporary folder and moved
			// into place by the post-script. Anything else goes straight to its own path.
			GenTempFilename(filesData, ".csv");
			GenTempFilename(filesData, ".ini");
			GenTempFilename(filesData, ".cfg");
			GenTempFilename(filesData, ".uf");
			GenTempFilename(filesData, ".arh");
			GenTempFilename(filesData, "/etc/userinit");
			GenTempFilename(filesData, "/etc/appinit");
			GenTempFilename(filesData, "/TM/update.sh");
			GenTempFilename(filesData, "/etc/netstart");
			var fileNames = filesData.Select(f=>f.Name).ToList();

            foreach (var fileData in filesData)
            {
                _logger.Trace("Готовим файл " + fileData.Name + " для записи в " + fileData.CacheName);
            }

			postScript = GeneratePostScript(kp, fileNames);
			// The last flag tells the pre-script that hot-standby settings are being written, and
			// it is set only for a network-only write.
			var data = GeneratePredScript(kp, hotReserveType, false, filter.HasFlag(FilterConfigurationAddresses.WithoutCommonSettings));

			predScript = null;
			if (data != null)
			{
				predScript = new FileData {Name = "/tmp/ph_predScript.cmd", Content = data};
			}

			_logger.Trace("[{0}] Файлы готовы для отправки на контроллер, количество {1}", kp.Name, filesData.Count());
			return filesData.ToArray();
		}

		/// <summary>
		/// Подготовить файлы уставок Учета с конфигурации для записи на контроллер
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// dir - каталог, в который записываются все сформированные файлы, перед отправкой
		/// </remarks>
		public FileData[] FromModelAccountingLight(string dir, Controller kp)
		{
			sessionConfig++;
			_logger.Trace("[{0}] Подготовка файлов уставок Учета для записи на контроллер [Сессия {1}]", kp.Name, sessionConfig);
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
			var etc = ExtensionsPath.CombineWin(dir, "etc"); if (!Directory.Exists(etc)) Directory.CreateDirectory(etc);
			var tm = ExtensionsPath.CombineWin(dir, "/TM"); if (!Directory.Exists(tm)) Directory.CreateDirectory(tm);
			var dirInDev = ExtensionsPath.CombineWin(dir, "/InDev"); if (!Directory.Exists(dirInDev)) Directory.CreateDirectory(dirInDev);

			// Only the IED pin numbers and agents are reinitialised here. The full PrepareToSave
			// that FromModel runs is not used for the accounting-only write.
			kp.InitPinnumsIED(false);
			kp.ReinitAgents();
			kp.CfgPropProblems.Clear();
			var settings = Extensions.Settings();
			var facade = new FacadeWriteCfgQnx(dir, kp, settings);

			// Without the CEE option no files are produced, and an empty array is returned.
			if (settings.AppConfig_CEE) facade.CntCfg();
			var filesData = facade.FileData();

			foreach (var fileData in filesData)
			{
				_logger.Trace("Файл конфигурации " + fileData.Name);
			}

			_logger.Trace("[{0}] Файлы готовы для отправки на контроллер, количество {1}", kp.Name, filesData.Count());
			return filesData.ToArray();
		}

		/// <summary>
		/// Подготовить файлы уставок Учета с конфигурации для записи на контроллер
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// dir - каталог, в который записываются все сформированные файлы, перед отправкой
		/// </remarks>
		public FileData[] FromModelAccounting(string dir, Controller kp, out FileData predScript, out FileData postScript, bool writeNetwork = false)
		{
			sessionConfig++;
			_logger.Trace("[{0}] Подготовка файлов уставок Учета для записи на контроллер [Сессия {1}]", kp.Name, sessionConfig);
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
			var etc = ExtensionsPath.CombineWin(dir, "etc"); if (!Directory.Exists(etc)) Directory.CreateDirectory(etc);
			var tm = ExtensionsPath.CombineWin(dir, "/TM"); if (!Directory.Exists(tm)) Directory.CreateDirectory(tm);
			var dirInDev = ExtensionsPath.CombineWin(dir, "/InDev"); if (!Directory.Exists(dirInDev)) Directory.CreateDirectory(dirInDev);

			kp.InitPinnumsIED(false);
			kp.ReinitAgents();
			kp.CfgPropProblems.Clear();
			var settings = Extensions.Settings();
			var facade = new FacadeWriteCfgQnx(dir, kp, settings);

			if (kp.IsNewQnxVersion14())
			{
				if (settings.AppConfig_CEE) facade.UchetCsv();
			}
			else if (kp.IsUSPDControllerType())
			{
				if (settings.AppConfig_CEE) facade.Uspd_Utstii();
			}
			if (settings.AppConfig_CEE) facade.Uchet();
			facade.LinkIni();
			facade.GodblessIni();
			var filesData = facade.FileData();

			foreach (var fileData in filesData)
			{
				_logger.Trace("Файл конфигурации " + fileData.Name);
			}

			GenTempFilename(filesData, ".csv");
			GenTempFilename(filesData, ".ini");
			GenTempFilename(filesData, ".cfg");
			GenTempFilename(filesData, ".uf");
			GenTempFilename(filesData, ".arh");
			GenTempFilename(filesData, "/etc/userinit");
			GenTempFilename(filesData, "/etc/appinit");
			GenTempFilename(filesData, "/etc/netstart");
			var fileNames = filesData.Select(f => f.Name).ToList();
			foreach (var fileData in filesData)
			{
				_logger.Trace("Готовим файл " + fileData.CacheName + " для записи в " + fileData.Name);
			}

			// The accounting post-script only sets the CEE activity, so the other application
			// parts are not restarted by this write.
			postScript = GenerateAccountingPostScript(kp, fileNames);
			// An accounting write never touches hot-standby, so the pre-script is built for no
			// reserve.
			var data = GeneratePredScript(kp, KP_HotReserveType.MainController);

            predScript = null;
            if (data != null)
			{
                predScript = new FileData { Name = "/tmp/ph_predScript.cmd", Content = data };
			}
			
			_logger.Trace("[{0}] Файлы готовы для отправки на контроллер, количество {1}", kp.Name, filesData.Count());
			return filesData.ToArray();
		}

		private static void GenTempFilename(IEnumerable<FileData> fileNames, string endWith)
		{
			foreach (var fileData in fileNames.Where(f => f.Name.EndsWith(endWith)))
			{
                // Prepends the controller's temporary folder, so "/TM/link.ini" becomes
                // "/tmp/MelnoroCfg/TM/link.ini". The post-script later strips exactly
                // PrefixReplacedFiles.Length characters to get the target path back. A name
                // matched by two suffix calls would be prefixed twice and its target path would
                // come out wrong.
                fileData.Name = PrefixReplacedFiles + fileData.Name;
			}
		}

		/// <summary>
		/// Подготовить файлы конфигурации по системным настройкам для записи на контроллер
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// dir - каталог, в который записываются все сформированные файлы, перед отправкой
		/// </remarks>
		public FileData[] FromModelSystemSettings(string dir, Controller kp, FileData sysFile, out FileData predScript, out FileData postScript, bool isReserveController = false)
		{
			predScript = null;
			postScript = null;
			// System settings are written only while the controller is under remote control.
			// Otherwise the method returns null and both scripts stay null.
			if (!kp.IsCurrentState(KP_States.RemoteControl))
			{
				return null;
			}

			sessionConfig++;
			_logger.Trace("[{0}] Подготовка обновления системных настроек для записи на контроллер [Сессия {1}]", kp.Name, sessionConfig);
			var facade = new FacadeWriteCfgQnx(dir, kp, Extensions.Settings());

			var script = new StringBuilder();
			var sysinit = (!string.IsNullOrWhiteSpace(kp.Config.SysinitFilePath) ? kp.Config.SysinitFilePath : "/etc/config/sysinit");

			if (sysFile != null)
			{
				// A backup of sysinit is taken only when a new sysinit is actually sent.
				script.AppendFormat("cp -f {0} {0}.bak\n", sysinit);
			}
			
			var filesData = facade.FileData();
			if (sysFile != null)
			{
				filesData.Add(sysFile);
			}
			
			// Only the sysinit file is routed through the temporary folder. It is then copied back
			// to its configured path, which defaults to "/etc/config/sysinit".
			GenTempFilename(filesData, sysinit);
			
			GenerateMoveFromTmp(filesData.Select(f => f.Name), script, ResultCopyOrMoveFileName, sysinit);
			script.Append("chmod 0777 " + sysinit + "\n");
			// The post-script deletes itself as its last step.
			script.Append("rm $0\n");
			postScript = new FileData { Name = "/tmp/ph_postScript.cmd", Content = Encoding.GetEncoding(1251).GetBytes(script.ToString()) };

			_logger.Trace("[{0}] Файлы готовы для отправки на контроллер, количество {1}", kp.Name, filesData.Count());
			return filesData.ToArray();
		}

		/// <summary>
		/// Подготовить файлы конфигурации по сетевым настройкам для записи на контроллер
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// dir - каталог, в который записываются все сформированные файлы, перед отправкой
		/// </remarks>
		public FileData[] FromModelNetwork(string dir, Controller kp, KP_HotReserveType hotReserveType, FileData sysFile, out FileData predScript, out FileData postScript)
		{
			sessionConfig++;
			_logger.Trace("[{0}] Подготовка сетевой конфигурации для записи на контроллер [Сессия {1}]", kp.Name, sessionConfig);
			var facade = new FacadeWriteCfgQnx(dir, kp, Extensions.Settings());
			var script = new StringBuilder();
			var sysinit = (!string.IsNullOrWhiteSpace(kp.Config.SysinitFilePath) ? kp.Config.SysinitFilePath : "/etc/config/sysinit");

			if (sysFile != null)
			{
				script.AppendFormat("cp -f {0} {0}.bak\n", sysinit);
				// Sysinit is regenerated only when a system file is supplied, and in that case the
				// old one is backed up first.
				facade.Sysinit();
			}
			// With an active reserve, netstart files for every kit are sent. Otherwise only the
			// file for the kit that matches the reserve type is sent.
			if (kp.HotReserveActive)
			{
				//при работающем резерве передаем все файлы netstart
				facade.Netstart();
			}
			else //передаем только те файлы netstart, которые нужны
			{
				facade.NetstartFor(hotReserveType.ToKitNumber());
			}

			var filesData = facade.FileData();
			// The system file is attached only when the facade produced some network files, so a
			// write with nothing to change sends no sysinit.
			if ((sysFile != null) && (filesData.Any()))
			{
				filesData.Add(sysFile);
			}

			predScript = new FileData { Name = "/tmp/ph_predScript.cmd", Content = GeneratePredScript(kp, hotReserveType, true) };

			GenTempFilename(filesData, sysinit);
			GenTempFilename(filesData, "/etc/appinit");
			GenTempFilename(filesData, "/etc/userinit");
			GenTempFilename(filesData, "/etc/netstart");
			GenTempFilename(filesData, "/etc/netstartOptions");
			GenTempFilename(filesData, "/TM/croute");

			GenerateMoveFromTmp(filesData.Select(f => f.Name), script, ResultCopyOrMoveFileName, sysinit);
			ChmodEtcFiles(script);
			script.Append("chmod 0777 " + sysinit + "\n");
			// Old MP numbers are deleted from hot-standby first, so that the number set next, or
			// the one read from netstart, is the only one left.
			script.Append(QNXCommands.DeleteObsoleteNumbersInHotStandby());
			// When reserve is supported but inactive, the MP number is forced to 0 and the value
			// from netstart is ignored.
			if (!kp.HotReserveActive && ExtensionsModel.SupportHotReserveOnQNX(kp))
			{
				//при неактивном резерве выставляем номер МП в 0 (выключение резерва) вместо полученного из файла netstart
				script.Append(QNXCommands.SetNumberMPInHotStandby(KP_HotReserveType.MainController));
			}
			script.Append("rm $0\n");
			postScript = new FileData { Name = "/tmp/ph_postScript.cmd", Content = Encoding.GetEncoding(1251).GetBytes(script.ToString()) };

			_logger.Trace("[{0}] Файлы готовы для отправки на контроллер, количество {1}", kp.Name, filesData.Count());
			return filesData.ToArray();
		}

		/// <summary>
		/// Сохранить файлы сетевой конфигурации в модель для Mp4 указанного комплекта
		/// </summary>
		/// <param name="dir">Каталог</param>
		/// <param name="kit">Номер комплекта</param>
		/// <param name="kp">Контроллер в модели</param>
		public void ToModelNetworkFor(string dir, KitNumber kit, Controller kp)
		{
			_logger.Trace("[{0}] Обработка сетевых настроек контроллера под номером {1} и наполнение модели", kp.Name, kit);
			var netstart = new Netstart.Netstart();
			// This overload reads netstart for the given kit only. ToModelNetwork below reads it
			// without a kit and does not read config.ini.
			netstart.ToModel(kp, kit, dir);
			var netstartGates = new NetstartGates();
			netstartGates.ToModel(kp, dir);
			var configIni = new ConfigIni.ConfigIni();
			configIni.ToModel(kp, dir);

			_logger.Trace("[{0}] Файлы обработаны", kp.Name);
			// The workspace is refreshed so that views show the values just loaded into the model.
			ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
		}

		/// <summary>
		/// Сохранить файлы сетевой конфигурации в модель
		/// </summary>
		/// <param name="dir">Каталог</param>
		/// <param name="kp">Контроллер в модели</param>
		public void ToModelNetwork(string dir, Controller kp)
		{
			_logger.Trace("[{0}] Обработка сетевых настроек контроллера и наполнение модели", kp.Name);
			var netstart = new Netstart.Netstart();
			netstart.ToModel(kp, dir);
			var netstartGates = new NetstartGates();
			netstartGates.ToModel(kp, dir);

			_logger.Trace("[{0}] Файлы обработаны", kp.Name);
			ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
		}

		/// <summary>
		/// Reads the controller type codes from a system package. The package is a tar whose first
		/// entry must be a gzip archive holding CONTROLLERS_TYPES.CSV, with lines "code;name". Any
		/// failure is logged and the codes read so far are returned. The raw bytes stay in
		/// systemTarContent once the file has been read.
		/// </summary>
		public Dictionary<string, string> GetControllersCodesFromSystemTar(string pathToSystemTar, out byte[] systemTarContent)
		{
			var codes = new Dictionary<string, string>();
			systemTarContent = null;
			try
			{
				systemTarContent = File.ReadAllBytes(pathToSystemTar);
				using (var memoryStreamTar = new MemoryStream(systemTarContent))
				{
					//Распаковка tar
					using (var tarArchive = ArchiveFactory.Open(memoryStreamTar, new ReaderOptions { LeaveStreamOpen = true }))
					{
						//Распаковка gzip
						if ((tarArchive != null) && (!tarArchive.Entries.IsNullOrEmpty()))
						{
							// Only the first tar entry is examined, and it is expected to be the
							// gzip archive.
							var gzipEntry = tarArchive.Entries.First();
							// The gzip entry is copied into memory because it is opened again as
							// an archive below.
							var memoryStreamGzip = new MemoryStream();
							using (var gzipEntryStream = gzipEntry.OpenEntryStream())
							{
								gzipEntryStream.CopyTo(memoryStreamGzip);
							}
							using (var gzipArchive = ArchiveFactory.Open(memoryStreamGzip, new ReaderOptions { LeaveStreamOpen = true }))
							{
								if ((gzipArchive != null) && (!gzipArchive.Entries.IsNullOrEmpty()))
								{
									var codeTypeCsv = gzipArchive.Entries.FirstOrDefault(e => e.Key == "CONTROLLERS_TYPES.CSV");
									if (codeTypeCsv != null)
									{
										using (var stream = codeTypeCsv.OpenEntryStream())
										using (var reader = new StreamReader(stream, Encoding.GetEncoding(1251)))
										{
											while (!reader.EndOfStream)
											{
												// A line without ';' or a repeated code throws here.
												// The loop stops, and the dictionary keeps only the
												// lines read before that point.
												var split = reader.ReadLine().Split(';');
												codes.Add(split[0].Trim(), split[1].Trim());
											}
										}

									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
			return codes;
		}


		/// <summary>
		/// Подготовить файлы для подготовки к записи на контроллер-приставку утилит
		/// </summary>
		/// <returns></returns>
		public FileData[] GetVDIRService(string vdirFilePath)
		{
			return new[] {new FileData
			{
				CacheName = vdirFilePath,
				Name = vdirFilePath,
				Content = FolderFiles.FileBytesByName("vdir")
			}}.ToArray();
		}

		#region Утилиты

		/// <summary>
		/// Файлы vdir, которые пытаемся записать
		/// </summary>
		public static String[] VDIRFileNames = { "/bin/vdir", "/ram/vdir", "/tmp/vdir" };

		/// <summary>
		/// Подготовить файлы для записи предскрипта на контроллер, чтобы обновить VDIR на приставке утилит
		/// </summary>
		/// <returns></returns>
		public static FileData[] UpdateUtilsOnController(int tryCount, string tmpPath, out string preScript, out string postScript)
		{
			preScript = String.Empty;
			postScript = String.Empty;  

			// tryCount selects the next candidate path in VDIRFileNames. An index outside 0..2
			// means every path has been tried, and null is returned with empty scripts.
			if ((tryCount < 0) || (VDIRFileNames.Length <= tryCount))
				return null;

			string  vdirFilePath = VDIRFileNames[tryCount];
			var    filesDatas = new[] {new FileData
			{
				CacheName = vdirFilePath,
				Name = vdirFilePath,
				Content = FolderFiles.FileBytesByName("vdir")
			}};

			// A binary under /bin is called by its bare name, so the shell resolves it through
			// PATH. Copies in /ram or /tmp are called by their full path.
			var filename = vdirFilePath.StartsWith("/bin/") ? Path.GetFileName(vdirFilePath) : vdirFilePath;
			preScript = "chmod +x " + vdirFilePath + "; " + filename + "; sin ar";
			postScript = filename + " -D -m40M -n " + tmpPath.TrimEnd('/');

			return filesDatas;
		}

		/// <summary>
		/// Подготовить файлы для подготовки к записи на контроллер-приставку утилит
		/// </summary>
		/// <returns></returns>
		public FileData[] CreateFlashDiskOnController(byte[] systemTarContent, string deviceCode, string vdirUtilFilePath, 
			bool isVirtualTMP, out FileData preScript, out FileData postScript, out string createPartitionsScript, out string clearDataScript)
		{
			_logger.Trace("Подготовка для разбивки флэш-диска на контроллере для {0}", deviceCode);

			var filesDatas = new[] {new FileData
			{
				// The package is placed under /tmp/TM/CFG, where the controller-side partitioning
				// scripts take it from.
				CacheName = "/tmp/TM/CFG/system.tar.gz",
				Name = "/tmp/TM/CFG/system.tar.gz",
				Content = systemTarContent
			}};

		    preScript = GenerateCreateFlashDiskOnControllerPredScript(vdirUtilFilePath, isVirtualTMP);
		    postScript = GenerateCreateFlashDiskOnControllerPostScript(vdirUtilFilePath);
		    createPartitionsScript = QNXCommands.CreatePartitionsScript(deviceCode);
		    clearDataScript = QNXCommands.ClearAfterCreatePartitionsScript(vdirUtilFilePath, isVirtualTMP);

			_logger.Trace("[{0}] Файлы готовы для отправки на контроллер, количество {1}", deviceCode, filesDatas.Count());
			return filesDatas.ToArray();
		}


		/// <summary>
		/// Подготовить файлы для записи на контроллер
		/// </summary>
		/// <returns></returns>
		public FileData[] CreateFlashDisk(byte[] systemTarContent, out FileData postScript)
		{
			_logger.Trace("Подготовка для разбивки флэш-диска");

			var filesDatas = new[] {new FileData
			{
				CacheName = "/tmp/system.tar.gz",
				Name = "/tmp/system.tar.gz",
				Content = systemTarContent
			}};

			postScript = GenerateCreateFlashDiskPostScript();

			_logger.Trace("Файлы готовы для отправки на контроллер, количество {0}", filesDatas.Count());
			return filesDatas.ToArray();
		}

		/// <summary>
		/// Генерация файла (скрипта) постопроса при разбивке флэш-диска
		/// </summary>
		/// <returns></returns>
		public static FileData GenerateCreateFlashDiskPostScript()
		{
			var postScript = QNXCommands.GenerateCreateFlashDiskScript();

			var postFileData = Encoding.GetEncoding(1251).GetBytes(postScript);
			return new FileData { CacheName = "/tmp/ph_postScript.cmd", Name = "/tmp/ph_postScript.cmd", Content = postFileData };
		}

		/// <summary>
		/// Генерация файла (скрипта) опроса при разбивке флэш-диска
		/// </summary>
		/// <returns></returns>
		public static FileData GenerateCreateFlashDiskOnControllerPredScript(string vdirUtilFilePath, bool isVirtualTMP)
		{
			var predScript = QNXCommands.GenerateCreateFlashDiskOnControllerPredScript(vdirUtilFilePath, isVirtualTMP);

			// With a virtual /tmp, the pre-script is placed in /ram, presumably because /tmp does
			// not survive repartitioning.
			var predFilePath = isVirtualTMP ? "/ram/ph_predScript.cmd" : "/tmp/ph_predScript.cmd";
			return new FileData
			{
				CacheName = predFilePath,
				Name = predFilePath,
				Content = Encoding.GetEncoding(1251).GetBytes(predScript)
			};
		}


		/// <summary>
		/// Генерация файла (скрипта) постопроса при разбивке флэш-диска на контроллере
		/// </summary>
		/// <returns></returns>
		public static FileData GenerateCreateFlashDiskOnControllerPostScript(string vdirUtilFilePath)
		{
			var postScript = QNXCommands.GenerateCreateFlashDiskOnControllerScript(vdirUtilFilePath);

			Encoding.GetEncoding(1251).GetBytes(postScript);
		    return new FileData
		    {
		        CacheName = "/tmp/ph_postScript.cmd",
		        Name = "/tmp/ph_postScript.cmd",
		        Content = Encoding.GetEncoding(1251).GetBytes(postScript.ToString())
		    };
		}

		/// <summary>
		/// Сгенерировать и получить файл подготовки в модель данных о контроллере
		/// </summary>
		/// <returns></returns>
		public FileData ToModelPrepareNotSafe()
		{
			var predFileData = QNXCommands.PrepareNotSafeScript();
			var data = Encoding.GetEncoding(1251).GetBytes(predFileData);
			return new FileData { Name = "/tmp/ph_infoScript_not_safe.cmd", Content = data };
		}
		
		/// <summary>
		/// Сгенерировать и получить файл подготовки в модель данных о контроллере
		/// </summary>
		/// <returns></returns>
        public FileData ToModelPrepare(bool isVirtualTMP = false)
		{
			// The info script always uses /bin/vdir. The isVirtualTMP flag only moves the script
			// file to /ram.
			var predFileData = QNXCommands.PrepareScript("/bin/vdir", isVirtualTMP);
			var data = Encoding.GetEncoding(1251).GetBytes(predFileData);
            var predFilePath = isVirtualTMP ? "/ram/ph_infoScript.cmd" : "/tmp/ph_infoScript.cmd";
			return new FileData { Name = predFilePath, Content = data };
		}

		/// <summary>
		/// Сохранить файлы конфигурации в модель для параметров ГР (только поодгрузка списка файлов)
		/// </summary>
		/// <param name="dir">Каталог</param>
		/// <param name="kp">Контроллер в модели</param>
		public IEnumerable<string> ToModelHotStandbyPhase1(string dir, Controller kp)
		{
			_logger.Trace("[{0}] Уставки ГР. Этап 1. Подготовка списка файлов для запроса из контроллера", kp.Name);

			var files = new List<string>
			{
				"/TM/hotserver.ini",
			};

			_logger.Trace("[{0}] Список файлов подготовлен в количестве {1}", kp.Name, files.Count());
			return files;
		}

		/// <summary>
		/// Сохранить файлы конфигурации в модель для параметров ГР (только загрузка данных)
		/// </summary>
		/// <param name="dir">Каталог</param>
		/// <param name="kp">Контроллер в модели</param>
		public void ToModelHotStandbyPhase2(string dir, Controller kp, Action<IEnumerable<DeviceDescriptor>> detectDeviceTypeHandler)
		{
			_logger.Trace("[{0}] Уставки ГР. Этап 2. Обработка файлов контроллера и наполнение модели", kp.Name);
			var facade = new FacadeReadCfgQnx(dir, kp);
			facade.Mp04_HotserverIni();
			
			_logger.Trace("[{0}] Файлы обработаны", kp.Name);
			ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
		}

		/// <summary>
		/// Сохранить файлы конфигурации в модель для параметров Учета (только подгрузка списка файлов)
		/// </summary>
		/// <param name="dir">Каталог</param>
		/// <param name="kp">Контроллер в модели</param>
		public IEnumerable<string> ToModelAccountingPhase1(string dir, Controller kp)
		{
			_logger.Trace("[{0}] Уставки Учета. Этап 1. Подготовка списка файлов для запроса из контроллера", kp.Name);

			var files = new List<string>
			{
				"/TM/godbless.ini",
			};

			_logger.Trace("[{0}] Список файлов подготовлен в количестве {1}", kp.Name, files.Count());
			return files;
		}

		/// <summary>
		/// Сохранить файлы конфигурации в модель для параметров Учета (только подгрузка списка файлов)
		/// </summary>
		/// <param name="dir">Каталог</param>
		/// <param name="kp">Контроллер в модели</param>
		public IEnumerable<string> ToModelAccountingLightPhase1(string dir, Controller kp)
		{
			_logger.Trace("[{0}] Уставки Учета. Этап 1. Подготовка списка файлов для запроса из контроллера", kp.Name);
			var facade = new FacadeReadCfgQnx(dir, kp);
			facade.AddDependencyCntCfg();
			// The file set is kept in FilesRead so that later phases of the same instance can
			// refer to what was requested.
			FilesRead = facade.Files;
			_logger.Trace("[{0}] Список файлов подготовлен в количестве {1}", kp.Name, FilesRead.Count());
			return FilesRead;
		}

		/// <summary>
		/// Сохранить файлы конфигурации в модель для параметров Учета (только загрузка данных)
		/// </summary>
		/// <param name="dir">Каталог</param>
		/// <param name="kp">Контроллер в модели</param>
		public void ToModelAccountingLightPhase2(string dir, Controller kp, Action<IEnumerable<DeviceDescriptor>> detectDeviceTypeHandler)
		{
			_logger.Trace("[{0}] Уставки Учета. Этап 2. Обработка файлов контроллера и наполнение модели", kp.Name);
			var facade = new FacadeReadCfgQnx(dir, kp);
			facade.CntCfgUchetSpace(UchetSpace.All, false);

			var objCntCfg = new CntCfg.CntCfg();
			var objAsutpCsv = new SetsIUcsv();
			var package = facade.GetMelnoroTgz();
			var pinsIED = facade.DevIedCsv(package);
			var devicesResource = new List<InfoIED>();

			var devices = facade.LoadInfoUchet(pinsIED, objCntCfg).Where(t => !string.IsNullOrWhiteSpace(t.TemplateCsv)).ToArray();
			var allDevices = facade.MergeDevices(devicesResource, devices);
			allDevices = facade.SetUnknownDevices(kp, allDevices, detectDeviceTypeHandler);
			facade.Uchet(objCntCfg, allDevices);
			facade.RemoveExcessDevices(allDevices);

			_logger.Trace("[{0}] Файлы обработаны", kp.Name);
			ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
		}

		/// <summary>
		/// Сохранить файлы конфигурации в модель для параметров Учета (только подгрузка списка файлов)
		/// </summary>
		/// <param name="dir">Каталог</param>
		/// <param name="kp">Контроллер в модели</param>
		public IEnumerable<string> ToModelAccountingPhase2(string dir, Controller kp)
		{
			_logger.Trace("[{0}] Этап 2. Обработка файлов контроллера и наполнение модели", kp.Name);
			var facade = new FacadeReadCfgQnx(dir, kp);
			var godbless = facade.GodblessIni();
			
			// Ipse files are always requested. Spvis files are added only when godbless starts the
			// spvis process.
			facade.AddDependencyIpse();

			if (godbless.ExistProcess("spvis"))
			{
				facade.AddDependencySpvis();
			}
			
			FilesRead = facade.Files;
			_logger.Trace("[{0}] Файлы обработаны. Запрос других файлов в количестве {1}", kp.Name, FilesRead.Count());
			return FilesRead;
		}

		/// <summary>
		/// Сохранить файлы конфигурации в модель для параметров Учета (только загрузка данных)
		/// </summary>
		/// <param name="dir">Каталог</param>
		/// <param name="kp">Контроллер в модели</param>
		public void ToModelAccountingPhase3(string dir, Controller kp, Action<IEnumerable<DeviceDescriptor>> detectDeviceTypeHandler)
		{
			_logger.Trace("[{0}] Этап 3. Обработка файлов контроллера и наполнение модели", kp.Name);
			var facade = new FacadeReadCfgQnx(dir, kp);
			var godbless = facade.GodblessIni();
			var link = facade.LinkIni();
			var uspd = facade.UspdIni();

			if (godbless.ExistProcess("spvis"))
			{
				// The accounting space comes from uspd.ini and defaults to All when that file is
				// absent. The default range flag from link.ini defaults to false.
				facade.CntCfgUchetSpace((uspd != null) ? uspd.UchetSpace : UchetSpace.All, (link != null) ? link.DefRangeUchot : default(bool));
				facade.MaxtimeIni();
				facade.Uspd_UtstiiCfg();
			}
			var objCntCfg = new CntCfg.CntCfg();
			var objAsutpCsv = new SetsIUcsv();
			var package = facade.GetMelnoroTgz();
			var devsIedCsv = facade.DevIedCsv(package);
			var devicesResource = new List<InfoIED>();

			var devices = facade.LoadInfoUchet(devsIedCsv, objCntCfg).Where(t => !string.IsNullOrWhiteSpace(t.TemplateCsv)).ToArray();
			var allDevices = facade.MergeDevices(devicesResource, devices);
			allDevices = facade.SetUnknownDevices(kp, allDevices, detectDeviceTypeHandler);
			facade.Uchet(objCntCfg, allDevices);
			facade.RemoveExcessDevices(allDevices);

			_logger.Trace("[{0}] Файлы обработаны", kp.Name);
			ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
		}

		/// <summary>
		/// Сохранить файлы конфигурации в модель
		/// </summary>
		/// <param name="dir">Каталог</param>
		/// <param name="kp">Контроллер в модели</param>
		/// <param name="cachePath">Путь до кэша файлов конфигурации msw</param>
		/// <param name="detectDeviceTypeHandler">Метод, обрабатывающий определение устройства</param>
		/// <param name="useConfigDat">Флаг загрузки файла config.dat</param>
		public void ToModel(Controller kp, string cachePath, Action<IEnumerable<DeviceDescriptor>> detectDeviceTypeHandler = null,
			bool useConfigDat = false)
		{
			// The phases run in order, and each one reads the files the previous one asked for.
			// Phase 1's list is not passed on here, so the caller is expected to have those files
			// in the cache already.
			ToModelPhase1(kp, useConfigDat);
			var files = ToModelPhase2(cachePath, kp, useConfigDat);
			// From here on the physical controller behind the agent is filled, not the one passed
			// in.
			kp = kp.Agent.Physical;
			// Phase 3 runs only when phase 2 requested more files, and phase 4 runs only when
			// phase 3 did.
			if (files.Any())
			{
				files = ToModelPhase3(cachePath, kp);
				if (files.Any())
				{
					ToModelPhase4(cachePath, kp, detectDeviceTypeHandler);
				}
			}
		}

		/// <summary>
		/// Сохранить файлы конфигурации в модель
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> ToModelPhase1(Controller kp, bool useConfigDat)
		{
			_logger.Trace("[{0}] Этап 1. Подготовка списка файлов для запроса из контроллера", kp.Name);

			var files = new List<string>
			{
				"/TM/config.ini",
				"/TM/godbless.ini",
				"/etc/netstart",
				"/etc/netstartOptions",
				"/tmp/MelnoroRep/diskInfo.txt",
			};
			// The archived config.dat is requested only when the caller asks for it.
			if (useConfigDat) files.Add("/TM/config.dat.arh");

			_logger.Trace("[{0}] Список файлов подготовлен в количестве {1}", kp.Name, files.Count());
			return files;
		}

		/// <summary>
		/// Сохранить файлы конфигурации в модель
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> ToModelPhase2(string dir, Controller kp, bool useConfigDat)
		{
			_logger.Trace("[{0}] Этап 2. Обработка файлов контроллера и наполнение модели", kp.Name);
			var facade = new FacadeReadCfgQnx(dir, kp);
			var configDat = facade.ConfigDat(useConfigDat);
			if (configDat != null)
			{
				// When config.dat loads, its controller replaces kp for the rest of this phase.
				// The dependency file list is then skipped, and only storage is recalculated.
				kp = configDat;
			}
			facade.ConfigIni();
			facade.Netstart();
			if (configDat != null)
			{
				facade.StorageCalculate();
			}
			else
			{
				var godbless = facade.GodblessIni();
				facade.Files.Add("/TM/enlog.ini");
				facade.Files.Add("/etc/appinit");
				facade.Files.Add("/etc/userinit");

				facade.AddDependencyIpse();
				facade.AddDependencyAccsrv();
				var isSpvis = godbless.ExistProcess("spvis");
				if (isSpvis)
				{
					facade.AddDependencySpvis();
				}
				if (kp.IsMPControllerType())
				{
					facade.AddDependencyASUTP();
					facade.AddDependencyModules();
					// jcd.ini is fetched when godbless runs jcd. Otherwise the cached copy is
					// deleted, so stale settings are not read.
					facade.LoadOrDeleteFile(godbless.ExistProcess("jcd"), "/TM/jcd.ini");
				}
				else if (kp.IsCPControllerType())
				{
					facade.AddDependencyASUTP();
					facade.AddDependencySubblocks();
				}
				else if (kp.IsUSPDControllerType())
				{
					// USPD controllers have up to 24 utstii files, numbered from 1. Each is loaded
					// or deleted depending on whether spvis runs.
					const int utstiiQty = 24;
					for (var kit = 1; kit <= utstiiQty; kit++)
						facade.LoadOrDeleteFile(isSpvis, string.Format("/TM/utstii{0}.cfg", kit));
				}

                if (kp.IsNewQnxVersion14())
                {
                    facade.Files.Add("/ram/support");
					facade.Files.Add("/TM/events.ini");

					facade.AddDependencyMsgdt();
					// The heat-energy flag is set from the Teplo2 process in godbless, so it is
					// cleared when that process is absent.
					kp.Config.TeploEnergetic = godbless.ExistProcess("Teplo2");
					if (godbless.ExistProcess("stacan") || godbless.ExistProcess("prdata"))
					{
						facade.AddDependencyPrdata();
					}
					if (isSpvis || godbless.ExistProcess("archmq"))
					{
						facade.Files.Add("/TM/arch.ini");
					}
					if (godbless.ExistProcess("trdt"))
					{
						facade.Files.Add("/TM/trdt.ini");
					}
				}
				else
				{
					if (godbless.ExistProcess("tmiec"))
					{
					    facade.Files.Add("/TM/iecdefs.ini");
					}
					if (kp.IsUSPDControllerType() && godbless.ExistProcess("emb"))
					{
						facade.Files.Add("/TM/emb.ini");
					}
				}
			}

			FilesRead = facade.Files;
			_logger.Trace("[{0}] Файлы обработаны. Запрос других файлов в количестве {1}", kp.Name, FilesRead.Count());
			return FilesRead;
		}

		/// <summary>
		/// Сохранить файлы конфигурации в модель
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> ToModelPhase3(string dir, Controller kp)
		{
			_logger.Trace("[{0}] Этап 3. Обработка файлов контроллера и наполнение модели", kp.Name);
			var facade = new FacadeReadCfgQnx(dir, kp);

			// When the melnoro.tgz package is absent from the cache, the CSV files it would
			// contain are requested one by one.
			if (!File.Exists(ExtensionsPath.CombineWin(dir, "/TM/melnoro.tgz")))
			{
				facade.Files.Add("/TM/devs.ied.csv");
				facade.Files.Add("/TM/inout.kp.csv");
				facade.Files.Add("/TM/inout.tm.csv");
			}
			
			var godbless = facade.GodblessIni();
			var link = facade.LinkIni();
			var uspd = facade.UspdIni();
			facade.AccsrvIni();
			facade.LogpathIni();
			facade.EnlogIni();
			if (kp.IsNewQnxVersion14())
			{
				facade.EventsIni();
				facade.ArchIni();
				facade.RdulogIni();

				facade.Files.Add("/TM/addrconv.ini");
			}
			else
			{
				facade.Files.Add("/TM/prv.ini");
			}

			// NTP can only be switched off here, when godbless lacks ntpclient. It is never
			// switched on.
			if (kp.SOEV.ActiveNTP)
			{
				kp.SOEV.ActiveNTP = godbless.ExistProcess("ntpclient");
			}
			var isWaitSyncTime = false;
			// The value -1 means that no delta has been read. The model keeps its own sync values
			// unless some file supplies one.
			var timeSyncEventDelta = -1;
			if (link != null)
			{
				isWaitSyncTime = !link.TimelessAcquisition;
				timeSyncEventDelta = link.TimeSyncEventDelta;
			}

			if (godbless.ExistProcess("spvis") && facade.IsExistCee() && (uspd != null))
			{
				// A wait required by uspd.ini overrides a timeless acquisition setting in
				// link.ini.
				if (uspd.WaitSyncTime) isWaitSyncTime = true;
				// The smaller of the link.ini and uspd.ini deltas is kept. For example, link 10
				// and uspd 5 give 5, while link missing and uspd 5 also give 5.
				if ((timeSyncEventDelta < 0) || (uspd.TimeSyncEventDelta < timeSyncEventDelta)) timeSyncEventDelta = uspd.TimeSyncEventDelta;
			}
			if (timeSyncEventDelta >= 0)
			{
				kp.SOEV.WaitSyncTime = isWaitSyncTime;
				kp.SOEV.TimeSyncEventDelta = timeSyncEventDelta;
			}

			if (godbless.ExistProcess("spvis"))
			{
				facade.CntCfgUchetSpace((uspd != null) ? uspd.UchetSpace : UchetSpace.All, (link != null) ? link.DefRangeUchot : default(bool));
				facade.MaxtimeIni();
				facade.Uspd_UtstiiCfg();
			}
			facade.AsutpIni();
			if (kp.IsUSPDControllerType())
			{
				// USPD controllers do not use asutp.ini, so any cached copy is removed before
				// later phases could read it.
				DeleteFile(ExtensionsPath.CombineWin(dir, "/InDev"), "asutp.ini");
			}
			else
			{
				facade.AsutpFilesDevices(_separateCsvAsutp, false);
			}
			
			if (kp.IsMPControllerType())
			{
				facade.Mp04_JcdIni();
				facade.LoadOrDeleteFile(kp.HotReserveActive, "/TM/hotserver.ini");
			}
			else if (!kp.IsCPControllerType() && kp.IsUSPDControllerType() && kp.IsOldApplicationSoftware())
			{
				if (godbless.ExistProcess("emb"))
				{
					facade.Uspd_EmbIni();
				}
				else
				{
					kp.CTSTSEnable = false;
				}
			}
			var appinitFile = ExtensionsPath.CombineWin(dir, "/etc/appinit");
			// Without /etc/appinit in the cache, startup settings are taken from sysinit, so that
			// file is requested instead.
			if (!File.Exists(appinitFile))
			{
				facade.Files.Add("/etc/config/sysinit");
			}			

			_logger.Trace("[{0}] Файлы обработаны. Запрос других файлов в количестве {1}", kp.Name, facade.Files.Count());

			ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
			return facade.Files;
		}

		public void ToModelPhase4(string dir, Controller kp, Action<IEnumerable<DeviceDescriptor>> detectDeviceTypeHandler)
		{
			_logger.Trace("[{0}] Этап 4. Обработка файлов контроллера и наполнение модели", kp.Name);
			var facade = new FacadeReadCfgQnx(dir, kp);
			facade.Sysinit();
			var objCntCfg = new CntCfg.CntCfg();
			var objAsutpCsv = new SetsIUcsv();
			var package = facade.GetMelnoroTgz();
			var devsIedCsv = facade.DevIedCsv(package);
			var packageAsutp = facade.AsutpFilesDevices(_separateCsvAsutp, true);
			// ASUTP devices are loaded before the accounting devices and merged with them. Unknown
			// types are then resolved through the handler before either writer runs.
			var devicesResource = objAsutpCsv.LoadInfoDevices(kp, packageAsutp, devsIedCsv);
			var devices = facade.LoadInfoUchet(devsIedCsv, objCntCfg);
			var allDevices = facade.MergeDevices(devicesResource, devices.ToArray());
			allDevices = facade.SetUnknownDevices(kp, allDevices, detectDeviceTypeHandler);
			facade.Uchet(objCntCfg, allDevices);
			facade.AsutpCsv(objAsutpCsv, allDevices, packageAsutp);
			// Devices that are absent from the merged list are removed from the model only after
			// both the accounting and ASUTP data are applied.
			facade.RemoveExcessDevices(allDevices);
			if (kp.IsNewQnxVersion14())
			{
				if (kp.IsMPControllerType())
				{
					var packageModule = facade.Mp04_SetsModules(package);
					// The CAN baud rates are taken from the ASUTP CSV loaded above, so AsutpCsv
					// must run before this call.
					facade.Mp04_BaudratesCAN(packageModule, objAsutpCsv.BaudrateCAN1, objAsutpCsv.BaudrateCAN2);
					facade.CommonCalculateCsv(packageModule);
					facade.Mp04_HotserverIni();
					facade.Mp04_InEventIni();
				}
				else if (kp.IsCPControllerType())
				{
					var packageSubBlocks = facade.Cp2_SetsSubbloks();

					facade.CommonCalculateCsv(packageSubBlocks);
					facade.HiLinkIniMaskDozedCurr();
				}
				facade.AddrconvIni();
				facade.RducfgIni();
				facade.IeccfgIni();
			}
			else
			{
				facade.PrvIni();
				if (kp.IsCPControllerType())
				{
					facade.Cp2_SetsSubbloks();
				}
				facade.IecdefsIni();
			}
			facade.StorageCalculate();
			facade.TmInOutCsv(package);
			facade.KpInOutCsv(package);

			_logger.Trace("[{0}] Файлы обработаны", kp.Name);
			ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
		}

		/// <summary>
		/// Применить конфигурацию при конфигурировании завода: используется одновременно и при конфигурировании в работе
		/// По умолчанию выполняется бинарная конфигурация
		/// В случае, если происходит конфигурация завода, то параметры изменяются (параметры превращаются в бинарные - принимают значения 0 и 1 
		/// вместо значений Нет и Да)
		/// </summary>
		public IList<FileData> FactoryConfiguration(Controller controller, bool isFactory, out FileData predScript, out FileData postScript)
		{
			//Утсновка заводских настроек при аварии ПО
            var stringBuilder = new StringBuilder();
            // A new factory session number is taken before both factory scripts are generated,
            // because each embeds it.
            sessionFactory++;

			predScript = GenerateFactoryPredScript();
		    postScript = GenerateFactoryPostScript();
		    
		    // SettingsFolder is concatenated without a separator, so it is expected to end with
		    // one.
		    var directoryConfig = controller.SettingsFolder + @"Out\";
			if (!Directory.Exists(directoryConfig))
				Directory.CreateDirectory(directoryConfig);

			var directoryConfigFIles = Path.Combine(directoryConfig, "FactoryConfig");
			if (!Directory.Exists(directoryConfigFIles))
				Directory.CreateDirectory(directoryConfigFIles);

			var filesData = new List<FileData>();
			
			//1. Файл настроек hilink.ini должен быть: включать только основной канал AO1 и RS232, сетевые каналы не использовать

			stringBuilder.Clear();
			stringBuilder.AppendLine("[Main]");
			if (controller.IsMPControllerType())
			{
				stringBuilder.AppendLine("Dataproc=1");
				stringBuilder.AppendLine("NoRegACLO=1");
			}
			if (controller.IsUSPDControllerType())
			{
				stringBuilder.AppendLine("NoRegACLO=1");
			}
			stringBuilder.AppendLine("AllowTUDefaultConv=1");

			stringBuilder.AppendLine("[0]");
			stringBuilder.AppendLine("QE0=1");
			stringBuilder.AppendLine("QE1=1");
			stringBuilder.AppendLine("QM0=1");

			stringBuilder.AppendLine("[1]");
			stringBuilder.AppendLine("QE0=1");
			stringBuilder.AppendLine("QE1=1");
			stringBuilder.AppendLine("QM0=1");

			stringBuilder.AppendLine("[3]");
			stringBuilder.AppendLine("QE0=1");
			stringBuilder.AppendLine("QE1=1");
			stringBuilder.AppendLine("QM0=1");
			
			
			filesData.Add(new FileData { Content = Encoding.GetEncoding(1251).GetBytes(stringBuilder.ToString()), Name = "/tmp/MelnoroCfg/hilink.ini", CacheName = Path.Combine(directoryConfigFIles, "hilink.ini") });

			//2. Файл link.ini. Здесь описаны настройки линий связи КП. Данный файл должен включать основной и, если есть, резервный каналы последовательного интерфейса с КП.

			stringBuilder.Clear();
			stringBuilder.AppendLine("[Main]");
			var ModificationType = controller.ModificationType;


			// Only a factory write to an M4 gets four channels. Otherwise CP controllers get three
			// and all others get two, matching the sections [0] to [3] written below.
			if (isFactory && ModificationType == KP_Modif.M4)
				stringBuilder.AppendLine("NumeroChannels=4");
			else
				stringBuilder.AppendLine($"NumeroChannels={(controller.IsCPControllerType() ? 3 : 2)}");

			stringBuilder.AppendLine("CommonAddress=1");
			// Проверка на бинарную конфигурацию
			stringBuilder.AppendLine($"Versio={(ModificationType == KP_Modif.M3 ? 2 : 1)}");

			stringBuilder.AppendLine("[0]");
			stringBuilder.AppendLine("LogicalType=0");
			// USPD controllers use ser2 for the main TM channel, and all others use ser1.
			stringBuilder.AppendLine($"DevName=/dev/ser{(controller.IsUSPDControllerType() ? 2 : 1)}"); //для УСПД порт TM ser2
			stringBuilder.AppendLine("Address=1");

			stringBuilder.AppendLine("[1]");
			stringBuilder.AppendLine("LogicalType=5");
			stringBuilder.AppendLine("Address=1");

			if (controller.IsCPControllerType())
			{
				var dicPropertySelectInterface = controller.DicPropertySelectInterface();
				stringBuilder.AppendLine("[2]");
				stringBuilder.AppendLine("LogicalType=6");
				stringBuilder.AppendLine("DevName=" + dicPropertySelectInterface.GetValueController());

				// The fourth channel section is written only under the same condition that sets
				// NumeroChannels=4, so the count and the sections agree.
				if (isFactory && ModificationType == KP_Modif.M4)
				{
					stringBuilder.AppendLine("[3]");
					stringBuilder.AppendLine("LogicalType=0");
					stringBuilder.AppendLine("DevName=/dev/ser3");
					stringBuilder.AppendLine("Address=1");
				}
			}
			stringBuilder.AppendLine("[LogCutting]");
			stringBuilder.AppendLine("CutLength=2048");
			stringBuilder.AppendLine("CutPeriod=45");

			filesData.Add(new FileData { Content = Encoding.GetEncoding(1251).GetBytes(stringBuilder.ToString()), Name = "/tmp/MelnoroCfg/link.ini", CacheName = Path.Combine(directoryConfigFIles, "link.ini") });

			//3. Файл настроек godbless должен включать ИУ, ТМ, АСУТП, которые нам необходимы - accsrv_ns, msgdt, iec104, spvis,...
			//4. Файл настроек свойств КП в модели опроса uspd.ini должен содержать подстановку конкретного кода контроллера в переменной Type: "Type=M4".
			//   "FixedAddress=1" не должна присутствовать в uspd.ini при конфигурировании заводских уставок.
			//   StructPO - должна точно содержать тип ПО, для VRC - это StructPO=1, для VRS - StructPO=2
			stringBuilder.Clear();
			stringBuilder.AppendLine("autodetect");
			stringBuilder.AppendLine("eventmq");
			stringBuilder.AppendLine("accsrv_ns");
			stringBuilder.AppendLine("msgdt");
			stringBuilder.AppendLine("iec104");
			if (controller.IsCPControllerType())
			{
				stringBuilder.AppendLine("tmm");
				stringBuilder.AppendLine("prii41");
                stringBuilder.AppendLine("xi41");
			}
			else if (controller.IsMPControllerType()) {
				stringBuilder.AppendLine("stacan");
			}
			stringBuilder.AppendLine("spvis");
			stringBuilder.AppendLine("runcmd");

				
			filesData.Add(new FileData { Content = Encoding.GetEncoding(1251).GetBytes(stringBuilder.ToString()), Name = "/tmp/MelnoroCfg/godbless.ini", CacheName = Path.Combine(directoryConfigFIles, "godbless.ini") });

			stringBuilder.Clear();
			stringBuilder.AppendLine("[KP]");
			// Type carries the controller's own modification code, and StructPO is 1 for old
			// application software and 2 otherwise.
			stringBuilder.AppendLine("Type=" + controller.Modification.SourceProperty.GetValueController());
			stringBuilder.AppendLine($"StructPO={(controller.IsOldApplicationSoftware() ? 1 : 2)}");
			
			stringBuilder.AppendLine("WaitTime=1");
			stringBuilder.AppendLine("prio_uchet=2");
			stringBuilder.AppendLine("TC_ResPower=0");
			
			stringBuilder.AppendLine("[Database]");
			stringBuilder.AppendLine("SizeProf=150000");
			stringBuilder.AppendLine("SizeShort=200");
			stringBuilder.AppendLine("SizeAux=150");

			filesData.Add(new FileData { Content = Encoding.GetEncoding(1251).GetBytes(stringBuilder.ToString()), Name = "/tmp/MelnoroCfg/uspd.ini", CacheName = Path.Combine(directoryConfigFIles, "uspd.ini") });

			if (!controller.IsUSPDControllerType())
			{
				//asutp.ini, стандартный для нового контроллера: TimeShift=0 UseDST=0 ShutdownIfLostConnect=0 LogData=0 LogLimit=0 LowPrio=0
				stringBuilder.Clear();

				stringBuilder.AppendLine("TimeShift=0");
				stringBuilder.AppendLine("UseDST=0");
				stringBuilder.AppendLine("ShutdownIfLostConnect=0");
				stringBuilder.AppendLine("LogData=0");
				stringBuilder.AppendLine("LogLimit=0");
				stringBuilder.AppendLine("LowPrio=0");

				// asutp.ini is written straight to /InDev rather than through the temporary
				// folder, and USPD controllers never get it.
				filesData.Add(new FileData { Content = Encoding.GetEncoding(1251).GetBytes(stringBuilder.ToString()), Name = "/InDev/asutp.ini", CacheName = Path.Combine(directoryConfigFIles, "asutp.ini") });
			}

			//5. Файл сетевых настроек netstart. Этот файл является общим для всех контроллеров одного направления (в зависимости от конфигурации оборудования). Подключен по умолчанию.

			var string_netstart = FolderFiles.FileLinesByName("netstart");
			// Netstart is added only when the "netstart" template file is found. The file is
			// rendered to disk first and its bytes are then read back.
			if (string_netstart != null)
			{
				var netstart = new Netstart.Netstart();
				var fileName = netstart.FromModelDefault(controller, directoryConfig, string_netstart);
				filesData.Add(new FileData { Content = File.ReadAllBytes(fileName), Name = "/etc/netstart", CacheName = Path.Combine(directoryConfigFIles, "netstart") });
			}

			//6. Файл сетевых настроек межмодульного интерфейса can.ini. Должен содержать только заводские настройки интерфейса: Delay=3 term_enabled=0 OLD_USO=0

			if (controller.IsMPControllerType())
			{
				if (controller.IsMPControllerType())
				{
					stringBuilder.Clear();

					stringBuilder.AppendLine("[Main]");
					stringBuilder.AppendLine("term_enabled=0");
					stringBuilder.AppendLine("OLD_USO=0");
					stringBuilder.AppendLine("Delay=3");
					
					filesData.Add(new FileData { Content = Encoding.GetEncoding(1251).GetBytes(stringBuilder.ToString()), Name = "/tmp/MelnoroCfg/can.ini", CacheName = Path.Combine(directoryConfigFIles, "can.ini") });
				}
			}
			else if (controller.IsUSPDControllerType())
			{
				//7. Файл на настройку приставок УСПД. Должны быть представлены файлы, включающие все необходимые бинарные файлы приставок УСПД.
				//все файлы utstii*.cfg

				if (isFactory)
				{
					// Each of the 24 utstii files is included only when it exists among the
					// bundled files, and only for a factory write.
					for (var i = 1; i<= 24; i++)
					{
						var file = "utstii" + i + ".cfg";
						var bytes = FolderFiles.FileBytesByName(file);
						if (bytes != null)
						{
							filesData.Add(new FileData { Content = bytes, Name = ExtensionsPath.CombineUnix("/TM", file), CacheName = Path.Combine(directoryConfigFIles, file) });
						}
					}
				}
			}
			return filesData;
		}

		/// <summary>
		/// Сменить пароль канала связи
		/// </summary>
		public static String ChangePasswordChannels(int idxUser, String currentPassword, String newPassword, AccessLevel access)
		{
			// Both passwords are single-quoted so that spaces and shell characters reach
			// /TM/melnoro as a single argument. The access level is passed as its numeric value.
			return String.Format("{0} -user{1} -access{2} -pass{3} -e{4}", "/TM/melnoro", idxUser, (int)access, ShellQuote(currentPassword), ShellQuote(newPassword));
		}

		/// <summary>
		/// Отправить системную команду на смену пароля системы
		/// </summary>
		public static String ChangePasswordSystem(String login, String newPassword)
		{
			return "/TM/melnoro -passwd " + ShellQuote(login) + " " + ShellQuote(newPassword);
		}

		/// <summary>
		/// Экранировать аргумент командной строки
		/// </summary>
		private static String ShellQuote(String value)
		{
			// Wraps the value in single quotes and turns each inner quote into '\'' (close,
			// escaped quote, reopen). For example, O'k becomes 'O'\''k'. Null becomes ''.
			return "'" + (value ?? String.Empty).Replace("'", "'\\''") + "'";
		}

		/// <summary>
		/// Сбросить пароль канала связи (установить по умолчанию)
		/// </summary>
		public static String DefaultPasswordChannels(int idxUser)
		{
			// Resets the channel password for the given user index to the default.
			return string.Format("{0} -user{1} -defDEFAULT_RESET_KEY -e000000", "/TM/melnoro", idxUser);
		}

		private void DeleteFile(String dir, String  file)
		{
			String path = Path.Combine(dir, file);
			// A failed delete is only logged, so reading the model from the cache goes on.
			try
			{
				if (File.Exists(path))
					File.Delete(path);
			}
			catch (Exception exc)
			{
				_logger.Error(exc, "Сбой при очистке кеша для контроллера");
			}
		}

		#endregion
	}
}
