using System;
using System.IO;
using System.Linq;
using AddressSpaceStorage.Xml;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.SharedClasses.Extensions;
using Melnoro.Tests.Dictionaries;
using Melnoro.ViewModel.DialogViewModels;
using Xunit;
using Melnoro.CfgFiles.Common.CredentialArchive2arc;
using Melnoro.ViewModel.DialogViewModels.DataViewers;
using Melnoro.ViewModel.DialogViewModels.DataViewers.CredentialArchive;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// Dialog jobs through their view models, with the model registered in SimpleIoc the way
    /// ViewModelLocator.LoadAddressSpace registers it (storage, right logic, the address space over
    /// the shipped dictionary seeded by PrepareMelnoro). The shipped dictionary puts no server object
    /// under the Melnoro root, so the Workspace stands over the root itself (as in WorkspaceTests).
    /// </summary>
    [Collection("SimpleIoc")]
    public class DialogTests : IDisposable
    {
        private readonly ShippedDictionary _shipped = new ShippedDictionary();
        private readonly Grid.AddressSpace _space;
        private readonly Workspace _workspace;

        public DialogTests()
        {
            SimpleIoc.Default.Reset();
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            var dictionary = new DictionaryMelnoro { ConnectionString = _shipped.ConnectionString };
            dictionary.Load();
            var storage = StorageFactory.GetStorageInstance(Path.Combine(_shipped.Folder, "AddressSpaceNG.xml"));
            var right = new RightLogic.RightLogic();
            SimpleIoc.Default.Register<IDictionary>(() => dictionary);
            SimpleIoc.Default.Register<IAddressSpaceStorage>(() => storage);
            SimpleIoc.Default.Register<IRightLogic>(() => right);
            _space = new Grid.AddressSpace(dictionary, new MelnoroObjectFactory(), new MelnoroPropertyFactory(), storage, new InstantStoreStrategy(storage));
            right.Init(_space, null);
            if (!_space.Roots.Any())
                _space.PrepareMelnoro();
            _space.SetLogic(right.GetTLogic(), right.Policy);
            // The template root, as a saved address space holds it (the program creates none).
            _space.AddObject(null, ObjectConsts.TemplateRoot);
            SimpleIoc.Default.Register<IAddressSpace>(() => _space);
            _workspace = new Workspace(_space, _space.MelnoroRoot(), right, _shipped.Folder);
            _workspace.Refresh(false);
            SimpleIoc.Default.Register(() => _workspace);
        }

        public void Dispose()
        {
            SimpleIoc.Default.Reset();
            _shipped.Dispose();
        }

        // Definitions the shipped dictionary allows under the template library: Модуль ТС, ИУ, Канал OPC.
        private const int ModuleTS = 210001, IU = 210021, ChannelOpc = 200018;

        /// <summary>A template in the library; its group is only named by the ObjectTemplate.</summary>
        private IObjectBase Template(int type, string name)
        {
            var obj = _space.AddObject(_space.MelnoroTemplates(), type);
            obj.Name = name;
            return obj;
        }

        private static GroupsOnProperties.ObjectTemplate Of(IObjectBase group, IObjectBase template)
        {
            return new GroupsOnProperties.ObjectTemplate { TemplateGroupObject = group, TemplateObject = template, IsObjectSimple = group == template };
        }

        /// <summary>
        /// The grouping both template dialogs show (AddObjectViewModel, TemplateDeviceViewModel), by user group:
        /// a simple template alone in its bucket comes first, then the maker's group, then the others by name;
        /// names that differ only in case and quotes share the first key; inside a group templates are sorted
        /// by name and a second template of the same definition is left out.
        /// </summary>
        [Fact]
        public void TemplatesAreGroupedByTheirGroupWithTheMakersGroupFirst()
        {
            var meters = Template((int)ObjectConsts.GroupUso, "Счётчики");
            var maker = Template((int)ObjectConsts.GroupUso, "«МИР»");
            var makerToo = Template((int)ObjectConsts.GroupUso, "мир");
            var single = Template(ModuleTS, "Одиночный");
            var source = new[]
            {
                Of(meters, Template(ModuleTS, "Б-модуль")),
                Of(meters, Template((int)ObjectConsts.DeviceIU, "А-модуль")),
                Of(meters, Template(ModuleTS, "В-модуль")),
                Of(maker, Template(IU, "ТУ")),
                Of(makerToo, Template(ChannelOpc, "ИУ")),
                Of(single, single),
            };
            var grouping = new GroupsOnProperties(() => source);

            grouping.UpdateGroups();

            Assert.Equal(new[] { "Одиночный", "«МИР»", "Счётчики" }, grouping.Groups.Keys);
            Assert.Equal(new[] { "ИУ", "ТУ" }, grouping.Groups["«МИР»"].Select(t => t.Name));
            Assert.Equal(new[] { "А-модуль", "Б-модуль" }, grouping.Groups["Счётчики"].Select(t => t.Name));

            // By enterprise: none is given, so all but the simple template fall into "Прочие".
            grouping.GroupedBy = PropertyType.EnterpriseName;
            grouping.UpdateGroups();
            Assert.Equal(new[] { "Одиночный", "Прочие" }, grouping.Groups.Keys);
        }

        /// <summary>
        /// The add dialog's grouping by kind of device: templates without subtypes go to the maker's devices,
        /// a typed template without a short name is not offered.
        /// </summary>
        [Fact]
        public void ByKindOfDeviceSimpleTemplatesAreTheMakersDevicesAndUnnamedTypesAreLeftOut()
        {
            var module = Template(ModuleTS, "Модуль ТС");
            var group = Template((int)ObjectConsts.GroupUso, "УСО");
            var source = new[] { Of(module, module), Of(group, Template(IU, "ТУ")) };

            var grouping = new GroupsOnProperties(() => source, module, GroupsOnProperties.FilteredGroupProperty);
            grouping.UpdateGroups();

            Assert.Equal(new[] { GroupsOnProperties.DefStringDeviceValnevia }, grouping.Groups.Keys);
            Assert.Equal(new[] { "Модуль ТС" }, grouping.Groups[GroupsOnProperties.DefStringDeviceValnevia].Select(t => t.Name));
        }

        /// <summary>
        /// The add dialog's grouping by kind of device, for an IU template of the template library's IU group (a typed
        /// template, its CSV template named): it is offered in the groups of the tasks its IU device has (the tags
        /// SoftwareIU and SoftwareAccounting of the shipped Устройство ИУ): ИУ and СЭЭ.
        /// </summary>
        [Fact]
        public void ByKindOfDeviceAnIuTemplateIsInTheGroupsOfItsTasks()
        {
            var group = Template(200172, "Группа ИУ");
            var meter = Template((int)ObjectConsts.DeviceIU, "СЭТ-4ТМ.03");
            meter.Set(PropertyType.TemplateCsv, "SET4TM03");
            var source = new[] { Of(group, meter) };

            var grouping = new GroupsOnProperties(() => source, _workspace.DirectChannel().Object, GroupsOnProperties.FilteredGroupProperty);
            grouping.UpdateGroups();

            Assert.Equal(new[] { GroupsOnProperties.DefStringIU, GroupsOnProperties.DefStringCEE }, grouping.Groups.Keys);
            Assert.Same(meter, grouping.Groups[GroupsOnProperties.DefStringIU].Single().TemplateObject);
            Assert.Same(meter, grouping.Groups[GroupsOnProperties.DefStringCEE].Single().TemplateObject);
        }

        /// <summary>
        /// Adding a controller under the direct channel (CommandViewModel.AddController): the shipped
        /// dictionary offers the controllers' agents there (tagged to be created from the list), grouped
        /// by kind of device as the maker's devices, the first by name picked.
        /// </summary>
        [Fact]
        public void AddControllerDialogOffersTheChannelsControllers()
        {
            var dialog = new AddObjectViewModel(TypeDevicesToBeAdded.Controller, _workspace.DirectChannel().Object);

            Assert.False(dialog.IsEmpty);
            Assert.Equal(GroupsOnProperties.FilteredGroupProperty, dialog.GroupedBy);
            Assert.Equal(new[] { GroupsOnProperties.DefStringDeviceValnevia }, dialog.ObjectsNames);
            Assert.Equal("КП400 CP2", dialog.SelectedObject.Name);
        }

        /// <summary>An archive as the controller keeps it: the 54-byte head, then one 80-byte slot a record.</summary>
        private static void WriteArchive(string path, params (ushort Meter, DateTime Time, EIndicationType Type, double Indication)[] records)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(0u); writer.Write(1u); writer.Write(80u); writer.Write((uint)records.Length); writer.Write(0u);
                writer.Write(new byte[12]);
                writer.Write(0u); writer.Write((uint)records.Length);
                writer.Write(new byte[12]); writer.Write((ushort)0);
                foreach (var r in records)
                {
                    var time = r.Time.Second | r.Time.Minute << 6 | r.Time.Hour << 12 | r.Time.Day << 17 | r.Time.Month << 22 | (r.Time.Year - 2000) << 26;
                    writer.Write(49u); writer.Write(r.Meter); writer.Write((uint)time);
                    writer.Write((ushort)1); writer.Write((byte)0); writer.Write((byte)0); writer.Write(r.Meter); writer.Write((ushort)1);
                    writer.Write((byte)0); writer.Write((byte)3); writer.Write(0UL);
                    writer.Write((byte)r.Type); writer.Write(1800u); writer.Write(10u); writer.Write(0.5); writer.Write(r.Indication);
                    writer.Write(new byte[80 - 4 - 49]);
                }
            }
        }

        /// <summary>
        /// Viewing a metering archive (CommandViewModel.CredentialArchive): the records of the chosen .arc
        /// file are sorted out by meter; meters the settings beside it (cnt.cfg, none here) do not name get
        /// "Счетчик ЭЭ №N" (a controller on the direct channel is not asked for the names); each profile page
        /// shows the selected meter's records of its kind, newest first.
        /// </summary>
        [Fact]
        public void MeteringArchiveIsShownByMeterAndProfile()
        {
            var agentTemplate = _space.AddObject(_space.MelnoroTemplates(), ObjectConsts.MelnoroControllerMP04_Agent);
            _workspace.AddObjectAsTemplate(_workspace.DirectChannel().Object, agentTemplate, agentTemplate);
            var controller = _workspace.Controllers().Single();
            var archive = Path.Combine(_shipped.Folder, "arc", "uchet.arc");
            Directory.CreateDirectory(Path.GetDirectoryName(archive));
            WriteArchive(archive,
                (5, new DateTime(2024, 3, 1, 0, 0, 0), EIndicationType.Day, 100.5),
                (7, new DateTime(2024, 3, 2, 10, 30, 0), EIndicationType.Prof1, 3.25),
                (5, new DateTime(2024, 3, 2, 0, 0, 0), EIndicationType.Day, 101.75),
                (5, new DateTime(2024, 3, 1, 0, 0, 0), EIndicationType.Month, 90));

            var dialog = new CredentialArchiveViewModel(controller.Agent, archive);
            Assert.True(dialog.Load());

            Assert.Equal(new[] { "Счетчик ЭЭ №5", "Счетчик ЭЭ №7" }, dialog.Counters.Select(c => c.Name));
            dialog.SelectedCounter = dialog.Counters.First();
            var daily = dialog.Profiles.OfType<DailyProfilePageViewModel>().Single();
            dialog.SelectedProfile = daily;
            Assert.Equal(new[] { 101.75, 100.5 }, daily.Units.Select(u => u.Indication));
            var monthly = dialog.Profiles.OfType<MonthlyProfilePageViewModel>().Single();
            dialog.SelectedProfile = monthly;
            Assert.Equal(new[] { 90.0 }, monthly.Units.Select(u => u.Indication));
            var interval = dialog.Profiles.OfType<IntervalProfilePageViewModel>().Single();
            dialog.SelectedProfile = interval;
            Assert.True(interval.IsEmpty());
            dialog.SelectedCounter = dialog.Counters.Last();
            Assert.Equal(new DateTime(2024, 3, 2), interval.SelectedDate);
            Assert.Equal(new[] { 3.25 }, interval.Units.Select(u => u.Indication));
        }

        /// <summary>
        /// The connection check of the network settings (NetworkSettingsViewModel, FileService): only valid
        /// addresses get a row, each is pinged at once and shows the answer; a list without one valid address
        /// is refused.
        /// </summary>
        [Fact]
        public void ConnectionCheckPingsEachValidAddress()
        {
            var check = new Melnoro.ViewModel.DialogViewModels.CheckConnection.ConnectionCheckIPAddressesViewModel(new[] { "127.0.0.1", "127.0.0.300", "127.0.0.2" });

            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, check.AvailabilityIPAddresses.Select(a => a.IPAddress));
            for (int i = 0; i < 600 && check.AvailabilityIPAddresses.Any(a => a.IPAddressAvailability == Melnoro.IKPBasis.Common.ConnectionAvailability.Processing); i++)
                System.Threading.Thread.Sleep(100);
            Assert.All(check.AvailabilityIPAddresses, a => Assert.Equal(Melnoro.IKPBasis.Common.ConnectionAvailability.Available, a.IPAddressAvailability));
            Assert.Throws<ArgumentException>(() => new Melnoro.ViewModel.DialogViewModels.CheckConnection.ConnectionCheckIPAddressesViewModel(new[] { "КП-1" }));
        }
    }
}
