/*
 * Shows the relay objects of the selected controller's addressing tables and lets the user add,
 * remove or import them. The displayed list is rebuilt from the controller's unique relay objects
 * at construction, and again whenever any regular or default table raises
 * RetransmissionInputsChanged. The command handlers change the tables rather than the list
 * directly. Adding and removing apply the same change to every regular and default table, so each
 * table gets or loses an input/output for the same OID. Imports pick one source table, either from
 * another controller in the address space or from a .taddr file, and load its relay objects into
 * the current controller through AddressingTableXml.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Dialogs;
using Grid;
using NLog;
using Melnoro.CfgFiles.Common.Addressing;
using Melnoro.CfgFiles.RAY.AddressingTableXml;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.Services;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels.Addressing.Components;
using Melnoro.ViewModel.Utils;

namespace Melnoro.ViewModel.PageViewModels.Addressing
{
    /// <summary>
    /// ViewModel страницы конфигурирования ретрансляции в таблицы адресации
    /// </summary>
    public class DataRelayConfigViewModel : PageViewModel
    {
        /// <summary>
        /// The Controller property reads the selected controller through this on every access; it
        /// is never cached.
        /// </summary>
        protected readonly ComponentsConfigViewModel Component;
        private readonly ObservableCollection<RetransmissionAddressingConfigViewModel> _relayAddressingObjects;
        private ICommand _addRelayAddressingCommand;

        private ICommand _removeRelayAddressingCommand;

        private ICommand _loadAddressingFromFileCommand;

        private ICommand _loadAddressingFromAddressSpaceCommand;

        public DataRelayConfigViewModel(ComponentsConfigViewModel component)
        {
            Title = Strings.Properties.Resources.DataRelay;
            Component = component;

            // The list of selected relay objects starts empty.
            SelectedRelayAddressingObjects = new ObservableCollection<RetransmissionAddressingConfigViewModel>();
            // The list is built before the table events are subscribed, so it is filled even if no
            // table ever raises a change.
            InitRelayAddressing();

            // The comparison with false on a nullable bool is true only when Addressing is
            // non-null and Tables is non-empty. A null Addressing yields null and skips the loop.
            if (Controller.Addressing?.Tables.IsNullOrEmpty() == false)
            {
                foreach (var table in Controller.Addressing?.Tables)
                {
                    // Every change in any table rebuilds the whole displayed list through the
                    // handler.
                    table.RetransmissionInputsChanged += Table_RetransmissionInputsChanged;
                }
            }

            if (Controller.Addressing?.DefaultTables.IsNullOrEmpty() == false)
            {
                foreach (var table in Controller.Addressing?.DefaultTables)
                {
                    table.RetransmissionInputsChanged += Table_RetransmissionInputsChanged;
                }
            }
        }

        public DataRelayConfigViewModel DataRelay => this;

        #region Relatoin

        /// <summary>
        /// Текущий контроллер
        /// </summary>
        public Model.KP.Controller Controller => Component.SelectedController;

        /// <summary>
        /// Список выбранных объектов ретрансляции
        /// </summary>
        public ObservableCollection<RetransmissionAddressingConfigViewModel> SelectedRelayAddressingObjects { get; set; }

        /// <summary>
        /// Выбранный объект ретрансляции
        /// </summary>
        public RetransmissionAddressingConfigViewModel SelectedRelayAddressingObject { get; set; }

        /// <summary>
        /// Список объектов ретрансляции
        /// </summary>
        public ObservableCollection<RetransmissionAddressingConfigViewModel> RelayAddressingObjects { get; set; }

        #endregion

        #region Implementation IMasterDetail

        internal override PageID ID => PageID.DataRelayConfig;

        public override TagID Function => TagID.DataBroadcastMain;

        public override bool FunctionSupported(TagID tagID = 0)
        {
            return tagID == Function;
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }
        #endregion

        #region Commads

        /// <summary>
        /// Создать новый Output ретрансляции в таблицах адресации
        /// </summary>
        public ICommand AddRelayAddressingCommand
        {
            get
            {
                // The command is created on first read and reused afterwards.
                return _addRelayAddressingCommand ??
                       (_addRelayAddressingCommand = new MelnoroCommand(AddRelayAddressing, CanAddRelayAddressing));
            }
        }


        /// <summary>
        /// Удалить Output ретрансляции в таблицах адресации
        /// </summary>
        public ICommand RemoveRelayAddressingCommand
        {
            get
            {
                return _removeRelayAddressingCommand ??
                       (_removeRelayAddressingCommand = new MelnoroCommand(RemoveRelayAddressing, CanRemoveRelayAddressing));
            }
        }


        /// <summary>
        /// Загрузить Output ретрансляции в таблицах адресации из файла
        /// </summary>
        public ICommand LoadAddressingFromFileCommand
        {
            get
            {
                return _loadAddressingFromFileCommand ??
                       (_loadAddressingFromFileCommand = new MelnoroCommand(LoadAddressingFromFile));
            }
        }


        /// <summary>
        /// Загрузить Output ретрансляции в таблицах адресации из адресного пространства
        /// </summary>
        public ICommand LoadAddressingFromAddressSpaceCommand
        {
            get
            {
                return _loadAddressingFromAddressSpaceCommand ??
                       (_loadAddressingFromAddressSpaceCommand = new MelnoroCommand(LoadAddressingFromAddressSpace));
            }
        }

        #endregion

        #region Methods Commands

        /// <summary>
        /// Создание нового объекта ретрансляции
        /// </summary>
        private void AddRelayAddressing()
        {
            // One new OID is shared by all tables, so the new input/output carries the same
            // identifier in each of them.
            OID oid = Controller.Addressing.GetUniqueOIDFromRelayObjects();

            foreach (var table in Controller.Addressing.Tables)
            {
                // Null table entries are skipped. The OID is passed in its numeric string form.
                table?.AddRetransmissionInputOutput(oid.ToStringToiNumeric());
            }

            foreach (var table in Controller.Addressing.DefaultTables)
            {
                table?.AddRetransmissionInputOutput(oid.ToStringToiNumeric());
            }

            // The tables' RetransmissionInputsChanged events do the actual rebuild; this line only
            // notifies the view.
            RaisePropertyChanged(() => RelayAddressingObjects);   
        }

        private bool CanAddRelayAddressing()
        {
            // Adding needs addressing with at least one regular or default table.
            return Controller?.Addressing != null && (!Controller.Addressing.Tables.IsNullOrEmpty() || !Controller.Addressing.DefaultTables.IsNullOrEmpty());
        }


        /// <summary>
        /// Удаление объекта ретрансляции из таблиц адресаций
        /// </summary>
        private void RemoveRelayAddressing()
        {
             // With nothing selected, or with a selection that has no retransmission, the command
             // does nothing.
             if(SelectedRelayAddressingObject == null || SelectedRelayAddressingObject.Retransmission == null)
             {
                 return;
             }

            foreach (var table in Controller.Addressing.Tables)
            {
                // Removal is keyed by UniqueOID across every table, mirroring the shared OID used
                // when adding.
                table?.RemoveRetransmissionInputOutput(SelectedRelayAddressingObject.Retransmission.UniqueOID);
            }

            foreach (var table in Controller.Addressing.DefaultTables)
            {
                table?.RemoveRetransmissionInputOutput(SelectedRelayAddressingObject.Retransmission.UniqueOID);
            }

            // Clearing the selection makes CanRemoveRelayAddressing return false until another
            // object is picked.
            SelectedRelayAddressingObject = null;

            RaisePropertyChanged(() => RelayAddressingObjects);
        }

        private bool CanRemoveRelayAddressing()
        {
            // Only the presence of a selection is checked here; the handler re-checks the
            // Retransmission itself.
            return SelectedRelayAddressingObject != null;
        }

        /// <summary>
        /// Загрузка из адресного пространства
        /// </summary>
        private void LoadAddressingFromAddressSpace()
        {
            // Agents are collected from every controller on every channel of the main view model.
            var ags = ViewModelLocator.Instance.Main.Channels.SelectMany(ch => ch.Controllers.Select(c => c.ControllerAgent));
            if (ags.IsNullOrEmpty())
            {
                return;
            }

            // The current controller is excluded, as are controllers without addressing or whose
            // IsExistAddressing is false.
            var controllers = ags.Where(ag=> ag.Physical != Controller && ag.Physical.Addressing != null && ag.Physical.Addressing.IsExistAddressing);

            if (controllers.IsNullOrEmpty())
            {
                // No candidate controllers means the user gets a message and no dialog is shown.
                DialogServiceExtentions.MessageBox("Нет доступных объектов с настройками", "Импорт объектов ретрансляции");
                return;
            }

            // The first choice is the source controller. Its list entries are displayed through
            // the NameTypeConnectInfo member.
            var svControllers = new SelectObjectViewModel(controllers, "Выберите контроллер:", "NameTypeConnectInfo");
            var objectDialogResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, svControllers, "Выбор объекта для импорта настроек ретрансляции", MessageBoxButton.OKCancel);
            // Cancelling, or a selection that is not an AgentController, ends the import without
            // changes.
            if (objectDialogResult != MessageBoxResult.OK || !(svControllers.SelectedObject is AgentController controller))
            {
                return;
            }

            // One AddressingTableXml instance both lists the tables and performs the load, so the
            // filter set on it below is in effect when loading.
            var addrXml = new AddressingTableXml();

            // The tables offered come from the chosen controller's physical model.
            var svTables = new SelectObjectViewModel(addrXml.GetTablesInfo(controller.Physical), "Таблица адресациии:", "UniqueName");
            var tableDialogResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, svTables, "Выбор таблицы адресации для импорта настроек ретрансляции", MessageBoxButton.OKCancel);
            if (tableDialogResult != MessageBoxResult.OK || !(svTables.SelectedObject is TableInfo tableInfo))
            {
                return;
            }

            // The filter is reset and then holds only the chosen table before loading.
            addrXml.ClearFilterTables();
            addrXml.AddFilterTable(tableInfo);

            // The source is passed as a one-element list holding the chosen controller.
            addrXml.LoadRetransmissionObjects(Controller, new List<Model.KP.Controller> { controller.Physical });

            // The previous selection is dropped because the list is about to change.
            SelectedRelayAddressingObject = null;

            RaisePropertyChanged(() => RelayAddressingObjects);
        }

        /// <summary>
        /// Загрузка из файла
        /// </summary>
        private void LoadAddressingFromFile()
        {
            var fileResult = Dialogs.Service.OpenFileDialogService("Файл адресации таблиц (*.taddr)|*.taddr", true, true,
                "*.taddr", false, "Выберите файл импорта объектов ретрансляции");
            // Cancelling the file dialog shows the same "not loaded" message as a failed load.
            if (!fileResult.Confirmed)
            {
                DialogServiceExtentions.MessageBox("Файл адресации не был загружен", "Импорт объектов ретрансляции");
                return;
            }

            // Any exception while listing, reading or loading is reported by message instead of
            // propagating. Cancelling the table choice returns silently.
            try
            {
                var addrXml = new AddressingTableXml();

                // Here the tables are listed by reading the file through its name.
                var svTables = new SelectObjectViewModel(addrXml.GetTablesInfo(fileResult.FileName), "Таблица адресациии:", "UniqueName");
                var tableDialogResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, svTables, "Выбор таблицы адресации для импорта настроек ретрансляции",
                    MessageBoxButton.OKCancel);
                if (tableDialogResult != MessageBoxResult.OK || !(svTables.SelectedObject is TableInfo tableInfo))
                {
                    return;
                }

                addrXml.ClearFilterTables();
                addrXml.AddFilterTable(tableInfo);

                // The file is then read again in full as bytes for the actual load.
                var content = File.ReadAllBytes(fileResult.FileName);

                addrXml.LoadRetransmissionObjects(Controller, content);

                SelectedRelayAddressingObject = null;

                RaisePropertyChanged(() => RelayAddressingObjects);
            }
            catch (Exception)
            {
                DialogServiceExtentions.MessageBox("Файл адресации не был загружен", "Импорт объектов ретрансляции");
            }
        }

        #endregion

        private void InitRelayAddressing()
        {
            // Each rebuild creates a new collection instance. Because this auto-property does not
            // notify, the view sees the new instance only through the explicit
            // RaisePropertyChanged calls, such as the one in Table_RetransmissionInputsChanged.
            RelayAddressingObjects = null;
            RelayAddressingObjects = new ObservableCollection<RetransmissionAddressingConfigViewModel>();

            // Without a controller, the list stays empty.
            if (Controller == null)
            {
                return;
            }

            // A null or empty result leaves the new collection empty.
            var relayAddressing = Controller.GetUniqueAddressingRelayObjects();
            if (relayAddressing.IsNullOrEmpty())
            {
                return;
            }

            // Each relay object is wrapped in its own view model, together with the current
            // controller.
            foreach (var retransmission in relayAddressing.Select(r => new RetransmissionAddressingConfigViewModel(Controller, r)))
            {
                RelayAddressingObjects.Add(retransmission);
            }

        }

        /// <summary>
        /// This handler is shared by all regular and default tables. Any table's change therefore
        /// rebuilds the whole list and then notifies the view.
        /// </summary>
        private void Table_RetransmissionInputsChanged(object sender, PropertyBaseChangedEventArg e)
        {
            InitRelayAddressing();
            RaisePropertyChanged(() => RelayAddressingObjects);
        }
    }
}
