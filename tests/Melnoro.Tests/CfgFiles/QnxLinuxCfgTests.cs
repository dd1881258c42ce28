using System;
using System.IO;
using System.Linq;
using AddressSpaceStorage.Xml;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.CfgFiles;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Tests.Dictionaries;
using Xunit;
using Melnoro.CfgFiles.Common.Wrappers.Ini;

namespace Melnoro.Tests.CfgFiles
{
    [Collection("SimpleIoc")]
    public class QnxLinuxCfgTests
    {
        /// <summary> The model over the shipped dictionary as the configurator builds it at its start (ViewModelLocator). </summary>
        internal sealed class Model : IDisposable
        {
            private readonly ShippedDictionary _shipped = new ShippedDictionary();
            private readonly IAddressSpaceStorage _storage;
            public readonly DictionaryMelnoro Dictionary;
            public readonly RightLogic.RightLogic Logic = new RightLogic.RightLogic();
            public readonly IObjectBase Root;
            public readonly Workspace Workspace;

            public Model()
            {
                Dictionary = new DictionaryMelnoro { ConnectionString = _shipped.ConnectionString };
                Dictionary.Load();
                _storage = StorageFactory.GetStorageInstance(Path.Combine(_shipped.Folder, "AddressSpaceNG.xml"));
                var space = new Grid.AddressSpace(Dictionary, new ObjectFactory(Dictionary), new PropertyFactory(), _storage, new InstantStoreStrategy(_storage));
                Logic.Init(space);
                Root = space.AddObject(null, ObjectConsts.MelnoroRoot);
                space.AddObject(null, ObjectConsts.TemplateRoot);
                SimpleIoc.Default.Reset();
                ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
                SimpleIoc.Default.Register<IAddressSpace>(() => space);
                SimpleIoc.Default.Register<IRightLogic>(() => Logic);
                SimpleIoc.Default.Register<Grid.IDictionary>(() => Dictionary);
                var workspace = Workspace = new Workspace(space, Root, Logic, _shipped.Folder);
                Workspace.Refresh(false);
                SimpleIoc.Default.Register(() => workspace);
            }

            /// <summary> An MP-04 put on the direct channel, as the tree's "add controller" does. </summary>
            public ControllerMP04 AddMp04() => (ControllerMP04)AddController(ObjectConsts.MelnoroControllerMP04);

            public Melnoro.Model.KP.Controller AddController(ObjectConsts type, IObjectBase channel = null)
            {
                channel = channel ?? Root.Links.Single(l => l.To.Definition.ID == (int)ObjectConsts.MelnoroDirectConnect).To;
                var agent = Logic.AddObject(channel, Dictionary.GetObjectByID((int)type), 1);
                Workspace.Refresh(false);
                return Workspace.ControllerByObject(agent.Links.Single(l => l.Relation == Relation.Attach).To);
            }

            public void Dispose()
            {
                _storage.Close();
                SimpleIoc.Default.Reset();
                _shipped.Dispose();
            }
        }

        /// <summary>
        /// A QNX controller (MP-04) written to its configuration files as the configurator writes it
        /// (ModelConverterQnx.FromModel through FacadeWriteCfgQnx) into a local cache folder: every file is made
        /// without a save problem, lands under the cache folder and carries the model's values.
        /// </summary>
        [Fact]
        public void QnxControllerIsWrittenToItsFiles()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-qnx-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var model = new Model())
                {
                    var kp = model.AddMp04();
                    var files = new ModelConverterQnx().FromModel(dir, kp, KP_HotReserveType.MainController, out var pred, out var post, FilterConfigurationAddresses.All);

                    Assert.Empty(kp.CfgSaveProblems);
                    Assert.NotNull(post);
                    foreach (var name in new[] { "/TM/accsrv.ini", "/TM/link.ini", "/TM/godbless.ini", "/etc/userinit", "/TM/config.dat.arh" })
                        Assert.NotEmpty(Assert.Single(files, f => f.CacheName == name).Content);
                    var accsrv = new IniWrapper(Path.Combine(dir, "TM", "accsrv.ini"));
                    Assert.True(accsrv.LoadFile());
                    Assert.Equal(kp.Storage.DayStorageDeep, accsrv.ReadValue("Main", "DemandDays", 0));
                    Assert.Equal(kp.Storage.MonthStorageDeep, accsrv.ReadValue("Main", "DemandMonths", 0));
                }
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
