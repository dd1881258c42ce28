/*
 * Builds the application's service container at startup. The constructor registers the dictionary,
 * engine, merge, storage and rights services, then eagerly builds the address space and workspace
 * from them. Registration order matters: the address space resolves the rights, storage and
 * dictionary services, and the workspace resolves the registered address space. The dictionary
 * file is taken from a local copy when one exists, otherwise from the network share, and always
 * from the network share under a debugger.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Grid;
using GalaSoft.MvvmLight.Ioc;
using NLog;
using Melnoro.Import.OPC.Model;
using Melnoro.Model.KP;
using Melnoro.Model.SharedClasses.Extensions;
using Melnoro.Import.OPC.Model.Merging;
using Melnoro.Dictionary;
using OPCBase;
using Path = System.IO.Path;
using IAddressSpace = Grid.IAddressSpace;
using IDictionary = Grid.IDictionary;

namespace Melnoro.Import.OPC
{
   internal class Services
   {
      public Services()
      {
         string dictionaryBase, addressSpaceXmlPath;
         string exePath;
         GetPath(out exePath, out dictionaryBase, out addressSpaceXmlPath);

         // - Дерево.
         IoC.Register(() => LoadDictionary(dictionaryBase));

         // - Движок приложения
         IoC.Register<Engine>();

         // - Слияние ИФ
         IoC.Register<BackgroundMerge>();

         // - Хранилище
         IoC.Register<IAddressSpaceStorage>(() => AddressSpaceStorage.Xml.StorageFactory.GetStorageInstance(addressSpaceXmlPath));

         // - Права
         IoC.Register<IRightLogic>(() => new RightLogic.RightLogic());

         // - АП
         var addrSpace = RegisterAddressSpace(IoC);

         // Registers the instance already built, so every later resolution returns that same
         // address space.
         IoC.Register<IAddressSpace>(() => addrSpace);

         // - Рабочая область
         var workspace = LoadWorkspace(IoC);
         IoC.Register(() => workspace);
      }

      public static SimpleIoc IoC
      {
         get { return SimpleIoc.Default; }
      }

      public Engine Engine
      {
         get { return IoC.GetInstance<Engine>(); }
      }

      public IAddressSpace AddressSpace
      {
         get { return IoC.GetInstance<IAddressSpace>(); }
      }

      /// <summary>
      /// Returns null when no address space is registered or it is not the concrete AddressSpace.
      /// Otherwise it wraps the server object of the Melnoro root in a workspace whose repository
      /// folder is the same public documents path GetPublicAppDataPath builds, and refreshes it
      /// once before returning.
      /// </summary>
      private static Workspace LoadWorkspace(GalaSoft.MvvmLight.Ioc.ISimpleIoc ioc)
      {
         var mas = ioc.GetInstance<IAddressSpace>();
         if (mas == null)
            return null;

         var massc = mas as AddressSpace;

         if (massc == null)
            return null;

         var rightLogic = ioc.GetInstance<IRightLogic>();

         var rootObject = massc.Root(Grid.ObjectConsts.MelnoroRoot, false).ServerObject();

         var repDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Properties.Settings.Default.MelnoroPath);

         Workspace workspace = new Workspace(massc, rootObject, rightLogic, repDir);
         workspace.Refresh(false);
         return workspace;
      }

      /// <summary>
      /// Logs and rethrows, so a dictionary that cannot be opened stops container setup instead of
      /// yielding a half-loaded dictionary.
      /// </summary>
      private static IDictionary LoadDictionary(string dicBase)
      {
         try
         {
            var dic = new Grid.DictionaryMelnoro { ConnectionString = Utils.CreateConnectionString(dicBase) };
            dic.Load();
            return dic;
         }
         catch (Exception ex)
         {
            LogManager.GetCurrentClassLogger().Error(ex, "Сбой при загрузке справочника");
            throw;
         }
      }

      public static string GetAddressSpaceXmlPath()
      {
         // With default settings this gives <Public
         // Documents>\VALNEVIA\Melnoro\AddressSpaceNG.xml.
         return Path.Combine(GetPublicAppDataPath(), Properties.Settings.Default.AddressSpaceStoreXML);
      }

      public static string GetPublicAppDataPath()
      {
         return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Properties.Settings.Default.MelnoroPath);
      }

      /// <summary>
      /// Reuses an already registered concrete AddressSpace by giving it the new storage and
      /// instant-store strategy; any other registered implementation is unregistered and a fresh
      /// AddressSpace is built from the dictionary.
      /// </summary>
      private static AddressSpace RegisterAddressSpace(ISimpleIoc ioc)
      {
         var rightLogic = ioc.GetInstance<IRightLogic>();
         var storage = ioc.GetInstance<IAddressSpaceStorage>();
         var strategy = new InstantStoreStrategy(storage);
         AddressSpace addrSp = null;
         // Clearing a non-concrete registration here lets the constructor register its own
         // instance afterwards.
         if (ioc.IsRegistered<IAddressSpace>())
         {
            var addrSpace = ioc.GetInstance<IAddressSpace>();
            if (addrSpace is AddressSpace)
               addrSp = addrSpace as AddressSpace;

            if (addrSp == null)
            {
               ioc.Unregister<IAddressSpace>();
            }
         }

         if (addrSp == null)
         {
            var dictionary = ioc.GetInstance<IDictionary>();
            var objectFactory = new MelnoroObjectFactory();
            var propertyFactory = new MelnoroPropertyFactory();
            addrSp = new AddressSpace(dictionary, objectFactory, propertyFactory, storage, strategy);
         }
         else
            addrSp.Setup(storage, strategy);

         // Rights must be bound to the address space before its root objects are created and the
         // rights logic is attached.
         rightLogic.Init(addrSp, null);

         // Only an empty store gets the standard Melnoro roots, so existing content is not
         // overwritten.
         if (!addrSp.Roots.Any())
         {
            addrSp.PrepareMelnoro();
         }

         addrSp.SetLogic(rightLogic.GetTLogic(), rightLogic.Policy);

         return addrSp;
      }

      private static void GetPath(out string exePath, out string dictionaryBase, out string addressSpaceXmlPath)
      {
         GetPath(out exePath, out dictionaryBase);
         addressSpaceXmlPath = GetAddressSpaceXmlPath();
      }

      private static void GetPath(out string exePath, out string dictionaryBase)
      {
         string network = @"\\dictionary-server.example\Bases\" + Properties.Settings.Default.DictionaryBaseName;
         // The local copy sits under the common application data folder, not the public documents
         // folder used for the address space file.
         string local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Properties.Settings.Default.MelnoroPath, Properties.Settings.Default.DictionaryBaseName);

         exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

         dictionaryBase = network;

         if (File.Exists(local))
            dictionaryBase = local;

         // Logged before the debugger override, so under a debugger the logged file can differ
         // from the one used.
         LogManager.GetCurrentClassLogger().Info("Файл справочника: " + dictionaryBase);

         if (System.Diagnostics.Debugger.IsAttached)
         {
            dictionaryBase = network;
         }
      }
   }
}
