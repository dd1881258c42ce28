/*
 * Backs the start window: it loads the dictionary on a background task while showing progress,
 * then lets the user open the main window. The constructor sets Loading and starts Load. Load
 * resolves IDictionary from the service locator, logs the elapsed time, and clears Loading at the
 * end whether or not it succeeded. ShowMainViewCommand creates the main view with a new
 * MainViewModel, whose constructor starts the engine.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;
using NLog;
using Melnoro.Import.OPC.Model;

using Melnoro.Strings.Properties;
using Melnoro.Import.OPC.View;
using Grid;

namespace Melnoro.Import.OPC.ViewModel
{
    /// <summary>
    /// Вью модель для окна приветствия
    /// </summary>
    internal class StartViewModel : BaseViewModel
    {
        private bool _loading;
        private string _statusText;
        private ICommand _showMainViewCommand;

        public StartViewModel(IServiceLocator services) : base(services)
        {
            _loading = true;
            // Loading is set through the field, so no notification is raised for its initial true
            // value.
            Task.Factory.StartNew(() => Load());
        }

        /// <summary>
        /// Команда перехода к главному окну
        /// </summary>
        public ICommand ShowMainViewCommand
        {
            get
            {
                if(IsInDesignMode)
                return new RelayCommand(() => { });
                
                // The command is cached, but each execution creates a new window and a new
                // MainViewModel, and so runs another engine.
                return _showMainViewCommand ?? (_showMainViewCommand = new RelayCommand(() => new MainView { DataContext = new MainViewModel(Services) }.Show()));
            }
        }

        /// <summary>
        /// Признак выполнения загрузки
        /// </summary>
        public bool Loading
        {
            get { return _loading; }
            set
            {
                if (_loading == value)
                    return;

                _loading = value;
                RaisePropertyChanged(() => Loading);
            }
        }

        /// <summary>
        /// Название продукта
        /// </summary>
        public string ProductName
        {
            get { return Model.Properties.Resources.AppTitle; }
        }

        /// <summary>
        /// Строка состояния
        /// </summary>
        public string StatusText
        {
            get { return _statusText; }
            set
            {
                if (_statusText == value)
                    return;

                _statusText = value;
                RaisePropertyChanged(() => StatusText);
            }
        }

        /// <summary>
        /// Версия продукта
        /// </summary>
        public string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        private void Load()
        {
            try
            {
                var watch = new Stopwatch(); watch.Start();
                // Set from the background task.
                StatusText = Resources.LoadingDictionary;
                // Only this resolve is timed, and the instance is checked only for null.
                var dummy = Services.GetInstance<IDictionary>();
                if (dummy == null)
                    throw new InvalidOperationException(Resources.LoadingDictionaryFailed);
                watch.Stop();
                LogManager.GetCurrentClassLogger().Info($"Запуск выполнен за {watch.ElapsedMilliseconds} мс");
            }
            catch (Exception e)
            {
                // Failures, including a null dictionary, are logged by message only, and
                // StatusText is not updated for them.
                LogManager.GetCurrentClassLogger().Error("Ошибка при загрузке: " + e.Message);
            }
            
            // Cleared after success and failure alike.
            Loading = false;
        }
    }
}
