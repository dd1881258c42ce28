/*
 * Writes the QNX controller's configuration files from the controller model into the output
 * directory and records each written relative path in the inherited Files list. Each public step
 * either runs a generator's FromModel and adds the returned paths, or fills a package object and
 * then saves it under its own filename. Every generator call sits in its own try block: a failure
 * is passed to NewProblemSave with a short description and the method goes on, so one broken
 * section does not stop the others. Optional files are gated by flags in the ConfigurationProject
 * settings.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.AsutpCsv;
using Melnoro.CfgFiles.Common.AsutpIni;
using Melnoro.CfgFiles.Common.IEDCsv;
using Melnoro.CfgFiles.Common.TM_csv;
using Melnoro.CfgFiles.TM_csv_udcp2uf;
using Melnoro.CfgFiles.Common.TM_csv_udmp2uf;
using Melnoro.CfgFiles.Common.TM_МП_Setsmp02uf;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.CfgFiles.ConfigDat;
using Melnoro.CfgFiles.Etc;
using Melnoro.CfgFiles.udcp2uf;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.Files;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Logic.KP.Commands;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Task;
using Melnoro.Strings;

namespace Melnoro.CfgFiles
{
	/// <summary>
	/// Holds one method per configuration area; the caller chooses which ones to run and in what
	/// order, and they share only Dir, Kp, Files and the settings.
	/// </summary>
	internal class FacadeWriteCfgQnx : FacadeCfgCommon
	{
		/// <summary>
		/// Holds the Write* flags that decide whether the optional files (accsrv, link, godbless,
		/// sysinit, hardware, hotserver, events, arch, prdata, rducfg, addrconv) are written at
		/// all.
		/// </summary>
		private readonly ConfigurationProject _settings;

		/// <summary>
		/// dir is the output root that the /TM/... names are combined with through CombineWin; kp
		/// is the controller model that every generator reads.
		/// </summary>
		public FacadeWriteCfgQnx(string dir, Model.KP.Controller kp, ConfigurationProject settings)
			: base(dir, kp)
		{
			this._settings = settings;
		}

		/// <summary>
		/// Builds /TM/melnoro.tgz from three generators that all write into the same package.
		/// </summary>
		internal void MelnoroCsv()
		{
			TgzPackage tgzPackage = new TgzPackage("/TM/melnoro.tgz");
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /TM/melnoro.tgz. Список ИУ");
				IEDDeviceCsv iedDeviceCsv = new IEDDeviceCsv();
				iedDeviceCsv.FromModel(base.Kp, tgzPackage);
			}
			catch (System.Exception value)
			{
				// The package is still saved after a failure here, so it holds only the entries
				// whose generators succeeded.
				base.NewProblemSave(value, "списка ИУ");
			}
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /TM/melnoro.tgz. Список параметров телемеханики");
				TmInOutCsv tmInOutCsv = new TmInOutCsv();
				tmInOutCsv.FromModel(base.Kp, tgzPackage);
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "списка параметров телемеханики");
			}
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /TM/melnoro.tgz. Список параметров контроллера");
				KpInOutCsv kpInOutCsv = new KpInOutCsv();
				kpInOutCsv.FromModel(base.Kp, tgzPackage);
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "списка параметров контроллера");
			}
			// Called outside any try block, so an exception here leaves this method and the
			// package is not saved.
			tgzPackage.PackageSaveToView(base.Dir);
			try
			{
				// The filename is added to Files only when SavePackage reports success; a false
				// result is not treated as a problem.
				if (tgzPackage.SavePackage(base.Dir.CombineWin(tgzPackage.Filename)))
				{
					base.Files.Add(tgzPackage.Filename);
				}
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "пакета конфигурации ККМ");
			}
		}

		/// <summary>
		/// Fills /TM/udcp2.uf with subblock data and saves it the same way as MelnoroCsv.
		/// </summary>
		internal void CP2_Subbloks()
		{
			Ufcp2 pkg = new Ufcp2("/TM/udcp2.uf");
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /TM/udcp2.uf. Субблоки телемеханики (уставки)");
				CP_SetsUf cP_SetsUf = new CP_SetsUf();
				// CP_SetsUf writes its own files to Dir and returns their paths, so its output is
				// separate from pkg.
				base.FilesAddRange(cP_SetsUf.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "субблоков телемеханики (уставки)");
			}
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /TM/udcp2.uf. Субблоки телемеханики");
				CpSetsTMcsv cpSetsTMcsv = new CpSetsTMcsv();
				// CpSetsTMcsv writes its data into pkg rather than to disk.
				cpSetsTMcsv.FromModel(base.Kp, pkg);
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "субблоков телемеханики");
			}
			pkg.PackageSaveToView(base.Dir);
			try
			{
				if (pkg.SavePackage(base.Dir.CombineWin(pkg.Filename)))
				{
					base.Files.Add(pkg.Filename);
				}
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "пакета субблоков телемеханики");
			}
		}

		/// <summary>
		/// Writes /TM/udiu.uf and then the AsutpIni files.
		/// </summary>
		internal void Asutp()
		{
			UfAsutp pkg = new UfAsutp("/TM/udiu.uf");
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /TM/udiu.uf");
				SetsIUcsv setsIUcsv = new SetsIUcsv();
				setsIUcsv.FromModel(base.Kp, pkg, false);
				// Unlike the other package methods, saving happens in the same try block as
				// filling, so if SetsIUcsv throws the package is not saved at all.
				// PackageSaveToView still runs afterwards.
				if (pkg.SavePackage(base.Dir.CombineWin(pkg.Filename)))
				{
					base.Files.Add(pkg.Filename);
				}
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "параметров ИУ");
			}
			pkg.PackageSaveToView(base.Dir);
			try
			{
				// Runs even if udiu.uf failed; it reads only Kp and Dir.
				AsutpIni asutpIni = new AsutpIni();
				base.FilesAddRange(asutpIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "программы сбора ИУ");
			}
		}

		internal void Uspd_Utstii()
		{
			try
			{
				Melnoro.CfgFiles.UtstiiCfg.UtstiiCfg utstiiCfg = new Melnoro.CfgFiles.UtstiiCfg.UtstiiCfg();
				base.FilesAddRange(utstiiCfg.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "входов ТС/ТИИ контроллера");
			}
		}

		/// <summary>
		/// Writes enlog and logpath files independently, so either one can fail alone.
		/// </summary>
		internal void LogIni()
		{
			try
			{
				Melnoro.CfgFiles.EnlogIni.EnlogIni enlogIni = new Melnoro.CfgFiles.EnlogIni.EnlogIni();
				base.FilesAddRange(enlogIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "отладки сервисов контроллера");
			}
			try
			{
				Melnoro.CfgFiles.LogpathIni.LogpathIni logpathIni = new Melnoro.CfgFiles.LogpathIni.LogpathIni();
				base.FilesAddRange(logpathIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "пути отладки");
			}
		}

		internal void CntCfg()
		{
			try
			{
				Melnoro.CfgFiles.CntCfg.CntCfg cntCfg = new Melnoro.CfgFiles.CntCfg.CntCfg();
				base.FilesAddRange(cntCfg.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "параметров СЭЭ");
			}
		}

		/// <summary>
		/// Writes maxtime, cnt and uspd files. The cnt generator is the same one that CntCfg()
		/// uses, so running both methods produces that output twice.
		/// </summary>
		internal void Uchet()
		{
			try
			{
				Melnoro.CfgFiles.MaxtimeIni.MaxtimeIni maxtimeIni = new Melnoro.CfgFiles.MaxtimeIni.MaxtimeIni();
				base.FilesAddRange(maxtimeIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "рассписания СОЕВ");
			}
			try
			{
				Melnoro.CfgFiles.CntCfg.CntCfg cntCfg = new Melnoro.CfgFiles.CntCfg.CntCfg();
				base.FilesAddRange(cntCfg.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "параметров СЭЭ");
			}
			try
			{
				Melnoro.CfgFiles.UspdIni.UspdIni uspdIni = new Melnoro.CfgFiles.UspdIni.UspdIni();
				base.FilesAddRange(uspdIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "сбора СЭЭ");
			}
		}

		/// <summary>
		/// Runs only when WriteAccsrvIni is set. The flag-gated methods that follow (LinkIni,
		/// GodblessIni, Sysinit, ArchIni, PrdataIni) use the same pattern.
		/// </summary>
		internal void AccsrvIni()
		{
			if (this._settings.WriteAccsrvIni)
			{
				try
				{
					Melnoro.CfgFiles.AccsrvIni.AccsrvIni accsrvIni = new Melnoro.CfgFiles.AccsrvIni.AccsrvIni();
					base.FilesAddRange(accsrvIni.FromModel(base.Kp, base.Dir));
				}
				catch (System.Exception value)
				{
					base.NewProblemSave(value, "трафика СЭЭ");
				}
			}
		}

		internal void LinkIni()
		{
			if (this._settings.WriteLinkIni)
			{
				try
				{
					Melnoro.CfgFiles.LinkIni.LinkIni linkIni = new Melnoro.CfgFiles.LinkIni.LinkIni();
					base.FilesAddRange(linkIni.FromModel(base.Kp, base.Dir));
				}
				catch (System.Exception value)
				{
					base.NewProblemSave(value, "каналов связи ИВК");
				}
			}
		}

		internal void GodblessIni()
		{
			if (this._settings.WriteGodblessIni)
			{
				try
				{
					Melnoro.CfgFiles.GodblessIni.GodblessIni godblessIni = new Melnoro.CfgFiles.GodblessIni.GodblessIni();
					base.FilesAddRange(godblessIni.FromModel(base.Kp, base.Dir));
				}
				catch (System.Exception value)
				{
					base.NewProblemSave(value, "сервиса запуска программ");
				}
			}
		}

		internal void PrvIni()
		{
			try
			{
				Melnoro.CfgFiles.PrvIni.PrvIni prvIni = new Melnoro.CfgFiles.PrvIni.PrvIni();
				base.FilesAddRange(prvIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "прав каналов");
			}
		}

		internal void Uspd_EmbIni()
		{
			try
			{
				Melnoro.CfgFiles.EmbIni.EmbIni embIni = new Melnoro.CfgFiles.EmbIni.EmbIni();
				base.FilesAddRange(embIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "входов ТС УСПД");
			}
		}

		internal void Sysinit()
		{
			if (this._settings.WriteSysinit)
			{
				try
				{
					Melnoro.CfgFiles.Etc.Sysinit sysinit = new Melnoro.CfgFiles.Etc.Sysinit();
					base.FilesAddRange(sysinit.FromModel(base.Kp, base.Dir));
				}
				catch (System.Exception value)
				{
					base.NewProblemSave(value, "параметров системы");
				}
			}
		}

		/// <summary>
		/// ConfigDat.FromModel returns a single path, so it uses Files.Add instead of
		/// FilesAddRange.
		/// </summary>
		internal void ConfigDat()
		{
			try
			{
				Melnoro.CfgFiles.ConfigDat.ConfigDat configDat = new Melnoro.CfgFiles.ConfigDat.ConfigDat();
				base.Files.Add(configDat.FromModel(base.Kp, base.Dir, false));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "дерева объектов");
			}
		}

		/// <summary>
		/// Copies template files by name into the TM folder. filesrv.ini and updater.ini are copied
		/// first in every call, then each name in files. With no arguments, only those two are
		/// copied.
		/// </summary>
		internal void Templates(params string[] files)
		{
			// These copies are not inside a try block, so an exception from a copy reaches the
			// caller.
			base.FilesAddNotNull(ConfigurationFromFolderFiles.CopyToFolderTM_ByName("filesrv.ini", base.Dir));
			base.FilesAddNotNull(ConfigurationFromFolderFiles.CopyToFolderTM_ByName("updater.ini", base.Dir));
			foreach (string text in files)
			{
				base.FilesAddNotNull(ConfigurationFromFolderFiles.CopyToFolderTM_ByName(text, base.Dir));
			}
			if (this._settings.WriteHardwareIni)
			{
				try
				{
					// hardware.ini is built from the template's lines. When FileLinesByName
					// returns null, no hardware file is written and no problem is recorded.
					string[] array2 = FolderFiles.FileLinesByName("hardware.ini");
					if (array2 != null)
					{
						Melnoro.CfgFiles.HardwareIni.HardwareIni hardwareIni = new Melnoro.CfgFiles.HardwareIni.HardwareIni();
						base.FilesAddRange(hardwareIni.FromModel(base.Kp, base.Dir, array2));
					}
				}
				catch (System.Exception value)
				{
					base.NewProblemSave(value, "интерфейсов контроллера");
				}
			}
		}

		/// <summary>
		/// Builds two packages: the settings package setsmp02.uf and the data package udmp2.uf.
		/// udmp2.uf is filled in two stages, and calculate.csv is then taken out of it as a
		/// separate file.
		/// </summary>
		internal void Mp04_Modules()
		{
			UfTmMp04 ufTmMp = new UfTmMp04("/TM/setsmp02.uf");
			UfTmMp04 pkg = new UfTmMp04("/TM/udmp2.uf");
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /KPR/BASE/CFG/setsmp02.uf");
				SetsTMuf setsTMuf = new SetsTMuf();
				setsTMuf.FromModel(base.Kp, ufTmMp);
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "модулей телемеханики (уставки)");
			}
			// The settings package is passed to the view before the data package is filled; it is
			// saved only at the end.
			ufTmMp.PackageSaveToView(base.Dir);
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /TM/udmp2.uf. Модули телемеханики");
				MpSetsTMcsv mpSetsTMcsv = new MpSetsTMcsv();
				mpSetsTMcsv.FromModel(base.Kp, pkg);
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "модулей телемеханики");
			}
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /TM/udmp2.uf. Расчетные каналы ТМ");
				// CalculateCsv adds its entry to the same pkg that MpSetsTMcsv filled, so pkg must
				// still be open here and not yet saved.
				CalculateCsv.FromModel(base.Kp, pkg);
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "расчетных каналов ТМ");
			}
			pkg.PackageSaveToView(base.Dir);
			try
			{
				Melnoro.CfgFiles.CanIni.CanIni canIni = new Melnoro.CfgFiles.CanIni.CanIni();
				base.FilesAddRange(canIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "каналов CAN");
			}
			try
			{
				// Reads back the calculate.csv entry that CalculateCsv put into pkg. When there is
				// no such entry (null), nothing is written or listed.
				byte[] file = pkg.GetFile("calculate.csv");
				if (file != null)
				{
					// Writes the raw bytes straight to disk with File.WriteAllBytes instead of
					// going through a package save.
					System.IO.File.WriteAllBytes(base.Dir.CombineWin("/TM/calculate.csv"), file);
					base.Files.Add("/TM/calculate.csv");
				}
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "конфигурации рассчетных каналов задачи ТМ");
			}
			try
			{
				// Both packages are saved in one try block: if saving udmp2.uf throws, setsmp02.uf
				// is not saved and only the one problem is recorded.
				if (pkg.SavePackage(base.Dir.CombineWin(pkg.Filename)))
				{
					base.Files.Add(pkg.Filename);
				}
				if (ufTmMp.SavePackage(base.Dir.CombineWin(ufTmMp.Filename)))
				{
					base.Files.Add(ufTmMp.Filename);
				}
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "пакета конфигурации задачи ТМ");
			}
		}

		internal void IeccfgIni()
		{
			try
			{
				Melnoro.CfgFiles.IeccfgIni.IeccfgIni ieccfgIni = new Melnoro.CfgFiles.IeccfgIni.IeccfgIni();
				base.FilesAddRange(ieccfgIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "выходов ДТУ телемеханики");
			}
		}

		/// <summary>
		/// Runs only when WriteHotserverIni is set and the model has hot reserve active; if either
		/// is false, nothing is written.
		/// </summary>
		internal void Mp04_HotserverIni()
		{
			if (this._settings.WriteHotserverIni && base.Kp.HotReserveActive)
			{
				try
				{
					Melnoro.CfgFiles.HotserverIni.HotserverIni hotserverIni = new Melnoro.CfgFiles.HotserverIni.HotserverIni();
					base.FilesAddRange(hotserverIni.FromModel(base.Kp, base.Dir));
				}
				catch (System.Exception value)
				{
					base.NewProblemSave(value, "горячего резервирования");
				}
			}
		}

		internal void Mp04_JcdIni()
		{
			ControllerMP04 control;
			// The panel check runs only when the controller is of the MP type, because && skips it
			// otherwise. A controller that is not MP, or an MP controller with no operator panels,
			// gets no jcd file.
			if (base.Kp.IsMPControllerType(out control) && control.GetPanelsOperator().Any())
			{
				try
				{
					Melnoro.CfgFiles.JcdIni.JcdIni jcdIni = new Melnoro.CfgFiles.JcdIni.JcdIni();
					base.FilesAddRange(jcdIni.FromModel(base.Kp, base.Dir));
				}
				catch (System.Exception value)
				{
					base.NewProblemSave(value, "панели оператора");
				}
			}
		}

		internal void Mp04_InEventIni()
		{
			try
			{
				Melnoro.CfgFiles.InEventIni.InEventIni inEventIni = new Melnoro.CfgFiles.InEventIni.InEventIni();
				base.FilesAddRange(inEventIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "событий контроллера");
			}
		}

		internal void UchetCsv()
		{
			Melnoro.CfgFiles.UchetCsv.UfUchet pkg = new Melnoro.CfgFiles.UchetCsv.UfUchet("/TM/uduchet.uf");
			try
			{
				LogManager.GetCurrentClassLogger().Info("Формируем файл /TM/uduchet.uf");
				Melnoro.CfgFiles.UchetCsv.SetsUchetCsv setsUchetCsv = new Melnoro.CfgFiles.UchetCsv.SetsUchetCsv();
				setsUchetCsv.FromModel(base.Kp, pkg);
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "параметров обработки СЭЭ");
			}
			pkg.PackageSaveToView(base.Dir);
			try
			{
				if (pkg.SavePackage(base.Dir.CombineWin(pkg.Filename)))
				{
					base.Files.Add(pkg.Filename);
				}
			}
			catch (System.Exception e)
			{
				base.NewProblemSave(e, "параметров пакета СЭЭ");
			}
		}

		/// <summary>
		/// Computes storage figures on Kp in place and writes no file. It shares the WriteEventsIni
		/// flag with EventsIni, so both run or both are skipped. Failures go to NewProblemLoad, not
		/// NewProblemSave.
		/// </summary>
		internal void StorageCalculate()
		{
			if (!this._settings.WriteEventsIni)
			{
				return;
			}
			try
			{
				new Melnoro.Model.KP.Controllers.StorageCalculate(base.Kp).Calculate();
			}
			catch (System.Exception value)
			{
				base.NewProblemLoad(value, "объема данных");
			}
		}

		internal void EventsIni()
		{
			if (!this._settings.WriteEventsIni)
			{
				return;
			}
			try
			{
				Melnoro.CfgFiles.EventsIni.EventsIni eventsIni = new Melnoro.CfgFiles.EventsIni.EventsIni();
				base.FilesAddRange(eventsIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "очереди данных");
			}
		}

		internal void ArchIni()
		{
			if (this._settings.WriteArchIni)
			{
				try
				{
					Melnoro.CfgFiles.ArchIni.ArchIni archIni = new Melnoro.CfgFiles.ArchIni.ArchIni();
					base.FilesAddRange(archIni.FromModel(base.Kp, base.Dir));
				}
				catch (System.Exception value)
				{
					base.NewProblemSave(value, "архивов");
				}
			}
		}

		internal void PrdataIni()
		{
			if (this._settings.WritePrdataIni)
			{
				try
				{
					Melnoro.CfgFiles.PrdataIni.PrdataIni prdataIni = new Melnoro.CfgFiles.PrdataIni.PrdataIni();
					base.FilesAddRange(prdataIni.FromModel(base.Kp, base.Dir));
				}
				catch (System.Exception value)
				{
					base.NewProblemSave(value, "программы обработки данных");
				}
			}
		}

		/// <summary>
		/// The two files have separate flags and separate try blocks. orderByValue is passed only
		/// to the rducfg generator, and that generator is always called in its old format
		/// (isNewRduCfg false).
		/// </summary>
		internal void AddressingIni(bool orderByValue)
		{
			if (this._settings.WriteRducfgIni)
			{
				try
				{
					Melnoro.CfgFiles.RducfgIni.RducfgIni rducfgIni = new Melnoro.CfgFiles.RducfgIni.RducfgIni();
					base.FilesAddRange(rducfgIni.FromModelOld(base.Kp, base.Dir, orderByValue, isNewRduCfg: false));
				}
				catch (System.Exception value)
				{
					base.NewProblemSave(value, "поканальных адресов данных");
				}
			}
			if (this._settings.WriteAddrconvIni)
			{
				try
				{
					Melnoro.CfgFiles.AddrconvIni.AddrconvIni addrconvIni = new Melnoro.CfgFiles.AddrconvIni.AddrconvIni();
					base.FilesAddRange(addrconvIni.FromModel(base.Kp, base.Dir));
				}
				catch (System.Exception value)
				{
					base.NewProblemSave(value, "адресов объектов информации");
				}
			}
		}

		internal void RdulogIni()
		{
			try
			{
				Melnoro.CfgFiles.Rdulog.RdulogIni rdulogIni = new Melnoro.CfgFiles.Rdulog.RdulogIni();
				base.FilesAddRange(rdulogIni.FromModel(base.Kp, base.Dir));
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "поканальной выдачи данных");
			}
		}

		/// <summary>
		/// Decides whether trdt.ini is copied without looking at the WriteGodblessIni flag.
		/// </summary>
		internal void TrdtIni()
		{
			try
			{
				// trdt runs only where godbless starts it (OM channels with the teletraining task);
				// its settings come from the trdt.ini template, like the other template files.
				Melnoro.CfgFiles.GodblessIni.GodblessIni godblessIni = new Melnoro.CfgFiles.GodblessIni.GodblessIni();
				// The list of paths this returns is ignored; the godbless model is built here only
				// so that ExistProcess can be queried.
				godblessIni.FromModel(base.Kp, base.Dir);
				if (godblessIni.ExistProcess(ProcessQnx.ProcessTrdt))
				{
					base.FilesAddNotNull(ConfigurationFromFolderFiles.CopyToFolderTM_ByName("trdt.ini", base.Dir));
				}
			}
			catch (System.Exception value)
			{
				base.NewProblemSave(value, "тренажёра");
			}
		}

		/// <summary>
		/// netstart needs its template. When FileLinesByName returns null, neither Netstart nor
		/// NetstartGates runs. There is no try block, so generator exceptions reach the caller.
		/// </summary>
		internal void Netstart()
		{
			string[] array = FolderFiles.FileLinesByName("netstart");
			if (array != null)
			{
				IEnumerable<string> items = new Melnoro.CfgFiles.Netstart.Netstart().FromModel(base.Kp, base.Dir, array);
				IEnumerable<string> items2 = new Melnoro.CfgFiles.Netstart.NetstartGates().FromModel(base.Kp, base.Dir);
				base.FilesAddRange(items);
				base.FilesAddRange(items2);
			}
		}

		/// <summary>
		/// Same as Netstart, except the main netstart content is built only for the given kit
		/// through FromModelOnlyFor. The gates part is still built from the whole model.
		/// </summary>
		internal void NetstartFor(KitNumber kit)
		{
			string[] array = FolderFiles.FileLinesByName("netstart");
			if (array != null)
			{
				IEnumerable<string> items = new Melnoro.CfgFiles.Netstart.Netstart().FromModelOnlyFor(base.Kp, kit, base.Dir, array);
				IEnumerable<string> items2 = new Melnoro.CfgFiles.Netstart.NetstartGates().FromModel(base.Kp, base.Dir);
				base.FilesAddRange(items);
				base.FilesAddRange(items2);
			}
		}
	}
}
