using System;
using System.IO;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using Grid;
using Melnoro.CfgFiles;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.CfgFiles.RAY;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Xunit;
using KpModel = Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model;

namespace Melnoro.Tests.Model
{
    [Collection("SimpleIoc")]
    public class CfgRoundTripTests
    {
        /// <summary>
        /// A file in the directory may still be held when the test is done with it: the removal is tried again for a while.
        /// </summary>
        private static void RemoveDirectory(string dir)
        {
            for (var attempt = 0; Directory.Exists(dir); attempt++)
            {
                try
                {
                    Directory.Delete(dir, true);
                }
                catch (IOException) when (attempt < 50)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        /// <summary> The controller after the upload: each file under its controller name in the controller's folder. </summary>
        internal static void PutOnController(string controllerDir, System.Collections.Generic.IEnumerable<Melnoro.CfgFiles.Common.FileData> files)
        {
            foreach (var file in files)
            {
                var path = Path.Combine(controllerDir, file.CacheName.TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, file.Content);
            }
        }

        /// <summary>
        /// A QNX controller (MP-04 on its software line V14, the one the device info gives an MP) written to its files
        /// (ModelConverterQnx.FromModel) and read back from them into a second MP-04 (ModelConverterQnx.ToModel): the
        /// controller holds the uploaded files under their controller names and has unpacked udiu.uf into /TM/*.1.csv (as
        /// the post script expects: it removes the old /TM/*.1.csv). The V14 file set (rducfg.ini, /InDev/asutp.ini), no load
        /// problem, and the values the files carry come back: accsrv.ini storage depths and sizes, link.ini log size,
        /// hilink.ini monitored addresses and default accounting range; /etc/netstart (ModelConverterQnx.ToModelNetwork) LAN1's DHCP host name, its two
        /// addresses and masks and the default gateway; the meter from the template library (devs.1.csv, chans.1.csv) with its IU id, template,
        /// device type and modification, address and port, in the IU task, with its TIT and TS ranges (/TM/addrconv.ini) and its measurement's pin, and a second
        /// one on the second RS-485 port in the accounting task only (cnt.cfg) with its port, IU id, accounting id and address; no unknown device
        /// is offered to the user.
        /// </summary>
        [Fact]
        public void QnxControllerReadsBackWhatWasWritten()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-qnxrt-" + Guid.NewGuid().ToString("N"));
            var controllerDir = dir + "-kp";
            try
            {
                using (var model = new KpModel())
                {
                    var kp = model.AddMp04();
                    kp.SoftwareType = KP_Software.Version_14xx;
                    kp.Storage.DayStorageDeep = 45;
                    kp.Storage.MonthStorageDeep = 7;
                    kp.Storage.YearStorageDeep = 3;
                    kp.Storage.ArchiveStorageSize = 50;
                    kp.Storage.LogStorageSize = 9;
                    kp.Log.MaxSize = 4;
                    kp.Addr[2].Value = 77;
                    // the accounting space the QNX reader gives a controller without uspd.ini (ModelConverterQnx), written to
                    // hilink.ini as its default accounting range (DefRangeUchot, which FacadeReadCfgQnx.CntCfgUchetSpace turns
                    // back into All where cnt.cfg gives no space)
                    kp.Accounting.UchetSpace = Melnoro.Model.Iec870.Uchet.UchetSpace.All;
                    LogicNetwork.GetCommonDefaultGateway(kp).Gateway = "192.0.2.1";
                    // a meter from the template library on an RS-485 port, in the IU task with its TIT range (/TM/addrconv.ini)
                    var space = ServiceLocator.Current.GetInstance<IAddressSpace>();
                    space.TemplatesMeters(true).ToArray();
                    var template = space.AddObject(space.MelnoroTemplates().Child(ObjectConsts.GroupUso), ObjectConsts.DeviceIU);
                    template.Set(PropertyType.TemplateCsv, "SET4TM03");
                    // the device type and modification, as the template library sets them from the template's DeviceInfo (TemplatesIU.InfoToDevice)
                    template.Set(PropertyType.TypeBMRZ, (int)Melnoro.IKPBasis.ASUTP.TypeIU.SetTM);
                    template.Set(PropertyType.MODIFICATION, 2);
                    space.AddObject(template, ObjectConsts.DeviceIUAnalogInput).Set(PropertyType.NumberInput, 30);
                    model.Workspace.AddObjectAsTemplate(kp.Object, template, template, kp.Interfaces().OfType<Melnoro.Model.KP.Interfaces.InterfaceRS485>().First());
                    var agent = Assert.Single(kp.Agents<AgentMeter>());
                    var meter = (Melnoro.Model.KP.Task.Meter)agent.Device;
                    meter.UseTelemechanics = true;
                    meter.DeviceAddress = "17";
                    meter.IED.BaseAddressTIT = 50000;
                    meter.IED.BaseAddressTS = 50100;
                    // a second meter of the template on the second RS-485 port, in the accounting task only (cnt.cfg)
                    model.Workspace.AddObjectAsTemplate(kp.Object, template, template, kp.Interfaces().OfType<Melnoro.Model.KP.Interfaces.InterfaceRS485>().ElementAt(1));
                    var agent2 = kp.Agents<AgentMeter>().Single(a => a != agent);
                    var meter2 = (Melnoro.Model.KP.Task.Meter)agent2.Device;
                    meter2.UseTelemechanics = false;
                    meter2.UseAccounting = true;
                    // its day readings delivered, as its accounting page's switch sets them (a meter that delivers nothing leaves accounting)
                    meter2.CEE.DeliveryDayProfile = Melnoro.IKPBasis.CEE.CEE_Delivery.DayCum;
                    meter2.DeviceAddress = "43";
                    // LAN1: DHCP with the host name it asks for, and two static addresses
                    var lan1 = LogicNetwork.GetInterfaces(kp.InterfacesLan().First(), KitNumber.FirstDevice);
                    lan1.DhcpActive = true;
                    lan1.DhcpHostname = "mp-substation-7";
                    lan1.RemoveAllHosts(KitNumber.FirstDevice);
                    lan1.AddHost(KitNumber.FirstDevice, "192.0.2.17", "255.255.255.0");
                    lan1.AddHost(KitNumber.FirstDevice, "198.51.100.5", "255.255.0.0");
                    var files = new ModelConverterQnx().FromModel(dir, kp, KP_HotReserveType.MainController, out _, out _, FilterConfigurationAddresses.All);
                    Assert.Empty(kp.CfgSaveProblems);
                    Assert.Contains(files, f => f.CacheName == "/TM/rducfg.ini");
                    // asutp.ini where the QNX reader asks for it (FacadeReadCfgQnx.AddDependencyASUTP)
                    Assert.Contains(files, f => f.CacheName == "/InDev/asutp.ini");
                    // /etc/netstart, as FacadeWriteCfgQnx.Netstart writes it into the shipped template (Files\netstart)
                    Assert.Contains(files, f => f.CacheName == "/etc/netstart");
                    // the controller after the upload, udiu.uf unpacked into /TM
                    PutOnController(controllerDir, files);
                    var udiu = new Melnoro.CfgFiles.Common.AsutpCsv.UfAsutp("/TM/udiu.uf");
                    Assert.True(udiu.LoadPackage(Path.Combine(controllerDir, "TM/udiu.uf")));
                    udiu.SaveFilesTo(controllerDir, "/TM");
                    // devs.1.csv: the meter's row carries its device type
                    Assert.Contains($";{agent.ID_IED};{(int)Melnoro.IKPBasis.ASUTP.TypeIU.SetTM};", File.ReadAllText(Path.Combine(controllerDir, "TM/devs.1.csv")));

                    var read = model.AddMp04();
                    read.SoftwareType = KP_Software.Version_14xx;
                    // devices the reader can't match to a template go to the handler (the user picks one): none here, the
                    // controller's own row in devs.1.csv (type 27) is no device
                    var unknownDevices = new System.Collections.Generic.List<Melnoro.CfgFiles.Common.DeviceDescriptor>();
                    new ModelConverterQnx().ToModel(read, controllerDir, unknownDevices.AddRange);
                    Assert.Empty(unknownDevices);
                    new ModelConverterQnx().ToModelNetwork(controllerDir, read);

                    Assert.Empty(read.CfgLoadProblems);
                    Assert.Equal(kp.Name, read.Name);
                    Assert.Equal(new[] { 45, 7, 3, 50, 9 }, new[] { read.Storage.DayStorageDeep, read.Storage.MonthStorageDeep, read.Storage.YearStorageDeep, read.Storage.ArchiveStorageSize, read.Storage.LogStorageSize });
                    Assert.Equal(4, read.Log.MaxSize);
                    Assert.Equal(77, read.Addr[2].Get(0));
                    var link = new Melnoro.CfgFiles.LinkIni.LinkIni();
                    Assert.True(link.ToModel(read, controllerDir) && link.DefRangeUchot);
                    Assert.Equal("192.0.2.1", LogicNetwork.GetCommonDefaultGateway(read).Gateway);
                    var readLan1 = LogicNetwork.GetInterfaces(read.InterfacesLan().First(), KitNumber.FirstDevice);
                    Assert.Equal(new object[] { true, "mp-substation-7" }, new object[] { readLan1.DhcpActive, readLan1.DhcpHostname });
                    Assert.Equal(new[] { "192.0.2.17|255.255.255.0", "198.51.100.5|255.255.0.0" },
                        readLan1.Settings.Where(ip => !FunctionNetwork.IsSkipIp(ip.Host)).Select(ip => ip.Host + "|" + ip.Netmask).ToArray());
                    var readAgent = read.Agents<AgentMeter>().Single(a => a.ID_IED == agent.ID_IED);
                    var readMeter = (Melnoro.Model.KP.Task.Meter)readAgent.Device;
                    Assert.Equal(new object[] { agent.ID_IED, "SET4TM03", Melnoro.IKPBasis.ASUTP.TypeIU.SetTM, 2, "17", agent.SelectInterface, true, 50000, 50100 },
                        new object[] { readAgent.ID_IED, readMeter.IED.TemplateCsv, readMeter.IED.TypeBMRZ, readMeter.IED.ModificationIU, readMeter.DeviceAddress, readAgent.SelectInterface, readMeter.UseTaskIU(), readMeter.IED.BaseAddressTIT, readMeter.IED.BaseAddressTS });
                    // the template's measurement (beside the phase measurements a meter comes with) on its pin, so its IEC address (TIT start + pinnum) is the one it had
                    Assert.Equal(30, Assert.Single(readMeter.Children.OfType<Melnoro.Model.KP.Task.IU.IuAnalogInput>(), m => m.Object.Definition.Is(ObjectConsts.DeviceIUAnalogInput)).Pinnum);
                    // the second meter with its port, IU id and accounting id, in the accounting task only (cnt.cfg written and read)
                    var readAgent2 = read.Agents<AgentMeter>().Single(a => a != readAgent);
                    var readMeter2 = (Melnoro.Model.KP.Task.Meter)readAgent2.Device;
                    Assert.Equal(new object[] { agent2.SelectInterface, agent2.ID_IED, agent2.ID_CEE, "43", true, false },
                        new object[] { readAgent2.SelectInterface, readAgent2.ID_IED, readAgent2.ID_CEE, readMeter2.DeviceAddress, readMeter2.UseAccounting, readMeter2.UseTaskIU() });
                }
            }
            finally
            {
                RemoveDirectory(dir);
                RemoveDirectory(controllerDir);
            }
        }

        /// <summary>
        /// A QNX controller (MP-04 on V14) whose files hold values other than the model's defaults for the settings kept in
        /// properties of their own is read (ModelConverterQnx.ToModel) and written again (FromModel): link.ini's watchdog and
        /// remote control key, hilink.ini's offline write interval, task send timeout, acknowledge queue, TU default
        /// conversion and TU hold time, in_event.ini's reserve-power module, input and inverse, events.ini's path, sizes and
        /// storage type, godbless.ini's Teplo2 and /etc/userinit's commands come back unchanged.
        /// </summary>
        [Fact]
        public void QnxControllerSettingsComeBackUnchangedThroughReadAndWrite()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-qnxset-" + Guid.NewGuid().ToString("N"));
            var controllerDir = dir + "-kp";
            // file, section, key, the controller's value, the default the reader reads the key with
            var values = new[]
            {
                new[] { "TM/link.ini", "Watch", "NeedWDT", "1", "0" },
                new[] { "TM/link.ini", "Main", "RemoteControlKeyEnabled", "1", "0" },
                new[] { "TM/hilink.ini", "Main", "WriteOffFileInterval", "120", "0" },
                new[] { "TM/hilink.ini", "Main", "TaskSendTimeout", "2500", "1000" },
                new[] { "TM/hilink.ini", "Main", "AckEnabled", "0", "1" },
                new[] { "TM/hilink.ini", "Main", "AllowTUDefaultConv", "0", "0" },
                new[] { "TM/hilink.ini", "Main", "TUHoldTime", "1500", "1000" },
                new[] { "TM/in_event.ini", "reserve", "module", "2", "-1" },
                new[] { "TM/in_event.ini", "reserve", "input", "3", "1" },
                new[] { "TM/in_event.ini", "reserve", "inverse", "0", "0" },
                new[] { "TM/events.ini", "Main", "PathEvent", "arch/", "base/" },
                new[] { "TM/events.ini", "Main", "BaseSize", "204800", "100000" },
                new[] { "TM/events.ini", "Main", "MAX_MEM_ALLOC", "20480", "10000" },
                new[] { "TM/events.ini", "QM0", "FilesystemDisabled", "1", "0" },
                new[] { "TM/events.ini", "QM1", "FilesystemDisabled", "1", "0" },
            };
            try
            {
                using (var model = new KpModel())
                {
                    var kp = model.AddMp04();
                    kp.SoftwareType = KP_Software.Version_14xx;
                    PutOnController(controllerDir, new ModelConverterQnx().FromModel(dir, kp, KP_HotReserveType.MainController, out _, out _, FilterConfigurationAddresses.All));
                    // the controller's own values
                    foreach (var file in values.GroupBy(v => v[0]))
                    {
                        var ini = new IniWrapper(Path.Combine(controllerDir, file.Key));
                        Assert.True(ini.LoadFile(), file.Key);
                        foreach (var v in file) ini.WriteValue(v[1], v[2], v[3]);
                        ini.SaveFile();
                    }
                    File.AppendAllText(Path.Combine(controllerDir, "TM/godbless.ini"), "Teplo2\n");
                    File.WriteAllText(Path.Combine(controllerDir, "etc/userinit"), "#!/bin/sh\nroute add default 192.0.2.1\n");

                    var read = model.AddMp04();
                    read.SoftwareType = KP_Software.Version_14xx;
                    new ModelConverterQnx().ToModel(read, controllerDir);
                    RemoveDirectory(dir);
                    new ModelConverterQnx().FromModel(dir, read, KP_HotReserveType.MainController, out _, out _, FilterConfigurationAddresses.All);

                    Func<string[], string> written = v =>
                    {
                        var ini = new IniWrapper(Path.Combine(dir, v[0]));
                        Assert.True(ini.LoadFile(), v[0]);
                        return v[2] + "=" + ini.ReadValue(v[1], v[2], v[4]);
                    };
                    Assert.Equal(values.Select(v => v[2] + "=" + v[3]), values.Select(written));
                    Assert.Contains("Teplo2", File.ReadAllLines(Path.Combine(dir, "TM/godbless.ini")));
                    Assert.Contains("route add default 192.0.2.1", File.ReadAllLines(Path.Combine(dir, "etc/userinit")));
                }
            }
            finally
            {
                RemoveDirectory(dir);
                RemoveDirectory(controllerDir);
            }
        }

        /// <summary>
        /// A QNX controller (MP-04 on V14) with an IEC 101 centre (TaskChannels.CreateChannelMain), written (link.ini with
        /// the centre's LogicalType IEC101 (4) and its hilink.ini section with its logical subtype) and read back
        /// (ModelConverterQnx.ToModel) into a second MP-04: that centre comes back with its name and ASDU address.
        /// </summary>
        [Fact]
        public void QnxControllerIec101CentreComesBackFromLinkIni()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-qnx101-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var model = new KpModel())
                {
                    var kp = model.AddMp04();
                    kp.SoftwareType = KP_Software.Version_14xx;
                    var centre = kp.Channels.CreateChannelMain(model.Workspace, ProtocolChannelQnx.IEC101);
                    centre.Name = "ИВК 101";
                    centre.ASDU = 23;
                    PutOnController(dir, new ModelConverterQnx().FromModel(dir + "-cache", kp, KP_HotReserveType.MainController, out _, out _, FilterConfigurationAddresses.All));

                    var read = model.AddMp04();
                    read.SoftwareType = KP_Software.Version_14xx;
                    new ModelConverterQnx().ToModel(read, dir);

                    var readCentre = Assert.Single(read.Channels.Centers.OfType<Melnoro.Model.KP.Channels.ChannelPU_101>());
                    Assert.Equal(new object[] { "ИВК 101", 23 }, new object[] { readCentre.Name, readCentre.ASDU });
                }
            }
            finally
            {
                RemoveDirectory(dir);
                RemoveDirectory(dir + "-cache");
            }
        }

        /// <summary>
        /// A QNX controller (MP-04 on V14) with an IEC 101 centre whose frame size is 200 written and read back
        /// (ModelConverterQnx.ToModel) into a second MP-04: that centre comes back with frame size 200, not the 230 that
        /// link.ini's reader gives an IEC 101 channel without the key.
        /// </summary>
        [Fact]
        public void QnxControllerIec101CentreKeepsItsFrameSize()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-qnx101fs-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var model = new KpModel())
                {
                    var kp = model.AddMp04();
                    kp.SoftwareType = KP_Software.Version_14xx;
                    var centre = kp.Channels.CreateChannelMain(model.Workspace, ProtocolChannelQnx.IEC101);
                    centre.MaxFrameSize.Set(200);
                    PutOnController(dir, new ModelConverterQnx().FromModel(dir + "-cache", kp, KP_HotReserveType.MainController, out _, out _, FilterConfigurationAddresses.All));

                    var read = model.AddMp04();
                    read.SoftwareType = KP_Software.Version_14xx;
                    new ModelConverterQnx().ToModel(read, dir);

                    var readCentre = Assert.Single(read.Channels.Centers.OfType<Melnoro.Model.KP.Channels.ChannelPU_101>());
                    Assert.Equal(200, readCentre.MaxFrameSize.Get(0));
                }
            }
            finally
            {
                RemoveDirectory(dir);
                RemoveDirectory(dir + "-cache");
            }
        }

        /// <summary>
        /// A QNX controller (MP-04 on V14) with an accounting space other than the GOST formats written (no std_format in
        /// uspd.ini, the space in cnt.cfg) and read back (ModelConverterQnx.ToModel) into a second MP-04: its accounting
        /// space comes back as it was.
        /// </summary>
        [Theory]
        [InlineData(Melnoro.Model.Iec870.Uchet.UchetSpace.DOS)]
        [InlineData(Melnoro.Model.Iec870.Uchet.UchetSpace.GOST)]
        public void QnxControllerAccountingSpaceComesBack(Melnoro.Model.Iec870.Uchet.UchetSpace uchetSpace)
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-qnxspace-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var model = new KpModel())
                {
                    var kp = model.AddMp04();
                    kp.SoftwareType = KP_Software.Version_14xx;
                    kp.Accounting.UchetSpace = uchetSpace;
                    PutOnController(dir, new ModelConverterQnx().FromModel(dir + "-cache", kp, KP_HotReserveType.MainController, out _, out _, FilterConfigurationAddresses.All));

                    var read = model.AddMp04();
                    read.SoftwareType = KP_Software.Version_14xx;
                    new ModelConverterQnx().ToModel(read, dir);

                    Assert.Equal(uchetSpace, read.Accounting.UchetSpace);
                }
            }
            finally
            {
                RemoveDirectory(dir);
                RemoveDirectory(dir + "-cache");
            }
        }

        /// <summary>
        /// A Linux controller (KPR-01M) reached over the IEC channel, with a meter from the template library on its
        /// second RS-485 port (one measurement from its template), written by ModelConverterLinux.FromModel (FacadeWriteCfgLinux) and read back by
        /// ToModelPhase1/ToModelPhase2 into a second KPR-01M: the files it writes are the files the reader asks
        /// for, the packages carry the meter (devs.ied.csv; uchet.xml, as it is in the accounting task too) and the IU
        /// addresses (addrcnv.1.csv, AddrcnvCsv.FromModel),
        /// the read has no load problem, and what the files carry comes back: LAN1 static with its two addresses and
        /// masks and LAN1's default gateway (iecsets.bin), the IEC-104 centre active in its section, the meter with its IU id, template and address on
        /// the port it was on, in the IU and accounting tasks with its accounting id, its TIT and TS address ranges, so its
        /// measurement has the IEC address it had, and the controller's event log query period.
        /// </summary>
        [Fact]
        public void LinuxControllerFilesAreTheOnesItsReaderReadsBack()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-linuxrt-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var model = new KpModel())
                {
                    var space = ServiceLocator.Current.GetInstance<IAddressSpace>();
                    var iecChannel = space.AddObject(model.Root, 239850);
                    var kp = model.AddController(ObjectConsts.MelnoroControllerKPR01M, iecChannel);
                    Assert.IsType<ControllerKPR01M>(kp);
                    Assert.True(kp.System.IsLinuxSystem());
                    Assert.IsType<Melnoro.Model.KP.Channels.ChannelPU_104>(kp.Channels.Centers.Single());
                    space.TemplatesMeters(true).ToArray();
                    var template = space.AddObject(space.MelnoroTemplates().Child(ObjectConsts.GroupUso), ObjectConsts.DeviceIU);
                    template.Set(PropertyType.TemplateCsv, "SET4TM03");
                    // the template's measurement, on the first pin after the 30 reserved ones
                    space.AddObject(template, ObjectConsts.DeviceIUAnalogInput).Set(PropertyType.NumberInput, 30);
                    var port = kp.Interfaces().OfType<Melnoro.Model.KP.Interfaces.InterfaceRS485>().ElementAt(1);
                    model.Workspace.AddObjectAsTemplate(kp.Object, template, template, port);
                    var meter = kp.Agents<AgentMeter>().Single();
                    Assert.Equal(port.SelectInterface, meter.SelectInterface);
                    var meterDevice = (Melnoro.Model.KP.Task.Meter)meter.Device;
                    meterDevice.UseTelemechanics = true;
                    meterDevice.UseAccounting = true;
                    meterDevice.DeviceAddress = "17";
                    var measurement = Assert.Single(meterDevice.Children.OfType<Melnoro.Model.KP.Task.IU.IuAnalogInput>(), m => m.Object.Definition.Is(ObjectConsts.DeviceIUAnalogInput));
                    Assert.Equal(30, measurement.Pinnum);
                    meterDevice.IED.BaseAddressTIT = 50000;
                    meterDevice.IED.BaseAddressTS = 50100;
                    var lan1 = LogicNetwork.GetInterfaces(kp.InterfacesLan().Single(l => l.SelectInterface == KP_Interface.LAN1), KitNumber.FirstDevice);
                    lan1.DhcpActive = false;
                    lan1.RemoveAllHosts(KitNumber.FirstDevice);
                    lan1.AddHost(KitNumber.FirstDevice, "192.0.2.17", "255.255.255.0");
                    lan1.AddHost(KitNumber.FirstDevice, "198.51.100.5", "255.255.0.0");
                    kp.Config.DhcpName = "kpr-substation-7";
                    kp.Accounting.EventLogQueryPeriod = 60;
                    LogicNetwork.GetCommonDefaultGateway(kp).Gateway = "192.0.2.1";

                    var files = new ModelConverterLinux().FromModel(kp, dir, KitNumber.FirstDevice, FilterConfigurationAddresses.All);
                    Assert.Empty(kp.CfgSaveProblems);
                    var names = files.Select(f => f.Name).OrderBy(n => n).ToArray();
                    Assert.Equal(new[] { "/KPR/BASE/CFG/iecsets.bin", "/KPR/BASE/CFG/iu_sets.tar.gz", "/KPR/BASE/CFG/melnoro.tar.gz", "/KPR/BASE/CFG/uchet_sets.tar.gz" }, names);
                    var melnoro = new TgzPackage("/KPR/BASE/CFG/melnoro.tar.gz");
                    Assert.True(melnoro.LoadPackage(Path.Combine(dir, "KPR/BASE/CFG/melnoro.tar.gz")));
                    var devices = Encoding.GetEncoding(1251).GetString(melnoro.GetFile("devs.ied.csv"));
                    Assert.Contains($"SET4TM03;{meter.ID_IED};{meter.ID_CEE};{meter.Device.Name}", devices);
                    var uchet = new TgzPackage("/KPR/BASE/CFG/uchet_sets.tar.gz");
                    Assert.True(uchet.LoadPackage(Path.Combine(dir, "KPR/BASE/CFG/uchet_sets.tar.gz")));
                    var xMeter = Assert.Single(System.Xml.Linq.XDocument.Parse(Encoding.UTF8.GetString(uchet.GetFile("uchet.xml")).TrimStart('\uFEFF')).Root.Element("meters").Elements("meter"));
                    Assert.Equal(new[] { meter.ID_CEE.ToString(), meter.ID_IED.ToString(), "17", "SET4TM03" },
                        new[] { (string)xMeter.Attribute("Id"), (string)xMeter.Attribute("IdIu"), (string)xMeter.Attribute("Address"), (string)xMeter.Attribute("Template") });
                    var iu = new TgzPackage("/KPR/BASE/CFG/iu_sets.tar.gz");
                    Assert.True(iu.LoadPackage(Path.Combine(dir, "KPR/BASE/CFG/iu_sets.tar.gz")));
                    Assert.True(iu.CheckFile("addrcnv.1.csv"));
                    // the ranges take the meter's pins up to its phase measurements' (UL3, 162)
                    Assert.Equal($"bmrz.0.{meter.ID_IED}.dtall.0.192=50000\nbmrz.0.{meter.ID_IED}.dtbool.0.192=50100\n", Encoding.GetEncoding(1251).GetString(iu.GetFile("addrcnv.1.csv")));

                    var read = model.AddController(ObjectConsts.MelnoroControllerKPR01M, iecChannel);
                    var converter = new ModelConverterLinux();
                    Assert.Equal(names, converter.ToModelPhase1(read, dir).OrderBy(n => n).ToArray());
                    Assert.True(converter.ToModelPhase2(read, dir, null, KitNumber.FirstDevice));
                    Assert.Empty(read.CfgLoadProblems);

                    // iecsets.bin: LAN1 static with its two addresses and masks, the IEC-104 centre active in section 0
                    var readLan1 = LogicNetwork.GetInterfaces(read.InterfacesLan().Single(l => l.SelectInterface == KP_Interface.LAN1), KitNumber.FirstDevice);
                    Assert.False(readLan1.DhcpActive);
                    Assert.Equal(new[] { "192.0.2.17|255.255.255.0", "198.51.100.5|255.255.0.0" },
                        readLan1.Settings.Where(ip => !FunctionNetwork.IsSkipIp(ip.Host)).Select(ip => ip.Host + "|" + ip.Netmask).ToArray());
                    Assert.Equal("kpr-substation-7", read.Config.DhcpName);
                    Assert.Equal("192.0.2.1", LogicNetwork.GetCommonDefaultGateway(read).Gateway);
                    var centre = Assert.IsType<Melnoro.Model.KP.Channels.ChannelPU_104>(read.Channels.Centers.Single());
                    Assert.Equal(0, centre.NumberSection);
                    // iu_sets.tar.gz: the meter from the template library, its IU id and address, on the port it was on (chans.1.csv)
                    var readMeter = read.Agents<AgentMeter>().Single();
                    var readDevice = (Melnoro.Model.KP.Task.Meter)readMeter.Device;
                    Assert.Equal(new object[] { meter.ID_IED, "SET4TM03", "17", port.SelectInterface, true },
                        new object[] { readMeter.ID_IED, readDevice.IED.TemplateCsv, readDevice.DeviceAddress, readMeter.SelectInterface, readDevice.UseTaskIU() });
                    // addrcnv.1.csv: the meter's TIT and TS ranges, so its measurement has the IEC address it had (TIT start + pinnum)
                    var readMeasurement = Assert.Single(readDevice.Children.OfType<Melnoro.Model.KP.Task.IU.IuAnalogInput>(), m => m.Object.Definition.Is(ObjectConsts.DeviceIUAnalogInput));
                    Assert.Equal(new[] { 50000, 50100, 50030 }, new[] { readDevice.IED.BaseAddressTIT, readDevice.IED.BaseAddressTS, readDevice.IED.BaseAddressTIT + readMeasurement.Pinnum });
                    // uchet_sets.tar.gz: the meter in the accounting task with its accounting id, the event log query period
                    Assert.Equal(new object[] { meter.ID_CEE, true, 60 }, new object[] { readMeter.ID_CEE, readDevice.UseTaskAccounting(), read.Accounting.EventLogQueryPeriod });
                }
            }
            finally
            {
                RemoveDirectory(dir);
            }
        }

        /// <summary>
        /// A Linux controller's devs.1.csv whose meter row has an option named with "debug" in front before its "debug=1"
        /// (DevOptions "debugMask=0,debug=1"): the read (ModelConverterLinux.ToModelPhase2, SetsIUcsv) takes the meter's
        /// telemechanics log from "debug", so it is on.
        /// </summary>
        [Fact]
        public void LinuxControllerMeterLogIsReadFromItsOwnOption()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-devopt-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var model = new KpModel())
                {
                    var space = ServiceLocator.Current.GetInstance<IAddressSpace>();
                    var iecChannel = space.AddObject(model.Root, 239850);
                    var kp = model.AddController(ObjectConsts.MelnoroControllerKPR01M, iecChannel);
                    space.TemplatesMeters(true).ToArray();
                    var template = space.AddObject(space.MelnoroTemplates().Child(ObjectConsts.GroupUso), ObjectConsts.DeviceIU);
                    template.Set(PropertyType.TemplateCsv, "SET4TM03");
                    model.Workspace.AddObjectAsTemplate(kp.Object, template, template, kp.Interfaces().OfType<Melnoro.Model.KP.Interfaces.InterfaceRS485>().First());
                    var meter = (Melnoro.Model.KP.Task.Meter)kp.Agents<AgentMeter>().Single().Device;
                    meter.UseTelemechanics = true;
                    meter.LogTelemechanics = true;
                    new ModelConverterLinux().FromModel(kp, dir, KitNumber.FirstDevice, FilterConfigurationAddresses.All);
                    // the meter's row carries another option whose name begins with "debug" in front of its "debug=1"
                    var path = Path.Combine(dir, "KPR/BASE/CFG/iu_sets.tar.gz");
                    var iu = new TgzPackage("/KPR/BASE/CFG/iu_sets.tar.gz");
                    Assert.True(iu.LoadPackage(path));
                    var devs = Encoding.GetEncoding(1251).GetString(iu.GetFile("devs.1.csv"));
                    Assert.Contains(";debug=1,", devs);
                    iu.AddFile("devs.1.csv", Encoding.GetEncoding(1251).GetBytes(devs.Replace(";debug=1,", ";debugMask=0,debug=1,")));
                    Assert.True(iu.SavePackage(path));

                    var read = model.AddController(ObjectConsts.MelnoroControllerKPR01M, iecChannel);
                    var converter = new ModelConverterLinux();
                    converter.ToModelPhase1(read, dir);
                    Assert.True(converter.ToModelPhase2(read, dir, null, KitNumber.FirstDevice));
                    Assert.True(((Melnoro.Model.KP.Task.Meter)read.Agents<AgentMeter>().Single().Device).LogTelemechanics);
                }
            }
            finally
            {
                RemoveDirectory(dir);
            }
        }

        /// <summary>
        /// A Linux МП-04 (software 2xx/3xx/15xx) on the IEC channel with an NTP port of its own: its settings file
        /// (iecsets.bin, SetsIecBin.FromModel) carries that port at SOEV_NTP_TCP_Port, not the standard 123.
        /// </summary>
        [Fact]
        public void LinuxMp04SettingsCarryItsOwnNtpPort()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-mpntp-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var model = new KpModel())
                {
                    var space = ServiceLocator.Current.GetInstance<IAddressSpace>();
                    var kp = (ControllerMP04)model.AddController(ObjectConsts.MelnoroControllerMP04, space.AddObject(model.Root, 239850));
                    kp.SoftwareType = KP_Software.Version_2xx_3xx_15xx;
                    Assert.True(kp.System.IsLinuxSystem());
                    kp.PortNTP = 1234;

                    new Melnoro.CfgFiles.RAY.SetsIecConf.SetsIecBin().FromModel(kp, dir, _ => { }, _ => { }, FilterConfigurationAddresses.All);

                    // records of 8 bytes (shifted address, type, value) between the 16-byte header and the CRC
                    var file = File.ReadAllBytes(Path.Combine(dir, "KPR", "BASE", "CFG", "iecsets.bin"));
                    var address = Melnoro.Model.Iec870.IoaCommonLinux.ToShifted((int)Melnoro.Model.Iec870.KPR.IoaKpr.SOEV_NTP_TCP_Port);
                    var ports = Enumerable.Range(0, (file.Length - 18) / 8).Select(r => 16 + r * 8)
                        .Where(i => BitConverter.ToUInt16(file, i) == address).Select(i => BitConverter.ToInt32(file, i + 4));
                    Assert.Equal(1234, Assert.Single(ports));
                }
            }
            finally
            {
                RemoveDirectory(dir);
            }
        }

        /// <summary>
        /// A Linux controller's LAN1 with a static address and an alias written to net.conf (NetConf.FromModel) and read
        /// back into a second controller (NetConf.ToModel): both addresses with their masks come back.
        /// </summary>
        [Fact]
        public void LinuxControllerStaticAddressAndAliasComeBackFromNetConf()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-netconf-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var model = new KpModel())
                {
                    var iecChannel = ServiceLocator.Current.GetInstance<IAddressSpace>().AddObject(model.Root, 239850);
                    var kp = model.AddController(ObjectConsts.MelnoroControllerKPR01M, iecChannel);
                    var lan1 = LogicNetwork.GetInterfaces(kp.InterfacesLan().Single(l => l.SelectInterface == KP_Interface.LAN1), KitNumber.FirstDevice);
                    lan1.DhcpActive = false;
                    lan1.RemoveAllHosts(KitNumber.FirstDevice);
                    lan1.AddHost(KitNumber.FirstDevice, "192.0.2.17", "255.255.255.0");
                    lan1.AddHost(KitNumber.FirstDevice, "198.51.100.5", "255.255.0.0");
                    new Melnoro.CfgFiles.RAY.NetConf.NetConf(true).FromModel(kp, dir, KitNumber.FirstDevice);

                    var read = model.AddController(ObjectConsts.MelnoroControllerKPR01M, iecChannel);
                    Assert.True(new Melnoro.CfgFiles.RAY.NetConf.NetConf().ToModel(read, dir, KitNumber.FirstDevice));
                    var readLan1 = LogicNetwork.GetInterfaces(read.InterfacesLan().Single(l => l.SelectInterface == KP_Interface.LAN1), KitNumber.FirstDevice);
                    Assert.Equal(new[] { "192.0.2.17|255.255.255.0", "198.51.100.5|255.255.0.0" },
                        readLan1.Settings.Where(ip => !FunctionNetwork.IsSkipIp(ip.Host)).Select(ip => ip.Host + "|" + ip.Netmask).ToArray());
                }
            }
            finally
            {
                RemoveDirectory(dir);
            }
        }
    }
}
