using System.IO;
using System.Linq;
using AddressSpaceStorage.Xml;
using Grid;
using Melnoro.ImportExport;
using Xunit;

namespace Melnoro.Tests.Dictionaries
{
    public class TreeConverterTests
    {
        [Fact]
        public void AControllerTreeExportedToAnArchiveIsImportedWhole()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var storage = StorageFactory.GetStorageInstance(Path.Combine(shipped.Folder, "AddressSpaceNG.xml"));
                var space = new Grid.AddressSpace(dictionary, new ObjectFactory(dictionary), new PropertyFactory(), storage, new InstantStoreStrategy(storage));
                var root = space.AddObject(null, ObjectConsts.MelnoroRoot);
                var devices = root.Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.OutsideDevices).To;
                var controller = space.AddObject(devices, ObjectConsts.MelnoroControllerMP04);
                controller.Set(PropertyType.IPAddress, "127.0.0.2");
                var module = space.AddObject(controller, 210001);
                var input = space.AddObject(module, 210011);
                input.Set(PropertyType.Activity, false);
                var archive = Path.Combine(shipped.Folder, "КП.pcca");

                // As the configurator exports a controller to a configuration archive and reads it back.
                TreeConverter.SaveToArchive(TreeConverter.Convert(controller, 1, false, null), "config.dat", archive);
                var loaded = TreeConverter.LoadFromArchiveFile(archive, out var crc, false);

                Assert.Equal((int)ObjectConsts.MelnoroControllerMP04, loaded.DefinitionId);
                Assert.Equal("127.0.0.2", loaded.Get(PropertyType.IPAddress, string.Empty));
                var module2 = loaded.Links.Single(l => l.To.DefinitionId == 210001);
                Assert.Equal(Relation.Contains, module2.Type);
                var input2 = module2.To.Links.Single().To;
                Assert.Equal(210011, input2.DefinitionId);
                Assert.False(input2.Get(PropertyType.Activity, true));
                Assert.Equal(Force.Crc32.Crc32Algorithm.Compute(File.ReadAllBytes(archive)), System.BitConverter.ToUInt32(crc, 0));

                // As config.dat is made for the controller: wrapped in the dictionary's template, unwrapped on reading.
                var wrapped = TreeConverter.Convert(controller, 1, false, dictionary);
                Assert.Equal((int)ImportTemplateId.Controller, wrapped.DefinitionId);
                Assert.Equal(2, wrapped.Get(PropertyType.idTemplateFormatVersion, 0));
                TreeConverter.SaveToArchive(wrapped, "config.dat", archive);
                Assert.Equal((int)ObjectConsts.MelnoroControllerMP04, TreeConverter.LoadFromArchiveFile(archive, out crc, false).DefinitionId);
                storage.Close();
            }
        }
    }
}
