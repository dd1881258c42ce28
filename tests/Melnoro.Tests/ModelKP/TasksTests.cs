using System;
using System.IO;
using System.Linq;
using AddressSpaceStorage.Xml;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.Iec870.Uchet;
using Melnoro.IKPBasis.CEE;
using Melnoro.Tests.Dictionaries;
using Xunit;

namespace Melnoro.Tests.ModelKP
{
    /// <summary>
    /// The controller's tasks (TM modules and their inputs) on a model the program builds: the shipped
    /// dictionary, an MP-04 on the direct channel and a TS module (its 24 inputs come with it) as a saved project
    /// holds them, then Workspace.Refresh as at the start.
    /// </summary>
    [Collection("SimpleIoc")]
    public class TasksTests
    {
        private const int ModuleTsDevice = 239611;
        private const int ModuleTsAgent = 239621;

        internal sealed class Project : IDisposable
        {
            private readonly ShippedDictionary _shipped = new ShippedDictionary();
            private readonly IAddressSpaceStorage _storage;

            public Project()
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = _shipped.ConnectionString };
                dictionary.Load();
                _storage = StorageFactory.GetStorageInstance(Path.Combine(_shipped.Folder, "AddressSpaceNG.xml"));
                Space = new Grid.AddressSpace(dictionary, new ObjectFactory(dictionary), new PropertyFactory(), _storage, new InstantStoreStrategy(_storage));
                var logic = new RightLogic.RightLogic();
                logic.Init(Space);
                Space.SetLogic(logic.GetTLogic(), logic.Policy);
                var root = Space.AddObject(null, ObjectConsts.MelnoroRoot);
                var ioc = new SimpleIoc();
                ioc.Register<IAddressSpace>(() => Space);
                ioc.Register<IRightLogic>(() => logic);
                ioc.Register<Grid.IDictionary>(() => dictionary);
                ServiceLocator.SetLocatorProvider(() => ioc);
                Workspace = new Workspace(Space, root, logic, _shipped.Folder);
                ioc.Register(() => Workspace);

                var channel = root.Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.MelnoroDirectConnect).To;
                var agent = logic.AddObject(channel, dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerMP04), 1);
                var controllerObj = agent.Links.Single(l => l.Relation == Relation.Attach).To;
                Workspace.Refresh(false);
                Controller = (ControllerMP04)Workspace.ControllerByObject(controllerObj);

                var module = Space.AddObject(Controller.EquipmentSetObject(), dictionary.GetObjectByID(ModuleTsDevice), "Модуль ТС 1", new PropertyValue(PropertyType.ObjectNumber, 1));
                var moduleAgent = Space.AddObject(controllerObj, dictionary.GetObjectByID(ModuleTsAgent), "Модуль ТС 1", new PropertyValue(PropertyType.ObjectNumber, 1));
                Space.AddLink(moduleAgent, module, Relation.Attach);
                Workspace.RefreshController(Controller);
            }

            /// <summary>A meter from the template library on the controller's first RS-485 port, as the configurator adds one.</summary>
            public Melnoro.Model.KP.Task.Meter AddMeter()
            {
                Space.AddObject(null, ObjectConsts.TemplateRoot);
                var template = Space.AddObject(Space.MelnoroTemplates(), ObjectConsts.DeviceIU);
                template.Set(PropertyType.TemplateCsv, "SET4TM03");
                var iface = Controller.Interfaces().OfType<Melnoro.Model.KP.Interfaces.InterfaceRS485>().First();
                var device = Workspace.AddObjectAsTemplate(Controller.Object, template, template, iface);
                return (Melnoro.Model.KP.Task.Meter)Workspace.ModelByObject(device);
            }

            public Grid.AddressSpace Space { get; }

            public Workspace Workspace { get; }

            public ControllerMP04 Controller { get; }

            public void Dispose()
            {
                _storage.Close();
                _shipped.Dispose();
            }
        }

        [Fact]
        public void ModulesOfAControllerAreBuiltWithTheirInputsAndShareTheModulesPollingPeriod()
        {
            using (var project = new Project())
            {
                var agent = project.Controller.Agents<AgentModule>().Single();
                Assert.Equal(KP_Interface.CAN1, agent.Interface.SelectInterface);
                var module = Assert.IsType<ModuleTS>(agent.Device);
                Assert.Same(module, project.Controller.TM.ModuleTSbyDevnum(0, false));

                var inputs = module.InputsTS().OrderBy(i => i.Number).ToArray();
                Assert.Equal(Enumerable.Range(1, 24), inputs.Select(i => i.Number));
                Assert.All(inputs, i => Assert.Equal(EModule.ModuleTS, i.GetToi().Module));
                Assert.All(inputs, i => Assert.Equal(ETypePin.InputTS, i.GetToi().TypePin));
                Assert.Equal(Enumerable.Range(0, 24), inputs.Select(i => i.GetToi().Pinnum));

                // The polling period is the module's: set through one input, read through another.
                inputs[0].PeriodPollingTS = 5;
                Assert.Equal(5, inputs[3].PeriodPollingTS);
                Assert.Equal(5, module.PollingPeriodTS.Get(0));
            }
        }

        [Fact]
        public void ADuplicatedModuleTakesTheNextNumberWithItsInputsAtTheirOwnAddresses()
        {
            using (var project = new Project())
            {
                var agent = project.Controller.Agents<AgentModule>().Single();
                var original = (ModuleTS)agent.Device;

                var copy = project.Workspace.Copy(agent, agent.Interface);

                var module = Assert.IsType<ModuleTS>(copy.Device);
                Assert.Equal(2, module.Number);
                Assert.Equal(1, module.Devnum);
                Assert.Same(agent.Interface, copy.Interface);
                Assert.Equal(2, project.Controller.Devices<ModuleTS>().Length);
                var inputs = module.InputsTS().OrderBy(i => i.Number).ToArray();
                Assert.Equal(Enumerable.Range(1, 24).Select(n => "Вход ТС " + n), inputs.Select(i => i.Object.Name));

                // Addresses of the module table: a step of 24 for each module, the input's pin within it.
                var first = original.InputsTS().Single(i => i.Number == 1);
                Assert.Equal(4096, first.GetIoaByTypeAddressing(ExtensionsIoa.TOIType.Begin, DefaultProtoAddresing.Uspd));
                Assert.Equal(4096 + 24 + 2, inputs[2].GetIoaByTypeAddressing(ExtensionsIoa.TOIType.Begin, DefaultProtoAddresing.Uspd));
                Assert.False(first.IsEqual(inputs[0]));
            }
        }

        [Fact]
        public void AMetersEventIsKeptWithItsTextAndAStatusEventBecomesItsLinkState()
        {
            using (var project = new Project())
            {
                var meter = project.AddMeter();
                Assert.Equal((int)EventsCEE.LostADSCHE, meter.CEEState);

                // An event with its parameter (7 s) above the low byte: kept as the last event.
                var corrected = new DateTime(2026, 3, 1, 10, 0, 0);
                var code = (7 << 8) | (int)EventsCEE.ceJrnCorrTime_SEC;
                meter.SetStateOrEventData(code, corrected);
                Assert.Equal(code, meter.CEEEvent);
                Assert.Equal(corrected, meter.CEEEventTimestamp);
                Assert.Equal(string.Format(Melnoro.Strings.Properties.Resources.EventsCEEJrnCorrTime_SEC, 7), meter.CEEEventText);
                Assert.Equal((int)EventsCEE.LostADSCHE, meter.CEEState);

                // Status events (ADIDT..PP60, scanning on among them) set the status and the link; the last event stays.
                var scanning = corrected.AddMinutes(1);
                meter.SetStateOrEventData((int)EventsCEE.LCScanActiveOn, scanning);
                Assert.Equal((int)EventsCEE.LCScanActiveOn, meter.CEEState);
                Assert.Equal(scanning, meter.CEEStateTimestamp);
                Assert.Equal(code, meter.CEEEvent);
            }
        }

        /// <summary>
        /// A meter's error status from its controller (UniDataPreprocessor's EventCEE), as the current data meters page
        /// shows it (MetersViewModel: CEEConnectState, CEEStateText): ceErrNoAnswer after scanning on is the meter's
        /// status, with its text, and its accounting link goes off; it is not kept as an event.
        /// </summary>
        [Fact]
        public void AMetersErrorIsItsStatusAndSetsItsLinkOff()
        {
            using (var project = new Project())
            {
                var meter = project.AddMeter();
                var scanning = new DateTime(2026, 3, 1, 10, 0, 0);
                meter.SetStateOrEventData((int)EventsCEE.LCScanActiveOn, scanning);
                Assert.Equal((int)Status.StatusReceived, meter.CEEConnectState);

                var error = scanning.AddMinutes(1);
                meter.SetStateOrEventData((int)EventsCEE.ceErrNoAnswer, error);
                Assert.Equal(new object[] { Melnoro.Strings.Properties.Resources.EventsCEEErrNoAnswer, error, (int)Status.Off, 0 },
                    new object[] { meter.CEEStateText, meter.CEEStateTimestamp, meter.CEEConnectState, meter.CEEEvent });
            }
        }

        /// <summary>
        /// A meter in the accounting task of an МП-04 whose accounting data format is DOS: its accounting addresses in the
        /// IEC 104 centre's map (IoaStorage.GetMapIoaIec870, which the centre's address files and the addressing page use)
        /// take IoaAllocatorUchet's DOS layout, e.g. its events at the DOS address of its accounting id.
        /// </summary>
        [Fact]
        public void AMetersAccountingAddressesTakeTheDosLayoutOfItsController()
        {
            using (var project = new Project())
            {
                var meter = project.AddMeter();
                meter.UseTelemechanics = false;
                meter.UseAccounting = true;
                var centre = project.Controller.Channels.CreateChannelMain(project.Workspace, ProtocolChannelQnx.IEC104);
                project.Controller.Accounting.UchetSpace = Melnoro.Model.Iec870.Uchet.UchetSpace.DOS;

                var map = project.Controller.GetMapIoaIec870(IoaStorage.ModeMap.FullMap)[centre.NumberSection];

                var events = IoaAllocatorUchet.IoaCeeById((ushort)meter.CEE.ID_CEE, true, PinnumUchet.EventsAndInfo);
                Assert.True(map.ContainsKey(events), string.Join(", ", map.Keys));
                Assert.Equal(Melnoro.Strings.Properties.Resources.Events, ((IoaStorage.IoaMapRecord)map[events].Single()).Name);
            }
        }

        /// <summary>
        /// A meter's measurement in the IU task (a phase voltage its template holds) takes the IEC address of the meter's TIT
        /// range: its TIT base plus its pin (ExtensionsIoa.GetIoaCommonDefault, as the centre's address files take it).
        /// </summary>
        [Fact]
        public void AMetersMeasurementTakesTheAddressOfItsTitRange()
        {
            using (var project = new Project())
            {
                project.Space.AddObject(null, ObjectConsts.TemplateRoot);
                var template = project.Space.AddObject(project.Space.MelnoroTemplates(), ObjectConsts.DeviceIU);
                template.Set(PropertyType.TemplateCsv, "SET4TM03");
                project.Space.AddObject(template, project.Space.Dictionary.GetObjectByID(21001));   // Ua
                var iface = project.Controller.Interfaces().OfType<Melnoro.Model.KP.Interfaces.InterfaceRS485>().First();
                var meter = (Melnoro.Model.KP.Task.Meter)project.Workspace.ModelByObject(project.Workspace.AddObjectAsTemplate(project.Controller.Object, template, template, iface));
                meter.UseTelemechanics = true;
                meter.IED.BaseAddressTIT = 50000;

                var measurement = meter.InputOutputs().First();
                Assert.Equal(50000 + measurement.Pinnum, measurement.GetIoaCommonDefault());
            }
        }

        /// <summary>
        /// The meter page offers the station type (property 704) as 0..2, TypeStation's ASCUE, ASDU, SPARK: a meter set to 0
        /// (АСКУЭ) is polled by the accounting task, its telemechanics from the accounting block, and not by the IU task.
        /// </summary>
        [Fact]
        public void AMeterOfStationTypeAscueIsPolledByTheAccountingTask()
        {
            using (var project = new Project())
            {
                var meter = project.AddMeter();
                meter.UseTelemechanics = true;
                meter.Properties.ObjectCEE[PropertyType.TypeStation].Set(0);
                Assert.Equal(new[] { true, true, false }, new[] { meter.SelectTaskAccounting(), meter.UseTelemechanicsCEE(), meter.UseTelemechanicsIU() });
            }
        }

        /// <summary>
        /// A meter's voltage and current ratios with a fractional part, as typed on its page, are stored as numerator and
        /// denominator (Meter.KU_CFG, KI_CFG) and read back whole: 1.5 and 2.25, not 1 and 2.
        /// </summary>
        [Fact]
        public void AMetersFractionalRatiosAreKept()
        {
            using (var project = new Project())
            {
                var meter = project.AddMeter();
                meter.KU_CFG = 1.5;
                meter.KI_CFG = 2.25;
                Assert.Equal(new[] { 1.5, 2.25 }, new[] { meter.KU_CFG, meter.KI_CFG });
            }
        }
    }
}
