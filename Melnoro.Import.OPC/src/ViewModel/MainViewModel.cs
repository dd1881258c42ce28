/*
 * Main window view model. It starts the engine that watches for configuration changes and keeps
 * the list of detected configurations waiting for manual import. Safe changes go to background
 * merge when auto import is on. All other changes, and failed background merges, go into that
 * list. ApplyConfigCommand takes each chosen configuration through three modal dialogs in turn:
 * building a merge plan, reviewing it, and executing it. Successful imports are marked processed
 * and dropped from the list, which writers always replace as a whole under _guard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dialogs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using NLog;
using Melnoro.Import.OPC.Messages;
using Melnoro.Import.OPC.Model;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.Import.OPC.Model.Merging;
using Melnoro.Import.OPC.Model.Properties;
using Melnoro.Import.OPC.View;
using Melnoro.Import.OPC.ViewModel.Dialogs;
using Melnoro.Model;
using Grid;

namespace Melnoro.Import.OPC.ViewModel
{
    using GalaSoft.MvvmLight;
    using OPCBase;

    internal class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Обеспечивает потокобезопасный доступ к полям класса
        /// </summary>
        private readonly object _guard;

        private readonly Engine _engine;

        private readonly BackgroundMerge _backgroundMerge;

        /// <summary>
        /// Writers build a new list under _guard and swap the reference instead of changing the
        /// list in place. This lets NewConfigs and CanExecuteApplyConfig enumerate it without the
        /// lock.
        /// </summary>
        private List<NewConfigViewModel> _newConfigs = new List<NewConfigViewModel>();

        private RelayCommand<bool> _applyConfigCommand;

        private RelayCommand _closeCommand;

        /// <summary>
        /// Конструктор только для дизайн-тайма
        /// </summary>
        public MainViewModel()
            : base(null)
        {
            // The designer gets four sample configurations but no engine and no _guard;
            // MonitorState checks IsInDesignMode before touching the engine.
            if (!IsInDesignMode)
                throw new InvalidOperationException("Этот конструктор только для дизайн-тайма");

            _newConfigs = new List<NewConfigViewModel>
                              {
                                  new NewConfigViewModel(
                                      new NewConfigDescriptor("Канал_02.КП_05", "к. 306", "Эмпешко",
                                                              @"c:\" + 1, 0)),
                                  new NewConfigViewModel(
                                      new NewConfigDescriptor("Канал_42.КП_11", "к. 304", "Успэдешко",
                                                              @"c:\" + 2, 0)),
                                  new NewConfigViewModel(
                                      new NewConfigDescriptor("Канал_02.КП_55", "к. 306", "Цэпэшко",
                                                              @"c:\" + 3, 0)),
                                  new NewConfigViewModel(
                                      new NewConfigDescriptor("Канал_05.КП_13", "к. 306", "Катэешко",
                                                              @"c:\" + 4, 0)),
                              };
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="services">СервисЛокатор</param>
        public MainViewModel(IServiceLocator services)
            : base(services)
        {
            // Created before the handlers below are attached, because those handlers take the
            // lock.
            _guard = new object();
            _engine = Services.GetInstance<Engine>();
            _backgroundMerge = Services.GetInstance<BackgroundMerge>();
            _backgroundMerge.MergeStarted += OnBackgroundMergeStarted;
            _backgroundMerge.MergeCompleted += OnBackgroundMergeCompleted;

            _engine.ConfigChanged += OnNewConfigDetected;
            _engine.Monitor.StateChanged += OnMonitorStateChanged;
            _engine.Monitor.ErrorsChanged += OnMonitorErrorsChanged;
            // All handlers are attached before Run, so changes reported once the engine runs reach
            // them.
            _engine.Run();

            // CloseCommand sends this message; receiving it stops the engine and background merge
            // in OnShutdown.
            MessengerInstance.Register<ShutdownNotifyMessage>(this, OnShutdown);
        }


        /// <summary>
        /// Заголовок приложения
        /// </summary>
        public string Title
        {
            get { return Resources.AppTitle; }
        }

        public string MonitorState
        {
            get
            {
                // In design mode there is no engine, so a fixed Stopped text is shown.
                if (IsInDesignMode)
                    return OpcMonitor.MonitorState.Stopped.ToString();

                var errors = _engine.Monitor.Errors;
                // Any error takes precedence over the connection state, and only the first error
                // is shown. For example, with no errors and state Waiting the result is
                // Resources.OpcMonitorWaiting.
                if (errors.Any())
                    return MonitorErrorToString(errors.First());
                return EngineStateToString(_engine.Monitor.State);
            }
        }

        /// <summary>
        /// Список обнаруженных оновлений конфигурации
        /// </summary>
        public IEnumerable<NewConfigViewModel> NewConfigs
        {
            get { return _newConfigs; }
        }

        /// <summary>
        /// Импорт
        /// </summary>
        public ICommand ApplyConfigCommand
        {
            // The bool parameter sets the scope: true applies every listed configuration, false
            // only the checked ones.
            get { return _applyConfigCommand ?? (_applyConfigCommand = new RelayCommand<bool>(ApplyConfig, CanExecuteApplyConfig)); }
        }

        /// <summary>
        /// Закрытие программы
        /// </summary>
        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(() =>
                                                                                {
                                                                                    // Handled by OnShutdown of this same view model,
                                                                                    // which registered for the message in the
                                                                                    // constructor.
                                                                                    MessengerInstance.Send(
                                                                                            new ShutdownNotifyMessage());
                                                                                })); }
        }

        /// <summary>
        /// Режим автоматического импорта безопасных изменений
        /// </summary>
        public bool AutoSafeChangesImport
        {
            // Read from user settings on every access, and OnNewConfigDetected reads it for each
            // detected change.
            get { return Properties.Settings.Default.AutoImportSafeChanges; }
            set
            {
                Properties.Settings.Default.AutoImportSafeChanges = value;
                // Saved immediately, so the choice persists without any other save.
                Properties.Settings.Default.Save();
            }
        }

        private string EngineStateToString(OpcMonitor.MonitorState monitorState)
        {
            switch (monitorState)
            {
                case OpcMonitor.MonitorState.Connected:
                    return Resources.OpcMonitorConnected;
                case OpcMonitor.MonitorState.Connecting:
                    return Resources.OpcMonitorConnecting;
                case OpcMonitor.MonitorState.Stopped:
                    return Resources.OpcMonitorStopped;
                case OpcMonitor.MonitorState.Waiting:
                    return Resources.OpcMonitorWaiting;
                case OpcMonitor.MonitorState.ComputeChangesFor:
                    // The null-conditionals keep this from throwing when no configuration has been
                    // viewed yet; String.Format then inserts an empty id.
                    return String.Format(Resources.ComputeChangesFor, _engine?.LastViewedConfig?.ControllerItemId);
                default:
                    // States without a localized text fall back to the enum name.
                    return monitorState.ToString();
            }
        }

        private string MonitorErrorToString(OpcMonitor.ErrorType errorType)
        {
            switch (errorType)
            {
                case OpcMonitor.ErrorType.IncompatibleOpcDictionary:
                    return Resources.IncompatibleOpcDictionary;
                case OpcMonitor.ErrorType.IncompatibleOpcVersion:
                    return Resources.IncompatibleOpcVersion;
                case OpcMonitor.ErrorType.HaveNoMelnoroPlugin:
                    return Resources.HaveNoMelnoroPlugin;
                case OpcMonitor.ErrorType.IncompatibleValneviaDrvVersion:
                    return Resources.IncompatibleValneviaDrvVersion;
                case OpcMonitor.ErrorType.HaveNoIUTemplates:
                    // The expected templates folder is built under the 32-bit Program Files folder
                    // from the deploy settings and inserted into the message.
                    string iuPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                                                 Melnoro.Dictionary.DeployXML.Properties.SettingsTemplates.Default.MelnoroPath,
                                                 Melnoro.Dictionary.DeployXML.Properties.SettingsTemplates.Default.TemplatesFolder);
                    return string.Format(Resources.HaveNoIUTemplates, iuPath);
                default:
                    return errorType.ToString();
            }
        }

        private void OnMonitorErrorsChanged(object sender, EventArgs e)
        {
            // Errors and state both feed MonitorState, so both events just tell the view to read
            // it again.
            RaisePropertyChanged(() => MonitorState);
        }

        private bool CanExecuteApplyConfig(bool all)
        {
            // For example, with two listed configurations and none checked, all=true gives true
            // and all=false gives false. The list is read without _guard because it is only ever
            // swapped.
            if (all) return _newConfigs.Any();

            return _newConfigs.Any(c => c.IsChecked);
        }

        private void ApplyConfig(bool all)
        {
            List<NewConfigViewModel> configs;
            lock (_guard)
            {
                // A snapshot is taken under the lock, so configurations added or removed while the
                // dialogs are open do not affect this loop.
                configs = _newConfigs.Where(c => all || c.IsChecked).ToList();
            }

            foreach (NewConfigViewModel config in configs)
            {
                var buildMergePlanViewModel = new BuildMergePlanViewModel(config.Descriptor, _engine.Dictionary,
                                                                          _engine.AddressSpace);
                // A single OK button acts as cancel, and the dialog is tied to NeedClose through
                // AutoClosePropertyName.
                var buildMergePlanResult = Service.ShowModal(
                    null, buildMergePlanViewModel, buildMergePlanViewModel.Title,
                    MessageBoxButton.OK, new Config{
                        ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                        AutoClosePropertyName = buildMergePlanViewModel.AutoClosePropertyName,
                        UseButtonOkAsCancel = true
                    });

                var cancel = buildMergePlanResult == MessageBoxResult.Cancel;
                // Returns from the whole loop, not only this configuration, when the user
                // cancelled or the dialog ended before building finished.
                if (!buildMergePlanViewModel.NeedClose || cancel)
                {
                    return;
                }

                MergePlan configOpc = buildMergePlanViewModel.Plan;
                // A non-null inner Plan means building produced a plan. Otherwise the errors
                // collected in the MergePlan are reported.
                if (configOpc != null && configOpc.Plan != null)
                {
                    var mergePlanViewModel = new MergePlanViewModel(configOpc.Plan);
                    var mergePlanResult = Service.ShowModal(
                        null,
                        mergePlanViewModel,
                        String.Format(Resources.MergePlanTitle, Resources.MergePlan, config.Descriptor.ControllerName, config.ControllerItemId),
                        MessageBoxButton.YesNoCancel,
                        new Config
                            {
                                ConfirmButtonTitle = Resources.ApplyConfig,
                                NoButtonTitle = Resources.SkipConfig,
                                CancelButtonTitle = global::Common.Strings.Properties.Resources.Cancel
                            });
                    // Cancel abandons this configuration and all remaining ones. No skips to the
                    // next configuration, and Yes imports this one.
                    if (mergePlanResult == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    if (mergePlanResult != MessageBoxResult.No)
                        ImportConfigToOpc(config, configOpc);
                }
                else if (configOpc != null)
                {
                    foreach (var text in configOpc.Errors)
                        LogManager.GetCurrentClassLogger().Error(text);

                    // Every error is logged, but only the first is shown to the user; with no
                    // errors nothing is shown.
                    var text1 = configOpc.Errors.FirstOrDefault();
                    if(text1 != null)
                        Service.MessageBox(text1, global::Common.Strings.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ImportConfigToOpc(NewConfigViewModel config, MergePlan configOpc)
        {
            var descriptor = config.Descriptor;
            var viewModel = new ExecuteMergePlanViewModel(configOpc,descriptor.ChannelItemId);
            // importResult is true when the dialog ended with Cancel. The dialog is tied to the
            // view model's Done property.
            var importResult = Service.ShowModal(null, viewModel,
                                                 String.Format(Resources.ConfigImportingTitle, config.ControllerName, config.ControllerItemId),
                                                 MessageBoxButton.OK, new Config { AutoClosePropertyName = "Done", ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel, UseButtonOkAsCancel = true }) ==
                                MessageBoxResult.Cancel;
            // The import counts as successful only when Done is true and the dialog was not
            // cancelled. For example, Done true with Cancel pressed still leaves the configuration
            // listed.
            var success = viewModel.Done && !importResult;
            // Cleanup runs whatever the outcome.
            viewModel.Cleanup();

            if (success)
            {
                lock (_guard)
                {
                    _engine.MarkAsProcessed(descriptor, configOpc);

                    // AddOrUpdateConfigDescriptor may have replaced config.Descriptor with a newer
                    // detection while the import ran. In that case the item stays listed so the
                    // newer configuration is kept.
                    if (ReferenceEquals(config.Descriptor, descriptor))
                    {
                        // Builds a new list instead of calling Remove, in keeping with the
                        // swap-only rule for _newConfigs.
                        _newConfigs = _newConfigs.Where(c => c != config).ToList();
                        RaisePropertyChanged(() => NewConfigs);
                    }
                }
            }
        }

        private void OnShutdown(ShutdownNotifyMessage obj)
        {
            _engine.Stop();
            _backgroundMerge.Stop();
        }

        private void OnMonitorStateChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => MonitorState);
        }

        private void OnNewConfigDetected(object sender, NewConfigEventArgs e)
        {
            NewConfigDescriptor descriptor = e.ConfigDescriptor;
            // Only safe changes with auto import enabled skip the list. Unsafe changes, or any
            // change with the option off, wait for manual import.
            if (descriptor.Level == ChangesLevel.SafeChanges && AutoSafeChangesImport)
                PushBackgroundImport(descriptor);
            else
                AddOrUpdateConfigDescriptor(descriptor);
        }

        /// <summary>
        /// Инициирует фоновый импорт конфигурации
        /// </summary>
        private void PushBackgroundImport(NewConfigDescriptor configDescriptor)
        {
            _backgroundMerge.Push(configDescriptor);
        }

        private void AddOrUpdateConfigDescriptor(NewConfigDescriptor configDescriptor)
        {
            lock (_guard)
            {
                // Works on a copy, so any code still holding the old list never sees it change.
                List<NewConfigViewModel> newList = new List<NewConfigViewModel>(_newConfigs);
                // Keeps one entry per ControllerItemId. A repeat detection updates the existing
                // item's descriptor, which keeps its IsChecked mark, instead of adding a
                // duplicate.
                var config = newList.FirstOrDefault(c => c.ControllerItemId == configDescriptor.ControllerItemId);
                if (config != null)
                {
                    config.Descriptor = configDescriptor;
                }
                else
                {
                    newList.Add(new NewConfigViewModel(configDescriptor));
                }

                _newConfigs = newList;
            }

            // Notifications are raised after the lock is released.
            RaisePropertyChanged(() => NewConfigs);
            // Command states are re-queried on the dispatcher, so ApplyConfigCommand's
            // availability updates even when this runs off the UI thread.
            DispatcherHelper.RunAsync(CommandManager.InvalidateRequerySuggested);
            MessengerInstance.Send(new NewConfigDetected(configDescriptor));
        }

        private void OnBackgroundMergeStarted(object sender, MergeStartedEventArgs e)
        {
            MessengerInstance.Send(new ShowBalloonTip(Resources.AutomaticImportTitle, 
                string.Format(Resources.AutomaticImportStartedMessageTemplate, e.Config.ControllerName, e.Config.ControllerItemId)));
        }

        private void OnBackgroundMergeCompleted(object sender, MergeCompletedEventArgs e)
        {
            MessengerInstance.Send(new ShowBalloonTip(Resources.AutomaticImportTitle,
                string.Format(Resources.AutomaticImportCompletedMessageTemplate, e.Config.ControllerName, e.Config.ControllerItemId)));

            // A failed background merge is put into the list for manual import instead of being
            // marked processed.
            if (!e.Success)
            {
                AddOrUpdateConfigDescriptor(e.Config);
                return;
            }

            _engine.MarkAsProcessed(e.Config, e.MergePlan);
        }
    }
}
