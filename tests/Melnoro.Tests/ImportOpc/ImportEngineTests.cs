using System.Collections.Generic;
using System.Linq;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.Import.OPC.Model.Merging;
using Melnoro.ImportExport;
using Melnoro.Tests.Dictionaries;
using OPCBase;
using Xunit;

namespace Melnoro.Tests.ImportOpc
{
    /// <summary>
    /// MergePlan.BuildMergePlan(config controller, server controller): the server controller read
    /// from lib.xml must say which control centre it serves; without it no plan is built and the
    /// reason is in Errors.
    /// </summary>
    public class ImportEngineTests
    {
        [Fact]
        public void NoPlanWithoutCenterIndexOfServerController()
        {
            using (var shipped = new ShippedDictionary())
            {
                var grid = new Grid.DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                grid.Load();
                var dictionary = grid.PluginsDictionary;
                var root = new OPCBase.Object(1, 1, "Адресное пространство", "", null, new List<IProperty>(), dictionary.GetObjectByType(ObjectType.Root, 0), null);
                var channel = new OPCBase.Object(2, 1, "Канал_1", "", null, new List<IProperty>(), dictionary.GetObjectByType(ObjectType.Channel, 1), root);
                var kp = new OPCBase.Object(3, 7, "КП_7", "", null, new List<IProperty>(), dictionary.GetObjectByType(ObjectType.KP, 1), channel);
                var controller = new SmallObject { DefinitionId = 200020, Links = new List<SmallLink>(), Properties = new List<SmallProperty>() };

                var plan = new MergePlan(new NewConfigDescriptor("Канал_1.КП_7", "Канал_1", "КП_7", "kp7.zip", 1), grid, null);
                Assert.False(plan.BuildMergePlan(controller, kp));
                Assert.Null(plan.Plan);
                Assert.Equal(Melnoro.Import.OPC.Model.Properties.Resources.CenterIndexDetectFailed, plan.Errors.Single());
                Assert.StartsWith("Не удается определить номер центра", plan.Errors.Single());
            }
        }
    }
}
