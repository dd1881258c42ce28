/*
 * Turns the controller model `Kp` into the configuration files sent to a Linux controller, writing
 * them under `Dir` and recording each produced name in the shared `Files` list inherited from
 * `FacadeCfgCommon`. Each public method covers one group of settings. Archive-based groups create
 * a package for a fixed controller path, let several generators fill it, call
 * `PackageSaveToView(Dir)`, and save it under `Dir`. Every generator call has its own try/catch,
 * so a failure is recorded as a problem and the remaining steps still run. Methods are independent
 * and can be called in any combination; the caller decides which apply to a controller.
 */
using System.Linq;
using Grid;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers;
using System.Diagnostics;
using Melnoro.CfgFiles.RAY.EnlogIni;
using Melnoro.IKPBasis;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Strings;


namespace Melnoro.CfgFiles.RAY
{
	/// <summary>
	/// Write-side facade; the constructor only forwards the output directory and controller to the
	/// base, which owns `Dir`, `Kp`, `Files` and the problem-reporting methods.
	/// </summary>
	internal class FacadeWriteCfgLinux : FacadeCfgCommon
	{
		internal FacadeWriteCfgLinux(string dir, Controller kp) : base(dir, kp)
		{
		}

		/// <summary>
		/// The generator writes its files into `Dir` itself and returns their names, which are
		/// appended to `Files`; a throw adds nothing and records a save problem.
		/// </summary>
		internal void AsutpIni()
		{
			try
			{
				var h = new Melnoro.CfgFiles.Common.AsutpIni.AsutpIni();
				FilesAddRange(h.FromModel(Kp, Dir));
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "программы сбора ИУ");
			}
		}

		/// <summary>
		/// Builds one archive from three independent generators (device parameters, device list,
		/// object addresses). A generator that throws leaves its part out, but the archive is still
		/// saved with whatever the others added.
		/// </summary>
		internal void Asutp()
		{
			var stop = Stopwatch.StartNew();
			
			// === сохранение настроек сбора ИУ ===
			var package = new TgzPackage("/KPR/BASE/CFG/iu_sets.tar.gz");

			try
			{
				// сохранение параметров ИУ
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/iu_sets.tar.gz. Параметры ИУ");
				new Melnoro.CfgFiles.Common.AsutpCsv.SetsIUcsv().FromModel(Kp, package, false);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "параметров ИУ");
			}

			try
			{
				// сохранение списка ИУ
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/iu_sets.tar.gz. Список ИУ");
				new Melnoro.CfgFiles.Common.IEDCsv.IEDDeviceCsv().FromModel(Kp, package);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "списка ИУ");
			}

			try
			{
				// адреса объектов информации
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/iu_sets.tar.gz. Адреса объектов информации");
				new AddrconvIni.AddrcnvCsv().FromModel(Kp, package);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "адресов объектов информации");
			}

			try
			{
				// The archive name is added to `Files` and the elapsed time logged only when
				// `SavePackage` reports success; a false result leaves `Files` unchanged without
				// recording a problem.
				if (package.SavePackage(ExtensionsPath.CombineWin(Dir, package.Filename)))
				{
					Files.Add(package.Filename);
					LogManager.GetCurrentClassLogger().Trace("[{0}]↑ Файл пакета уставок ИУ сформирован, потрачено {1} мс", Kp.Name, stop.ElapsedMilliseconds);
				}
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "пакета уставок ИУ");
			}

			package.PackageSaveToView(Dir);
		}

		/// <summary>
		/// Same archive pattern as `Asutp` with a single generator, except that `PackageSaveToView`
		/// runs before the archive is saved rather than after.
		/// </summary>
		public void UchetXml()
		{
			var stop = Stopwatch.StartNew();
			// === сохранение настроек учета ===
			var package = new TgzPackage("/KPR/BASE/CFG/uchet_sets.tar.gz");

			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/uchet_sets.tar.gz");
				new Melnoro.CfgFiles.RAY.UchetXml.UchetXml().FromModel(Kp, package, false);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "конфигурации СЭЭ");
			}

			package.PackageSaveToView(Dir);

			try
			{
				if (package.SavePackage(ExtensionsPath.CombineWin(Dir, package.Filename)))
				{
					Files.Add(package.Filename);
					LogManager.GetCurrentClassLogger().Trace("[{0}]↑ Файл пакета уставок СЭЭ сформирован, потрачено {1} мс", Kp.Name, stop.ElapsedMilliseconds);
				}
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "пакета уставок СЭЭ");
			}
		}

		/// <summary>
		/// Produces two `UfTmMp04` packages: `setsmp02.uf` from the module settings generator, and
		/// `udmp2.uf` from two generators in sequence. Both are saved in one try block at the end.
		/// </summary>
		public void Mp04_Modules()
		{
			var stop = Stopwatch.StartNew();
			// === сохранение модулей ТМ ===
			var ufSetsMp04 = new Melnoro.CfgFiles.Common.TM_csv_udmp2uf.UfTmMp04("/KPR/BASE/CFG/setsmp02.uf");
			var ufTmMp04 = new Melnoro.CfgFiles.Common.TM_csv_udmp2uf.UfTmMp04("/KPR/BASE/CFG/udmp2.uf");
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/setsmp02.uf");
				new Melnoro.CfgFiles.Common.TM_МП_Setsmp02uf.SetsTMuf().FromModel(Kp, ufSetsMp04);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "модулей ТМ (уставки)");
			}

			ufSetsMp04.PackageSaveToView(Dir);
			
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/udmp2.uf. Этап 1");
				// Stage 1 writes the module channels into `ufTmMp04`; stage 2 then adds calculated
				// channels to the same package, so the stages share that package and run in this
				// order.
				new Melnoro.CfgFiles.Common.TM_csv_udmp2uf.MpSetsTMcsv().FromModel(Kp, ufTmMp04);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "модулей ТМ");
			}

			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/udmp2.uf. Этап 2");
				Melnoro.CfgFiles.Common.TM_csv_udmp2uf.CalculateCsv.FromModel(Kp, ufTmMp04);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "расчетных каналов ТМ");
			}

			ufTmMp04.PackageSaveToView(Dir);
			
			try
			{
				// `Files.Count` is captured before saving so that only files added here are
				// counted. For example, with 5 names already listed and both saves succeeding, the
				// count becomes 7 − 5 = 2; if neither save succeeds, the count is 0 and nothing is
				// logged.
				var count = Files.Count;
				// Both saves share one try, so if this save throws, the `setsmp02.uf` save is not
				// attempted.
				if (ufTmMp04.SavePackage(ExtensionsPath.CombineWin(Dir, ufTmMp04.Filename)))
				{
					Files.Add(ufTmMp04.Filename);
				}
				if (ufSetsMp04.SavePackage(ExtensionsPath.CombineWin(Dir, ufSetsMp04.Filename)))
				{
					Files.Add(ufSetsMp04.Filename);
				}

				count = Files.Count - count;
				if (count > 0)
				{
					LogManager.GetCurrentClassLogger().Trace("[{0}]↑ Файлы пакетов конфигурации задачи ТМ сформированы, количество {1}, потрачено {2} мс", Kp.Name,
							   count, stop.ElapsedMilliseconds);
				}
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "пакета конфигурации задачи ТМ");
			}
		}

		/// <summary>
		/// Collects device, telemechanics and controller parameter lists into one archive, with no
		/// timing log. The device list generator is the same one used for `iu_sets.tar.gz`, so both
		/// archives carry it.
		/// </summary>
		public void MelnoroCsv()
		{
			// === сохранение настроек Melnoro ===
			var package = new TgzPackage("/KPR/BASE/CFG/melnoro.tar.gz");

			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/melnoro.tar.gz. Список ИУ");
				new Melnoro.CfgFiles.Common.IEDCsv.IEDDeviceCsv().FromModel(Kp, package);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "списка ИУ");
			}

			try
			{
				// список телеизмерений
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/melnoro.tar.gz. Список параметров телемеханики");
				new Melnoro.CfgFiles.Common.TM_csv.TmInOutCsv().FromModel(Kp, package);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "списка параметров телемеханики");
			}

			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/melnoro.tar.gz. Список параметров контроллера");
				new Melnoro.CfgFiles.Common.TM_csv.KpInOutCsv().FromModel(Kp, package);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "списка параметров контроллера");
			}

			package.PackageSaveToView(Dir);

			try
			{
				if (package.SavePackage(ExtensionsPath.CombineWin(Dir, package.Filename)))
				{
					Files.Add(package.Filename);
				}
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "пакета конфигурации ККМ");
			}
		}


		#region Extended

		/// <summary>
		/// Like `AsutpIni`, the generator writes into `Dir` and returns the produced names.
		/// </summary>
		public void EnlogIni()
		{
			try
			{
				FilesAddRange(new Melnoro.CfgFiles.RAY.EnlogIni.EnlogIni().FromModel(Kp, Dir));
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "отладки сервисов контроллера");
			}
		}

		/// <summary>
		/// The generator receives the load-problem callbacks and the address filter, and returns
		/// the names of the files it wrote. Unlike the archive methods, failures here are recorded
		/// with `NewProblemLoad`.
		/// </summary>
		public void ConfigJson(FilterConfigurationAddresses filter)
		{
			try
			{
				var stop = Stopwatch.StartNew();
				var files = new Melnoro.CfgFiles.RAY.ConfigJson.ConfigJson().FromModel(Kp, Dir, NewProblemLoad, FixProblemLoad, filter);
				FilesAddRange(files);
				// A null or empty result counts as 0 files, so the log line never fails on a
				// missing list.
				var count = files.IsNullOrEmpty() ? 0 : files.Count();
				var add = "";
				// The filter is compared against three quick filters only to choose a log suffix;
				// any other filter, including a combined one, leaves the suffix empty.
				if (filter == QuickFilters.Network())
				{
					add = " (только сетевые)";
				}
				else if (filter == QuickFilters.Common())
				{
					add = " (только общие)";
				}
				else if (filter == QuickFilters.HotStandby())
				{
					add = " (только ГР)";
				}

				LogManager.GetCurrentClassLogger().Trace("[{0}]↑ Файлы общих параметров{1} сформированы, количество {2}, потрачено {3} мс", Kp.Name, add, count, stop.ElapsedMilliseconds);
			}
			catch (System.Exception e)
			{
				NewProblemLoad(e, "общих параметров");
			}
		}

		/// <summary>
		/// Same flow as `ConfigJson` with a different generator; the `*` after "параметров" in the
		/// log line tells the two apart.
		/// </summary>
		public void SetsIecBin(FilterConfigurationAddresses filter)
		{
			try
			{
				var stop = Stopwatch.StartNew();
				var files = new Melnoro.CfgFiles.RAY.SetsIecConf.SetsIecBin().FromModel(Kp, Dir, NewProblemLoad, FixProblemLoad, filter);
				FilesAddRange(files);
				var count = files.IsNullOrEmpty() ? 0 : files.Count();
				var add = "";
				if (filter == QuickFilters.Network())
				{
					add = " (только сетевые)";
				}
				else if (filter == QuickFilters.Common())
				{
					add = " (только общие)";
				}
				else if (filter == QuickFilters.HotStandby())
				{
					add = " (только ГР)";
				}

				LogManager.GetCurrentClassLogger().Trace("[{0}]↑ Файлы общих параметров*{1} сформированы, количество {2}, потрачено {3} мс", Kp.Name, add, count, stop.ElapsedMilliseconds);
			}
			catch (System.Exception e)
			{
				NewProblemLoad(e, "общих параметров");
			}
		}

		/// <summary>
		/// Generates GSM module settings into `Dir`; the produced names go to `Files`, and a
		/// failure is recorded as a load problem.
		/// </summary>
		public void GSMModule()
		{
			try
			{
				var stop = Stopwatch.StartNew();
				var filesGsmModule = new Melnoro.CfgFiles.RAY.GSMConf.GSMConf().FromModel(Kp, Dir);
				FilesAddRange(filesGsmModule);
				var count = filesGsmModule.IsNullOrEmpty() ? 0 : filesGsmModule.Count();
				LogManager.GetCurrentClassLogger().Trace("[{0}]↑ Файлы настроек GSM модуля сформированы, количество {1}, потрачено {2} мс", Kp.Name, count, stop.ElapsedMilliseconds);
			}
			catch (System.Exception e)
			{
				NewProblemLoad(e, "конфигурация GSM модуля");
			}
		}

		/// <summary>
		/// The kit number selects which controller set the network files describe; the generator is
		/// built with `true` and returns the written names.
		/// </summary>
		public void NetConf(KitNumber kit)
		{
			try
			{
				var stop = Stopwatch.StartNew();
				var files = new Melnoro.CfgFiles.RAY.NetConf.NetConf(true).FromModel(Kp, Dir, kit);
				FilesAddRange(files);
				var count = files.IsNullOrEmpty() ? 0 : files.Count();
				LogManager.GetCurrentClassLogger().Trace("[{0}]↑ Файлы сетевых настроек сформированы, количество {1}, потрачено {2} мс", Kp.Name, count, stop.ElapsedMilliseconds);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "настройки сети");
			}
		}

		/// <summary>
		/// Single-generator archive; as in `UchetXml`, the view copy is saved before the archive
		/// file.
		/// </summary>
		public void AddressingTables()
		{
			var stop = Stopwatch.StartNew();
			// === сохранение файла настройки адресации ===
			var package = new TgzPackage("/KPR/BASE/CFG/table_addr.tar.gz");

			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/table_addr.tar.gz");
				new AddressingTableXml.AddressingTableXml().FromModel(Kp, package);
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "настройки адресации");
			}

			package.PackageSaveToView(Dir);

			try
			{
				if (package.SavePackage(ExtensionsPath.CombineWin(Dir, package.Filename)))
				{
					Files.Add(package.Filename);
					LogManager.GetCurrentClassLogger().Trace("[{0}]↑ Файл настроек адресации сформирован, потрачено {1} мс", Kp.Name, stop.ElapsedMilliseconds);
				}
			}
			catch (System.Exception e)
			{
				NewProblemSave(e, "пакета настройки адресации");
			}
		}

		#endregion
	}
}
