using System;
using System.IO;
using System.Linq;
using System.Text;
using AddressSpaceStorage.Xml;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Tests.Dictionaries;
using Xunit;

namespace Melnoro.Tests.ModelKP
{
    [Collection("SimpleIoc")]
    public class ChannelsAgentsTests
    {
        private const int Center = 239800, CenterAgent = 239801, Channel104 = 239811, Channel101 = 239812, ChannelOM = 239813, ChannelOverLan = 239814;

        // Channel properties the model reads and writes, added to each server channel definition (code, default).
        private static readonly Tuple<PropertyType, string>[] ChannelProperties =
        {
            Tuple.Create(PropertyType.Prop_Interface, "0"),
            Tuple.Create(PropertyType.PROP_Number, "-1"), Tuple.Create(PropertyType.TYPE_PU, "24"),
            Tuple.Create(PropertyType.ASDU, "1"), Tuple.Create(PropertyType.PROP_TimeoutT2ForACK, "10"),
            Tuple.Create(PropertyType.ModemType, "0"), Tuple.Create(PropertyType.Task, "1"),
        };

        /// <summary>
        /// Test input added to the shipped dictionary: a control centre (ИВК, a device that goes among the external
        /// devices) with its agent under the MP-04 controller, and the agent's server channels IEC 104, IEC 101, OM
        /// (HDLC) and OM over LAN; each channel definition carries its protocol (TypeChannel) as a static property, and
        /// its port (Prop_Interface) with the ports as ranges, which Controller.SetInterfacesRanges narrows to the controller's.
        /// </summary>
        // Dictionary property ids from 2000000000 on are static (read from the definition), the others are the objects' own.
        private static int PropertyId(int index) => index == 0 ? 2000000980 : 98000 + index;

        private static string ServerChannelsSql()
        {
            var sql = new StringBuilder();
            sql.Append(@"
INSERT INTO [CfgDicObject] ([ID], [Name], [ParentID], [SubType], [PrintName], [ImageFile], [Description], [DicObject], [ParentDicObject], [ObjectNumberOPC], [SortGroup]) VALUES
  (239800, 'ИВК', 10, 31069, 'ИВК', NULL, 'ИВК', NULL, NULL, NULL, NULL),
  (239801, 'Центр', 18, 31069, 'Центр', NULL, 'Центр', NULL, NULL, NULL, NULL),
  (239811, 'Канал МЭК 104', 0, 95, 'Канал МЭК 104', NULL, 'Канал МЭК 104', NULL, NULL, NULL, NULL),
  (239812, 'Канал МЭК 101', 0, 94, 'Канал МЭК 101', NULL, 'Канал МЭК 101', NULL, NULL, NULL, NULL),
  (239813, 'Канал ОМЬ', 0, 93, 'Канал ОМЬ', NULL, 'Канал ОМЬ', NULL, NULL, NULL, NULL),
  (239814, 'Канал ОМЬ по LAN', 0, 93, 'Канал ОМЬ по LAN', NULL, 'Канал ОМЬ по LAN', NULL, NULL, NULL, NULL);
INSERT INTO [CfgRelObjects] ([ID], [OwnerID], [ParentID], [MinNum], [MaxNum], [RangeNum], [RelType], [ForOPC], [GroupID]) VALUES
  (980, 200020, 239801, 0, 8, '1..8', 0, 1, 0),
  (981, 239801, 239811, 0, 1, NULL, 0, 1, 0),
  (982, 239801, 239812, 0, 1, NULL, 0, 1, 0),
  (983, 239801, 239813, 0, 1, NULL, 0, 1, 0),
  (984, 239801, 239814, 0, 1, NULL, 0, 1, 0),
  (985, 239801, 239800, 0, 1, NULL, 3, 0, 0),
  (986, 2000001, 239800, 0, 1024, '1..1024', 0, 1, 0);
INSERT INTO [CfgRelTagsObject] ([IDFunction], [IDObject]) VALUES
  (13000, 239800);
");
            var props = new[] { Tuple.Create(PropertyType.TypeChannel, "0") }.Concat(ChannelProperties).ToArray();
            sql.Append("INSERT INTO [CfgDicProperty] ([ID], [TypePropertyID], [Type]) VALUES\n");
            sql.Append(string.Join(",\n", props.Select((p, i) => $"  ({PropertyId(i)}, {(int)p.Item1}, 3)")) + $",\n  ({PropertyId(props.Length)}, {(int)PropertyType.ProtocolChannelNumber}, 3);\n");
            sql.Append("INSERT INTO [CfgRelPropertyObject] ([ID], [IDObject], [IDProperty], [DefaultValue], [RangeValue], [Description], [EnumID], [AccessRight], [MeasureUnits], [ConstraintValue], [SortGroup], [DicProperty], [ProtocolSpecific]) VALUES\n");
            var rows = new System.Collections.Generic.List<string>();
            int id = 9800;
            var channels = new[] { Tuple.Create(Channel104, ProtocolChannelCommon.IEC104), Tuple.Create(Channel101, ProtocolChannelCommon.IEC101), Tuple.Create(ChannelOM, ProtocolChannelCommon.OM1_HDLC), Tuple.Create(ChannelOverLan, ProtocolChannelCommon.MelnoroOverLAN) };
            foreach (var ch in channels)
                for (int i = 0; i < props.Length; i++)
                    rows.Add($"  ({id++}, {ch.Item1}, {PropertyId(i)}, '{(i == 0 ? ((int)ch.Item2).ToString() : props[i].Item2)}', {(props[i].Item1 == PropertyType.Prop_Interface ? "'[201..203][401..410][501..504]'" : "NULL")}, NULL, 0, 3, NULL, NULL, NULL, NULL, NULL)");
            rows.Add($"  ({id++}, {CenterAgent}, {PropertyId(1)}, '0', NULL, NULL, 0, 3, NULL, NULL, NULL, NULL, NULL)");
            // The centre device carries the protocol number its channel is made by; the IEC agent its ASDU address.
            rows.Add($"  ({id++}, {Center}, {PropertyId(props.Length)}, '0', NULL, NULL, 0, 3, NULL, NULL, NULL, NULL, NULL)");
            rows.Add($"  ({id++}, {(int)ObjectConsts.Controller60870}, {PropertyId(Array.FindIndex(props, p => p.Item1 == PropertyType.ASDU))}, '1', NULL, NULL, 0, 3, NULL, NULL, NULL, NULL, NULL)");
            sql.Append(string.Join(",\n", rows) + ";\n");
            return sql.ToString();
        }

        /// <summary>
        /// The model over the shipped dictionary and the test rows, registered as ViewModelLocator registers it.
        /// </summary>
        private sealed class Model : IDisposable
        {
            private readonly ShippedDictionary _shipped = new ShippedDictionary();
            private readonly IAddressSpaceStorage _storage;
            public readonly DictionaryMelnoro Dictionary;
            public readonly Grid.AddressSpace Space;
            public readonly RightLogic.RightLogic Logic = new RightLogic.RightLogic();
            public readonly IObjectBase Root;
            public readonly Workspace Workspace;

            public Model()
            {
                File.AppendAllText(Path.Combine(_shipped.Folder, "MelnoroDic.sql"), ServerChannelsSql());
                Dictionary = new DictionaryMelnoro { ConnectionString = _shipped.ConnectionString };
                Dictionary.Load();
                _storage = StorageFactory.GetStorageInstance(Path.Combine(_shipped.Folder, "AddressSpaceNG.xml"));
                Space = new Grid.AddressSpace(Dictionary, new ObjectFactory(Dictionary), new PropertyFactory(), _storage, new InstantStoreStrategy(_storage));
                Logic.Init(Space);
                Root = Space.AddObject(null, ObjectConsts.MelnoroRoot);
                SimpleIoc.Default.Reset();
                ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
                SimpleIoc.Default.Register<IAddressSpace>(() => Space);
                SimpleIoc.Default.Register<IRightLogic>(() => Logic);
                var workspace = Workspace = new Workspace(Space, Root, Logic, _shipped.Folder);
                Workspace.Refresh(false);
                SimpleIoc.Default.Register(() => workspace);
            }

            public IObjectBase Child(IObjectBase parent, ObjectConsts id) => parent.Links.Single(l => l.To.Definition.ID == (int)id).To;

            /// <summary> An MP-04 put on a channel, as the tree's "add controller" does. </summary>
            public Melnoro.Model.KP.Controller AddController(IObjectBase channel)
            {
                var agent = Logic.AddObject(channel, Dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerMP04), 1);
                Workspace.Refresh(false);
                return Workspace.ControllerByObject(agent.Links.Single(l => l.Relation == Relation.Attach).To);
            }

            /// <summary> A control centre added on a port, as the configurator's "add" command does. </summary>
            public ChannelPU AddCentre(Melnoro.Model.KP.Controller controller, InterfaceKP port, int protocolNumber = 0)
            {
                var centre = Space.AddObject(Child(Root, ObjectConsts.OutsideDevices), Center);
                centre.Set(PropertyType.ProtocolChannelNumber, protocolNumber);
                var before = port.Agents().ToList();
                Workspace.AddObjectAsTemplate(controller.Object, centre, centre, port);
                return (ChannelPU)port.Agents().Except(before).Single().Channel;
            }

            public void Dispose()
            {
                _storage.Close();
                SimpleIoc.Default.Reset();
                _shipped.Dispose();
            }
        }

        /// <summary>
        /// Adding a control centre to a controller port: its channel is made by the port's kind, IEC 104 on a LAN
        /// port and OM (HDLC) on a serial port, the port is written into it, and the controller's model gets the
        /// channel class of that protocol.
        /// Moving the serial centre to the LAN port changes its channel to OM over LAN: a new channel object of that
        /// protocol takes the old one's name and section, and the old one is removed.
        /// </summary>
        [Fact]
        public void ACentresChannelIsMadeByItsPortAndChangesTypeWhenTheCentreMovesToLan()
        {
            using (var model = new Model())
            {
                var controller = model.AddController(model.Child(model.Root, ObjectConsts.MelnoroDirectConnect));
                var lan = controller.Interfaces().OfType<InterfaceLAN>().First();
                var rs485 = controller.Interfaces().OfType<InterfaceRS485>().First();

                var onLan = Assert.IsType<ChannelPU_104>(model.AddCentre(controller, lan));
                Assert.Equal(Channel104, onLan.Object.Definition.ID);
                Assert.Equal(ProtocolChannelCommon.IEC104, onLan.TypeChannel);
                Assert.Equal(KP_Interface.LAN1, onLan.Object.Get(PropertyType.Prop_Interface, KP_Interface.No));
                var onRs485 = Assert.IsType<ChannelPU_OM>(model.AddCentre(controller, rs485));
                Assert.Equal(ChannelOM, onRs485.Object.Definition.ID);
                Assert.Equal(ProtocolChannelCommon.OM1_HDLC, onRs485.TypeChannel);
                Assert.Equal(rs485.SelectInterface, onRs485.Object.Get(PropertyType.Prop_Interface, KP_Interface.No));
                Assert.Same(onLan, controller.ChannelByObject(onLan.Object));
                Assert.Same(onRs485, controller.ChannelByObject(onRs485.Object));

                var centreAgent = Assert.IsType<AgentServer>(rs485.Agents().Single());
                onRs485.Name = "Центр Восток";
                int section = onRs485.NumberSection;
                var oldChannel = onRs485.Object;
                centreAgent.SelectInterface = lan.SelectInterface;
                var moved = Assert.IsType<ChannelPU_OM>(centreAgent.Channel);
                Assert.Equal(ChannelOverLan, moved.Object.Definition.ID);
                Assert.Equal(ProtocolChannelCommon.MelnoroOverLAN, moved.TypeChannel);
                Assert.Equal("Центр Восток", moved.Name);
                Assert.Equal(section, moved.NumberSection);
                Assert.Null(oldChannel.Parent());
                Assert.Same(lan, centreAgent.Interface);
                Assert.Same(moved, controller.ChannelByObject(moved.Object));
                Assert.Null(controller.ChannelByObject(oldChannel));
            }
        }

        /// <summary>
        /// An IEC agent (a controller reached over IEC 60870-5) takes its ASDU address from the controller's
        /// control-centre channels when written settings are applied: an IEC 101 channel's address wins over an
        /// IEC 104 one; without a 101 channel the 104 channel's address is taken.
        /// </summary>
        [Fact]
        public void AnIecAgentTakesItsAddressFromThe101ChannelBeforeThe104One()
        {
            using (var model = new Model())
            {
                var iecChannel = model.Space.AddObject(model.Root, 239850);
                var controller = model.AddController(iecChannel);
                var agent = Assert.IsType<Melnoro.Model.KP.Objects.AgentControllerIEC>(controller.Agent);
                Assert.Equal(1, agent.AddressIEC);

                var ch104 = Assert.IsType<ChannelPU_104>(model.AddCentre(controller, controller.Interfaces().OfType<InterfaceLAN>().First()));
                ch104.ASDU = 7;
                var rs485 = controller.Interfaces().OfType<InterfaceRS485>().First();
                var ch101 = Assert.IsType<ChannelPU_101>(model.AddCentre(controller, rs485, 1));
                ch101.ASDU = 12;

                agent.OnApplyCommonChanges();
                Assert.Equal(12, agent.AddressIEC);

                model.Workspace.RemoveObject(rs485.Agents().Single().Object);
                agent.OnApplyCommonChanges();
                Assert.Equal(7, agent.AddressIEC);
            }
        }

        /// <summary>
        /// A meter from the template library put on the МП-04's Ethernet or CAN port, on the shipped dictionary, gets the IU
        /// channel of that port's kind (Workspace.CreateChannelByParams and CreateModelChannelIU by the LAN and
        /// CanMeterChannel tags), as one on RS-485 gets the serial one.
        /// </summary>
        [Fact]
        public void AMeterOnAnEthernetOrCanPortGetsThatPortsIuChannel()
        {
            using (var model = new Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model())
            {
                var kp = model.AddMp04();
                var space = ServiceLocator.Current.GetInstance<IAddressSpace>();
                space.TemplatesMeters(true).ToArray();
                var template = space.AddObject(space.MelnoroTemplates().Child(ObjectConsts.GroupUso), ObjectConsts.DeviceIU);
                template.Set(PropertyType.TemplateCsv, "SET4TM03");
                foreach (var port in new InterfaceKP[] { kp.Interfaces().OfType<InterfaceLAN>().First(), kp.InterfacesCAN().First(), kp.Interfaces().OfType<InterfaceRS485>().First() })
                    model.Workspace.AddObjectAsTemplate(kp.Object, template, template, port);

                Assert.Equal(new[] { typeof(ChannelIU_LAN), typeof(ChannelIU_CAN), typeof(ChannelIU_RS) },
                    new[] { KP_Interface.LAN1, KP_Interface.CAN1, KP_Interface.RS485_1 }.Select(i => kp.Agents<AgentMeter>().Single(a => a.SelectInterface == i).Channel?.GetType()));
            }
        }
    }
}
