/*
 * Lists every DTU-type telecontrol input of the agent devices in the selected modules and edits
 * that list. The `Input` property builds a new set of `InputCommonDTUViewModel` objects on each
 * read, sharing one command manager and address space. Add and delete commands change the
 * controller configuration and the device's children, then re-announce `Input` so the grid
 * rebuilds. `SelectedIndex` links the grid selection to deletion. The flags read the selected
 * controller's platform and capabilities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Grid;
using Grid.Commands;
using Grid.Logic;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.Update;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Melnoro.ViewModel.Utils;
using InputOutput = Melnoro.Model.KP.InputOutput;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    /// <summary> Контроллер общий
    ///     Входов КП(ДТУ)
    /// </summary>
    public class InputsCommonDTUViewModel : BaseInputsViewModel<IuOutputDTU>
    {
        private System.Type _controllerType;
        #region Fields
        /// <summary> Минимальное количество входов </summary>
        public const int MinInputItems = 2;
        private readonly CurrentMeteringsMainViewModel _currentMeterings;
        private readonly ICommandManager _commandManager;
        private readonly IAddressSpace _addressSpace;

        private ICommand _addDTUItemCommand;
        private ICommand _deleteDTUItemCommand;
        private bool _viewEditGroup;
        #endregion

        #region Constructors
        /// <summary>
        /// Создает список входов данного типа
        /// </summary>
        /// <param name="component">компонент конфигурации</param>
        /// <param name="currentMeterings">Состояние измерений</param>
        public InputsCommonDTUViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            // `RefreshTitle` reads `Component.SelectedController` straight away, so construction
            // needs a non-null component that has a selected controller.
            RefreshTitle();
            _commandManager = ServiceLocator.Current.GetInstance<ICommandManager>();
            _addressSpace = ServiceLocator.Current.GetInstance<IAddressSpace>();
            // -1 means no row is selected; `CanDeleteInput` stays false until the grid sets an
            // index.
            SelectedIndex = -1;
            _viewEditGroup = true;
            _currentMeterings = currentMeterings;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Переход к ячейке входа, соответствующего объекту
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var model = this.Service.GetInstance<Workspace>().ModelByObject(@object);
            // When no row matches, the cell pair holds a null view model. A null `propertyType`
            // becomes an empty column string through `Nullable.ToString`.
            var input = Input.FirstOrDefault(x => x.Input.Equals(model));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> {
                new KeyValuePair<BaseInputViewModel, string>(input, propertyType.ToString())
            };
            RaisePropertyChanged(() => SelectedCells);
        }
        /// <summary>
        /// Обновление дополнительных входов
        /// </summary>
        public override void Show()
        {
            base.Show();
            RefreshInputItems();
        }
        #endregion
        #region Все входы
        /// <summary>
        /// Добавление дополнительного возможного входа (обмен с нижним уровнем ДТУ)
        /// </summary>
        public ICommand AddDTUItemCommand
        {
            get
            {
                return _addDTUItemCommand ?? (_addDTUItemCommand = new MelnoroCommand(AddDTUItem, CanAddInput));
            }
        }

        /// <summary>
        /// Удаление неиспользуемого входа (обмен с нижним уровнем ДТУ)
        /// </summary>
        public ICommand DeleteDTUItemCommand
        {
            get
            {
                return _deleteDTUItemCommand ?? (_deleteDTUItemCommand = new MelnoroCommand(DeleteDTUItem, CanDeleteInput));
            }
        }


        /// <summary>
        /// Включение / выключение видимости GridGroup для редактирования
        /// </summary>
        public bool ViewEditGroup
        {
            get
            {
                return _viewEditGroup;
            }
            set
            {
                _viewEditGroup = value;
                RaisePropertyChanged(() => ViewEditGroup);
            }
        }

        /// <summary>
        /// Обновление дополнительных входов
        /// </summary>
        public void RefreshInputItems()
        {
            // Only raises a notification; bindings that re-read `Input` rebuild every row view
            // model.
            RaisePropertyChanged(() => Input);
        }

        /// <summary> Входы </summary>
        /// <value>Входы</value>
        public IEnumerable<InputCommonDTUViewModel> Input
        {
            get
            {
                // Every read builds new view models, and logs how long the build took and how many
                // rows it made.
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Takes the distinct `AgentDevice` entries of the selected modules, of any device
                // type; the base class's `GetInputs` extracts their inputs.
                IEnumerable<Base> devices =
                    LogicGetModule.GetModule(Component.SelectedModules)
                        .Where(ag => ag is AgentDevice).Distinct();
                IEnumerable<InputOutput> inputs = GetInputs(devices);
                var result = new List<InputCommonDTUViewModel>();
                result.AddRange(inputs.Select(i => new InputCommonDTUViewModel(i, _addressSpace, _commandManager, _currentMeterings)));

                LogManager.GetCurrentClassLogger().Info("Входа ДТУ ИУ обработаны за {0} мс, {1} шт", sw.ElapsedMilliseconds, result.Count);
                return result;
            }
        }
        #endregion


        /// <summary> Выбранный элемент </summary>
        /// <value>Выбранный элемент.</value>
        public int SelectedIndex { get; set; }

        #region Telecontrol
        /// <summary>
        /// Видимость кнопок управления телеуправлением
        /// </summary>
        public bool TurnOnOffCommandIsHidden
        {
            get
            {
                return !OnQNX;
            }
        }

        /// <summary>
        /// Работает в ОС QNX
        /// </summary>
        public bool OnQNX
        {
            get
            {
                // False when there is no component; otherwise the selected controller decides.
                return Component != null && Component.SelectedController.OnQNX();
            }
        }

        /// <summary>
        /// Контроллер поддерживает добавление в таблицы адресации по ПУ
        /// </summary>
        public bool IsHiddenAddressCommandPu
        {
            get
            {
                // True when a component exists and its selected controller supports addressing
                // tables.
                return (Component != null) && Component.SelectedController.SupportAddressingTables();
            }

        }
        #endregion
        #region Add delete DTU

        /// <summary>
        /// Проверка на то что можно добавить в конфигурацию дополнительный агентский и устройственный уровень и входа КП-ДТУ
        /// </summary>
        /// <returns></returns>
        private bool CanAddInput()
        {
            // Adding needs exactly one agent device with a meter device. For example, 0 or 2 such
            // devices give false. The device object must also exist and carry an `IsIuOutputDTU`
            // relation.
            var agentDevices = GetAgentDevices();
            switch (agentDevices.Count())
            {
                case 0:
                    return false;
                case 1:
                    break;
                default:
                    return false;
            }

            var agentDevice = agentDevices.First();
            if (agentDevice == null) return false;

            var targetObject = agentDevice.Device.Object;
            if (targetObject == null) return false;

            if (targetObject.FirstRelation(ControllerConfig.IsIuOutputDTU) == null)
            {
                return false;
            }
            return true;
        }

        private bool CanDeleteInput()
        {
            // `Input.Count()` rebuilds all row view models just to count them.
            return SelectedIndex >= 0 && Input.Count() > SelectedIndex;
        }

        /// <summary>
        /// Добавление дополнительного входа КП-ДТУ
        /// </summary>
        private void AddDTUItem()
        {
            try
            {
                // The new input is created in the controller config, then added to the device's
                // children; announcing `Input` rebuilds the grid.
                var ag = GetAgentDevices().FirstOrDefault();
                if (ag == null) return;
                var input = ag.Controller.Config.AddIuOutputDTU(ag.Device);
                if (input == null) return;
                ag.Device.Children.Add(input);
                RaisePropertyChanged(() => Input);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Удаление дополнительного входа КП-ДТУ
        /// </summary>
        private void DeleteDTUItem()
        {
            // Same guard as `CanDeleteInput`; this also rebuilds `Input` once.
            if (SelectedIndex < 0 || Input.Count() <= SelectedIndex) { return; }

            try
            {
                // `ElementAt` rebuilds `Input` again, so the index is applied to a fresh list in
                // the same enumeration order.
                var input = Input.ElementAt(SelectedIndex).Input;
                if (input == null) return;
                var parent = input.Parent;
                var inputDevice = parent as Device;
                if (inputDevice == null) return;
                // `First` throws when no meter agent device owns the parent device; the catch
                // below then ends the deletion silently.
                var ag = GetAgentDevices().Where(ag1 => ag1.Device == inputDevice).First();
                if (ag == null) return;
                // The config entry is removed before the model child, and the grid is re-announced
                // only after both steps.
                ag.Controller.Config.DeleteIuOutputDTU(input.Object, ag.Device);
                ag.Device.Children.Remove(input);
                RaisePropertyChanged(() => Input);
            }
            catch (Exception)
            {
            }
        }

        private IEnumerable<AgentDevice> GetAgentDevices()
        {
            // Unlike the `Input` property, this keeps only agent devices whose device is a
            // `Meter`; add and delete work on this narrower set.
            return LogicGetModule.GetModule(Component.SelectedModules)
                .Where(ag => ag is AgentDevice)
                .Where(ag => (ag as AgentDevice).Device is Melnoro.Model.KP.Task.Meter)
                .Select(ag => ag as AgentDevice);
        }
        #endregion
        private void RefreshTitle()
        {
            // The title and remembered controller type follow the controller family; for any other
            // family the title is empty and the type is `Controller`.
            if (Component.SelectedController.IsMPControllerType())
            {
                Title = Melnoro.Strings.Properties.Resources.InputDTUMP;
                _controllerType = Component.SelectedController.GetType();
            }
            else if (Component.SelectedController.IsKPRControllerType())
            {
                Title = Melnoro.Strings.Properties.Resources.InputDTUKPR;
                _controllerType = Component.SelectedController.GetType();
            }
            else
            {
                Title = string.Empty;
                _controllerType = typeof(Controller);
            }
        }
    }
}
