/*
 * Reads a controller's configuration files from the directory `Dir` into the controller model
 * `Kp`. Most readers are wrapped in try/catch and report failures through `NewProblemLoad` with a
 * description, so loading continues past a broken file. Several methods return a loaded package
 * that the caller later passes to the `ToModel` methods. For example, the result of
 * `GetMelnoroTgz` feeds `TmInOutCsv` and `KpInOutCsv`, and the `Mp04_SetsModules` result feeds
 * `Mp04_BaudratesCAN`. The `AddDependency*` methods add controller-side paths to `Files`; these
 * paths are the same ones the readers open relative to `Dir`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.AsutpCsv;
using Melnoro.CfgFiles.Common.TM_csv;
using Melnoro.CfgFiles.Common.TM_csv_udmp2uf;
using Melnoro.CfgFiles.Common.TM_МП_Setsmp02uf;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.RAY.AddrconvIni;
using Melnoro.CfgFiles.RAY.AddressingTableXml;
using Melnoro.CfgFiles.RAY.ConfigJson;
using Melnoro.CfgFiles.RAY.EnlogIni;
using Melnoro.CfgFiles.RAY.GSMConf;
using Melnoro.CfgFiles.RAY.NetConf;
using Melnoro.CfgFiles.RAY.SetsIecConf;
using Melnoro.CfgFiles.RAY.UchetXml;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.RAY
{
    internal class FacadeReadCfgLinux : FacadeCfgCommon
    {
        public FacadeReadCfgLinux(string dir, Controller kp) : base(dir, kp)
        {
        }

        /// <summary>
        /// Loads the IU settings archive. The package object is returned even when loading throws,
        /// so callers get a package whose contents depend on how far `LoadPackage` got.
        /// </summary>
        public IPackage AsutpPackage()
        {
            var package = new TgzPackage("/KPR/BASE/CFG/iu_sets.tar.gz");
            try
            {
                package.LoadPackage(ExtensionsPath.CombineWin(Dir, package.Filename));
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"пакета конфигурации ИУ");
            }

            return package;
        }

        /// <summary>
        /// Fills the model from the IU CSV, using the package from `AsutpPackage` and the merged
        /// device list.
        /// </summary>
        public void AsutpCsv(SetsIUcsv iuCsv, ICollection<InfoDevice> devices, IPackage package)
        {
            try
            {
                iuCsv.ToModel(Kp, package, devices);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"параметров ИУ");
            }
        }

        /// <summary>
        /// Passes `NewProblemLoad` and `FixProblemLoad` to the reader so it can report per-item
        /// problems itself. The catch here only covers failures that escape the reader.
        /// </summary>
        public void ConfigJson(KitNumber kit, FilterConfigurationAddresses filter)
        {
            try
            {
                new ConfigJson.ConfigJson().ToModel(Kp, kit, Dir, NewProblemLoad, FixProblemLoad, filter);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"общих параметров");
            }
        }

        /// <summary>
        /// Reads the same kind of common parameters as `ConfigJson`, from `iecsets.bin`.
        /// `AddDependencyCommon` requests this file when neither the direct-connection flag nor
        /// `SupportConfigJson` selects `config.json`.
        /// </summary>
        public void SetsIecBin(KitNumber kit, FilterConfigurationAddresses filter)
        {
            try
            {
                new SetsIecBin().ToModel(Kp, kit, Dir, NewProblemLoad, FixProblemLoad, filter);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"общих параметров");
            }
        }

        /// <summary>
        /// Reads object addresses from the given package with `AddrcnvCsv`.
        /// </summary>
        public void AddrconvIni(IPackage package)
        {
            try
            {
                new AddrcnvCsv().ToModel(Kp, package);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"адресов объектов информации");
            }
        }

        /// <summary>
        /// Has no try/catch, so any exception from loading the devices reaches the caller.
        /// </summary>
        public IEnumerable<InfoCEE> LoadUchetXml(TgzPackage package)
        {
            return new UchetXml.UchetXml().LoadInfoDevices(package);
        }

        public void UchetXml(ICollection<InfoDevice> devices, TgzPackage tgzPackage)
        {
            try
            {
                new UchetXml.UchetXml().ToModel(Kp, devices, tgzPackage);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"конфигурации СЭЭ");
            }
        }

        /// <summary>
        /// Calls `PackageSaveToView` outside the try, so it runs even when `LoadPackage` failed. An
        /// exception there is not caught here.
        /// </summary>
        internal TgzPackage UchetPackage()
        {
            var package = new TgzPackage("/KPR/BASE/CFG/uchet_sets.tar.gz");
            try
            {
                package.LoadPackage(ExtensionsPath.CombineWin(Dir, package.Filename));
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"пакета конфигурации телемеханики");
            }

            package.PackageSaveToView(Dir);
            return package;
        }

        /// <summary>
        /// Loads the addressing-table archive, saves it to view, then rebuilds the model's
        /// addressing tables from it.
        /// </summary>
        public void AddressingTablesXml()
        {
            var package = new TgzPackage("/KPR/BASE/CFG/table_addr.tar.gz");
            try
            {
                package.LoadPackage(ExtensionsPath.CombineWin(Dir, package.Filename));
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"пакета таблиц адрессаций");
            }
 
            package.PackageSaveToView(Dir);

            try
            {
                // Clears the tables first so the read replaces earlier tables instead of adding to
                // them. If the reader then throws, the tables stay cleared or partly filled.
                Kp.Addressing.ClearTables();
                new AddressingTableXml.AddressingTableXml().ToModel(Kp, package);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"таблиц адрессаций");
            }
        }

        /// <summary>
        /// Loads both module files, then builds the model in order. Sensor types come first, then
        /// the device order for calculated values, then settings (which consume both), then
        /// calculated measurements, then modules. The `udmp2.uf` package is returned in every case.
        /// </summary>
        public IPackage Mp04_SetsModules(IPackage packageTm)
        {
            // Both flags start false. If the first load throws, the second is never attempted and
            // the method returns early below.
            var state1 = false;
            var state2 = false;
            var covSets = new UfTmMp04(@"/KPR/BASE/CFG/setsmp02.uf");
            var packageUdmp = new UfTmMp04(@"/KPR/BASE/CFG/udmp2.uf");
            try
            {
                state1 = covSets.LoadPackage(ExtensionsPath.CombineWin(Dir, covSets.Filename));
                state2 = packageUdmp.LoadPackage(ExtensionsPath.CombineWin(Dir, packageUdmp.Filename));
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"пакета конфигурации телемеханики");
            }

            // Without both files nothing is parsed. The possibly unloaded `udmp2.uf` package is
            // still returned.
            if (!state1 || !state2)
                return packageUdmp;

            packageUdmp.PackageSaveToView(Dir);
            covSets.PackageSaveToView(Dir);

            var mpCsv = new MpSetsTMcsv();
            // Stays null if sensor reading throws. Null is then passed on to `SetsTMuf` and
            // `mpCsv.ToModel`.
            IList<Sensor> devicesSensorsModules = null;
            try
            {
                devicesSensorsModules = mpCsv.ToModelSensorsTit(Kp, packageTm, packageUdmp, NewProblemLoad, FixProblemLoad);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"типов датчиков телемеханики");
            }

            // Stays null if loading the device order fails. `SetsTMuf.ToModel` then receives null.
            IEnumerable<DeviceInfoInTOI> infoDevices = null;
            try
            {
                infoDevices = CalculateCsv.LoadOrderDevicesByDTSElements(packageUdmp);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"очереди устройств для вычисляемых измерений");
            }

            try
            {
                new SetsTMuf().ToModel(Kp, covSets, devicesSensorsModules, infoDevices);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"модулей телемеханики (уставки)");
            }

            try
            {
                CalculateCsv.ToModelCalculates(Kp, packageUdmp);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"вычисляемых измерений");
            }

            try
            {
                mpCsv.ToModel(Kp, packageUdmp, devicesSensorsModules, false);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"модулей телемеханики");
            }

            return packageUdmp;
        }

        /// <summary>
        /// Sets each CAN interface's baud rate from the values in the package and the IU values
        /// passed in. A rate of zero or less means "not set".
        /// </summary>
        public void Mp04_BaudratesCAN(int iuBaudrateCan1, int iuBaudrateCan2, IPackage package)
        {
            // Does nothing when both rates are unset. If the interface has a module agent, the
            // first rate is preferred; otherwise, if it has a meter agent, the second rate is
            // preferred; otherwise the first is preferred. Example: `baudrate1` = 0 and
            // `baudrate2` = 125000 gives 125000 in every branch.
            void SetCanBaudrate(InterfaceCAN can, int baudrate1, int baudrate2)
            {
                if (baudrate1 > 0 || baudrate2 > 0)
                {
                    if (can.Agents().Any(p => p is AgentModule))
                    {
                        can.Baudrate = baudrate1 > 0 ? baudrate1 : baudrate2;
                        return;
                    }

                    if (can.Agents().Any(r => r is AgentMeter))
                    {
                        can.Baudrate = baudrate2 > 0 ? baudrate2 : baudrate1;
                        return;
                    }

                    can.Baudrate = baudrate1 > 0 ? baudrate1 : baudrate2;
                }
            }

            var cov = new MpSetsTMcsv();
            try
            {
                cov.ToModelCan(package);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"вычисляемых измерений");
            }

            // Read even if `ToModelCan` threw, so they hold whatever `cov` contained at that
            // point.
            int baudrateCan1 = cov.BaudrateCan1;
            int baudrateCan2 = cov.BaudrateCan2;
            foreach (var inf in Kp.Interfaces<InterfaceCAN>())
            {
                // The argument order differs per interface. On CAN1, modules prefer the package
                // rate and meters prefer the IU rate. On CAN2, modules prefer the IU rate and
                // meters prefer the package rate.
                if (inf.SelectInterface == KP_Interface.CAN1)
                    SetCanBaudrate(inf, baudrateCan1, iuBaudrateCan1);
                else if (inf.SelectInterface == KP_Interface.CAN2)
                    SetCanBaudrate(inf, iuBaudrateCan2, baudrateCan2);
            }
        }

        /// <summary>
        /// Here `PackageSaveToView` is inside the try, so it is skipped when loading fails, unlike
        /// `UchetPackage`.
        /// </summary>
        public IPackage GetMelnoroTgz()
        {
            var package = new TgzPackage("/KPR/BASE/CFG/melnoro.tar.gz");
            try
            {

                package.LoadPackage(ExtensionsPath.CombineWin(Dir, package.Filename));
                package.PackageSaveToView(Dir);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"пакета конфигурации ККМ");
            }

            return package;
        }

        /// <summary>
        /// Reads the telemechanics parameter list from the given package.
        /// </summary>
        public void TmInOutCsv(IPackage package)
        {
            try
            {
                new TmInOutCsv().ToModel(Kp, package);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"списка параметров телемеханики");
            }
        }

        /// <summary>
        /// Reads the controller parameter list from the given package.
        /// </summary>
        public void KpInOutCsv(IPackage package)
        {
            try
            {
                new KpInOutCsv().ToModel(Kp, package);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"списка параметров контроллера");
            }
        }

        /// <summary>
        /// Selects `config.json` when connecting directly or when the controller supports it, and
        /// `iecsets.bin` otherwise. `net.conf` is added under the same kind of condition, unless
        /// `withoutNetwork` is set.
        /// </summary>
        public void AddDependencyCommon(bool directConnection = false, bool withoutNetwork = false)
        {
            if (directConnection || Kp.SupportConfigJson())
                Files.Add("/KPR/BASE/CFG/config.json");
            else Files.Add("/KPR/BASE/CFG/iecsets.bin");

            if (!withoutNetwork)
            {
                if (directConnection || Kp.SupportNetConfiguration())
                    Files.Add("/KPR/BASE/CFG/net.conf");
            }
        }

        /// <summary>
        /// Requests the archive that `AddressingTablesXml` opens.
        /// </summary>
        public void AddDependencyAddressingTables()
        {
            Files.Add("/KPR/BASE/CFG/table_addr.tar.gz");
        }

        /// <summary>
        /// Requests the archive that `AsutpPackage` opens, plus the one that `GetMelnoroTgz` opens.
        /// </summary>
        public void AddDependencyASUTP()
        {
            Files.Add("/KPR/BASE/CFG/iu_sets.tar.gz");
            Files.Add("/KPR/BASE/CFG/melnoro.tar.gz");
        }

        /// <summary>
        /// Requests both `.uf` files that `Mp04_SetsModules` needs, plus the archive that
        /// `GetMelnoroTgz` opens.
        /// </summary>
        public void AddDependencyModules()
        {
            Files.Add("/KPR/BASE/CFG/udmp2.uf");
            Files.Add("/KPR/BASE/CFG/setsmp02.uf");
            Files.Add("/KPR/BASE/CFG/melnoro.tar.gz");
        }

        /// <summary>
        /// Requests the archive that `UchetPackage` opens, plus the one that `GetMelnoroTgz` opens.
        /// </summary>
        public void AddDependencyUchet()
        {
            Files.Add("/KPR/BASE/CFG/uchet_sets.tar.gz");
            Files.Add("/KPR/BASE/CFG/melnoro.tar.gz");
        }

        /// <summary>
        /// Requests the GSM configuration together with a runtime file under `/var/run`.
        /// </summary>
        public void AddDependecyGSMModule()
        {
            Files.Add("/KPR/BASE/CFG/gsm.conf");
            Files.Add("/var/run/ppp_info");
        }

        /// <summary>
        /// Reads the service logging settings directly from `Dir`.
        /// </summary>
        public void EnlogIni()
        {
            try
            {
                new EnlogIni.EnlogIni().ToModel(Kp, Dir);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"отладки сервисов контроллера");
            }
        }

        /// <summary>
        /// Reads the GSM module configuration from `Dir`.
        /// </summary>
        public void GSMModule()
        {
            try
            {
                new GSMConf.GSMConf().ToModel(Kp, Dir);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"конфигурация GSM модуля");
            }
        }

        /// <summary>
        /// Reads the network configuration for the given kit from `Dir`.
        /// </summary>
        public void NetConf(KitNumber kit)
        {
            try
            {
                new NetConf.NetConf(true).ToModel(Kp, Dir, kit);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"конфигурации сети");
            }
        }

        /// <summary>
        /// Combines IED and CEE device descriptions into one collection. On failure it reports the
        /// problem and returns an empty list, so callers get an empty list rather than null.
        /// </summary>
        public ICollection<InfoDevice> MergeDevices(ICollection<InfoIED> iedDevices, ICollection<InfoCEE> ceeDevices)
        {
            try
            {
                return TemplatesDevice.MergeDevices(iedDevices, ceeDevices);
            }
            catch (Exception error)
            {
                NewProblemLoad(error, @"слияния устройств");
            }

            return new List<InfoDevice>();
        }
    }
}
