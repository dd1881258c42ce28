namespace Melnoro.ViewModel
{
	using Melnoro.Dictionary;
	using Grid;
	using Grid.Commands;
	using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Ioc;
    using GalaSoft.MvvmLight.Messaging;
	using CommonServiceLocator;
	using Model.KP;
    using Model.Services.Audit;
    using Model.Services.Diagnostics;
    using Model.Services.Diagnostics.Scanners;
	using Model.Services.Commands;
    using Model.Services.Commands.Executor;
	using Model.Services.Data;
	using Model.SharedClasses.Extensions;
    using Melnoro.CfgFiles.RducfgIni;
    using Melnoro.Model.Services.AccessLevel;
	using Melnoro.ViewModel.Utils;
    using Main;
    using NLog;
    using PageViewModels;
    using PageViewModels.Accounting;
    using PageViewModels.CurrentData;
    using PageViewModels.CurrentData.PowerProfiles;
    using PageViewModels.CurrentMeterings;
    using PageViewModels.Diagnostics;
    using PageViewModels.EventLogs;
    using PageViewModels.Journals;
	using PageViewModels.Main;
    using PageViewModels.Oscillograms;
	using PageViewModels.Oscillograms.Configuration;
    using PageViewModels.Service;
    using System;
    using System.Collections.Generic;
	using System.Diagnostics;
	using System.Reflection;
	using System.IO;
	using System.IO.IsolatedStorage;
    using System.Linq;
	using System.Threading;
    using System.Windows;
    using Strings.Properties;
    using Melnoro.ViewModel.Diagnostics;
    using Melnoro.ViewModel.Diagnostics.Resolvers;

	/// <summary>
	/// This class contains static references to all the view models in the
	/// application and provides an entry point for the bindings.
	/// <para>
	/// See http://www.mvvmlight.net
	/// </para>
	/// </summary>
	public sealed class ViewModelLocator
	{
		/// <summary>
		/// Lazy gives a single locator created on first access to Instance; the public constructor
		/// can still create others, each of which runs Init against the same default container.
		/// </summary>
		static readonly Lazy<ViewModelLocator> lazy = new Lazy<ViewModelLocator> (() => new ViewModelLocator());

		/// <summary>
		/// Gets the Instance, a static property that is in the locator.
		/// </summary>
		public static ViewModelLocator Instance => lazy.Value;

		private string _dictionaryPath;

		private Logger _log;

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewModelLocator" /> class.
		/// </summary>
		public ViewModelLocator()
		{
			// Init needs the service locator and container set up before any view-model property
			// on this class is read.
			Init();
		}

		/// <summary>
		/// Подготовка адресного пространства для дальнейшего запуска
		/// </summary>
		/// <param name="convertDeviceProgressHandler">Обработчик прогресса операции загрузки АП</param>
		public void PrepareAddressSpace(ConvertDeviceProgressHandler convertDeviceProgressHandler = null)
		{
			// Only the address space XML path is needed; the exe and dictionary paths are
			// discarded.
			GetPath(out string _, out string _, out string addressSpaceXmlPath);
			// Converts the stored configuration into the XML file that LoadAddressSpace later
			// reads, so this must run before LoadAddressSpace.
			ConvertAddressSpace(addressSpaceXmlPath, convertDeviceProgressHandler: convertDeviceProgressHandler);
		}

        /// <summary> Сообщение во время загрузки программы (идёт загрузка адресного пространства) </summary>
        /// <param name="message"> Сообщение во время загрузки программы </param>
		public void LoadAddressSpace(Action<string> message = null)
		{
			GetPath(out _, out _, out string addressSpaceXmlPath);

			// Storage and right logic must be registered first, because RegisterAddressSpace
			// resolves both from the container.
			IoC.Register<IAddressSpaceStorage>(() => AddressSpaceStorage.Xml.StorageFactory.GetStorageInstance(addressSpaceXmlPath));
			IoC.Register<IRightLogic>(() => new RightLogic.RightLogic());

	        // The tree is built at once and not in a factory, so every later factory that closes
	        // over addrSpace shares the same instance.
	        var addrSpace = RegisterAddressSpace(IoC);

			IoC.Register<IAddressSpace>(() => addrSpace);

			// Registered as a factory; SimpleIoc creates the Workspace on first resolve and
			// returns that same instance afterwards, which ReloadAddressSpace relies on when it
			// calls Setup on it.
			IoC.Register<Workspace>(() =>
			{
                addrSpace.DebugInFile = Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_LogAddressSpace;
				var controllerCommon = addrSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
				var right = IoC.GetInstance<IRightLogic>();
				var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Properties.Settings.Default.MelnoroPath);
				var workspace = new Workspace(addrSpace, controllerCommon, right, folder);
			    workspace.Refresh(false);
				return workspace;
			});

	        // Registered under the key "Fast"; ReloadAddressSpace resolves it by the same key, so
	        // both places must change together.
	        IoC.Register<DiagnosticsService>(() =>
            {
                var workspace = IoC.GetInstance<Workspace>();
                var scanners = new List<IProblemScanner>();
                // Scanners run in the order added here; each receives the shared Workspace.
                scanners.Add(new CheckerControllerCommonConfiguration(workspace));
                scanners.Add(new CheckerChannelPU(workspace));
                scanners.Add(new CheckerCfgFiles(workspace));
                scanners.Add(new CheckerTM_KT51M(workspace));
                scanners.Add(new CheckerTM_Omj1(workspace));
                scanners.Add(new PropertyValidator(workspace));
                scanners.Add(new CheckerCompatibleInterfaces(workspace));
                scanners.Add(new CheckerUchet(workspace));
                scanners.Add(new CheckerServiceDevices(workspace));
                scanners.Add(new CheckerSubBlockTii(workspace));
                scanners.Add(new CheckerIU_DTU(workspace));
                scanners.Add(new IECAddressIntersectionScanner(workspace));
                scanners.Add(new TableAddressingScanner(workspace));
                var diagnosticService = new DiagnosticsService(IoC, scanners);
				// Resolvers are added after the service is built and work on the same Workspace
				// the scanners check.
				diagnosticService.AddResolver(new CenterChannerFixer(workspace, MessengerInstance));
                diagnosticService.AddResolver(new ConfigFilesFixer(workspace));
                diagnosticService.AddResolver(new IecAddressFixer(workspace));
                diagnosticService.AddResolver(new InvalidPropertyValueFixer(workspace));
                return diagnosticService;
			}, "Fast");

            // ICommandManager and ICommandManagerTimeout each get their own CommandManager
            // instance over the same tree and Workspace.
            IoC.Register<ICommandManager>(() => new Model.Services.Commands.CommandManager(IoC.GetInstance<IAddressSpace>(), IoC.GetInstance<Workspace>()));
            IoC.Register<ICommandManagerTimeout>(() => new Model.Services.Commands.CommandManager(IoC.GetInstance<IAddressSpace>(), IoC.GetInstance<Workspace>()));
            // Executors and the static service locators are set before the view models are
            // registered, so their code can resolve services from the container.
            RegisterCommandExecutors();
			FileService.SetServiceLocator(IoC);
			CommandLineService.SetServiceLocator(IoC);
			ControllerUtilsViewModels.SetServiceLocator(IoC);
			ControllerUtilsViewModels.SetMessengerInstance(MessengerInstance);


			IoC.Register<ViewModelState>(() => new ViewModelState());
			IoC.Register<ControllersListViewModel>(() => new ControllersListViewModel(MessengerInstance));
			IoC.Register<ContentControllerViewModel>(() => new ContentControllerViewModel(MessengerInstance));
			IoC.Register<VisibilityViewModel>(() => new VisibilityViewModel());

            IoC.Register<ComponentsConfigViewModel>(() => new ComponentsConfigViewModel(MessengerInstance));
            IoC.Register<ConfigViewModel>(() => new ConfigViewModel());
            IoC.Register<MainPageViewModel>(() => new MainPageViewModel());
            IoC.Register<EventLogsViewModel>(() => new EventLogsViewModel());
            IoC.Register<JournalsViewModel>(() => new JournalsViewModel());
            IoC.Register<OscillogramsViewModel>(() => new OscillogramsViewModel(IoC, MessengerInstance));
			IoC.Register<InOutPutCentersViewModel>(() => new InOutPutCentersViewModel());
            IoC.Register<InOutPutViewModel>(() => new InOutPutViewModel());
            IoC.Register<DiagnosticsViewModel>(() => new DiagnosticsViewModel());
            IoC.Register<CommandViewModel>(() => new CommandViewModel(MessengerInstance));
            IoC.Register<ConfigAccountingViewModel>(() => new ConfigAccountingViewModel());
			IoC.Register<OscillographyViewModel>(() => new OscillographyViewModel());
            IoC.Register<ServiceViewModel>(() => new ServiceViewModel());
            IoC.Register<DiagnosticsPageViewModel>(() => new DiagnosticsPageViewModel(IoC, MessengerInstance));
            IoC.Register<CurrentMeteringsMainViewModel>(() => new CurrentMeteringsMainViewModel(IoC, MessengerInstance));
            IoC.Register<PowerProfilesMainViewModel>(() => new PowerProfilesMainViewModel(IoC, MessengerInstance));
            IoC.Register<CurrentDataMainViewModel>(() => new CurrentDataMainViewModel(IoC, MessengerInstance));
            IoC.Register<CurrentDataService>(() => new CurrentDataService(IoC.GetInstance<IAddressSpace>(), IoC.GetInstance<ICommandManager>()));
            // Runs the post-load steps, which resolve the Workspace and so trigger its
            // construction and first refresh.
            AfterLoadAddressSpace(message);
        }

		/// <summary>
		/// Reload address space from melnoro dictionary base
		/// </summary>
		/// <param name="loadLastArchive">
		/// Флаг - нужно ли грузить последний архив пакетов (realtime и uncovered)
		/// Необходим для ускорения работы программы (в тестах используется)
		/// </param>
		/// <param name="convertDeviceProgressHandler">Обработчик прогресса операции загрузки АП</param>
		public bool ReloadAddressSpace(bool loadLastArchive = false, ConvertDeviceProgressHandler convertDeviceProgressHandler = null)
		{
			try
			{
				GetPath(out _, out _, out string addressSpaceXmlPath);

				// чистка старых данных
	            if (IoC.IsRegistered<ConfigViewModel>())
	            {
		            var configViewModel = IoC.GetInstance<ConfigViewModel>();
		            configViewModel?.ClearSelectedController();
	            }

				if (IoC.IsRegistered<ViewModelState>())
		        {
					var viewModelState = IoC.GetInstance<ViewModelState>();
					viewModelState?.Cleanup();
					viewModelState?.Init();
		        }

		        // The dictionary is cleared only when it is the concrete DictionaryMelnoro; any
		        // other IDictionary is left as it is.
		        if (IoC.GetInstance<IDictionary>() is DictionaryMelnoro dictionary)
		        {
			        dictionary.Clear();
				}

		        if (IoC.IsRegistered<IAddressSpace>())
		        {
			        if (IoC.GetInstance<IAddressSpace>() is AddressSpace oldAddrSpace)
			        {
						// Clearing happens before the removals below; the subtrees are collected
						// lazily through SelectMany, so they are only read when each foreach runs.
						oldAddrSpace.Clear();
				        // Configurations, oscillogram journals, oscillograms and power-profile
				        // subgroups are removed with all descendants, so the next conversion
				        // rebuilds them from the file without duplicates.
				        var configurations = oldAddrSpace.ObjectsByDefinitionId(ObjectConsts.OBJTYPE_SOFTWARE_CONFIGURATION).SelectMany(o => o.Children(Relation.Contains));
				        var journals = oldAddrSpace.ObjectsByDefinitionId(ObjectConsts.OBJTYPE_OSCILLOGRAMS_JOURNAL).SelectMany(o => o.Children(Relation.Contains));
				        var oscillograms = oldAddrSpace.ObjectsByDefinitionId(ObjectConsts.OBJTYPE_OSCILLOGRAMS).SelectMany(o => o.Children(Relation.Contains));
                        var powerProfile = oldAddrSpace.ObjectsByDefinitionId(ObjectConsts.OBJTYPE_POWER_SUBGROUP_1).SelectMany(o => o.Children(Relation.Contains));
                        foreach (var config in configurations)
					        oldAddrSpace.RemoveObject(config);
				        foreach (var journal in journals)
					        oldAddrSpace.RemoveObject(journal);
				        foreach (var oscillogram in oscillograms)
					        oldAddrSpace.RemoveObject(oscillogram);
				        foreach (var profiile in powerProfile)
					        oldAddrSpace.RemoveObject(profiile);
			        }
		        }

	            if (IoC.IsRegistered<IAddressSpaceStorage>())
	            {
		            IoC.GetInstance<IAddressSpaceStorage>().Clear();
		            IoC.Unregister<IAddressSpaceStorage>();
	            }

				// Collect before converting so the cleared tree, dictionary data and storage can
				// be freed before the converter builds the new tree from the XML file.
				GC.Collect();
				// Conversion must come before the storage and tree are registered again, because
				// the new storage instance reads the XML file that this call writes.
				ConvertAddressSpace(addressSpaceXmlPath, loadLastArchive, convertDeviceProgressHandler);

				IoC.Register<IAddressSpaceStorage>(() => AddressSpaceStorage.Xml.StorageFactory.GetStorageInstance(addressSpaceXmlPath));

				// The old right logic is disposed and replaced, and RegisterAddressSpace then
				// initialises the new one against the tree.
				if (IoC.IsRegistered<IRightLogic>())
				{
					((IDisposable)IoC.GetInstance<IRightLogic>())?.Dispose();
					IoC.Unregister<IRightLogic>();
				}
				var rightLogic = new RightLogic.RightLogic();
				IoC.Register<IRightLogic>(() => rightLogic);

			    // RegisterAddressSpace reuses the registered AddressSpace if one exists and only
			    // rebinds it to the new storage, so screens holding that object keep working after
			    // a reload.
			    var addrSpace = RegisterAddressSpace(IoC);
                addrSpace.DebugInFile = Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_LogAddressSpace;
				var root = addrSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();

				var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Properties.Settings.Default.MelnoroPath);
				var workspace = IoC.GetInstance<Workspace>();
				// The Workspace already in the container is set up again rather than replaced, so
				// every consumer that resolved it earlier sees the reloaded tree.
				workspace.Setup(addrSpace, root, rightLogic, folder);
			    workspace.Refresh(false);
				// The "Fast" DiagnosticsService was built around the old tree and must be pointed
				// at the new one, or its checks keep scanning stale objects.
				IoC.GetInstance<DiagnosticsService>("Fast").Setup(addrSpace);
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				GC.Collect();
			}

			// создание необходимых вью-моделей
			AfterLoadAddressSpace();

			return true;
		}

		/// <summary> Генерация конфигурационных файлов RDU </summary>
		/// <param name="message"></param>
		private void GenereateRDUCfgFiles(Action<string> message)
		{
			var workspace = IoC.GetInstance<Workspace>();
			// The factory returns the shared Workspace; a null result leaves nothing to generate.
			if (workspace == null)
				return;

			var db = new RducfgIni();
			var controllerses = workspace.Controllers();
			// Counting through IsNullOrEmpty keeps the message at zero when the list is null or
			// empty.
			var count = controllerses.IsNullOrEmpty() ? 0 : controllerses.Count();
			message?.Invoke($"Загружено {count} контроллеров");
			// The pause leaves the count message on screen long enough to be read.
			Thread.Sleep(500);

			foreach (var controller in controllerses)
			{
				// OnQNX is called for each loaded controller in turn.
				controller.OnQNX();
			}
		}

		/// <summary>После чтения адресного пространственства выполняем необходимые запросы</summary>
		/// <param name="message"></param>
		private void AfterLoadAddressSpace(Action<string> message = null)
		{
			GenereateRDUCfgFiles(message);
		}

		/// <summary>
		/// The messenger is the MVVM Light default, shared with the view models that receive it.
		/// </summary>
		public static IMessenger MessengerInstance => Messenger.Default;

		/// <summary>  Получение локатора сервисов или IoC контейнера </summary>
		public ISimpleIoc IoC => SimpleIoc.Default;

		/// <summary> Выбранная вью-модель на главной вью-модели </summary>
		public NavigatedViewModel CurrentMainVM => State?.SelectedMainVM;

		/// <summary> Главная страница приложения и ведущая для содержимого (контейнера) контроллеров, открытых в виде вкладок диспетчером.
		/// Заглавная вью-модель для страницы выделенного контроллера. Страница состоит из Tab-ов широкоформатного и прямоугольного,
		/// содержащих пункты навигации по периферийным устройствам и контейнер для их содержимого
		/// </summary>
        public ControllersListViewModel Main => ServiceLocator.Current.GetInstance<ControllersListViewModel>();

		/// <summary> Заглавная вью-модель для детального контроллеров, открытых в виде вкладок диспетчером </summary>
		public ContentControllerViewModel MainDetail  => ServiceLocator.Current.GetInstance<ContentControllerViewModel>();

        public VisibilityViewModel VisibilityState => ServiceLocator.Current.GetInstance<VisibilityViewModel>();

		/// <summary> Сохраняем состояние ViewModel приложания </summary>
        public ViewModelState State => ServiceLocator.Current.GetInstance<ViewModelState>();

		/// <summary> ViewModel для выполнения команд </summary>
        public CommandViewModel Command => ServiceLocator.Current.GetInstance<CommandViewModel>();

        public ComponentsConfigViewModel ComponentsConfigVM => ServiceLocator.Current.GetInstance<ComponentsConfigViewModel>();

        public ConfigViewModel ConfigVM => ServiceLocator.Current.GetInstance<ConfigViewModel>();

        public InOutPutCentersViewModel InOutPutCentersVM => IoC.GetInstance<InOutPutCentersViewModel>();

        public InOutPutViewModel InOutPutVM => IoC.GetInstance<InOutPutViewModel>();

		/// <summary> Проверка задачи по типу </summary>
		/// <param name="type"> Тип проверяемой задачи </param>
		/// <returns> Возвращает - запущена ли задача </returns>
		public bool IsStarted(RunningOperationType type)
		{
			return IoC.GetInstance<CommandViewModel>().IsStarted(type);
		}

        public static void Cleanup()
        {
        }

		#region private methods

		/// <summary>
		/// Инициализация
		/// </summary>
		private void Init()
		{
			_log = NLog.LogManager.GetCurrentClassLogger();
			// Every ServiceLocator.Current lookup in this class goes to the MVVM Light default
			// container.
			ServiceLocator.SetLocatorProvider(() => IoC);

			// In the designer nothing is registered, so no dictionary, audit or access-level
			// services exist there.
			if (!ViewModelBase.IsInDesignModeStatic)
			{
				try
				{
					// Carries user settings over from a previous install; a failure is only logged
					// so startup continues.
					Properties.Settings.Default.Upgrade();
				}
				catch (Exception e)
				{
					_log.Error(e);
				}

				var assem = Assembly.GetEntryAssembly();
				var assemName = assem.GetName();
				GetPath(out _, out string dictionaryBasePath, out _);

				// The audit log is loaded and the start record written only when IAudit is first
				// resolved, not at startup.
				IoC.Register<IAudit>(() =>
				{
					var audit = new Model.Services.Audit.Audit();
					audit.Load();
					audit.AddRecord($"Запуск программы v{assemName.Version}", null);
					return audit;
				});
				IoC.Register(() => new IsolatedStorageService(IsolatedStorageFile.GetUserStoreForAssembly()));
				IoC.Register<IAccessLevel>(() =>
				{
					// The cipher for the stored access level is built with a fixed key and vector,
					// so values stored earlier can only be read back with the same pair.
					var crypt = new CryptService("<ACCESS_LEVEL_STORAGE_KEY>", Secrets.AccessLevelStorageIV, 16);
					var xml = new XmlService();
					var isolated = IoC.GetInstance<IsolatedStorageService>();
					var access = new StorageService(xml, crypt, isolated);
					return new Model.Services.AccessLevel.AccessLevel(access);
				});

				// LoadDictionary throws on failure, so a broken dictionary stops the locator from
				// being created; the null check only guards a null return.
				var oDictionary = LoadDictionary(dictionaryBasePath);
				if (oDictionary != null)
				{
					_dictionaryPath = dictionaryBasePath;
					_log.Info("Справочник загружен!");
				}

				// The factory captures the loaded instance, so every resolve of IDictionary
				// returns the same dictionary object.
				IoC.Register<IDictionary>(() => oDictionary);
			}
		}

		/// <summary> Загружаем конвертор БД Melnoro </summary>
		private static DictionaryMelnoro LoadDictionary(string dictionaryBasePath)
		{
			try
			{
				LogManager.GetCurrentClassLogger().Info("Загружаем справочник: " + dictionaryBasePath);
				var dictionary = new DictionaryMelnoro
				{
					ConnectionString = OPCBase.Utils.CreateConnectionString(dictionaryBasePath)
				};
				dictionary.Load();
				return dictionary;
			}
			catch (Exception e)
			{
				LogManager.GetCurrentClassLogger().Error(e, Resources.LoadingDictionaryFailed);
				// The original exception is logged here and replaced by one with a resource
				// message for the caller.
				throw new Exception(Resources.LoadingDictionaryFailed);
			}
		}

		/// <summary> Путь к справочнику </summary>
		/// <param name="exePath"> Путь исполняемой среды </param>
		/// <param name="dictionaryBasePath"> Путь справочника </param>
		private static void GetPath(out string exePath, out string dictionaryBasePath)
		{
            var dictionaryBaseSharePath = $@"\\fileshare.example\Bases\{Properties.Settings.Default.DictionaryBaseName}";
            var dictionaryBaseLocalPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Properties.Settings.Default.MelnoroPath, Properties.Settings.Default.DictionaryBaseName); 
			exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			// Under a debugger the shared network copy of the dictionary is preferred when it
			// exists; otherwise the copy under common application data is used.
			if (Debugger.IsAttached)
			{
				dictionaryBasePath = File.Exists(dictionaryBaseSharePath) ? dictionaryBaseSharePath : dictionaryBaseLocalPath;
				return;
			}
			dictionaryBasePath = dictionaryBaseLocalPath;
		}

        /// <summary> Получаем путь к последнему состоянию адреснового пространства </summary>
        /// <returns> Путь к последнему состоянию адреснового пространства </returns>
        public static string GetAddressSpaceXmlPath()
        {
            var publicAppData = GetPublicAppDataPath();
            return Path.Combine(publicAppData, Melnoro.ViewModel.Properties.Settings.Default.AddressSpaceStoreXML);
        }

        public static string GetPublicAppDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Melnoro.ViewModel.Properties.Settings.Default.MelnoroPath);
        }

		/// <summary> Путь к адресному пространству </summary>
		/// <param name="exePath">Путь исполняемой среды</param>
		/// <param name="dictionaryBasePath">Путь справочника</param>
		/// <param name="addressSpaceXmlPath">Путь адресного пространства</param>
		private static void GetPath(out string exePath, out string dictionaryBasePath, out string addressSpaceXmlPath)
		{
			GetPath(out exePath, out dictionaryBasePath);
            addressSpaceXmlPath = GetAddressSpaceXmlPath();
		}

        /// <summary> Регистрация адресного пространства </summary>
        /// <param name="ioc"> Местный рег. контейнер </param>
        private static AddressSpace RegisterAddressSpace(ISimpleIoc ioc)
        {
            var right = ioc.GetInstance<IRightLogic>();

            var xmlStore = ioc.GetInstance<IAddressSpaceStorage>();
            var asStrategy = new InstantStoreStrategy(xmlStore);

            AddressSpace adrSpaceInstance = null;
            // A registered IAddressSpace that is not an AddressSpace is unregistered so that
            // LoadAddressSpace can register the new tree.
            if (ioc.IsRegistered<IAddressSpace>())
            {
                var obj = ioc.GetInstance<IAddressSpace>();
                if (obj is AddressSpace)
                    adrSpaceInstance = obj as AddressSpace;
                if (adrSpaceInstance == null)
                    ioc.Unregister<IAddressSpace>();
            }
            if (adrSpaceInstance == null)
            {
                var dictionary = ioc.GetInstance<IDictionary>();
                var Factory = new MelnoroObjectFactory();
                var propFactory = new MelnoroPropertyFactory();
                adrSpaceInstance = new AddressSpace(dictionary, Factory, propFactory, xmlStore, asStrategy);
            }
            else
                adrSpaceInstance.Setup(xmlStore, asStrategy);

            right.Init(adrSpaceInstance, null);

            // A tree with no roots is seeded by PrepareMelnoro so that Root for the software
            // complex can be found afterwards.
            if (!adrSpaceInstance.Roots.Any())
                adrSpaceInstance.PrepareMelnoro();

            // Logic and policy are set after Init on the right logic, since both are read from it.
            adrSpaceInstance.SetLogic(right.GetTLogic(), right.Policy);

            return adrSpaceInstance;
        }

		/// <summary> Регистрация обработчиков комманд </summary>
		private static void RegisterCommandExecutors()
		{
			// регистрация обработчика команды передачи файла; в контроллер вставлять не нужно, она мгновенная
			ExecutorFactory.Register(CommandType.SendFile, SendFileExecutor.Create);
			// регистрация обработчика команды приема файла; в контроллер вставлять не нужно, она мгновенная
			ExecutorFactory.Register(CommandType.RecieveFile, RecieveFileExecutor.Create);
			// регистрация обработчика команды выполнения внешнего приложения с подождать конца его работы; в контроллер вставлять не нужно, она ожидающая
			ExecutorFactory.Register(CommandType.ExecuteCommandLine, CommandLineExecutor.Create);
			// регистрация обработчика команды выполнения внешнего приложения тихо; в контроллер вставлять не нужно, она мгновенная
			ExecutorFactory.Register(CommandType.ExecuteCommandLineWithoutResult, SilentCommandLineExecutor.Create);
			// регистрация обработчика команды удаления переданных файлов; в контроллер вставлять не нужно, она мгновенная
			ExecutorFactory.Register(CommandType.RemoveFile, RemoveFileExecutor.Create);
			// регистрация обработчика команды записи параметра
			ExecutorFactory.Register(CommandType.WriteParameter, WriteParameterExecutor.Create);
			// регистрация обработчика команды чтения параметра
			ExecutorFactory.Register(CommandType.ReadParameter, ReadParameterExecutor.Create);
	        // регистрация обработчика команды управления
	        ExecutorFactory.Register(CommandType.SendCommandTu, SendCommandTUExecutor.Create);
        }

		/// <summary> Конвертация адресного пространства </summary>
		/// <param name="addressSpaceXmlPath"> Путь к ХМЛ адреснного пространства </param>
		/// <param name="loadLastArchive">
		/// Флаг - нужно ли грузить последний архив пакетов (realtime и uncovered).
		/// Необходим для ускорения работы программы (в тестах используется)
		/// </param>
		/// <param name="convertDeviceProgressHandler">Обработчик прогресса операции загрузки АП</param>
		private void ConvertAddressSpace(string addressSpaceXmlPath, bool loadLastArchive = false, ConvertDeviceProgressHandler convertDeviceProgressHandler = null)
		{
			// Without a DictionaryMelnoro there is no converter, so the stored XML is left
			// unchanged.
			if (!(IoC.GetInstance<IDictionary>() is DictionaryMelnoro dictionary))
				return;

			try
			{
				dictionary.XmlConverter(addressSpaceXmlPath, loadLastArchive, convertDeviceProgressHandler);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

        private static bool CreateReserveFileAddressSpace(string addressSpacePath, string tmpAddressSpacePath)
        {
            try
            {
                // An existing copy at the target path is overwritten; any error is logged and
                // reported as false instead of thrown.
                File.Copy(addressSpacePath, tmpAddressSpacePath, true);
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке сохранить копию пространства");
                return false;
            }
            return true;
        }

        public static void LoadFileAddressSpaceFromCopy(bool ReserveFileAddressSpaseIsExists, string _tmpAdresSpacePath, string addressSpacePath)
        {          
            // Restoring needs both the existence flag and a non-blank copy path, and the user must
            // answer Yes; otherwise the current file is left as it is.
            if (ReserveFileAddressSpaseIsExists)
            {
                if (!string.IsNullOrWhiteSpace(_tmpAdresSpacePath) && DialogServiceExtentions.MessageBox($@"Загрузить пространство из резевной копии?", 
                        Resources.Cancel, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.OK) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // The copy overwrites the current address space file; an error is logged
                        // and thrown on to the caller.
                        File.Copy(_tmpAdresSpacePath, addressSpacePath, true);
                        DialogServiceExtentions.MessageBox("Адресное пространство восстановлено успешно", "Восстановление АП", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                    }
                    catch (Exception ex)
                    {
                        NLog.LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке восстановить пространство");
                        throw ex;
                    }

                }

            }
        }

        public static bool CreateCopyCurrentAddressSpace(out string _tmpAdresSpacePath, out string addressSpacePath)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Melnoro.ViewModel.Properties.Settings.Default.MelnoroPath);
            addressSpacePath = Path.Combine(folder, Melnoro.ViewModel.Properties.Settings.Default.AddressSpaceStoreXML);

            try
            {
                // The copy name keeps the store file name and adds a timestamp down to
                // milliseconds, for example "store_20240101_120000123.xml", so repeated copies do
                // not overwrite each other.
                string xtmpName = Path.GetFileNameWithoutExtension(Melnoro.ViewModel.Properties.Settings.Default.AddressSpaceStoreXML) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + Path.GetExtension(Melnoro.ViewModel.Properties.Settings.Default.AddressSpaceStoreXML);
                _tmpAdresSpacePath = Path.Combine(folder, xtmpName);
                return CreateReserveFileAddressSpace(addressSpacePath, _tmpAdresSpacePath);
            }
            catch (Exception)
            {
                // On failure the copy path is set to an empty string; LoadFileAddressSpaceFromCopy
                // does not restore from a blank path.
                _tmpAdresSpacePath = "";
                return false;
            }
        }


		#endregion
    }
}
