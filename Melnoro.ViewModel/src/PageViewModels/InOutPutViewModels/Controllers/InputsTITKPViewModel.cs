/*
 * Lists the selected controller's internal `InputTIT_KPR` inputs as `InputTitViewModel` rows,
 * ordered by `Pinnum`. The list is filled only when the controller runs on Linux; otherwise it is
 * empty. `Input` rebuilds the collection on every read, and `RefreshInputs` triggers that rebuild
 * through a notification. The component's `SelectedController` notification triggers a title
 * refresh when the controller type changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Grid;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{/// <summary>
 /// Контроллер общий
 /// Входов КП(Внутренние ТИТ)
 /// </summary>
    public class InputsTITKPViewModel : BaseInputsViewModel<InputOutput>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;
        private System.Type _controllerType;
        /// <summary> Создает список входов данного типа </summary>
        /// <param name="component">компонент конфигурации</param>
        /// <param name="currentMeterings">Состояние измерений</param>
        public InputsTITKPViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            // Subscribing lets the title follow controller changes, but `RefreshTitle` below still
            // reads `Component` without a null check.
            if (Component != null)
                Component.PropertyChanged += SelectedController_PropertyChanged;
            RefreshTitle();
            _currentMeterings = currentMeterings;
        }

        #region Public Methods
        /// <summary>
        /// Переход к ячейке входа, соответствующего объекту
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var model = this.Service.GetInstance<Workspace>().ModelByObject(@object);
            var input = Input.FirstOrDefault(x => x.Input.Equals(model));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> {
                new KeyValuePair<BaseInputViewModel, string>(input, propertyType.ToString())
            };
            RaisePropertyChanged(() => SelectedCells);
        }
        #endregion


        protected override IEnumerable<InputOutput> GetInputs(IEnumerable<Base> device)
        {
            // Without a Linux controller the result is empty; the device argument is never used.
            if (Component == null || Component.SelectedController == null || !Component.SelectedController.OnLinux())
            {
                return new List<InputOutput>();
            }
            IEnumerable<InputTIT_KPR> inputs = Component.SelectedController.InputOutputs<InputTIT_KPR>();
            // Inputs are sorted by `Pinnum`; a null result from `InputOutputs` is passed on as
            // null.
            return inputs == null ? null : inputs.ToList().OrderBy(i => i.Pinnum);
        }

        /// <summary> Входы </summary>
        /// <value>Входы</value>
        public ObservableCollection<InputTitViewModel> Input
        {
            get
            {
                // A new collection and new row view models are built on every read.
                var result = new ObservableCollection<InputTitViewModel>();
                var inputs = GetInputs(LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct());
                foreach (var input in inputs)
                {
                    result.Add(new InputTitViewModel(input, _currentMeterings));
                }
                return result;
            }
        }


        /// <summary>
        /// Не поддерживает осциллограммы
        /// </summary>
        public bool NotSupportOscillograms
        {
            get
            {
                // Throws if no controller is selected, because it has no null check.
                return !Component.SelectedController.ProbeCapabilities().FunctionOscillogram();
            }
        }

        public bool OnLinux
        {
            get
            {
                return Component != null && Component.SelectedController != null && Component.SelectedController.OnLinux();
            }
        }

        public bool OnQNX
        {
            get
            {
                // Simply the negation of `OnLinux`, so it is also true when no component or
                // controller is selected.
                return !OnLinux;
            }
        }

        public void RefreshInputs()
        {
            RaisePropertyChanged(() => Input);
        }

        private void SelectedController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The title is refreshed only when the controller type differs from the one
            // remembered. Switching between two controllers of the same type keeps the current
            // title.
            if (e.PropertyName == "SelectedController" && _controllerType != Component.SelectedController?.GetType())
            {
                RefreshTitle();
            }
        }

        private void RefreshTitle()
        {
            // Stores the controller's type for MP and KPR families, and `Controller` otherwise;
            // the change handler compares against this value.
            if (Component.SelectedController.IsMPControllerType())
            {
                Title = Melnoro.Strings.Properties.Resources.InputTitMP;
                _controllerType = Component.SelectedController.GetType();
            }
            else if (Component.SelectedController.IsKPRControllerType())
            {
                Title = Melnoro.Strings.Properties.Resources.InputTitKPR;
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
