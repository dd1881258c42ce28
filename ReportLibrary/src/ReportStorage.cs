using System;
using System.Data;
using Grid;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using NLog;
using ReportLibrary.ViewModel;
using Telerik.Windows.Controls;
using System.Windows;

namespace ReportLibrary
{
    /// <summary>
    /// Global state shared by the whole library; each Initialization overload overwrites it, so
    /// only one report session is active at a time.
    /// </summary>
    public static class ReportStorage
    {
        public static string LastReportSaveName = "LastReports";
        public static string FavoritReportSaveName = "FavoriteReports";
        public static ReportHelper CurrentHelper { get; set; }
        public static IMeteringsStorage MeteringsStorage;
        public static IAddressSpace ReportAddressSpace;
        public static string TimeZone;
        public static Window ActiveWindow;

        /// <summary>
        /// Полный режим инициалиации библиотеки отчетов с привязкой к метаанализатору
        /// </summary>
        /// <param name="currentApp">Объект типа ReportsApp, описывающий следует ли приложению выкючать компоненты, связанные с онлайн сервисом</param>
        /// <param name="addressSpace">Структура адресного пространства приложения</param>
        /// <param name="meteringsStorage">Объект для выборки измерений из БД</param>
        /// <param name="activeWindow">Окно, которое осуществляет вызов</param>
        /// <param name="theme">Тема, которую необходимо использовать при отображении окна</param>
        /// <param name="timeZoneId">Временная зона в которой запускается библиотека</param>
        /// <param name="selectedObjects">Объекты, которые отметил пользователь</param>
        /// <param name="selectedObject">Объект, на котором в данный момент находится фокус</param>
        public static void Initialization(ReportsApp currentApp, IAddressSpace addressSpace, IMeteringsStorage meteringsStorage, Window activeWindow, Theme theme, string timeZoneId, System.Collections.Generic.IEnumerable<IObjectBase> selectedObjects, IObjectBase selectedObject)
        {
            LogManager.GetCurrentClassLogger().Info("Инициализация библиотеки отчетов. Полный Режим.");
            ReportAddressSpace = addressSpace;
            MeteringsStorage = meteringsStorage;
            ActiveWindow = activeWindow;
            TimeZone = timeZoneId;
            LogManager.GetCurrentClassLogger().Info("Создание хэлпера.");
            // The helper is created before the window and view model so that they can reach it
            // through CurrentHelper.
            CurrentHelper = new ReportHelper(currentApp);
            var view = new ReportViewDlg();
            ViewModelLocator locator = new ViewModelLocator();
            var reportViewModel = locator.ReportViewerViewModel;
            reportViewModel.CurrentTheme = theme;
            LogManager.GetCurrentClassLogger().Info("Вызов основного окна.");
            // Full mode sets MeteringsStorage and TimeZone, which the light mode leaves unchanged.
            view.Show();
            
        }

        /// <summary>
        /// Упрощенный режим скачивания отчетов в Grid. В этом режиме диалоговое окно будет открыто всегда.
        /// </summary>
        /// <param name="currentApp">Объект типа ReportsApp, описывающий следует ли приложению выкючать компоненты, связанные с онлайн сервисом</param>
        /// <param name="addressSpace">Структура адресного пространства приложения</param>
        /// <param name="activeWindow">Окно, которое осуществляет вызов</param>
        /// <param name="theme">Тема, которую необходимо использовать при отображении окна</param>
        public static void Initialization(ReportsApp currentApp, IAddressSpace addressSpace, Window activeWindow, Theme theme)
        {
            LogManager.GetCurrentClassLogger().Info("Инициализация библиотеки отчетов. Легкий Режим.");
            ReportAddressSpace = addressSpace;
            ActiveWindow = activeWindow;
            LogManager.GetCurrentClassLogger().Info("Создание хэлпера.");
            CurrentHelper = new ReportHelper(currentApp);
            // Registers the dialog in SimpleIoc anew, so each call gets a fresh window.
            if (SimpleIoc.Default.IsRegistered<ReportViewDlg>())
                SimpleIoc.Default.Unregister<ReportViewDlg>();
            SimpleIoc.Default.Register<ReportViewDlg>();
            var view = ServiceLocator.Current.GetInstance<ReportViewDlg>();
            ViewModelLocator locator = new ViewModelLocator();
            var reportViewModel = locator.ReportViewerViewModel;
            reportViewModel.CurrentTheme = theme;
            view.Owner = activeWindow;
            view.DataContext = reportViewModel;
            
            LogManager.GetCurrentClassLogger().Info("Вызов окна.");
            // The window is owned by the calling window and is shown without tabs.
            view.ShowWithoutTabs();
        }

        /// <summary>
        /// Возвращает вью модель отчетов
        /// </summary>
        /// <param name="currentApp">Объект типа ReportsApp, описывающий следует ли приложению выкючать компоненты, связанные с онлайн сервисом</param>
        /// <param name="addressSpace">Структура адресного пространства приложения</param>
        /// <param name="type">Тип отчета, который необходимо показать</param>
        /// <param name="table">Набор данных для отображения</param>
        /// <returns>Вью-модель отчета</returns>
        public static ReportDialogViewModel CreateViewModel(ReportsApp currentApp, IAddressSpace addressSpace, ReportsTypes type, DataTable table)
        {
            LogManager.GetCurrentClassLogger().Info("Инициализация библиотеки отчетов. Легкий Режим.");
            ReportAddressSpace = addressSpace;
            // Sets only ReportAddressSpace; MeteringsStorage, ActiveWindow and TimeZone keep
            // values from earlier calls.
            ReportDialogViewModel vm =  new ReportDialogViewModel();
            CurrentHelper = new ReportHelper( vm, currentApp);
            LogManager.GetCurrentClassLogger().Info("Создание хэлпера.");
            CurrentHelper.DisplayReport(vm, type, table);
            // DisplayReport must run first so that vm.CurrentHandler is set before the report is
            // built from table.
            vm.DoReport(vm.CurrentHandler, table);
            return vm;
        }

        /// <summary>
        /// The type and table arguments are not passed on; the report is built from the view
        /// model's current handler.
        /// </summary>
        public static void ViewSingleReport(ReportsTypes type, DataTable table)
        {
            try
            {
                var viewModel = ServiceLocator.Current.GetInstance<ReportDialogViewModel>();
                viewModel.IsRibbonVisible = false;
                viewModel.DoReport(viewModel.CurrentHandler);
            }
            catch (Exception ex)
            {
                // Errors are logged only and not passed to the caller.
                LogManager.GetCurrentClassLogger().Error(ex);
            }
        }
    }
}
