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
        /// (HDLC) and OM over LAN; each channel definition carries its protocol (TypeChannel) as a static property.
        /// </summary>
        private static string ServerChannelsSql()
        {
            var sql = new StringBuilder();
            sql.Append(@"
INSERT INTO [CfgDicObject] ([ID], [Name], [ParentID], [SubType], [PrintName], [ImageFile], [Description], [DicObject], [ParentDicObject], [ObjectNumberOPC], [SortGroup]) VALUES
  (239800, 'ИВК', 10, 31069, 'ИВК', NULL, 'ИВК', NULL, NULL, NULL, NULL),
  (239801, 'Центр', 5030, 31069, 'Центр', NULL, 'Центр', NULL, NULL, NULL, NULL),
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
            sql.Append(string.Join(",\n", props.Select((p, i) => $"  ({2000000980 + i}, {(int)p.Item1}, 3)")) + ";\n");
            sql.Append("INSERT INTO [CfgRelPropertyObject] ([ID], [IDObject], [IDProperty], [DefaultValue], [RangeValue], [Description], [EnumID], [AccessRight], [MeasureUnits], [ConstraintValue], [SortGroup], [DicProperty], [ProtocolSpecific]) VALUES\n");
            var rows = new System.Collections.Generic.List<string>();
            int id = 9800;
            var channels = new[] { Tuple.Create(Channel104, ProtocolChannelCommon.IEC104), Tuple.Create(Channel101, ProtocolChannelCommon.IEC101), Tuple.Create(ChannelOM, ProtocolChannelCommon.OM1_HDLC), Tuple.Create(ChannelOverLan, ProtocolChannelCommon.MelnoroOverLAN) };
            foreach (var ch in channels)
                for (int i = 0; i < props.Length; i++)
                    rows.Add($"  ({id++}, {ch.Item1}, {2000000980 + i}, '{(i == 0 ? ((int)ch.Item2).ToString() : props[i].Item2)}', NULL, NULL, 0, 3, NULL, NULL, NULL, NULL, NULL)");
            rows.Add($"  ({id++}, {CenterAgent}, 2000000981, '0', NULL, NULL, 0, 3, NULL, NULL, NULL, NULL, NULL)");
            sql.Append(string.Join(",\n", rows) + ";\n");
            return sql.ToString();
        }

        /// <summary>
        /// Adding a control centre to a controller port, as the configurator's "add" command does
        /// (Workspace.AddObjectAsTemplate with the port selected): the centre's channel is made by the port's kind,
        /// IEC 104 on a LAN port and OM (HDLC) on a serial port, and the controller's model gets the channel class
        /// of that protocol.
        /// </summary>
        [Fact]
        public void ACentreOnALanPortGetsAnIec104ChannelAndOnASerialPortAnOmChannel()
        {
            using (var shipped = new ShippedDictionary())
            {
                File.AppendAllText(Path.Combine(shipped.Folder, "MelnoroDic.sql"), ServerChannelsSql());
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var storage = StorageFactory.GetStorageInstance(Path.Combine(shipped.Folder, "AddressSpaceNG.xml"));
                var space = new Grid.AddressSpace(dictionary, new ObjectFactory(dictionary), new PropertyFactory(), storage, new InstantStoreStrategy(storage));
                var logic = new RightLogic.RightLogic();
                logic.Init(space);
                var root = space.AddObject(null, ObjectConsts.MelnoroRoot);
                // Registered as ViewModelLocator registers them: the model finds its workspace through the locator.
                SimpleIoc.Default.Reset();
                ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
                SimpleIoc.Default.Register<IAddressSpace>(() => space);
                SimpleIoc.Default.Register<IRightLogic>(() => logic);
                var workspace = new Workspace(space, root, logic, shipped.Folder);
                workspace.Refresh(false);
                SimpleIoc.Default.Register(() => workspace);
                var direct = root.Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.MelnoroDirectConnect).To;
                logic.AddObject(direct, dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerMP04), 1);
                workspace.Refresh(false);
                var controller = workspace.Controllers().Single();
                var lan = controller.Interfaces().OfType<InterfaceLAN>().First();
                var rs485 = controller.Interfaces().OfType<InterfaceRS485>().First();
                var centre = space.AddObject(root.Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.OutsideDevices).To, Center);

                workspace.AddObjectAsTemplate(controller.Object, centre, centre, lan);
                workspace.AddObjectAsTemplate(controller.Object, centre, centre, rs485);

                var onLan = Assert.IsType<ChannelPU_104>(lan.Agents().Single().Channel);
                Assert.Equal(Channel104, onLan.Object.Definition.ID);
                Assert.Equal(ProtocolChannelCommon.IEC104, onLan.TypeChannel);
                var onRs485 = Assert.IsType<ChannelPU_OM>(rs485.Agents().Single().Channel);
                Assert.Equal(ChannelOM, onRs485.Object.Definition.ID);
                Assert.Equal(ProtocolChannelCommon.OM1_HDLC, onRs485.TypeChannel);
                // Both channels are registered with the controller.
                Assert.Same(onLan, controller.ChannelByObject(onLan.Object));
                Assert.Same(onRs485, controller.ChannelByObject(onRs485.Object));

                // Moving the serial centre to the LAN port changes its channel to OM over LAN: a new channel object
                // of that protocol takes the old one's name and section, and the old one is removed.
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
                storage.Close();
                SimpleIoc.Default.Reset();
            }
        }
    }
}
