/*
 * Lists the USPD controller's combined TS/TII inputs whose TypeTII flag is set, one row each. The
 * TS list filters the same InputsTSTII collection on the opposite flag. Switching TypeTii in a row
 * therefore moves that input into the other list the next time that list reads Input. Show raises
 * Input so that the membership is re-queried. The row type exposes the flag and the model's TII
 * property objects, and writes the Timestamp value through.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Grid;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Input = Melnoro.Model.KP.InputOutput;
using Melnoro.Model.KP.InternalMeasurements;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.UspdInputs
{
    public class UspdInputsTiiViewModel : BaseInputsViewModel<InputTSTII_USPD>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        public UspdInputsTiiViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Melnoro.Strings.Properties.Resources.UspdInputTii;
            _currentMeterings = currentMeterings;
        }

        /// <summary>
        /// The row is looked up by model equality in a freshly rebuilt list, so an input whose
        /// TypeTII flag is now false is not found here.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, Grid.PropertyType? propertyType = null)
        {
            var input = Service.GetInstance<Workspace>().ModelByObject(@object);
            var vm = Input.FirstOrDefault(x => x.Input.Equals(input));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> { new KeyValuePair<BaseInputViewModel, string>(vm, propertyType.ToString()) };
            RaisePropertyChanged(() => SelectedCells);
        }

        /// <summary>
        /// Membership depends on each input's current TypeTII flag, so showing the page re-raises
        /// Input and rebuilds the rows.
        /// </summary>
        public override void Show()
        {
            RaisePropertyChanged(() => Input);
        }

        /// <summary>
        /// The inputs come from the selected controller, not from the modules passed in. Any
        /// controller other than ControllerUSPD gives an empty list.
        /// </summary>
        protected override IEnumerable<Input> GetInputs(IEnumerable<Model.KP.Base> device)
        {
            if (!(Component.SelectedController is ControllerUSPD))
                return new List<InputTSTII_USPD>();
            // Only inputs flagged TypeTII are kept; the rest appear in the TS list.
            return ((ControllerUSPD)Component.SelectedController).InputsTSTII().Where(x => x.TypeTII);
        }

        public ObservableCollection<UspdInputTiiViewModel> Input
        {
            get
            {
                var input = new ObservableCollection<UspdInputTiiViewModel>();
                foreach (var item in GetInputs(LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()))
                {
                    input.Add(new UspdInputTiiViewModel(item, _currentMeterings));
                }
                return input;
            }
        }
    }

    /// <summary>
    /// Row for one USPD input in the TII list. Its TypeTii column is the same flag that decides
    /// which list the input belongs to.
    /// </summary>
    public class UspdInputTiiViewModel : BaseInputWithCenterAOIViewModel
    {
        public UspdInputTiiViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
        }

        /// <summary>
        /// Тип технологической информации
        /// </summary>
        public bool TypeTii
        {
            get
            {
                var input = Input as InputTSTII_USPD;
                // An input of any other type reads as false.
                return input != null && input.TypeTII;
            }
            set
            {
                var input = Input as InputTSTII_USPD;
                // A non-USPD input ignores the write, yet the change notification and
                // OnUpdateProperties still run.
                if (input != null) input.TypeTII = value;
                RaisePropertyChanged(() => TypeTii);
                // The row stays in the current list until the owning list raises Input again.
                OnUpdateProperties();
            }
        }

        /// <summary>
        /// Период измерений
        /// </summary>
        public IPropertyBase PeriodMeasure
        {
            get
            {
                return Input.Properties.PeriodMeasure;
            }
        }

        /// <summary>
        /// Механизм присвоения информации продолжительности состояния
        /// </summary>
        public IPropertyBase Mechout
        {
            get
            {
                return Input.Properties.Mechout;
            }
        }

        /// <summary>
        /// Формат сетки местного времени
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                // The stored value is unboxed, so Timestamp.Value must hold a DateTime; the cast
                // throws otherwise.
                return (DateTime)Input.Properties.Timestamp.Value;
            }
            set
            {
                // The write goes through the property's Set, and no change notification is raised
                // here.
                Input.Properties.Timestamp.Set(value);
            }
        }

        /// <summary>
        /// Коэффициент преобразования тока
        /// </summary>
        public IPropertyBase KoefCurrent
        {
            get
            {
                return Input.Properties.KoefCurrent;
            }
        }

        /// <summary>
        /// Коэффициент преобразования напряжения
        /// </summary>
        public IPropertyBase KoefVoltage
        {
            get
            {
                return Input.Properties.KoefVoltage;
            }
        }

        /// <summary>
        /// Энергия
        /// </summary>
        public IPropertyBase Energy
        {
            get
            {
                return Input.Properties.Energy;
            }
        }

        /// <summary>
        /// Коэффициент приведения
        /// </summary>
        public IPropertyBase FixedImplied
        {
            get
            {
                return Input.Properties.FixedImplied;
            }
        }

        /// <summary>
        /// Признак сброса накопленных данных
        /// </summary>
        public IPropertyBase ResetData
        {
            get
            {
                return Input.Properties.ResetData;
            }
        }
    }
}
