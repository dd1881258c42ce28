using System;
using System.IO;
using System.Linq;
using AddressSpaceStorage.Xml;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.SharedClasses.Extensions;
using Melnoro.Tests.Dictionaries;
using Melnoro.ViewModel.PageViewModels.CommonSettings;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The controller window's configuration pages, with the model registered in SimpleIoc the way
    /// ViewModelLocator.LoadAddressSpace registers it, over the shipped dictionary (an МП-04 on the direct channel).
    /// </summary>
    [Collection("SimpleIoc")]
    public class PageTests : IDisposable
    {
        private readonly ShippedDictionary _shipped = new ShippedDictionary();
        private readonly Grid.AddressSpace _space;
        private readonly Workspace _workspace;
        private readonly IAddressSpaceStorage _storage;

        public PageTests()
        {
            var ioc = SimpleIoc.Default;
            ioc.Reset();
            ServiceLocator.SetLocatorProvider(() => ioc);
            var dictionary = new DictionaryMelnoro { ConnectionString = _shipped.ConnectionString };
            dictionary.Load();
            ioc.Register<IDictionary>(() => dictionary);
            _storage = StorageFactory.GetStorageInstance(Path.Combine(_shipped.Folder, "AddressSpaceNG.xml"));
            var right = new RightLogic.RightLogic();
            ioc.Register(() => _storage);
            ioc.Register<IRightLogic>(() => right);
            _space = new Grid.AddressSpace(dictionary, new MelnoroObjectFactory(), new MelnoroPropertyFactory(), _storage, new InstantStoreStrategy(_storage));
            right.Init(_space, null);
            if (!_space.Roots.Any())
                _space.PrepareMelnoro();
            _space.SetLogic(right.GetTLogic(), right.Policy);
            ioc.Register<IAddressSpace>(() => _space);
            _workspace = new Workspace(_space, _space.MelnoroRoot(), right, _shipped.Folder);
            _workspace.Refresh(false);
            ioc.Register(() => _workspace);
        }

        public void Dispose()
        {
            _storage.Close();
            SimpleIoc.Default.Reset();
            _shipped.Dispose();
        }

        /// <summary> An МП-04 added on the direct channel, as the tree's "add controller" does. </summary>
        private Melnoro.Model.KP.Controller AddController()
        {
            var channel = _space.MelnoroRoot().Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.MelnoroDirectConnect).To;
            var agentObject = SimpleIoc.Default.GetInstance<IRightLogic>().AddObject(channel, _space.Dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerMP04), 1);
            _workspace.Refresh(false);
            return ((AgentController)_workspace.ModelByObject(agentObject)).Physical;
        }

        /// <summary>
        /// The common information page (the first page ConfigViewModel.LoadTabs builds for a controller) names where
        /// the telemechanics configuration came from: a controller set up here (source Melnoro, the default) is the
        /// configurator's, not a plugin's.
        /// </summary>
        [Fact]
        public void CommonInformationNamesTheConfiguratorAsTheSourceOfItsOwnConfiguration()
        {
            var kp = AddController();
            var page = new CommonInformationViewModel(kp);

            Assert.Equal(KP_ConfigurationSource.Melnoro, kp.TM_IU.ConfigurationSource);
            Assert.Equal("Конфигуратор", page.SourceTMConfigurationInfo);
        }
    }
}
