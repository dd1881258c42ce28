/*
 * Entry point that converts between a controller model and its Linux configuration files in both
 * directions. Reading is two-phase: a `ToModel…Phase1` call returns the file names to fetch, and
 * after they are in `dir`, the matching `Phase2` call parses them into `kp` through
 * `FacadeReadCfgLinux` and usually refreshes the controller in the workspace. Writing uses
 * `FacadeWriteCfgLinux` and returns the produced files as `FileData[]`. Conversions check the
 * controller's OS first; in that case the read methods return false and the write methods return
 * an empty array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.AsutpCsv;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;


namespace Melnoro.CfgFiles.RAY
{
	public class ModelConverterLinux
	{
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Lists the files Phase2 needs. `onlyNetwork` stops after the common dependencies;
		/// `fullyRead` = false stops after the GSM module. `directConnection` requests every
		/// optional group even when the controller model does not report support for it.
		/// </summary>
		public IEnumerable<string> ToModelPhase1(Controller kp, string dir, bool fullyRead = true, bool onlyNetwork = false,
			bool directConnection = false)
		{
			var f = new FacadeReadCfgLinux(dir, kp);
			f.AddDependencyCommon(directConnection, false);
			if (onlyNetwork)
			{
				return f.Files;
			}

			if (directConnection || kp.SupportGSMModule())
			{
				f.AddDependecyGSMModule();
			}

			if (!fullyRead)
			{
				return f.Files;
			}

			f.AddDependencyASUTP();
			f.AddDependencyUchet();

			if (directConnection || kp.IsMPControllerType())
			{
				f.AddDependencyModules();
			}

			if (directConnection || kp.SupportAddressingTables())
			{
				f.AddDependencyAddressingTables();
			}

			return f.Files;
		}

		/// <summary>
		/// Fills the model from files already in `dir`. The order matters: common and network
		/// parameters come first, and a network-only filter or `fullyLoad` = false returns early
		/// after an optional refresh. Only a full load goes on to devices, modules, lists and
		/// addressing.
		/// </summary>
		public bool ToModelPhase2(Controller kp, string dir, Action<IEnumerable<DeviceDescriptor>> detectDeviceTypeHandler, KitNumber kit, bool fullyLoad = true,
			FilterConfigurationAddresses filter = FilterConfigurationAddresses.All, bool refreshController = true)
		{
			_logger.Trace("[{0}] Обработка файлов контроллера и наполнение модели", kp.Name);
			if (!kp.System.IsLinuxSystem())
			{
				return false;
			}

			var f = new FacadeReadCfgLinux(dir, kp);

			// The melnoro package is fetched before the common parameters are parsed. It is later
			// used for the TM modules and the parameter lists.
			var package = f.GetMelnoroTgz();

			if (kp.SupportConfigJson())
			{
				f.ConfigJson(kit, filter);
			}
			else
			{
				f.SetsIecBin(kit, filter);
			}

			if (kp.SupportNetConfiguration())
			{
				f.NetConf(kit);
			}

			if (filter == QuickFilters.Network())
			{
				_logger.Trace("[{0}] Файлы обработаны", kp.Name);

				if (refreshController)
				{
					ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
				}

				return true;
			}

			if (kp.SupportGSMModule())
			{
				f.GSMModule();
			}

			if (!fullyLoad)
			{
				_logger.Trace("[{0}] Файлы обработаны", kp.Name);

				if (refreshController)
				{
					ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
				}

				return true;
			}

			var setsIu = new SetsIUcsv();
			var packageIed = f.AsutpPackage();
			var packageCee = f.UchetPackage();

			// Devices are gathered from both the ASUTP and accounting packages and merged before
			// any of them is applied. Unknown types are then resolved through
			// `detectDeviceTypeHandler`, so both loaders below see the same final device list.
			var ieDDevices = setsIu.LoadInfoDevices(kp, packageIed, null);
			var ceeDevices = f.LoadUchetXml(packageCee).ToArray();
			var modelDevice = f.MergeDevices(ieDDevices, ceeDevices);

			modelDevice = f.SetUnknownDevices(kp, modelDevice, detectDeviceTypeHandler);

			f.UchetXml(modelDevice, packageCee);
			f.AsutpCsv(setsIu, modelDevice, packageIed);
			// Runs after both loaders so the final merged list is known when excess devices are
			// removed.
			f.RemoveExcessDevices(modelDevice);

			if (kp.IsMPControllerType())
			{
				var udmp2 = f.Mp04_SetsModules(package);
				// `setsIu` is reused here, so the CAN baud rates are whatever that instance holds
				// after loading the ASUTP package above.
				f.Mp04_BaudratesCAN(setsIu.BaudrateCAN1, setsIu.BaudrateCAN2, udmp2);
			}

			f.AddrconvIni(packageIed);
			f.TmInOutCsv(package);
			f.KpInOutCsv(package);

			if (kp.SupportAddressingTables())
			{
				f.AddressingTablesXml();
			}

			_logger.Trace("[{0}] Файлы обработаны", kp.Name);

			if (refreshController)
			{
				ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
			}

			return true;
		}

		/// <summary>
		/// Hot-standby variant: requests only the common dependencies, with the hot-standby flag
		/// set.
		/// </summary>
		public IEnumerable<string> ToModelHotStandbyPhase1(Controller kp, string dir)
		{
			var f = new FacadeReadCfgLinux(dir, kp);
			f.AddDependencyCommon(false, true);
			return f.Files;
		}

		/// <summary>
		/// Parses only the hot-standby part of the common parameters, choosing the JSON or binary
		/// reader the same way as `ToModelPhase2`.
		/// </summary>
		public bool ToModelHotStandbyPhase2(Controller kp, string dir, KitNumber kit, bool refreshController = true)
		{
			_logger.Trace("[{0}] Обработка файлов контроллера и наполнение модели", kp.Name);
			if (!kp.System.IsLinuxSystem())
			{
				return false;
			}

			var f = new FacadeReadCfgLinux(dir, kp);
			if (kp.SupportConfigJson())
			{
				f.ConfigJson(kit, QuickFilters.HotStandby());
			}
			else
			{
				f.SetsIecBin(kit, QuickFilters.HotStandby());
			}

			_logger.Trace("[{0}] Файлы обработаны", kp.Name);

			if (refreshController)
			{
				ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
			}

			return true;
		}


		/// <summary>
		/// Checks the OS with `OnLinux()` rather than `System.IsLinuxSystem()`, and always
		/// refreshes the controller on success because it takes no refresh flag.
		/// </summary>
		public bool ToModelNetwork(string dir, Controller kp, KitNumber kit)
		{
			_logger.Trace("[{0}] Обработка сетевых настроек контроллера и наполнение модели", kp.Name);
			if (kp.OnLinux())
			{
				var f = new FacadeReadCfgLinux(dir, kp);
				f.NetConf(kit);

				_logger.Trace("[{0}] Файлы обработаны", kp.Name);

				ServiceLocator.Current.GetInstance<Workspace>().RefreshController(kp, true);
				return true;
			}

			return false;
		}


		/// <summary>
		/// Builds the files for upload. Exactly one of the JSON or binary common-parameter formats
		/// is produced, unless `generateAllFiles` forces both. The TM, IU and accounting groups
		/// also depend on the application settings flags.
		/// </summary>
		public FileData[] FromModel(Controller kp, string dir, KitNumber kit, FilterConfigurationAddresses filter, bool generateAllFiles = false)
		{
			if (kp.System.IsLinuxSystem())
			{
				var stop = Stopwatch.StartNew();
				var settings = Extensions.Settings();

				// Prepares the model and clears its property problems before any writer runs, so
				// problems recorded during this write start from an empty list.
				PrepareToSave(kp);

				var f = new FacadeWriteCfgLinux(dir, kp);

				if (kp.SupportConfigJson() || generateAllFiles)
				{
					f.ConfigJson(filter);
				}

				if (!kp.SupportConfigJson() || generateAllFiles)
				{
					f.SetsIecBin(filter);
				}

				// A filter with the WithoutCommonSettings flag skips the files below, leaving only the
				// parameter files. A filter with WithoutNetworkSettings also skips NetConf.
				if (!filter.HasFlag(FilterConfigurationAddresses.WithoutCommonSettings))
				{
					if (kp.IsMPControllerType() && settings.AppConfig_TM) f.Mp04_Modules();
					if (settings.AppConfig_IU) f.Asutp();
					if (settings.AppConfig_CEE) f.UchetXml();

					f.MelnoroCsv();

					if (!filter.HasFlag(FilterConfigurationAddresses.WithoutNetworkSettings) && kp.SupportNetConfiguration())
					{
						f.NetConf(kit);
					}

					if (kp.SupportAddressingTables())
					{
						f.AddressingTables();
					}
				}

				// Every file produced so far is collected once, logged by name and size, and
				// returned as an array.
				var files = f.FileData();
				foreach (var fileData in files)
				{
					_logger.Trace($"Файл конфигурации {fileData.Name} размер={fileData.Content.Length}");
				}

				_logger.Trace("[{0}]↑↑↑ Файлы готовы для отправки на контроллер, количество {1}, потрачено {2} мс", kp.Name, files.Count(), stop.ElapsedMilliseconds);
				return files.ToArray();
			}

			return new FileData[0];
		}

		/// <summary>
		/// Writes only the network-related files: common parameters filtered to network, GSM and
		/// network configuration. Unlike `FromModel`, it does not call `PrepareToSave` first.
		/// </summary>
		public FileData[] FromModelNetwork(string dir, Controller kp, KitNumber kit)
		{
			if (kp.System.IsLinuxSystem())
			{
				var stop = Stopwatch.StartNew();
				var f = new FacadeWriteCfgLinux(dir, kp);

				if (kp.SupportConfigJson())
				{
					f.ConfigJson(QuickFilters.Network());
				}
				else
				{
					f.SetsIecBin(QuickFilters.Network());
				}

				if (kp.SupportGSMModule())
				{
					f.GSMModule();
				}

				if (kp.SupportNetConfiguration())
				{
					f.NetConf(kit);
				}

				var files = f.FileData();
				foreach (var fileData in files)
				{
					_logger.Trace($"Файл конфигурации {fileData.Name} размер={fileData.Content.Length}");
				}

				_logger.Trace("[{0}]↑↑↑ Файлы готовы для отправки на контроллер, количество {1}, потрачено {2} мс", kp.Name, files.Count(), stop.ElapsedMilliseconds);
				return files.ToArray();
			}

			return new FileData[0];
		}

		/// <summary>
		/// Writes only the accounting archive, and only when the accounting flag is set in the
		/// application settings.
		/// </summary>
		public FileData[] FromModelAccounting(string dir, Controller kp, KitNumber kit)
		{
			if (kp.System.IsLinuxSystem())
			{
				var stop = Stopwatch.StartNew();
				var settings = Extensions.Settings();

				var f = new FacadeWriteCfgLinux(dir, kp);

				if (settings.AppConfig_CEE) f.UchetXml();

				var files = f.FileData();
				foreach (var fileData in files)
				{
					_logger.Trace($"Файл конфигурации {fileData.Name} размер={fileData.Content.Length}");
				}

				_logger.Trace("[{0}]↑↑↑ Файлы готовы для отправки на контроллер, количество {1}, потрачено {2} мс", kp.Name, files.Count(), stop.ElapsedMilliseconds);
				return files.ToArray();
			}

			return new FileData[0];
		}

		/// <summary>
		/// A null controller is ignored; otherwise the preparation time is logged.
		/// </summary>
		private void PrepareToSave(Controller kp)
		{
			if (kp == null)
				return;

			var stop = Stopwatch.StartNew();
			kp.PrepareToSave();
			kp.CfgPropProblems.Clear();
			_logger.Trace("[{0}]↑ Подготовка модели контроллера к записи уставок завершена, потрачено {1} мс", kp.Name, stop.ElapsedMilliseconds);
		}
	}
}
