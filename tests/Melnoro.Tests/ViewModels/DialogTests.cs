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
        /// Adding a controller under the direct channel (CommandViewModel.AddController): the shipped
        /// dictionary offers only the controller's agent there, which the right logic never offers as a new
        /// node, so the dialog opens grouped by kind of device and says there is nothing to add.
        /// </summary>
        [Fact]
        public void AddControllerDialogWithNothingOfferedIsEmpty()
        {
            var dialog = new AddObjectViewModel(TypeDevicesToBeAdded.Controller, _workspace.DirectChannel().Object);

            Assert.True(dialog.IsEmpty);
            Assert.Equal(GroupsOnProperties.FilteredGroupProperty, dialog.GroupedBy);
            Assert.Empty(dialog.ObjectsNames);
            Assert.Null(dialog.SelectedObject);
        }
    }
}
