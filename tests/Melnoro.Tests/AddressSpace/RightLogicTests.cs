using System.IO;
using System.Linq;
using AddressSpaceStorage.Xml;
using Grid;
using Xunit;

namespace Melnoro.Tests.Dictionaries
{
    public class RightLogicTests
    {
        [Fact]
        public void AControllerAddedToAChannelIsPlacedAmongTheExternalDevicesAndAttachedToItsAgent()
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
                var channel = root.Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.MelnoroDirectConnect).To;

                var agent = logic.AddObject(channel, dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerMP04), 1);

                Assert.Equal((int)ObjectConsts.MelnoroControllerMP04_Agent, agent.Definition.ID);
                Assert.Same(channel, agent.IncomingLinks.Single().From);
                var controller = agent.Links.Single(l => l.Relation == Relation.Attach).To;
                Assert.Equal((int)ObjectConsts.MelnoroControllerMP04, controller.Definition.ID);
                Assert.Equal((int)ObjectConsts.OutsideDevices, controller.IncomingLinks.Single(l => l.Relation == Relation.Contains).From.Definition.ID);
                storage.Close();
            }
        }

        [Fact]
        public void ANewNodeWithoutAnOwnerIsNamedByItsDefinition()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var storage = StorageFactory.GetStorageInstance(Path.Combine(shipped.Folder, "AddressSpaceNG.xml"));
                var space = new Grid.AddressSpace(dictionary, new ObjectFactory(dictionary), new PropertyFactory(), storage, new InstantStoreStrategy(storage));
                var logic = new RightLogic.RightLogic();
                logic.Init(space);
                var definition = dictionary.GetObjectByID((int)ObjectConsts.MelnoroRoot);

                var number = logic.InsertNewNode(null, ref definition, 1, TLTypeInsert.PushBack, out var name, out var error, out var relation);

                Assert.Equal(1, number);
                Assert.Equal("Мелноро", name);
                Assert.Equal(Relation.None, relation);
                storage.Close();
            }
        }
    }
}
