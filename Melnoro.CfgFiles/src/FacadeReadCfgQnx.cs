// ReSharper disable CheckNamespace


using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.AsutpCsv;
using Melnoro.CfgFiles.Common.IEDCsv;
using Melnoro.CfgFiles.Common.TM_csv_udmp2uf;
using Melnoro.CfgFiles.Common.TM_МП_Setsmp02uf;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.GodblessIni;
using Melnoro.CfgFiles.LogpathIni;
using Melnoro.CfgFiles.MaxtimeIni;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.Iec870;
using Melnoro.Model.Iec870.Uchet;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Strings;

namespace Melnoro.CfgFiles {
  internal class FacadeReadCfgQnx : FacadeCfgCommon {
    public FacadeReadCfgQnx(string dir, Controller kp) : base(dir, kp)
    {
    }

    /// <summary>
    /// Сервис загрузки процессов
    /// </summary>
    /// <returns></returns>
    internal GodblessIni.GodblessIni GodblessIni()
    {
      // The object is returned even when loading failed, so callers get a possibly empty instance,
      // never null.
      GodblessIni.GodblessIni godblessIni = new GodblessIni.GodblessIni();
      try {
        godblessIni.ToModel(Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "сервиса запуска программ");
      }
      return godblessIni;
    }

    /// <summary>
    /// Пути отладки
    /// </summary>
    public void LogpathIni()
    {
      try {
        new LogpathIni.LogpathIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "пути отладки");
      }
    }

    /// <summary>
    /// Входы ТС УСПД
    /// </summary>
    public void Uspd_EmbIni()
    {
      try {
        new EmbIni.EmbIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "входов ТС УСПД");
      }
    }

    /// <summary>
    /// ConfigIni - Параметры контроллера
    /// </summary>
    public void ConfigIni()
    {
      try {
        ConfigIni.ConfigIni config = new ConfigIni.ConfigIni();
        // Disk info is read only when the main config parsed successfully.
        if (config.ToModel(Kp, Dir))
          config.ToModelDiskInfo(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "параметров контроллера");
      }
    }

    /// <summary>
    /// Сетевые настройки
    /// </summary>
    public void Netstart()
    {
      try {
        // Both readers share one try, so if Netstart throws, the gates are not read.
        new Netstart.Netstart().ToModel(Kp, Dir);
        new Netstart.NetstartGates().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "сетевых настроек");
      }
    }

    /// <summary>
    /// ConfigDat - Параметры контроллера
    /// </summary>
    /// <returns>Если прочитано config.dat - то меняет тип контроллера на физический и возвращает его; в противном случае возвращает null</returns>
    public Controller ConfigDat(bool useConfigDat)
    {
      // The short-circuit order means config.dat.arh is checked only when useConfigDat is set, and
      // the file is parsed only if it exists. Unlike the other readers, this one has no try/catch,
      // so exceptions reach the caller.
      if (useConfigDat && File.Exists(ExtensionsPath.CombineWin(Dir, "/TM/config.dat.arh")) && new ConfigDat.ConfigDat().ToModel(Kp, Dir))
        return Kp = Kp.Agent.Physical;
      return null;
    }

    /// <summary>
    /// Расчет предполагаемого объема запрашиваемых данных
    /// </summary>
    public void StorageCalculate()
    {
      try {
        new Model.KP.Controllers.StorageCalculate(Kp).Calculate();
      } catch (Exception e) {
        NewProblemLoad(e, "объема данных");
      }
    }

    /// <summary>
    /// Добавить файлы зависимости accsrv
    /// </summary>
    public void AddDependencyAccsrv()
    {
      // These add only file names to the dependency list and read nothing. The same name can be
      // added by several methods.
      Files.Add("/TM/accsrv.ini");
      Files.Add("/TM/uspd.ini");
    }

    /// <summary>
    /// Добавить файлы зависимости ipse
    /// </summary>
    public void AddDependencyIpse()
    {
      Files.Add("/TM/logpath.ini");
      Files.Add("/TM/link.ini");
      Files.Add("/TM/hilink.ini");
    }

    /// <summary>
    /// Добавить файлы зависимости cntcfg
    /// </summary>
    public void AddDependencyCntCfg()
    {
      Files.Add("/TM/cnt.cfg");
    }

    /// <summary>
    /// Добавить файлы зависимости spvis
    /// </summary>
    public void AddDependencySpvis()
    {
      Files.Add("/TM/cnt.cfg");
      Files.Add("/TM/maxtime.ini");
      Files.Add("/TM/uspd.ini");
      Files.Add("/TM/uduchet.uf");
    }

    /// <summary>
    /// Добавить файлы зависимости subblocks
    /// </summary>
    public void AddDependencySubblocks()
    {
      Files.Add("/TM/calculate.csv");
      Files.Add("/TM/melnoro.tgz");
      Files.Add("/TM/utit.uf");
      Files.Add("/TM/uts3.uf");
      Files.Add("/TM/uts.uf");
      Files.Add("/TM/utu.uf");
      Files.Add("/TM/uti.uf");
      Files.Add("/TM/utii2.uf");
      Files.Add("/TM/udcp2.uf");
    }

    /// <summary>
    /// Добавить файлы зависимости msgdt
    /// </summary>
    public void AddDependencyMsgdt()
    {
      Files.Add("/TM/rdulog.ini");
      Files.Add("/TM/enlog.ini");
      Files.Add("/TM/rducfg.ini");
      Files.Add("/TM/ieccfg.ini");
    }

    /// <summary>
    /// Добавить файлы зависимости prdata
    /// </summary>
    public void AddDependencyPrdata()
    {
      Files.Add("/TM/calculate.csv");
    }

    /// <summary>
    /// Добавить файлы зависимости Teplo
    /// </summary>
    public void AddDependencyTeplo()
    {
      Files.Add("/TM/teplo.dir/teplo.ini");
      Files.Add("/TM/teplo.dir/meters.ini");
    }

    /// <summary>
    /// Добавить файлы зависимости ASUTP
    /// </summary>
    public void AddDependencyASUTP()
    {
      Files.Add("/TM/c.devs.1.csv");
      Files.Add("/TM/devs.1.csv");
      Files.Add("/InDev/asutp.ini");
    }

    /// <summary>
    /// Добавить файлы зависимости modules
    /// </summary>
    public void AddDependencyModules()
    {
      Files.Add("/TM/melnoro.tgz");
      Files.Add("/TM/in_event.ini");
      Files.Add("/TM/calculate.csv");
      Files.Add("/TM/setsmp02.uf");
      Files.Add("/TM/udmp2.uf");
    }

    /// <summary>
    /// Загрузка/удаление файла
    /// </summary>
    internal void LoadOrDeleteFile(bool isLoad, string file)
    {
      // Deletion uses only the file name under /TM, so any directory part of file is dropped. For
      // example, "/x/y.csv" deletes /TM/y.csv.
      if (isLoad)
        Files.Add(file);
      else
        DeleteFileTm(Path.GetFileName(file));
    }

    /// <summary>
    /// Рассписание СОЕВ
    /// </summary>
    public void MaxtimeIni()
    {
      try {
        new MaxtimeIni.MaxtimeIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "рассписания СОЕВ");
      }
    }

    /// <summary>
    /// UspdIni - Параметры сбора СЭЭ
    /// </summary>
    public UspdIni.UspdIni UspdIni()
    {
      try {
        UspdIni.UspdIni uspdIni = new UspdIni.UspdIni();
        // Null means either not read or failed, and only a throw is reported as a problem.
        if (uspdIni.ToModel(Kp, Dir))
          return uspdIni;
      } catch (Exception e) {
        NewProblemLoad(e, "сбора СЭЭ");
      }
      return null;
    }

    /// <summary>
    /// CntCfg - Параметры - SetUchetSpace
    /// </summary>
    /// <param name="uchetSpace"></param>
    /// <param name="defRangeUchot"></param>
    public void CntCfgUchetSpace(UchetSpace uchetSpace, bool defRangeUchot)
    {
      //if не указан диапазон учета - то попробовать загрузить cnt.cfg
      try {
        // A space passed in explicitly wins over cnt.cfg. When none is given, the fallback order
        // is cnt.cfg, then All if defRangeUchot, then Enabled. Kp.Accounting.UchetSpace therefore
        // never ends up Unknown unless an exception occurs.
        if (uchetSpace != UchetSpace.Unknown)
          Kp.Accounting.UchetSpace = uchetSpace;
        else {
          UchetSpace spaceUchet = new CntCfg.CntCfg().GetUchetSpace(Dir);
          if (spaceUchet == UchetSpace.Unknown && defRangeUchot)
            spaceUchet = UchetSpace.All;
          if (spaceUchet == UchetSpace.Unknown)
            spaceUchet = UchetSpace.Enabled;
          Kp.Accounting.UchetSpace = spaceUchet;
        }
      } catch (Exception e) {
        NewProblemLoad(e, "параметров СЭЭ");
      }
    }

    /// <summary>
    /// Входы ТС и ТИ контроллера
    /// </summary>
    public void Uspd_UtstiiCfg()
    {
      try {
        new UtstiiCfg.UtstiiCfg().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "входов ТС/ТИИ контроллера");
      }
    }

    /// <summary>
    /// Получить файлы из конфигурации ИУ и добавить файлы в пакет согласно значению флага addToPackage
    /// </summary>
    /// <param name="separateCsvFiles">Список файлов csv - как ед. конфигов</param>
    /// <param name="addToPackage">true: добавить все обработанные файлы в пакет; false - добавить в список файлов</param>
    /// <returns>пакет с файлами of "/TM/devs.1.csv", "/TM/c.devs.1.csv"</returns>
    public IPackage AsutpFilesDevices(IList<string> separateCsvFiles, bool addToPackage)
    {
      CsvPackage package = new CsvPackage();
      // If adding the files fails, the problem is reported and the package continues empty or
      // partial. The device lists below are still extracted from it.
      try {
        AddToPackage(package, new [] { "/TM/devs.1.csv", "/TM/c.devs.1.csv" });
      } catch (Exception e) {
        NewProblemLoad(e, "пакета конфигурации ИУ");
      }
      // Copies the caller's list so that appending found files never modifies separateCsvFiles. A
      // null separateCsvFiles throws here, outside any catch.
      List<string> files = separateCsvFiles.ToList();
      SetsIUcsv iuCsv = new SetsIUcsv();
      try {
        files.AddRange(iuCsv.FilesDevices(Kp, package));
      } catch (Exception e) {
        NewProblemLoad(e, "списка устройств ИУ");
      }
      try {
        files.AddRange(iuCsv.FileDevicesByCenter(package).ToArray());
      } catch (Exception e) {
        NewProblemLoad(e, "списка устройств ИУ по каналам");
      }
      try {
        // The HashSet removes duplicate names before they enter the package. The Files list path
        // below receives the list as it is, duplicates included.
        if (addToPackage) {
          HashSet<string> set = new HashSet<string>();
          files.ForEach(f => set.Add(f));
          AddToPackage(package, set);
        } else {
          FilesAddRange(files);
        }
      } catch (Exception e) {
        NewProblemLoad(e, "списка устройств ИУ");
      }
      return package;
    }

    /// <summary>
    /// SetsModules - MP04 - конфигурация модулей from devs.ph.csv
    /// </summary>
    public IPackage Mp04_SetsModules(IPackage packageTm)
    {
      MpSetsTMcsv mp = new MpSetsTMcsv();
      bool loadUfTmMp04 = false, loadUfDevicesMp04 = false;
      UfTmMp04 ufUsetka = new UfTmMp04("/TM/setsmp02.uf");
      UfTmMp04 ufTmMp04 = new UfTmMp04("/TM/udmp2.uf");
      try {
        loadUfTmMp04 = ufUsetka.LoadPackage(ExtensionsPath.CombineWin(Dir, ufUsetka.Filename));
        loadUfDevicesMp04 = ufTmMp04.LoadPackage(ExtensionsPath.CombineWin(Dir, ufTmMp04.Filename));
      } catch (Exception e) {
        NewProblemLoad(e, "пакета конфигурации телемеханики");
      }
      ufUsetka.PackageSaveToView(Dir);
      ufTmMp04.PackageSaveToView(Dir);
      // The model is built only when both uf packages loaded. Both packages are still saved to
      // view above, even on failure. The devices package is returned in every case, so callers
      // always get a non-null package.
      if (!loadUfTmMp04 || !loadUfDevicesMp04)
        return ufTmMp04;

      // Stays null if sensor types fail to load, and the setpoint and module steps below still run
      // with null.
      IList<Sensor> titTm = null;
      try {
        titTm = mp.ToModelSensorsTit(Kp, packageTm, ufTmMp04, NewProblemLoad, FixProblemLoad);
      } catch (Exception e) {
        NewProblemLoad(e, "типов датчиков телемеханики");
      }

      // Setpoints are applied before modules, and both use the same titTm list.
      try {
        new SetsTMuf().ToModel(Kp, ufUsetka, titTm, CalculateCsv.LoadOrderDevicesByDTSElements(ufTmMp04));
      } catch (Exception e) {
        NewProblemLoad(e, "модулей телемеханики (уставки)");
      }

      try {
        mp.ToModel(Kp, ufTmMp04, titTm);
      } catch (Exception e) {
        NewProblemLoad(e, "модулей телемеханики");
      }
      return ufTmMp04;
    }

    /// <summary>
    /// InEventIni Mp04
    /// </summary>
    public void Mp04_InEventIni()
    {
      try {
        new InEventIni.InEventIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "событий контроллера");
      }
    }

    /// <summary>
    /// Cp2_SetsSubbloks
    /// </summary>
    public IPackage Cp2_SetsSubbloks()
    {
      bool loadUfTmCp2 = false;
      TM_csv_udcp2uf.Ufcp2 tmUfCp2 = new TM_csv_udcp2uf.Ufcp2("/TM/udcp2.uf");
      try {
        loadUfTmCp2 = tmUfCp2.LoadPackage(ExtensionsPath.CombineWin(Dir, tmUfCp2.Filename));
      } catch (Exception e) {
        NewProblemLoad(e, "пакета конфигурации телемеханики");
      }
      tmUfCp2.PackageSaveToView(Dir);
      // As with MP04, nothing goes into the model unless udcp2.uf loaded, but the package is still
      // saved to view and returned.
      if (!loadUfTmCp2)
        return tmUfCp2;

      IList<Sensor> titTm = null;
      udcp2uf.CpSetsTMcsv tmCsvCp2 = new Melnoro.CfgFiles.udcp2uf.CpSetsTMcsv();
      try {
        titTm = tmCsvCp2.ToModelSensorsTit(Kp, Dir, NewProblemLoad, FixProblemLoad);
      } catch (Exception e) {
        NewProblemLoad(e, "типов датчиков телемеханики");
      }

      try {
        new Melnoro.CfgFiles.udcp2uf.CP_SetsUf().ToModel(Kp, Dir, titTm);
      } catch (Exception e) {
        NewProblemLoad(e, "субблоков телемеханики (уставки)");
      }

      try {
        tmCsvCp2.ToModel(Kp, Dir, titTm);
      } catch (Exception e) {
        NewProblemLoad(e, "субблоков телемеханики");
      }
      return tmUfCp2;
    }

    /// <summary>
    /// Трафик соединений СЭЭ
    /// </summary>
    public void AccsrvIni()
    {
      try {
        new AccsrvIni.AccsrvIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "трафика СЭЭ");
      }
    }

    /// <summary>
    /// Параметры системы
    /// </summary>
    public void Sysinit()
    {
      try {
        Etc.Sysinit bat = new Etc.Sysinit();
        bat.ToModelUserinit(Kp, Dir);
        // Sysinit is the fallback, read only when appinit is not read. Userinit is always
        // attempted first.
        if (!bat.ToModelAppinit(Kp, Dir))
          bat.ToModelSysinit(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "параметров системы");
      }
    }

    /// <summary>
    /// EventsIni
    /// </summary>
    public void EventsIni()
    {
      try {
        new EventsIni.EventsIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "очереди данных");
      }
    }

    /// <summary>
    /// ArchIni
    /// </summary>
    public void ArchIni()
    {
      try {
        new ArchIni.ArchIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "архивов");
      }
    }

    /// <summary>
    /// RdulogIni
    /// </summary>
    public void RdulogIni()
    {
      try {
        new Rdulog.RdulogIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "поканальной выдачи данных");
      }
    }

    /// <summary>
    /// EnlogIni
    /// </summary>
    public void EnlogIni()
    {
      try {
        new EnlogIni.EnlogIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "отладки сервисов контроллера");
      }
    }

    /// <summary>
    /// Панель оператора
    /// </summary>
    public void Mp04_JcdIni()
    {
      try {
        new JcdIni.JcdIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "панели оператора");
      }
    }

    public void Mp04_HotserverIni()
    {
      try {
        new HotserverIni.HotserverIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "горячего резервирования");
      }
    }

    /// <summary>
    /// Адреса объектов информации
    /// </summary>
    public void AddrconvIni()
    {
      try {
        new AddrconvIni.AddrconvIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "адресов объектов информации");
      }
    }

    /// <summary>
    /// Поканальные адреса данных
    /// </summary>
    public void RducfgIni()
    {
      try {
        // The same flag sets the stored capability and tells the rducfg parser which format to
        // expect, so both stay in agreement.
        bool checkRdu = CheckNewRduCfg(Dir);
        Kp.SetStoredCapabilities(checkRdu, KP_Capabilities.CP_HasActivePowerSliceIntegrate);
        new RducfgIni.RducfgIni().ToModel(Kp, Dir, checkRdu);
      } catch (Exception e) {
        NewProblemLoad(e, "поканальных адресов данных");
      }
    }

    /// <summary>
    /// Проверит, загружены ли новые конфиги rducfg
    /// (если они есть в /ram/support)
    /// </summary>
    public bool CheckNewRduCfg(string _dir)
    {
      // Any read failure gives false, meaning the older rducfg format, and is not reported as a
      // load problem.
      try {
        string supportFile = ExtensionsPath.CombineWin(_dir, "/ram/support");
        if (!File.Exists(supportFile))
          return false;

        // Matches only a whole line equal to MSGDT.RDUCFG, case-sensitive with no trimming, not a
        // substring.
        if (File.ReadAllLines(supportFile).Contains("MSGDT.RDUCFG")) {
          return true;
        }
      }
      catch (Exception) {
        return false;
      }

      return false;
    }

    /// <summary>
    /// Выходы ДТУ
    /// </summary>
    public void IeccfgIni()
    {
      try {
        new IeccfgIni.IeccfgIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "выходов ДТУ");
      }
    }

    /// <summary>
    /// Заполнить модель для списка параметров телемеханики
    /// </summary>
    public void TmInOutCsv(IPackage package)
    {
      try {
        new Melnoro.CfgFiles.Common.TM_csv.TmInOutCsv().ToModel(Kp, package);
      } catch (Exception e) {
        NewProblemLoad(e, "списка параметров телемеханики");
      }
    }

    /// <summary>
    /// Заполнить модель для списка параметров КП
    /// </summary>
    public void KpInOutCsv(IPackage package)
    {
      try {
        new Melnoro.CfgFiles.Common.TM_csv.KpInOutCsv().ToModel(Kp, package);
      } catch (Exception e) {
        NewProblemLoad(e, "списка параметров контроллера");
      }
    }

    /// <summary>
    /// Программа сбора ИУ
    /// </summary>
    public void AsutpIni()
    {
      try {
        new Common.AsutpIni.AsutpIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "программы сбора ИУ");
      }
    }

    /// <summary>
    /// Конфигурация устройств ИУ на линиях передачи данных
    /// </summary>
    /// <param name="iuCsv"></param>
    /// <param name="iedDevices">список устройств ИУ: только iу</param>
    /// <param name="package">пакет с файлами device settings /TM/setsdevs.1.csv</param>
    public void AsutpCsv(SetsIUcsv iuCsv, ICollection<InfoDevice> iedDevices, IPackage package)
    {
      try {
        iuCsv.ToModel(Kp, package, iedDevices);
      } catch (Exception e) {
        NewProblemLoad(e, "параметров ИУ");
      }
    }

    /// <summary>
    /// Заполнить модель для LinkIni
    /// </summary>
    /// <returns></returns>
    public LinkIni.LinkIni LinkIni()
    {
      LinkIni.LinkIni link = new LinkIni.LinkIni();
      try {
        // Modem config file names are collected even if parsing link.ini below fails.
        FilesAddRange(link.GetListFilesConfigModem(Kp, Dir));
      } catch (Exception e) {
        NewProblemLoad(e, "модемов");
      }
      try {
        // Returns null both when ToModel reports false and when it throws, so callers must check
        // for null.
        if (link.ToModel(Kp, Dir))
          return link;
      } catch (Exception e) {
        NewProblemLoad(e, "каналов связи ИВК");
      }
      return null;
    }

    public void HiLinkIniMaskDozedCurr()
    {
      try {
        new LinkIni.LinkIni().MaskDozedCurr(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "каналов связи ИВК");
      }
    }

    /// <summary>
    /// Проставить скорости CAN в модулях
    /// </summary>
    public void Mp04_BaudratesCAN(IPackage package, int iuBaudrateCan1, int iuBaudrateCan2)
    {
      MpSetsTMcsv mp = new MpSetsTMcsv();
      try {
        mp.ToModelCan(package);
      } catch (Exception e) {
        NewProblemLoad(e, "вычисляемых измерений");
      }
      // Rates are read even if ToModelCan threw, so whatever mp holds then is still applied.
      var can1 = mp.BaudrateCan1;
      var can2 = mp.BaudrateCan2;
      // Only CAN1 and CAN2 get a rate; any other SelectInterface value leaves the interface
      // unchanged.
      foreach (InterfaceCAN can in Kp.Interfaces<InterfaceCAN>()) {
        if (can.SelectInterface == KP_Interface.CAN1)
          SetCanBaudrate(can, can1, iuBaudrateCan1);
        else if (can.SelectInterface == KP_Interface.CAN2)
          SetCanBaudrate(can, can2, iuBaudrateCan2);
      }
    }

    /// <summary>
    /// Picks one rate from two sources. Modules prefer the first rate and meters the second, and
    /// each falls back to the other when its own is 0 or negative. Example: baudrate1=0,
    /// baudrate2=125 gives 125 for either kind. If both are 0 or less, the baudrate is left
    /// unchanged.
    /// </summary>
    void SetCanBaudrate(InterfaceCAN can, int baudrate1, int baudrate2)
    {
      if (baudrate1 > 0 || baudrate2 > 0) {
        // Module agents are checked first, so a CAN line with both modules and meters takes the
        // module rule.
        if (can.Agents().Any(l => l is Model.KP.AgentModule)) {
          can.Baudrate = baudrate1 > 0 ? baudrate1 : baudrate2;
          return;
        }
        if (can.Agents().Any(m => m is AgentMeter)) {
            can.Baudrate = baudrate2 > 0 ? baudrate2 : baudrate1;
          return;
        }
        // A line with neither modules nor meters uses the same preference as modules.
        can.Baudrate = baudrate1 > 0 ? baudrate1 : baudrate2;
      }
    }

    /// <summary>
    /// Адреса объектов информации --iec870--- not project
    /// </summary>
    public void IecdefsIni() {
    }

    /// <summary>
    /// Собрать устройства ИУ (типы устройств ИУ)
    /// Мutable list
    /// </summary>
    public List<IEDDeviceCsv.InfoDevice> DevIedCsv(IPackage package)
    {
      try {
        // Null on failure, while LoadInfoUchet and MergeDevices return empty collections, so
        // callers must handle both.
        return new IEDDeviceCsv().LoadInfoDevices(package);
      } catch (Exception e) {
        NewProblemLoad(e, "списка ИУ");
      }
      return null;
    }

    /// <summary>
    /// Собрать устройства по конфигу СЭЭ: iee
    /// </summary>
    public IEnumerable<InfoCEE> LoadInfoUchet(List<IEDDeviceCsv.InfoDevice> typeDevices, CntCfg.CntCfg wrapper)
    {
      try {
        return wrapper.LoadInfoDevices(Dir, typeDevices);
      } catch (Exception e) {
        NewProblemLoad(e, "параметров СЭЭ");
      }
      // Returns an empty sequence rather than null so callers can enumerate without a check.
      return Enumerable.Empty<InfoCEE>();
    }

    /// <summary>
    /// Загрузить СЭЭ - cntcfg и параметры учета
    /// </summary>
    public void Uchet(CntCfg.CntCfg cntCfg, ICollection<InfoDevice> ceeDevices)
    {
      try {
        cntCfg.ToModel(Kp, ceeDevices);
      } catch (Exception e) {
        NewProblemLoad(e, "параметров СЭЭ");
      }

      //параметры обработки СЭЭ
      if (ceeDevices != null && ceeDevices.Any()) {
        UchetCsv.UfUchet packageUchet = new UchetCsv.UfUchet("/TM/uduchet.uf");
        try {
          packageUchet.LoadPackage(ExtensionsPath.CombineWin(Dir, packageUchet.Filename));
        } catch (Exception e) {
          NewProblemLoad(e, "пакета конфигурации СЭЭ");
        }
        try {
          new UchetCsv.SetsUchetCsv().ToModel(Kp, packageUchet);
        } catch (Exception e) {
          NewProblemLoad(e, "параметров обработки СЭЭ");
        }
      }
    }

    /// <summary>
    /// Конфигурация параметров VAL: или CAL: или CAU:
    /// </summary>
    public void CommonCalculateCsv(IPackage package)
    {
      // The calculations are still applied when loading the package failed.
      try {
        CalculateCsv.LoadPackageCalculateCsv(package, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "пакета конфигурации телемеханики");
      }
      try {
        CalculateCsv.ToModelCalculates(Kp, package);
      } catch (Exception e) {
        NewProblemLoad(e, "вычисляемых измерений");
      }
    }

    /// <summary>
    /// Загрузить права каналов ИВК
    /// </summary>
    public void PrvIni()
    {
      try {
        new PrvIni.PrvIni().ToModel(Kp, Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "прав каналов ИВК");
      }
    }

    /// <summary>
    /// Проверить СЭЭ на старый (true) или новый формат (false)
    /// </summary>
    /// <returns></returns>
    public bool IsExistCee()
    {
      // A read error is reported and then treated as the new format, false.
      try {
        return new CntCfg.CntCfg().IsExistCEE(Dir);
      } catch (Exception e) {
        NewProblemLoad(e, "параметров СЭЭ");
      }
      return false;
    }

    /// <summary>
    /// Получить файлы из конфиурации ККМ
    /// </summary>
    /// <returns>пакет с файлами of "/TM/devs.ied.csv", "/TM/inout.kp.csv", "/TM/inout.tm.csv"</returns>
    public IPackage GetMelnoroTgz()
    {
      TgzPackage package = new TgzPackage("/TM/melnoro.tgz");
      try {
        // When melnoro.tgz is missing or unreadable, the three csv files are added separately
        // instead. Only a loaded archive is saved to view.
        if (package.LoadPackage(ExtensionsPath.CombineWin(Dir, package.Filename)))
          package.PackageSaveToView(Dir);
        else
          AddToPackage(package, new[] { "/TM/devs.ied.csv", "/TM/inout.kp.csv", "/TM/inout.tm.csv" });
      } catch (Exception e) {
        NewProblemLoad(e, "пакета конфигурации ККМ");
      }
      return package;
    }

    /// <summary>
    /// Удаление файла /TM/
    /// </summary>
    void DeleteFileTm(string file)
    {
      base.DeleteFile(ExtensionsPath.CombineWin(Dir, "/TM"), file);
    }

    void AddToPackage(IPackage package, IEnumerable<string> files)
    {
      package.AddFilesToPackage(Dir, files);
    }

    public ICollection<InfoDevice> MergeDevices(ICollection<InfoIED> iedDevices, ICollection<InfoCEE> ceeDevices)
    {
      try {
        return TemplatesDevice.MergeDevices(iedDevices, ceeDevices);
      } catch (Exception e) {
        NewProblemLoad(e, "слияния устройств");
      }
      // Returns an empty list on failure so later steps get no null.
      return new List<InfoDevice>();
    }
  }
}
