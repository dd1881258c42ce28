using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.ViewModel.PageViewModels.Telemechanics;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The members the program sets, read where their callers look, in the started program of
    /// ControllerWindowTests: the МП-04's door and lid inputs, a meter's delivery in cnt.cfg, a CP2's link.ini by its
    /// modification, a КПР-01М's ADE module.
    /// </summary>
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// The МП-04 telemechanics page's door and lid inputs (Door 2, Lid 1, as the controller's parameters, in_event.ini
        /// and tm_base.xml give them) switched on there are written to in_event.ini and, switched off here, come back on
        /// the page from the controller's file. (The МП-04's own TS inputs are its built-in definitions.)
        /// </summary>
        [Fact]
        public void Mp04PagesDoorAndLidInputsFollowTheControllers()
        {
            Kp.SoftwareType = KP_Software.Version_14xx;
            OpenControllerWindow();
            var settings = (ControllerTelemechanicsConfigViewModel)ShowTab<Melnoro.ViewModel.PageViewModels.InOutPutViewModel>().Tabs.OfType<TelemechanicsConfigViewModel>().First().Content;
            var page = (MP04TelemechanicsConfigViewModel)settings.Content;
            page.CabinetDoorActivity = true;
            page.TerminalCoverActivity = true;
            var numbers = new[] { page.CabinetDoorInput.Number, page.TerminalCoverInput.Number };
            Config.WriteCommand.Execute(null);
            page.CabinetDoorActivity = false;
            page.TerminalCoverActivity = false;

            Config.ReadCommandFiles.Execute(null);
            Assert.True(page.CabinetDoorActivity && page.TerminalCoverActivity, File.ReadAllText(ControllerFile("TM/in_event.ini")) + string.Join("\n", _dialogs));
            Assert.Equal(numbers, new[] { page.CabinetDoorInput.Number, page.TerminalCoverInput.Number });
        }

        /// <summary>
        /// The МП-04 telemechanics page's door, on its first TS input, moved to its last: the page takes the picked
        /// input and the first gives the role up, so the lid switched on then takes the first input (one role an input).
        /// </summary>
        [Fact]
        public void Mp04PagesDoorMovesToThePickedInput()
        {
            Kp.SoftwareType = KP_Software.Version_14xx;
            OpenControllerWindow();
            var settings = (ControllerTelemechanicsConfigViewModel)ShowTab<Melnoro.ViewModel.PageViewModels.InOutPutViewModel>().Tabs.OfType<TelemechanicsConfigViewModel>().First().Content;
            var page = (MP04TelemechanicsConfigViewModel)settings.Content;
            page.CabinetDoorActivity = true;
            var first = page.CabinetDoorInput;
            var door = page.InputsTS.Last();

            page.CabinetDoorInput = door;
            Assert.Same(door, page.CabinetDoorInput);
            page.TerminalCoverActivity = true;
            Assert.Same(first, page.TerminalCoverInput);
            Assert.Equal(new[] { first.Number, door.Number }, page.InputsTS.Where(ts => ts.TypeEvent != (int)Melnoro.IKPBasis.TM.ETypeEvent.None).Select(ts => ts.Number));
        }

        /// <summary>
        /// A meter in the accounting task whose daily and monthly deliveries are off (as the dictionary's meter holds
        /// them: none) is written to cnt.cfg with its daily and monthly consumption off, as the program's reader of the
        /// file (FacadeReadCfgQnx.LoadInfoUchet) takes them.
        /// </summary>
        [Fact]
        public void MeterWithDeliveryOffIsWrittenSoToCntCfg()
        {
            AddMeterFromTemplate();
            var meter = (Meter)Kp.Agents<AgentMeter>().Single().Device;
            meter.UseAccounting = true;
            Assert.Equal(new[] { CEE_Delivery.None, CEE_Delivery.None }, new[] { meter.CEE.DeliveryDayProfile, meter.CEE.DeliveryMonthProfile });
            Config.WriteCommand.Execute(null);

            var cnt = new Melnoro.CfgFiles.CntCfg.CntCfg();
            var info = Assert.Single(cnt.LoadInfoDevices(_dir, new List<Melnoro.CfgFiles.Common.IEDCsv.IEDDeviceCsv.InfoDevice>()));
            cnt.LoadFullConfigurationFromCacheToDevices(new[] { new Melnoro.IKPBasis.InfoDeviceBase { Cee = info } });
            Assert.True(info.Activity, string.Join("\n", _dialogs));
            Assert.Equal(new[] { false, false }, new[] { info.ConsumptionPerDay, info.ConsumptionPerMonth });
        }

        /// <summary>
        /// A CP2 identified as CP2.01, CP2.02 and CP2.03 (its melnoro.ini's THard) writes link.ini with that
        /// modification's values: its IEC 101 centre on RS-485-5 without HardType and Tx485Activity on CP2.01, format
        /// version 2 on CP2.02, RTSPause on CP2.03.
        /// </summary>
        [Fact]
        public void Cp2sLinkIniCarriesItsModificationsValues()
        {
            var cp2 = AddCp2().ControllerAgent.Physical;
            var centre = cp2.Channels.CreateChannelMain(SimpleIoc.Default.GetInstance<Workspace>(), ProtocolChannelQnx.IEC101);
            centre.SelectInterfaceProperty.Set(KP_Interface.RS485_5);
            var expected = new[] { "1 0 0 0", "2 1 1 0", "1 1 1 1" };
            for (int m = 1; m <= 3; m++)
            {
                File.WriteAllText(ControllerFile("melnoro.ini"), "[Main]\nName=КП400 CP2\nSData=1\nTHard=CP2.0" + m + "\nDisk=786432/1048576\n");
                Config.IdentificationCommand.Execute(null);
                Config.WriteCommand.Execute(null);
                var ini = File.ReadAllLines(ControllerFile("TM/link.ini"));
                Assert.Equal(expected[m - 1], string.Join(" ", new[] { "Versio=", "HardType=", "Tx485Activity=", "RTSPause=" }.Select(k => ini.Single(l => l.StartsWith(k)).Substring(k.Length))));
            }
        }

        /// <summary>
        /// The controller groups by their numbers (MP 400, KPR 500): the МП-04's LAN port is named in its window's component
        /// tree by its definition, as its other ports are; a КПР-01М whose identification gives a modification code with a
        /// nominal voltage (ИП230) has the ADE module (TypeModuleADE of the КПР-01М's group): its window offers the measurer page.
        /// </summary>
        [Fact]
        public void Mp04sLanIsNamedByItsDefinitionAndAKprHasItsAdeModule()
        {
            OpenControllerWindow();
            var root = SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.ComponentsConfigViewModel>().ControllerModules.Single();
            Assert.Equal("Интерфейс LAN1", root.Childs.Last().Name);

            var kpr = AddOscillographKpr();
            OpenControllerWindow(kpr);
            Config.IdentificationCommand.Execute(null);
            root = SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.ComponentsConfigViewModel>().ControllerModules.Single();
            root.IsChecked = false;
            root.IsChecked = true;
            Assert.True(kpr.ControllerAgent.Physical.SupportModuleADE(), string.Join("\n", _dialogs));
            Assert.Single(Config.Tabs.OfType<Melnoro.ViewModel.PageViewModels.Measurer.MeasurerConfigViewModel>());
        }
    }
}
