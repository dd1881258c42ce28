using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OPCBase;
using Xunit;

namespace Melnoro.Tests.Dictionaries
{
    public class OpcXmlTests
    {
        [Fact]
        public void LibXmlSavedFromATreeReadsBackIntoTheSameTree()
        {
            using (var shipped = new ShippedDictionary())
            {
                var grid = new Grid.DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                grid.Load();
                OPCBase.IDictionary dictionary = grid.PluginsDictionary;

                var root = new OPCBase.Object(1, 1, "Адресное пространство", "", null, new List<IProperty>(), dictionary.GetObjectByType(ObjectType.Root, 0), null);
                var channel = new OPCBase.Object(2, 1, "Канал_1", "Прямой канал", null, new List<IProperty>(), dictionary.GetObjectByType(ObjectType.Channel, 1), root);
                var kp = new OPCBase.Object(3, 7, "КП_7", "", null, new List<IProperty>(), dictionary.GetObjectByType(ObjectType.KP, 1), channel);
                new OPCBase.Property(10, kp, dictionary.GetPropertyByID((int)PropertyType.Address), 42, new DateTime(2026, 1, 2, 3, 4, 5), QualityType.Good);
                new OPCBase.Property(11, kp, dictionary.GetPropertyByID((int)PropertyType.Description), "Ввод <1> & секция 2", new DateTime(2026, 1, 2, 3, 4, 5), QualityType.ConfigError);

                var stream = new MemoryStream();
                new OpcXml().Save(stream, root, new OpcXml.SettingsSave { SaveDescription = true });
                stream.Position = 0;
                var read = new OpcXml().Read(new MemoryStream(stream.ToArray()), dictionary);

                Assert.Equal("Адресное пространство", read.Name);
                var channel2 = read.Children.Single();
                Assert.Equal("Канал_1", channel2.Name);
                Assert.Equal("Прямой канал", channel2.Description);
                var kp2 = channel2.Children.Single();
                Assert.Equal(7, kp2.Number);
                Assert.Equal("Адресное пространство.Канал_1.КП_7", kp2.FullName);
                Assert.Equal(42, kp2.Get((int)PropertyType.Address, 0));
                // a value with XML's special characters comes back as it was written (the file keeps it escaped twice)
                Assert.Equal("Ввод <1> & секция 2", kp2.PropertyByID((int)PropertyType.Description).Value);
                Assert.Equal("Ввод <1> & секция 2", kp2.Description);
                Assert.Equal(QualityType.ConfigError, kp2.PropertyByID((int)PropertyType.Description).Quality.Type);
            }
        }
    }
}
