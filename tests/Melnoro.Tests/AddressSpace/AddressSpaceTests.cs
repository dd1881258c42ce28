using System.IO;
using System.Linq;
using AddressSpaceStorage.Xml;
using Grid;
using Melnoro.Dictionary;
using Xunit;

namespace Melnoro.Tests.Dictionaries
{
    public class AddressSpaceTests
    {
        private static Grid.AddressSpace Open(IDictionary dictionary, string xmlPath, out IAddressSpaceStorage storage)
        {
            storage = StorageFactory.GetStorageInstance(xmlPath);
            return new Grid.AddressSpace(dictionary, new ObjectFactory(dictionary), new PropertyFactory(), storage, new InstantStoreStrategy(storage));
        }

        /// <summary>An MP-04 in the external devices group of a new root, its agent on the direct channel attached to it.</summary>
        private static IObjectBase AddMp04(Grid.AddressSpace space, out IObjectBase agent, out IObjectBase devices)
        {
            var root = space.AddObject(null, ObjectConsts.MelnoroRoot);
            var channel = root.Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.MelnoroDirectConnect).To;
            devices = root.Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.OutsideDevices).To;
            agent = space.AddObject(channel, ObjectConsts.MelnoroControllerMP04_Agent);
            var controller = space.AddObject(devices, ObjectConsts.MelnoroControllerMP04);
            space.AddLink(agent, controller, Relation.Attach);
            return controller;
        }

        [Fact]
        public void ObjectsPropertiesAndLinksArePersistedToTheXmlStoreAndLoadedBack()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var xml = Path.Combine(shipped.Folder, "AddressSpaceNG.xml");

                var space = Open(dictionary, xml, out var storage);
                var root = space.AddObject(null, ObjectConsts.MelnoroRoot);
                // The definition requires the server object, the external devices group and the direct channel.
                Assert.Equal(new[] { (int)ObjectConsts.MelnoroServer, (int)ObjectConsts.MelnoroDirectConnect, (int)ObjectConsts.OutsideDevices },
                    root.Links.Select(l => l.To.Definition.ID).OrderBy(i => i).ToArray());
                var channel = root.Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.MelnoroDirectConnect).To;
                var devices = root.Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.OutsideDevices).To;

                var agent = space.AddObject(channel, ObjectConsts.MelnoroControllerMP04_Agent);
                var controller = space.AddObject(devices, ObjectConsts.MelnoroControllerMP04);
                space.AddLink(agent, controller, Relation.Attach);
                var module = space.AddObject(controller, 210001);
                var input = space.AddObject(module, 210011);
                controller.Set(PropertyType.IPAddress, "127.0.0.2");
                controller.Name = "КП 1";
                input.Set(PropertyType.Activity, false);
                var spare = space.AddObject(module, 210011);
                space.RemoveObject(spare);
                var clone = space.AddObjectClone(module, input);
                Assert.False(clone.Get(PropertyType.Activity, true));
                space.RemoveLink(module.Links.Single(l => l.To == clone));
                Assert.Single(module.Links);
                storage.Close();

                var loaded = Open(dictionary, xml, out var storage2);
                var root2 = loaded.Roots.Single(r => r.Definition.ID == (int)ObjectConsts.MelnoroRoot);
                var agent2 = loaded.ObjectById(agent.Id);
                var controller2 = agent2.Links.Single(l => l.Relation == Relation.Attach).To;
                Assert.Equal("КП 1", controller2.Name);
                Assert.Equal("127.0.0.2", controller2.Get(PropertyType.IPAddress, string.Empty));
                var input2 = controller2.Children().Single().Children().Single();
                Assert.False(input2.Get(PropertyType.Activity, true));
                Assert.Null(loaded.ObjectById(spare.Id));
                Assert.Equal(2404, loaded.ObjectById(channel.Id).Get(PropertyType.TCPIPPort, 0));
                storage2.Close();
            }
        }

        [Fact]
        public void AStoredSpacePreloadedThroughTheBulkReadsNavigatesAsStored()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var xml = Path.Combine(shipped.Folder, "AddressSpaceNG.xml");
                var space = Open(dictionary, xml, out var storage);
                var controller = AddMp04(space, out var agent, out var devices);
                controller.Set(PropertyType.IPAddress, "127.0.0.3");
                storage.Close();

                var loaded = Open(dictionary, xml, out var storage2);
                loaded.LoadToCache(loaded.Roots);
                var controller2 = loaded.ObjectById(controller.Id);
                Assert.Equal("127.0.0.3", controller2.Get(PropertyType.IPAddress, string.Empty));
                Assert.Equal(new[] { agent.Id, devices.Id }.OrderBy(i => i), controller2.IncomingLinks.Select(l => l.From.Id).OrderBy(i => i));
                Assert.Equal(Relation.Attach, controller2.IncomingLinks.Single(l => l.From.Id == agent.Id).Relation);
                Assert.Equal(controller.Id, loaded.ObjectById(agent.Id).Links.Single().To.Id);
                loaded.ClearPreloadCache();
                storage2.Close();
            }
        }

        /// <summary>
        /// A stored object's incoming links loaded on one thread while another holds the space's lock and reads them (as
        /// the diagnostics counts a problem up through the incoming links under the space's lock): both get them.
        /// </summary>
        [Fact]
        public void IncomingLinksAreLoadedWhileAnotherThreadHoldsTheSpace()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var xml = Path.Combine(shipped.Folder, "AddressSpaceNG.xml");
                var space = Open(dictionary, xml, out var storage);
                var controller = AddMp04(space, out _, out _);
                storage.Close();

                var loaded = Open(dictionary, xml, out var storage2);
                var controller2 = loaded.ObjectById(controller.Id);
                var spaceLock = (System.Threading.ReaderWriterLockSlim)typeof(global::Thread.Utils.SlimSync)
                    .GetField("FSync", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(loaded);
                var holder = System.Threading.Tasks.Task.Run(() =>
                {
                    using (new global::Thread.Utils.WriteSync(loaded))
                    {
                        var loader = System.Threading.Tasks.Task.Run(() => controller2.IncomingLinks.Count());
                        // the loading thread waits for the space's lock
                        Assert.True(System.Threading.SpinWait.SpinUntil(() => spaceLock.WaitingWriteCount > 0, 10000));
                        return controller2.IncomingLinks.Count();
                    }
                });
                Assert.True(holder.Wait(10000), "the two threads wait for each other");
                Assert.Equal(2, holder.Result);
                storage2.Close();
            }
        }

        /// <summary>
        /// An enum property set by its position in the list takes the value at that position, whose OPC number is not
        /// the position (the MP-04 agent's exchange protocols 0, 1, 2, 82, 83).
        /// </summary>
        [Fact]
        public void AnEnumPropertySetByItsListPositionTakesTheValueThere()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var space = Open(dictionary, Path.Combine(shipped.Folder, "AddressSpaceNG.xml"), out var storage);
                AddMp04(space, out var agent, out _);
                var protocol = (IProperty)agent[PropertyType.TYPE_PROTOCOL_KP_EXCH];
                protocol.OPCValueIndex = 3;
                Assert.Equal(82, protocol.OPCEnumValue);
                Assert.Equal(3, protocol.OPCValueIndex);
                storage.Close();
            }
        }

        [Fact]
        public void AValueTimestampAndQualityAreStoredAndLoadedBack()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var xml = Path.Combine(shipped.Folder, "AddressSpaceNG.xml");
                var space = Open(dictionary, xml, out var storage);
                var controller = AddMp04(space, out _, out _);
                var stamp = new System.DateTime(2026, 3, 4, 5, 6, 7, System.DateTimeKind.Utc);
                controller.Set(PropertyType.IPAddress, "127.0.0.4", stamp);
                storage.Close();

                var loaded = Open(dictionary, xml, out var storage2);
                var address = loaded.ObjectById(controller.Id)[PropertyType.IPAddress];
                Assert.Equal("127.0.0.4", address.Value);
                Assert.Equal(stamp, address.Timestamp);
                Assert.Equal(Quality.LocalOverride, address.Quality);
                storage2.Close();
            }
        }

        [Fact]
        public void AStoreWithAValueThatDoesNotReadIsNotLoadedEmptyAndWrittenOver()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var xml = Path.Combine(shipped.Folder, "AddressSpaceNG.xml");
                var space = Open(dictionary, xml, out var storage);
                var controller = AddMp04(space, out _, out _);
                controller.Set(PropertyType.IPAddress, "127.0.0.5");
                storage.Close();
                // The direct channel's port (an Int32) left empty in the file.
                var text = File.ReadAllText(xml);
                Assert.Contains("value=\"2404\"", text);
                text = text.Replace("value=\"2404\"", "value=\"\"");
                File.WriteAllText(xml, text);

                Assert.Throws<System.InvalidOperationException>(() => StorageFactory.GetStorageInstance(xml));
                Assert.Equal(text, File.ReadAllText(xml));
            }
        }
    }
}
