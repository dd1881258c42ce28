/*
 * View model of the loading window. Its constructor runs Load on a background task. Load resolves
 * the required services from the IoC container in a fixed order, reports progress through
 * StatusText, subscribes to the State events that switch between the controllers-list window and
 * the controller window, and finally clears Loading. A load failure becomes _errorsMessage, which
 * points to the log file, and ShowMainView then shows that text instead of opening any window.
 * Both windows are created on first use and reused after that. Closing the controller window is
 * cancelled, while closing the list window sends a shutdown message and saves state.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;

using CommonServiceLocator;

using NLog;

using Melnoro.Dictionary;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Models;
using Melnoro.View;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.Utils;

using Grid;
using Grid.Commands;
using Melnoro.Model.Services.Audit;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Commands;

using CurrentThread = System.Threading.Thread;

using Localization;

#endregion


namespace Melnoro.ViewModel
{
    #region Using Directives

    using Melnoro.Model.Services.Commands;

    #endregion

    /// <summary>
    /// Модель представления окна загрузки <see cref="Melnoro.View.StartView"/>.
    /// Класс загружает данные программы и переключает окно списка
    /// контроллеров и окно контроллера.
    /// </summary>
    public class StartViewModel : ViewModelBase
    {
        #region Поля

        /// <summary>
        /// These stay null until the MainView or ContentView getter first creates the window. After
        /// that the same instance is reused for every show and hide.
        /// </summary>
        private ControllersListView _mainView;
        private ContentControllerView _contentView;

        /// <summary>
        /// Команда показа главного окна.
        /// </summary>
        private ICommand _showMainViewCommand;

        /// <summary>
        /// Width, in WPF device-independent units, given to the controllers-list window when it is
        /// created.
        /// </summary>
        private const int MainView_Width = 624;

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public StartViewModel()
        {
            // The field is set directly, so no PropertyChanged is raised while the object is still
            // being constructed.
            _loading = true;
            // Load runs off the UI thread, so the StatusText and Loading setters raise their
            // notifications from that task.
            Task.Factory.StartNew(Load);
        }

        #region Команды

        /// <summary>
        /// Команда показа главного окна
        /// и скрытия окна загрузки
        /// </summary>
        public ICommand ShowMainViewCommand
        {
            get
            {
                // In the designer the command is a no-op, so rendering the window creates no other
                // windows.
                if (this.IsInDesignMode)
                {
                    return new RelayCommand(() => { });
                }

                // A single RelayCommand is created on the first read and returned on every later
                // read.
                return _showMainViewCommand
                    ?? (_showMainViewCommand = new RelayCommand(ShowMainView));
            }
        }
        #endregion

        #region Свойства модели представления

        private bool _loading;
        /// <summary>
        /// Происходит ли в данный момент загрузка програмы
        /// </summary>
        public bool Loading
        {
            get
            {
                return _loading;
            }
            set
            {
                // Setting the same value again does nothing, so bindings get no redundant
                // notification.
                if (_loading == value)
                {
                    return;
                }

                _loading = value;
                
                RaisePropertyChanged(() => Loading);
            }
        }

        /// <summary>
        /// Свойство ProductName
        /// </summary>
        public string ProductName
        {
            get { return Strings.Properties.Resources.AppName; }
        }
        private string _statusText;

        /// <summary>
        /// текстовое сообщение о загрузке.
        /// свойство StatusText
        /// </summary>
        public string StatusText
        {
            get { return _statusText; }
            set
            {
                if (_statusText == value)
                {
                    return;
                }

                _statusText = value;            
                RaisePropertyChanged(() => StatusText);
            }
        }

        /// <summary>
        /// Свойство Version
        /// </summary>
        public string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        } 
        #endregion

        /// <summary>
        /// Passed to LoadAddressSpace as its progress callback, and only forwards the text to
        /// StatusText.
        /// </summary>
        private void UpdateState(string state)
        {
            this.StatusText = state;
        }

        //Сформированное сообщение об ошибках загрузки

        private string _errorsMessage;

        #region Открытие, развертывание и закрытие дочерних окон

        /// <summary>
        /// Показать главное окно и скрыть окно загрузки
        /// </summary>
        private void ShowMainView()
        {
            // A non-blank _errorsMessage means Load failed. The error is shown and no window
            // opens, so the user stays on the loading window.
            if (!string.IsNullOrWhiteSpace(_errorsMessage))
            {
                MessageBox.Show(_errorsMessage, Strings.Properties.Resources.ProblemSeverityError, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            try
            {
                // Reading ContentView creates the controller window if it does not exist yet, so
                // the first call builds it only to hide it.
                MainView.Show();
                ContentView.Hide();
            }
            catch (Exception exception)
            {
                // Any failure while creating, showing or hiding the windows is reported in a
                // message box and not rethrown.
                MessageBox.Show(exception.Message, Strings.Properties.Resources.ProblemSeverityError, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Показать контроллер и скрыть обзор контроллеров
        /// </summary>
        private void ShowContentView()
        {
            try
            {
                // The mirror of ShowMainView: the controller window is shown first and then the
                // list window is hidden.
                ContentView.Show();
                MainView.Hide();
            }

            catch (Exception exception)
            {
                MessageBox.Show(
                exception.Message,
                Strings.Properties.Resources.ProblemSeverityError,
                MessageBoxButton.OK,
                MessageBoxImage.Hand);
            }
        }

        private ControllersListView MainView
        {
            get { return _mainView ?? (_mainView = LoadControllersListView()); }
        }

        private ContentControllerView ContentView
        {
            get { return _contentView ?? (_contentView = LoadContentView()); }
        }

        private ContentControllerView LoadContentView()
        {
            var vm = ViewModelLocator.Instance.MainDetail;

            var contentWindow = new ContentControllerView
                                    {
                                        DataContext = vm
                                    };
            // Closing is hooked, not Closed, so that contentView_Closing can cancel it and keep
            // the cached window usable.
            contentWindow.Closing += contentView_Closing;

            return contentWindow;
        }

        private ControllersListView LoadControllersListView()
        {
            var vm = ViewModelLocator.Instance.Main;

            ControllersListView mainView = new ControllersListView
                                        {
                                            Width = MainView_Width, DataContext = vm
                                        };
            // Closed is the shutdown path; mainView_Closed sends the shutdown message and saves
            // state.
            mainView.Closed += mainView_Closed;
            mainView.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            return mainView;
        }

        /// <summary>
        /// Отмена закрытия окна, показ главного окна и скрытие окна контроллера
        /// </summary>
        private void contentView_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps _contentView alive. Switching back is left to the State object,
            // whose ControllersListOpen event is handled by State_ControllersListOpen.
            e.Cancel = true;
            ViewModelLocator.Instance.State.OpenControllersList();
        }

        /// <summary>
        /// This and the next handler are subscribed in Load and turn State events into window
        /// switches.
        /// </summary>
        private void State_ControllersListOpen(object sender, EventArgs e)
        {
            ShowMainView();
        }

        private void State_ContenControllerOpen(object sender, EventArgs e)
        {
            ShowContentView();
        }

        #endregion


        #region Инициализация данных

        private void Load()
        {
            try
            {
                // Times the whole load; the elapsed milliseconds are logged only when every step
                // succeeds.
                var stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();
                var ioc = ViewModelLocator.Instance.IoC;

                StatusText = "Подготовка адресного пространства";
                // PrepareAddressSpace reports progress as (allCount, position) through
                // AddConvertProgressInformation. LoadAddressSpace reports status text through
                // UpdateState.
                ViewModelLocator.Instance.PrepareAddressSpace(AddConvertProgressInformation);
                ViewModelLocator.Instance.LoadAddressSpace(UpdateState);
                // These subscriptions are made only after both address-space calls return. If
                // either call throws, the State events stay unhandled by this view model.
                ViewModelLocator.Instance.State.ControllersListOpen += State_ControllersListOpen;
                ViewModelLocator.Instance.State.ControllersListClose += State_ControllersListClose;
                ViewModelLocator.Instance.State.ContenControllerOpen += State_ContenControllerOpen;
                ViewModelLocator.Instance.State.ControllersListEditName += State_ControllersListEditName;

                //Загрузка сервиса аутентификации
                if (ioc.GetInstance<IAccessLevel>() == null)
                    throw new InvalidOperationException(Strings.Properties.Resources.LoadAuthorizeService);

                //Загрузка сервиса журнала регистрации
                if (ioc.GetInstance<IAudit>() == null)
                    throw new InvalidOperationException(Strings.Properties.Resources.LoadAuditService);

                //Загрузка словаря
                StatusText = Strings.Properties.Resources.LoadingDictionary;
                // Each resolved service is checked for null. The first missing one throws with its
                // own resource message, and the later steps are skipped.
                var dictionary = ioc.GetInstance<IDictionary>();
                if (dictionary == null)
                    throw new InvalidOperationException(Strings.Properties.Resources.LoadingDictionaryFailed);

                //Загрузка хранилища данных
                StatusText = Strings.Properties.Resources.PrepairingDataBase;
                var dataBase = ioc.GetInstance<IAddressSpaceStorage>();
                if (dataBase == null)
                    throw new InvalidOperationException(Strings.Properties.Resources.PrepairingDataBaseFailed);

                //Загрузка логики пользователя
                StatusText = Strings.Properties.Resources.PrepairingLogic;
                var workLogic = ioc.GetInstance<IRightLogic>();
                if (workLogic == null)
                    throw new InvalidOperationException(Strings.Properties.Resources.PrepairingLogicFailed);

                //Загрузка адресного пространства
                StatusText = Strings.Properties.Resources.LoadingAddressSpace;
                var addressSpace = ioc.GetInstance<IAddressSpace>();
                if (addressSpace == null)
                    throw new InvalidOperationException(Strings.Properties.Resources.LoadingAddressSpaceFailed);

                //Загрузка модели
                StatusText = Strings.Properties.Resources.PrepairingModel;
                // The Workspace is resolved only to check that it exists; the instance is not
                // kept.
                if (ioc.GetInstance<Workspace>() == null)
                    throw new InvalidOperationException(Strings.Properties.Resources.PrepairingModelFailed);

                // Reads from the same path that mainView_Closed later saves to: the public
                // app-data folder plus LastTypesFileName, which defaults to "LastTypes.dat".
                LastType.Load(Path.Combine(ViewModelLocator.GetPublicAppDataPath(), Melnoro.Properties.Settings.Default.LastTypesFileName));
                stopWatch.Stop();
                LogManager.GetCurrentClassLogger().Info($"Запуск выполнен за {stopWatch.ElapsedMilliseconds} мс");
                SystemInformationInLog();
            }
            catch (Exception e)
            {
                // Only the log file's path is built here, from CommonDocuments plus the LogsPath
                // and CurrentLogFile settings, and it goes into the user-facing message.
                var logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                           ViewModel.Properties.Settings.Default.LogsPath,
                                           ViewModel.Properties.Settings.Default.CurrentLogFile);
                // The inner message is preferred when there is one. The result reads
                // "<LoadingFailed>: <message>. <Log>: <path>".
                string message = e.InnerException == null ? e.Message : e.InnerException.Message;
                _errorsMessage = Strings.Properties.Resources.LoadingFailed + ": " + message + ". " +
                                 Strings.Properties.Resources.Log +
                                 ": " + logPath;
                LogManager.GetCurrentClassLogger().Error(_errorsMessage);
            }

            // Runs on both success and failure, so Loading always ends false once Load returns.
            Loading = false;
        }

        private void State_ControllersListClose(object sender, EventArgs e)
        {
            // Reading MainView creates the list window if it does not exist yet. A new window is
            // not visible, so the method then returns without closing it.
            if (!MainView.IsVisible)
                return;
            MainView.Close();
        }

        private void State_ControllersListEditName(object sender, EventArgs e)
        {
            if (!MainView.IsVisible)
                return;
            // Name editing is started only when the list window is on screen.
            MainView.StartEditNameSelectedItem();
        }

        private void AddConvertProgressInformation(int allCount, int position)
        {
            // Position comes first, then the total: position 3 of 10 gives "(3/10)".
            StatusText = string.Format("Подготовка устройств для загрузки ({0}/{1})", position, allCount);
        }

        private void SystemInformationInLog()
        {
            var logger = LogManager.GetCurrentClassLogger();
            logger.Info("<System>");

            logger.Info($"Версия Windows: {Environment.OSVersion}");

            // 32 or 64 describes the OS, while x86 or x64 describes this process; a 32-bit process
            // on a 64-bit OS logs both.
            var osBitInfo = Environment.Is64BitOperatingSystem ? 64 : 32;
            var procBitInfo = Environment.Is64BitProcess ? "x64" : "x86";
            logger.Info($"Тип системы: {osBitInfo} разрядная операционная система, процессор {procBitInfo}");

            logger.Info($"Имя компьютера: " + Environment.MachineName);

            logger.Info($"Число логических процессоров: {Environment.ProcessorCount}");

            logger.Info($"Системная папка: " + Environment.SystemDirectory);

            // Backslashes are removed from the joined list, so drives "C:\" and "D:\" are logged
            // as "C:, D:".
            var drives = string.Join(", ", Environment.GetLogicalDrives()).TrimEnd(',', ' ').Replace("\\", string.Empty);
            logger.Info($"Логические диски: " + drives);
            logger.Info("</System>");
        }
        #endregion


        /// <summary>
        /// The steps run in order inside one try block: notify, close storage, dispose the command
        /// manager, save the last types. A failure skips every later step, then shows the error and
        /// logs it.
        /// </summary>
        private void mainView_Closed(object sender, EventArgs e)
        {
            try
            {
                #region Отправка сообщения

                // The message is sent before the storage is closed, so its receivers still have a
                // working storage.
                MessengerInstance.Send(new ShutdownNotifyMessage());
                #endregion

                // The storage is closed only for users with the right to change the address space.
                if (ServiceLocator.Current.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.ConfSpaceChange))
                    ViewModelLocator.Instance.IoC.GetInstance<IAddressSpaceStorage>().Close();
                ((CommandManager)ViewModelLocator.Instance.IoC.GetInstance<ICommandManager>()).Dispose();
                // Writes the file that Load read at startup, to the same path.
                LastType.Save(Path.Combine(ViewModelLocator.GetPublicAppDataPath(), Melnoro.Properties.Settings.Default.LastTypesFileName));
            }
            catch (Exception ex)
            {
                DialogServiceExtentions.ShowError("Сбой при попытке сохранить пространство: " + ex.Message);
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке сохранить пространство");
            }
        }
    }
}
