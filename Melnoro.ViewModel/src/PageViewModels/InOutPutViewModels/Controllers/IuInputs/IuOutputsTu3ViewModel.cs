/*
 * Manages the TU3 output parameters (IuOutputDTU) of meters in the selected modules. It builds one
 * row view model per output and can add or delete outputs through the controller config and the
 * device's schematic children. The add and delete commands are created lazily. Add is enabled only
 * when exactly one meter agent is selected and its object has a relation matching IsIuOutputDTU;
 * delete needs SelectedIndex to fall inside the current list. Input is rebuilt on every read, so
 * SelectedIndex refers to a position in a freshly built list. Show and every add or delete raise
 * Input so the view re-reads it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Grid;
using Grid.Commands;
using Grid.Logic;
using CommonServiceLocator;
using NLog;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.Services;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Strings = Melnoro.Strings.Properties.Resources;


namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuInputs
{
    /// <summary>
    /// Вид-модель компонента Выходные параметры ТУ3
    /// </summary>
    public class IuOutputsTu3ViewModel : BaseInputsViewModel<IuOutputDTU>
    {
        /// <summary>
        /// Связь с событиями центральной схемы и свойством показывать/не показывать контролы текущих замеров
        /// </summary>
        private readonly CurrentMeteringsMainViewModel _currentMeterings;
        /// <summary>
        /// Устройство контроллера управления
        /// </summary>
        private readonly ICommandManager _commandManager;
        /// <summary>
        /// АП
        /// </summary>
        private readonly IAddressSpace _addressSpace;
        /// <summary>
        /// Минимальное кол-во входов канала счётчиков в таблице (выходных параметров ТУ3)
        /// </summary>
        public const int MinInputItems = 2;

        #region Вид и команды

        /// <summary>
        /// Both commands are created on first access and then reused.
        /// </summary>
        private ICommand _addDTUItemCommand;
        private ICommand _deleteDTUItemCommand;
        /// <summary>
        /// Показывать групповые команды
        /// </summary>
        private bool _viewEditGroup;

        #endregion

        public IuOutputsTu3ViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Strings.Properties.Resources.IuOutputTu3;
            _commandManager = ServiceLocator.Current.GetInstance<ICommandManager>();
            _addressSpace = ServiceLocator.Current.GetInstance<IAddressSpace>();
            _currentMeterings = currentMeterings;
            // An index of -1 means no row is selected, so delete stays disabled until the view
            // sets a row.
            SelectedIndex = -1;
            // Group commands start out visible.
            _viewEditGroup = true;

        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            // The object is mapped to its model through Workspace, and the row wrapping an equal
            // model is found. If no row matches, FirstOrDefault yields null and the selected cell
            // pair holds null.
            var input = Service.GetInstance<Workspace>().ModelByObject(@object);
            var inputVm = Input.FirstOrDefault(x => x.Input.Equals(input));
            // The cell key is the property type's name. When propertyType is null, the nullable's
            // ToString gives an empty string.
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> { new KeyValuePair<BaseInputViewModel, string>(inputVm, propertyType.ToString()) };
            RaisePropertyChanged(() => SelectedCells);
        }

        public override void Show()
        {
            base.Show();
            // Showing the page raises Input, so the table is rebuilt from the current modules.
            RefreshInputItems();
        }
        public ICommand AddDTUItemCommand
        {
            get
            {
                return _addDTUItemCommand ?? (_addDTUItemCommand = new MelnoroCommand(AddDTUItem, CanAddInput));
            }
        }

        public ICommand DeleteDTUItemCommand
        {
            get
            {
                return _deleteDTUItemCommand ?? (_deleteDTUItemCommand = new MelnoroCommand(DeleteDTUItem, CanDeleteInput));
            }
        }

        /// <summary>
        /// Показывать групповые команды
        /// </summary>
        public bool ViewEditGroup
        {
            get { return _viewEditGroup; }
            set
            {
                _viewEditGroup = value;
                RaisePropertyChanged(() => ViewEditGroup);
            }
        }

        public void RefreshInputItems()
        {
            // Only a notification is raised here; the Input getter does the rebuilding when the
            // view reads it.
            RaisePropertyChanged(() => Input);
        }

        /// <summary>Входа</summary>
        public IEnumerable<IuOutputTu3ViewModel> Input
        {
            get
            {
                var sw = new Stopwatch();
                sw.Start();
                // модули
                var modules = LogicGetModule.GetModule(Component.SelectedModules)
                                .Where(ag => ag is AgentDevice)
                                .Distinct()
                                ;
                // все входы
                var inputs = GetInputs(modules);
                // Только выходные параметры ТУ3
                var iuOuputsTu3 = new List<IuOutputTu3ViewModel>();
                // Each row receives the shared address space and command manager resolved in the
                // constructor.
                iuOuputsTu3.AddRange(inputs.Select(
                                            i => new IuOutputTu3ViewModel(i, _currentMeterings, _addressSpace, _commandManager)));
                LogManager.GetCurrentClassLogger().Info("Входа ДТУ ИУ обработаны за {0} мс, {1} шт", sw.ElapsedMilliseconds, iuOuputsTu3.Count);
                return iuOuputsTu3;
            }
        }

        public int SelectedIndex { get; set; }

        public bool TurnOnOffCommandIsHidden
        {
            // The on/off command is hidden whenever the controller is not on QNX.
            get { return !OnQNX; }
        }

        public bool OnQNX
        {
            get { return Component != null && Component.SelectedController.OnQNX(); }
        }

        public bool IsHiddenAddressCommandPu
        {
            // This is true when a component is present and its selected controller supports
            // addressing tables.
            get { return Component != null && Component.SelectedController.SupportAddressingTables(); }
        }

        /// <summary>
        /// Добавить в схему новый выходной параметр ТУ-3
        /// </summary>
        private bool CanAddInput()
        {
            var agentDevices = GetAgentDevices();
            // Exactly one meter agent must be selected. For example, with two meters selected
            // Count() is 2, ad stays null and adding is disabled.
            var ad = agentDevices.Count() == 1
                         ? agentDevices.First()
                         : null;
            if (ad == null) return false;

            var info = ad.Device.Object;
            // A device without an object cannot have TU3 outputs added.
            if (info == null) return false;

            // Adding is allowed only when the device object has a first relation matching
            // IsIuOutputDTU.
            var parentCO = FnDictionary.FirstRelation(info, ControllerConfig.IsIuOutputDTU);
            return parentCO != null;
        }


        /// <summary>
        /// Удалить из схемы выходной параметр ТУ-3
        /// </summary>
        private bool CanDeleteInput()
        {
            // Count() rebuilds the whole row list on each check. With 3 rows, index 2 passes and
            // index 3 fails.
            return SelectedIndex >= 0 && Input.Count() > SelectedIndex;
        }

        private void AddDTUItem()
        {
            try
            {

                // First() relies on CanAddInput having found exactly one meter agent.
                var ad = GetAgentDevices().First();

                if (ad != null)
                {
                    var inputDeviceParent = ad;
                    // добавить входной параметр ТУ3 в контроллер
                    var u3 = inputDeviceParent.Controller.Config.AddIuOutputDTU(inputDeviceParent.Device);
                    if (u3 == null) return;
                    // добавить в схему
                    inputDeviceParent.Device.Children.Add(u3);
                    u3.RePinnum();
                    // обновить презентацию
                    RaisePropertyChanged(() => Input);
                }

            }
            catch (System.Exception) { }
        }

        private void DeleteDTUItem()
        {
            // The bounds are checked again against a freshly built list before anything is
            // removed.
            if (SelectedIndex < 0 || Input.Count() <= SelectedIndex) return;
            try
            {
                var inputParent = Input.ElementAt(SelectedIndex).Input;
                // The row's model must sit directly under a Device; otherwise nothing is removed.
                var inputDevice = inputParent?.Parent as Device;
                if (inputDevice == null) return;

                // Найти у счётчика родительский агент, к которому он относится
                var agentDeviceParent = (from agentDevice in GetAgentDevices()
                                         where ReferenceEquals(agentDevice.Device, inputDevice)
                                         select agentDevice).First();

                // The owning meter agent is the one whose Device is the very same object, matched
                // by reference. The output is deleted from the controller config first and then
                // removed from the device's children.
                if (agentDeviceParent != null)
                {
                    // Из контроллера удалить входной параметр ТУ3
                    agentDeviceParent.Controller.Config.DeleteIuOutputDTU(inputParent.Object, agentDeviceParent.Device);
                    // Из схемы удалить входной параметр ТУ3
                    agentDeviceParent.Device.Children.Remove(inputParent);
                    // Обновить презентации
                    RaisePropertyChanged(() => Input);
                }
            }
            catch (System.Exception)
            { }
        }

        /// <summary>
        /// Получить все счётчики
        /// </summary>
        /// <returns></returns>
        private IEnumerable<AgentDevice> GetAgentDevices()
        {
            // The modules are filtered to agent devices whose Device is a Meter. Both the add and
            // delete paths use this list to find the owning agent.
            return from ag in LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice)
                   where (ag as AgentDevice).Device is Meter
                   select ag as AgentDevice;
        }
    }
}
