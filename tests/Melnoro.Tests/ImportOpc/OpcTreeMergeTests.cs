using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.Import.OPC.Model;
using Melnoro.Tests.Dictionaries;
using OPCBase;
using Xunit;

namespace Melnoro.Tests.ImportOpc
{
    /// <summary>
    /// The comparison step of the merge plan (OpcTreeMerge): the controller tree wanted by the
    /// config against the controller as the OPC server has it, read from its lib.xml.
    /// </summary>
    public class OpcTreeMergeTests
    {
        [Fact]
        public void MarksChangedNewAndServerOnlyParts()
        {
            using (var shipped = new ShippedDictionary())
            {
                var grid = new Grid.DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                grid.Load();
                OPCBase.IDictionary dictionary = grid.PluginsDictionary;
                var kpDef = dictionary.GetObjectByType(ObjectType.KP, 1);
                var moduleDef = dictionary.ObjectsDefinition.Values.First(d => d.Type == ObjectType.Module);
                var address = dictionary.GetPropertyByID((int)PropertyType.Address);
                var description = dictionary.GetPropertyByID((int)PropertyType.Description);
                var isTemplate = dictionary.GetPropertyByID((int)PropertyType.PK_IS_TEMPLATE);
                var stamp = new DateTime(2026, 1, 2, 3, 4, 5);

                // The server: КП_7 (address 42) with modules 1 and 2; both carry PK_IS_TEMPLATE 1 as
                // an earlier import left them; module 2 is not in the config.
                var root = new OPCBase.Object(1, 1, "Адресное пространство", "", null, new List<IProperty>(), dictionary.GetObjectByType(ObjectType.Root, 0), null);
                var channel = new OPCBase.Object(2, 1, "Канал_1", "", null, new List<IProperty>(), dictionary.GetObjectByType(ObjectType.Channel, 1), root);
                var kp = new OPCBase.Object(3, 7, "КП_7", "", null, new List<IProperty>(), kpDef, channel);
                new OPCBase.Property(10, kp, address, 42, stamp, QualityType.Good);
                new OPCBase.Property(11, kp, description, "Подстанция", stamp, QualityType.Good);
                new OPCBase.Property(12, kp, isTemplate, 1, stamp, QualityType.Good);
                var m1 = new OPCBase.Object(4, 1, "Модуль_1", "", null, new List<IProperty>(), moduleDef, kp);
                new OPCBase.Property(13, m1, isTemplate, 1, stamp, QualityType.Good);
                new OPCBase.Object(5, 2, "Модуль_2", "", null, new List<IProperty>(), moduleDef, kp);

                // The config: address 43 (Replace), the same description (Replace), module 1 and a
                // new module 3.
                var template = new OpcObject(kpDef, "КП", 7)
                    .Add(new OpcProperty(address, 43, ImportAction.Replace))
                    .Add(new OpcProperty(description, "Подстанция", ImportAction.Replace));
                var t1 = new OpcObject(moduleDef, "Модуль_1", 1);
                var t3 = new OpcObject(moduleDef, "Модуль_3", 3);
                template.Add(t1).Add(t3);

                var type = typeof(OpcObject).Assembly.GetType("Melnoro.Import.OPC.Model.Merging.OpcTreeMerge");
                var merged = (OpcObject)type.GetProperty("MergedController").GetValue(
                    Activator.CreateInstance(type, grid, template, kp));

                Assert.Same(template, merged);
                Assert.Equal("КП_7", merged.Name);
                Assert.Equal(ImportAction.Replace, merged.Properties.Single(p => p.Definition.ID == address.ID).Action);
                Assert.Equal(ImportAction.None, merged.Properties.Single(p => p.Definition.ID == description.ID).Action);
                Assert.Equal(ImportAction.None, merged.Properties.Single(p => p.Definition.ID == isTemplate.ID).Action);

                Assert.Equal(ImportAction.None, t1.Action);
                Assert.Equal(ImportAction.Add, t3.Action);
                Assert.Equal(3, t3.Number);
                // The server-only module stays in the plan, untouched.
                var m2 = merged.Children.Single(c => c.Number == 2);
                Assert.Equal(ImportAction.None, m2.Action);
                Assert.Equal(3, merged.Children.Count());
            }
        }
    }
}
