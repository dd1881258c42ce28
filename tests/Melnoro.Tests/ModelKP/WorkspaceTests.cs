using System.IO;
using System.Linq;
using AddressSpaceStorage.Xml;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Tests.Dictionaries;
using Xunit;

namespace Melnoro.Tests.ModelKP
{
    // Workspace keeps the process-wide InstanceCasket, as ChannelsAgentsTests and TasksTests do.
    [Collection("SimpleIoc")]
    public class WorkspaceTests
    {
        /// <summary>
        /// The model over the shipped dictionary, as the configurator builds it at its start (ViewModelLocator):
        /// Workspace over the server object, Refresh; then a channel, a controller and a device added from the
        /// template library, the controller renamed, the device and the controller deleted.
        /// </summary>
        [Fact]
        public void ChannelControllerAndDeviceAreAddedFromTemplatesRenamedAndDeleted()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var storage = StorageFactory.GetStorageInstance(Path.Combine(shipped.Folder, "AddressSpaceNG.xml"));
                var space = new Grid.AddressSpace(dictionary, new ObjectFactory(dictionary), new PropertyFactory(), storage, new InstantStoreStrategy(storage));
                var logic = new RightLogic.RightLogic();
                logic.Init(space);
                var root = space.AddObject(null, ObjectConsts.MelnoroRoot);
                var workspace = new Workspace(space, root, logic, shipped.Folder);
                workspace.Refresh(false);
                Assert.Same(workspace.DirectChannel(), workspace.Channels().Single());

                space.AddObject(null, ObjectConsts.TemplateRoot);
                var templates = space.MelnoroTemplates();
                Assert.Equal((int)ObjectConsts.MelnoroTemplates, templates.Definition.ID);

                // A channel
                var channelTemplate = space.AddObject(templates, ObjectConsts.MelnoroOpc3Connect);
                var channelObj = workspace.AddObjectAsTemplate(root, channelTemplate, channelTemplate);
                Assert.Same(root, channelObj.Parent());
                var channel = workspace.Channels().Single(c => c.Object == channelObj);

                // A controller on it: the agent stays in the channel, the controller goes among the external devices
                var agentTemplate = space.AddObject(templates, ObjectConsts.MelnoroControllerMP04_Agent);
                var agentObj = workspace.AddObjectAsTemplate(channelObj, agentTemplate, agentTemplate);
                Assert.Same(channelObj, agentObj.Parent());
                var controller = workspace.Controllers().Single();
                Assert.Equal((int)ObjectConsts.MelnoroControllerMP04, controller.Object.Definition.ID);
                Assert.Same(controller, workspace.ControllerByObject(agentObj));
                Assert.Equal((int)ObjectConsts.OutsideDevices, controller.Object.Parent().Definition.ID);

                // A device on the controller's RS-485 port
                var iface = controller.Interfaces().OfType<InterfaceRS485>().First();
                var deviceTemplate = space.AddObject(templates, ObjectConsts.DeviceIU);
                deviceTemplate.Set(PropertyType.TemplateCsv, "SET4TM03");
                var deviceObj = workspace.AddObjectAsTemplate(controller.Object, deviceTemplate, deviceTemplate, iface);
                Assert.Equal((int)ObjectConsts.DeviceIU, deviceObj.Definition.ID);
                var agentDevice = iface.Agents().Single();
                Assert.Same(deviceObj, agentDevice.Device.Object);
                Assert.IsType<Melnoro.Model.KP.Task.Meter>(agentDevice.Device);
                // The device is made as its template (ExtensionsModel.DeviceAsTemplate)
                Assert.Equal("SET4TM03", deviceObj.Get(PropertyType.TemplateCsv, string.Empty));
                Assert.Same(controller, workspace.ControllerByObject(agentDevice.Object));

                // Rename
                controller.Name = "КП Северная";
                Assert.Equal("КП Северная", controller.Object.Name);

                // Delete the device, then the controller (the nodes the tree shows: their agents)
                workspace.RemoveObject(agentDevice.Object);
                Assert.Empty(iface.Agents());
                Assert.Null(deviceObj.Parent());
                Assert.Null(workspace.ModelByObject(deviceObj));
                var controllerObj = controller.Object;
                workspace.RemoveObject(agentObj);
                Assert.Null(controllerObj.Parent());
                Assert.Null(workspace.ModelByObject(controllerObj));
                Assert.Empty(workspace.Controllers());
                Assert.Empty(channelObj.Links);
                storage.Close();
            }
        }

        /// <summary>
        /// A КП400 CP2 (CP2-01) added on an OPC channel as the configurator's model builds it: Workspace makes it a
        /// ControllerCP2, which gets the ports of its kind (ControllerCP2.GetCountAvailableInterfacesBy by the groups
        /// ExtensionsKP.Group gives): one I41 (its subblocks' port), one CAN, one RS-232, two RS-485 and two LAN.
        /// </summary>
        [Fact]
        public void ACp2GetsItsInterfaces()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var storage = StorageFactory.GetStorageInstance(Path.Combine(shipped.Folder, "AddressSpaceNG.xml"));
                var space = new Grid.AddressSpace(dictionary, new ObjectFactory(dictionary), new PropertyFactory(), storage, new InstantStoreStrategy(storage));
                var logic = new RightLogic.RightLogic();
                logic.Init(space);
                var root = space.AddObject(null, ObjectConsts.MelnoroRoot);
                var workspace = new Workspace(space, root, logic, shipped.Folder);
                workspace.Refresh(false);

                var channel = logic.AddObject(root, dictionary.GetObjectByID((int)ObjectConsts.MelnoroOpc3Connect), 1);
                var agent = logic.AddObject(channel, dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerCP201), 1);
                workspace.Refresh(false);
                var controller = Assert.IsType<ControllerCP2>(workspace.ControllerByObject(agent.Links.Single(l => l.Relation == Relation.Attach).To));
                Assert.Equal(new[] { KP_Interface.I41, KP_Interface.CAN1, KP_Interface.RS232_1, KP_Interface.RS485_1, KP_Interface.RS485_2, KP_Interface.LAN1, KP_Interface.LAN2 },
                    controller.Interfaces().Select(i => i.SelectInterface).ToArray());
                storage.Close();
            }
        }

        /// <summary>
        /// A КПР-01М's capabilities (Controller.ProbeCapabilities) come from its modification code: "8ТС24" gives
        /// eight input TS whose type is their 24 V.
        /// </summary>
        [Fact]
        public void AKprsInputTsTypeComesFromItsModificationCode()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var storage = StorageFactory.GetStorageInstance(Path.Combine(shipped.Folder, "AddressSpaceNG.xml"));
                var space = new Grid.AddressSpace(dictionary, new ObjectFactory(dictionary), new PropertyFactory(), storage, new InstantStoreStrategy(storage));
                var logic = new RightLogic.RightLogic();
                logic.Init(space);
                var root = space.AddObject(null, ObjectConsts.MelnoroRoot);
                var workspace = new Workspace(space, root, logic, shipped.Folder);
                workspace.Refresh(false);

                var channel = logic.AddObject(root, dictionary.GetObjectByID((int)ObjectConsts.MelnoroOpc3Connect), 1);
                var agent = logic.AddObject(channel, dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerKPR01M), 1);
                var device = agent.Links.Single(l => l.Relation == Relation.Attach).To;
                device.Set(PropertyType.Type, "КПР-01М-5(10)-230-2R2EС-8ТС24-2ТУ-ИП230");
                workspace.Refresh(false);
                var capabilities = workspace.ControllerByObject(device).ProbeCapabilities();
                Assert.Equal(8, capabilities.TotalInputTS());
                Assert.Equal(24, capabilities.TypeInputTS());
                storage.Close();
            }
        }
    }
}
