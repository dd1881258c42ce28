using System.IO;
using System.Linq;
using System.Text;
using AddressSpaceStorage.Xml;
using Grid;
using Melnoro.Dictionary;
using Melnoro.IKPBasis.ASUTP;
using OPCBase;
using Xunit;

namespace Melnoro.Tests.Dictionaries
{
    /// <summary>Device (IU) templates (Melnoro.Dictionary): template files, their cache and reader, addresses, TemplatesIU.</summary>
    public class DeviceTemplatesTests
    {
        private const string Device =
            "      <Object Name=\"SET4TM\" DicParentID=\"1\" DicUserID=\"1\" Description=\"СЭТ-4ТМ#@#Счётчик СЭТ-4ТМ.03 (Завод Электро)\">\r\n" +
            "        <Property DicID=\"6010\" Value=\"SET4TM.csv\" />\r\n" +
            "        <Property DicID=\"9810\" Value=\"1\" />\r\n" +
            "        <Property DicID=\"2641\" Value=\"Счётчик\" />\r\n" +
            "        <Object Name=\"Ua\" DicParentID=\"25\" DicUserID=\"10\">\r\n" +
            "          <Property DicID=\"2641\" Value=\"Напряжение фазы A\" />\r\n" +
            "          <Property DicID=\"9804\" Value=\"В\" />\r\n" +
            "          <Property DicID=\"9806\" Value=\"0x12345678\" />\r\n" +
            "        </Object>\r\n" +
            "      </Object>\r\n";

        /// <summary>A template set as the distribution ships it: CRLF lines, UTF-8 with its mark, groups of templates.</summary>
        private static string WriteTemplateSet(string folder)
        {
            var path = Path.Combine(folder, "melnoro_template_test.lib.xml");
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<OPCBranchData>\r\n  <IUTemplates>\r\n" +
                "    <Object Name=\"_Группа_Счётчики\" DicParentID=\"24\" DicUserID=\"25\">\r\n" +
                "      <Object Name=\"MERC230\" DicParentID=\"1\" DicUserID=\"1\" Description=\"Меркурий 230\">\r\n" +
                "        <Property DicID=\"6010\" Value=\"MERC230\" />\r\n" +
                "      </Object>\r\n" + Device +
                "    </Object>\r\n  </IUTemplates>\r\n</OPCBranchData>\r\n", new UTF8Encoding(true));
            return path;
        }

        [Fact]
        public void AddressesAreTurnedIntoHiadrAdrPairs()
        {
            var converter = new AdrHiadr();
            Assert.Equal("5|12", converter.GetDecimalHiAdrAdr("5|12", "Ua"));
            Assert.Equal("4660|22136", converter.GetDecimalHiAdrAdr("|0x12345678", "Ua"));
            // A letter delimiter: hiadr is its place in the list, adr the two numbers packed.
            Assert.Equal("1|258", converter.GetDecimalHiAdrAdr("3|1V2", "Ua"));
            Assert.Equal("0|205", converter.GetDecimalHiAdrAdr("|5[2]", "Ua"));
            Assert.Equal("5|12,7|13", converter.GetDecimalHiAdrAdr("5|12,7|13", "Ua"));
            var shifted = converter.GetHiadrAdr3ByNumber("5|12", "Ua", 3);
            Assert.Equal(("5", "15"), (shifted.Item1, shifted.Item2));
            Assert.Equal("65530|65527", converter.GetDecimalHiAdrAdr("|", "Телекоманды.Откл"));
        }

        [Fact]
        public void TemplatesAreFoundInTheSetReadAndCached()
        {
            using (var shipped = new ShippedDictionary())
            {
                var grid = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                grid.Load();
                var path = WriteTemplateSet(shipped.Folder);

                // The large-file loader: an element by its CSV name in a forward pass, and a template by its indexed place.
                Assert.Equal("SET4TM", OpcXMLLargeFileLoader.ReadByCSVTemplates(path, new[] { "set4tm.CSV" })["set4tm.CSV"].Attribute("Name").Value);
                Assert.Null(OpcXMLLargeFileLoader.ReadByCSVTemplates(path, new[] { "NONE" })["NONE"]);
                Assert.Equal(Device.Trim(), OpcXMLLargeFileLoader.GetTemplateItemInFileFast(path, "set4tm"));

                // The cache (MemoryCache) hands back the object it read the first time.
                using (var cache = new CacheDeviceXml(grid.PluginsDictionary))
                {
                    var device = cache.OpcDevice(path, "SET4TM");
                    Assert.Equal("SET4TM", device.Name);
                    Assert.Equal("Счётчик", device.PropertyByID((int)OPCBase.PropertyType.Description).Value);
                    Assert.Same(device, cache.OpcDevice(path, "SET4TM"));
                    Assert.Null(cache.OpcDevice(path, "NONE"));

                    // The reader behind the cache: one DeviceInfo a template, in its group.
                    var infos = cache.DeviceInfoToTemplate(path, false).ToList();
                    Assert.Equal(new[] { "MERC230", "SET4TM" }, infos.Select(i => i.TemplateCsv));
                    var info = infos[1];
                    Assert.Equal("СЭТ-4ТМ", info.Name);
                    Assert.Equal("Счётчики", info.NameGroup);
                    Assert.Equal("melnoro_template_test", info.Filename);
                    Assert.Equal("СЭТ-4ТМ#@#Счётчик СЭТ-4ТМ.03", info.CompanyName);
                    Assert.Equal("Счётчик СЭТ-4ТМ.03 (Завод Электро)", info.Location);
                    Assert.True(info.Capabilities.HasFlag(IU_Capabilities.Metering));
                }
            }
        }

        [Fact]
        public void TemplatesAreFoundByNameInAnyOrder()
        {
            using (var shipped = new ShippedDictionary())
            {
                var path = WriteTemplateSet(shipped.Folder);

                // A name the set lacks, asked first, leaves the next one to be found.
                var found = OpcXMLLargeFileLoader.ReadByCSVTemplates(path, new[] { "NONE", "set4tm.CSV" });

                Assert.Equal("SET4TM", found["set4tm.CSV"]?.Attribute("Name").Value);
            }
        }

        [Fact]
        public void ASecondTemplateSetIsReadByItsOwnPlaces()
        {
            using (var shipped = new ShippedDictionary())
            {
                var path = WriteTemplateSet(shipped.Folder);
                var other = Path.Combine(shipped.Folder, "other.lib.xml");
                var device = Device.Replace("SET4TM", "PSCH4TM");
                File.WriteAllText(other, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<OPCBranchData>\r\n  <IUTemplates>\r\n" +
                    "    <Object Name=\"_Группа_Счётчики\" DicParentID=\"24\" DicUserID=\"25\">\r\n" + device +
                    "    </Object>\r\n  </IUTemplates>\r\n</OPCBranchData>\r\n", new UTF8Encoding(true));

                Assert.Equal(Device.Trim(), OpcXMLLargeFileLoader.GetTemplateItemInFileFast(path, "set4tm"));
                Assert.Equal(device.Trim(), OpcXMLLargeFileLoader.GetTemplateItemInFileFast(other, "psch4tm"));
            }
        }

        [Fact]
        public void TheFullDeviceInfoListsTheMeasuresWithTheirAddresses()
        {
            var reader = new DeviceInfoXmlReader("ASUTP.xml", p => 0, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModification);
            var device = System.Xml.Linq.XElement.Parse(Device);

            var info = reader.GetFullDeviceInfo("melnoro_template_test.lib.xml", device, false);

            var measure = info.Measurements.Single();
            Assert.Equal(30, measure.Number);
            Assert.Equal("Ua", measure.Name);
            Assert.Equal("Напряжение фазы A", measure.Description);
            Assert.Equal("В", measure.MeasureUnit);
            Assert.Equal("4660|22136", measure.IntAddrInOut);
            Assert.True(info.Capabilities.HasFlag(IU_Capabilities.Measuring));
        }

        [Fact]
        public void AMeasureWithoutAnAddressIsListedWithNone()
        {
            var reader = new DeviceInfoXmlReader("ASUTP.xml", p => 0, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModification);
            var device = System.Xml.Linq.XElement.Parse(Device.Replace("          <Property DicID=\"9806\" Value=\"0x12345678\" />\r\n", string.Empty));

            var info = reader.GetFullDeviceInfo("melnoro_template_test.lib.xml", device, false);

            Assert.Equal(string.Empty, info.Measurements.Single().IntAddrInOut);
        }

        [Fact]
        public void ADeviceOfTheVipProtocolVariantIsReadWithTheVipProtocol()
        {
            var reader = new DeviceInfoXmlReader("ASUTP.xml", p => 0, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModification);
            var device = System.Xml.Linq.XElement.Parse(Device.Replace("        <Property DicID=\"2641\"", "        <Property DicID=\"866\" Value=\"" + (int)IU_Protocol.MT3000vip + "\" />\r\n        <Property DicID=\"2641\""));

            var info = reader.GetFullDeviceInfo("melnoro_template_test.lib.xml", device, false);

            Assert.Equal(Melnoro.IKPBasis.ProtocolMeter.VIP, info.Protocol);
        }

        [Fact]
        public void TheDeviceListIsSavedAsXmlUnderABareFileNameAndReadBack()
        {
            var current = Directory.GetCurrentDirectory();
            using (var shipped = new ShippedDictionary())
            {
                var reader = new DeviceInfoXmlReader("ASUTP.xml", p => 0, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModification);
                var devices = reader.GetDeviceInfoFromFile(WriteTemplateSet(shipped.Folder), false).ToList();
                try
                {
                    Directory.SetCurrentDirectory(shipped.Folder);

                    Assert.True(DeviceInfoSerializer.SaveListDevicesToXml(devices, "devices.xml"));
                    Assert.Equal(new[] { "MERC230", "SET4TM" }, reader.ReadOutputDeviceList("devices.xml").Select(d => d.TemplateCsv));
                    // The rewrite of a template file (ConverterUtils) saves its document the same way.
                    var document = System.Xml.Linq.XDocument.Load("devices.xml");
                    var root = document.Root;
                    document.RemoveNodes();
                    Assert.True(DeviceInfoSerializer.SaveToXml(document, root, "devices.xml"));
                }
                finally
                {
                    Directory.SetCurrentDirectory(current);
                }
            }
        }

        [Fact]
        public void TheDeviceListIsExportedToCsvUnderABareFileName()
        {
            var current = Directory.GetCurrentDirectory();
            using (var shipped = new ShippedDictionary())
            {
                var reader = new DeviceInfoXmlReader("ASUTP.xml", p => 0, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModification);
                var devices = reader.GetDeviceInfoFromFile(WriteTemplateSet(shipped.Folder), false).ToList();
                try
                {
                    Directory.SetCurrentDirectory(shipped.Folder);

                    Assert.True(DeviceInfoSerializer.SaveListDevicesToCsv(devices, "devices.csv"));
                    Assert.Equal(3, File.ReadAllLines("devices.csv").Length);
                }
                finally
                {
                    Directory.SetCurrentDirectory(current);
                }
            }
        }

        [Fact]
        public void TheCompanyIsTheTextBeforeTheCodeInBracketsOfTheDescription()
        {
            var reader = new DeviceInfoXmlReader("ASUTP.xml", p => 0, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModification);
            var device = reader.GetDeviceInfo("melnoro_template_test.lib.xml", System.Xml.Linq.XElement.Parse(Device.Replace("СЭТ-4ТМ#@#Счётчик СЭТ-4ТМ.03 (Завод Электро)",
                "Филиал АО &quot;Компания&quot; (код - A0000) непосредственное подключение через оптический порт. Прямые запросы")), false);

            Assert.Equal("Филиал АО \"Компания\"", device.CompanyName);
        }

        [Fact]
        public void ADeviceTheNameFilterLeavesUnreadIsSavedInTheDeviceLists()
        {
            using (var shipped = new ShippedDictionary())
            {
                var reader = new DeviceInfoXmlReader("ASUTP.xml", p => 0, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModification);
                var path = Path.Combine(shipped.Folder, "melnoro_template_test.lib.xml");
                File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<OPCBranchData>\r\n  <IUTemplates>\r\n" +
                    "    <Object Name=\"_Группа_Контроллеры\" DicParentID=\"24\" DicUserID=\"25\">\r\n" +
                    Device.Replace("СЭТ-4ТМ#@#Счётчик СЭТ-4ТМ.03 (Завод Электро)", "Контроллер КПР с разделением данных по двум каналам") +
                    "    </Object>\r\n  </IUTemplates>\r\n</OPCBranchData>\r\n", new UTF8Encoding(true));
                var devices = reader.GetDeviceInfoFromFile(path, false).ToList();
                var xml = Path.Combine(shipped.Folder, "devices.xml");

                // The filter's device holds only its name and group.
                Assert.True(DeviceInfoSerializer.SaveListDevicesToXml(devices, xml));
                Assert.Equal("Контроллер КПР с разделением данных по двум каналам", reader.ReadOutputDeviceList(xml).Single().Name);
                Assert.True(DeviceInfoSerializer.SaveListDevicesToCsv(devices, Path.Combine(shipped.Folder, "devices.csv")));
            }
        }

        [Fact]
        public void AQuotedMakerInTheDescriptionIsExportedToCsvWithItsQuotesDoubled()
        {
            using (var shipped = new ShippedDictionary())
            {
                var reader = new DeviceInfoXmlReader("ASUTP.xml", p => 0, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModification);
                var device = reader.GetDeviceInfo("melnoro_template_test.lib.xml", System.Xml.Linq.XElement.Parse(Device.Replace("(Завод Электро)", "(ООО &quot;Завод&quot;)")), false);
                var path = Path.Combine(shipped.Folder, "devices.csv");

                Assert.True(DeviceInfoSerializer.SaveListDevicesToCsv(new[] { device }, path));

                Assert.EndsWith(";\"Счётчик СЭТ-4ТМ.03 (ООО \"\"Завод\"\")\";\"" + device.Capabilities + "\";", File.ReadAllLines(path)[1]);
            }
        }

        [Fact]
        public void AUserTemplateFileFillsTheDeviceAndGivesItsOpcTree()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var storage = StorageFactory.GetStorageInstance(Path.Combine(shipped.Folder, "AddressSpaceNG.xml"));
                var space = new Grid.AddressSpace(dictionary, new ObjectFactory(dictionary), new PropertyFactory(), storage, new InstantStoreStrategy(storage));
                var root = space.AddObject(null, ObjectConsts.MelnoroRoot);
                var devices = root.Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.OutsideDevices).To;
                var device = space.AddObject(devices, ObjectConsts.DeviceIU);
                var file = Path.Combine(shipped.Folder, "Счётчик.lib.xml");
                File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<OPCBranchData>\r\n" + Device + "</OPCBranchData>\r\n", new UTF8Encoding(true));

                var template = dictionary.Templates.LoadXmlToObject(file, device, true);

                Assert.Equal("SET4TM", template.Name);
                Assert.Equal("СЭТ-4ТМ", device.Name);
                Assert.Equal("SET4TM", device.Get(Grid.PropertyType.TemplateCsv, string.Empty));
                Assert.Equal("*Счётчик", device.Get(Grid.PropertyType.FileName, string.Empty));
                Assert.Equal("СЭТ-4ТМ#@#Счётчик СЭТ-4ТМ.03 (Завод Электро)", device.Get(Grid.PropertyType.Description, string.Empty));
                Assert.Equal("СЭТ-4ТМ#@#Счётчик СЭТ-4ТМ.03", device.Get(Grid.PropertyType.CompanyName, string.Empty));
                // A file that is no template gives nothing.
                File.WriteAllText(file, "<OPCBranchData />");
                dictionary.Templates.Clear();
                Assert.Null(dictionary.Templates.LoadXmlToObject(file, space.AddObject(devices, ObjectConsts.DeviceIU), true));
                storage.Close();
            }
        }
    }
}
