using System;
using System.Linq;
using Grid;
using Melnoro.Dictionary;
using Xunit;

namespace Melnoro.Tests.Dictionaries
{
    public class DictionaryTests
    {
        [Fact]
        public void DictionaryMelnoroLoadsTheShippedDictionaryThroughTheSdfName()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();

                var root = dictionary.GetObjectByID((int)ObjectConsts.MelnoroRoot);
                Assert.Equal(ObjectType.Root, root.Type);
                Assert.Equal(OPCBase.ObjectType.Root, root.OPCObject.Type);
                var agent = dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerMP04_Agent);
                Assert.True(agent.IsAgent());
                Assert.Equal("КП", dictionary.PluginsDictionary.GetObjectByType(OPCBase.ObjectType.KP, 1).Name);
            }
        }

        [Fact]
        public void QueriesAnswerFromTheLoadedDefinitions()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new Grid.Dictionary(shipped.ConnectionString);
                dictionary.Load();

                var controller = dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerMP04);
                var relation = dictionary.RelationBetweenObjects((int)ObjectConsts.MelnoroControllerMP04_Agent, (int)ObjectConsts.MelnoroControllerMP04);
                Assert.Equal(Relation.Attach, relation.Type);
                Assert.Null(dictionary.RelationBetweenObjects((int)ObjectConsts.MelnoroControllerMP04, (int)ObjectConsts.MelnoroControllerMP04_Agent));

                var modules = dictionary.SupportedSubObjects(controller, ObjectType.Module).Select(d => d.SubType.ID).ToArray();
                Assert.Equal(new[] { ObjectSubtype.Module_TS, ObjectSubtype.Module_TIT, ObjectSubtype.Module_TU }, modules);

                var flat = dictionary.FlatPropertyList(controller, new[] { ObjectType.Module, ObjectType.Input }).ToList();
                Assert.Contains(flat, p => p.Type == PropertyType.MACAddress);
                Assert.Contains(flat, p => p.Type == PropertyType.Activity);

                Assert.Equal((int)ObjectConsts.OutsideDevices, dictionary.ObjectsWithTag(TagID.ExternalDevices).Single().ID);
                Assert.Equal(new[] { (int)ObjectConsts.MelnoroControllerMP04, (int)ObjectConsts.MelnoroControllerCP201, (int)ObjectConsts.MelnoroControllerKPR01M, (int)ObjectConsts.DeviceIU },
                    dictionary.ObjectsWithTags(new[] { TagID.LocateToRoot }).Select(d => d.ID).OrderBy(i => i));

                var port = controller.Properties.Concat(dictionary.GetObjectByID((int)ObjectConsts.MelnoroDirectConnect).Properties)
                    .Single(p => p.Type == PropertyType.TCPIPPort);
                Assert.Equal(2404, port.DefaultValue);
            }
        }

        [Fact]
        public void RangesAreParsedFromTheRangeText()
        {
            var dictionary = new Grid.Dictionary(string.Empty);

            var stepped = dictionary.GetRangesFrom("[0..10;3;Шаг]").Single();
            Assert.Equal(new[] { 0d, 9d, 3d }, new[] { stepped.Min, stepped.Max, stepped.Step });
            Assert.Equal("Шаг", stepped.Name);
            Assert.Equal(6d, dictionary.GetRangesFrom("[0..9;3)").Single().Max);
            var single = dictionary.GetRangesFrom("5;7").ToList();
            Assert.Equal(new[] { 5d, 7d }, single.Select(r => r.Min));

            Assert.Throws<FormatException>(() => dictionary.GetRangesFrom("[5..5]").ToList());
            Assert.Throws<FormatException>(() => dictionary.GetRangesFrom("[0..10;0]").ToList());
        }
    }
}
