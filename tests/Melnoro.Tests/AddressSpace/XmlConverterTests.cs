using System.IO;
using System.Linq;
using AddressSpaceStorage.Xml;
using Grid;
using Xunit;

namespace Melnoro.Tests.Dictionaries
{
    public class XmlConverterTests
    {
        [Fact]
        public void AnOldStoreIsConvertedOnceAndLoadsWithTheNewObjects()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var xml = Path.Combine(shipped.Folder, "AddressSpaceNG.xml");
                // A store of an older version: the period groups under their old code, periods in minutes.
                File.WriteAllText(xml, @"<?xml version=""1.0"" encoding=""utf-8""?>
<Root>
  <Objects>
    <Object id=""1"" definitionId=""200000"" name=""Мелноро"" />
    <Object id=""2"" definitionId=""200440"" name=""Периоды опроса"" />
  </Objects>
  <Properties>
    <Property ownerId=""2"" id=""1"" definitionId=""2246"" value=""15"" valuetype=""System.Int32"" />
    <Property ownerId=""2"" id=""2"" definitionId=""2247"" value=""0"" valuetype=""System.Int32"" />
    <Property ownerId=""2"" id=""3"" definitionId=""2248"" value=""2000"" valuetype=""System.Int32"" />
    <Property ownerId=""1"" id=""4"" definitionId=""1491"" value=""20"" valuetype=""System.String"" />
  </Properties>
  <Links>
    <Link id=""1"" fromId=""1"" toId=""2"" relation=""0"" k=""1"" timeinstall=""01/01/2020 00:00:00"" />
  </Links>
</Root>");

                dictionary.XmlConverter(xml);
                dictionary.XmlConverter(xml);

                var storage = StorageFactory.GetStorageInstance(xml);
                var objects = storage.GetObjects(new[] { 1, 2 }).ToList();
                Assert.NotEqual("Мелноро", objects[0].Name);
                Assert.Equal((int)ObjectConsts.MelnoroPeriodsGroups, objects[1].DefinitionId);
                // Seconds now, at most a day, and -1 for "not set"; converted once only.
                Assert.Equal(new object[] { 900, -1, 86400 }, storage.GetProperties(2).OrderBy(p => p.Id).Select(p => p.Value));
                Assert.Equal("20", storage.GetProperties(1).Single().Value);
                Assert.Equal(2, storage.GetLinks(1).Single().ObjectId);
            }
        }
    }
}
