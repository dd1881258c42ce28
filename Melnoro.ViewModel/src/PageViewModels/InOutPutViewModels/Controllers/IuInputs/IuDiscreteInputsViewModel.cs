/*
 * Builds the rows of the discrete inputs grid from the inputs of the agent devices among the
 * selected modules, and selects a row on navigation. Every read of Input creates new row view
 * models that all share the one current meterings view model, and it logs the elapsed time and the
 * count.
 */
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuInputs
{
    public class IuDiscreteInputsViewModel : BaseInputsViewModel<IuDiscreteInput>
    {
        #region Поля

        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        #endregion


        public IuDiscreteInputsViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Resources.IuDiscreteInputs;
            _currentMeterings = currentMeterings;
        }


        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            // The object is mapped to its workspace model, and the row whose input equals that
            // model is looked up; if none matches, the selected row is null.
            var model = this.Service.GetInstance<Workspace>().ModelByObject(@object);
            // Строка для выделения в гриде
            var cell = Input.FirstOrDefault(x => x.Input.Equals(model));

            // The selection is replaced rather than extended, and a null propertyType gives an
            // empty column name.
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> { new KeyValuePair<BaseInputViewModel, string>(cell, propertyType.ToString()) };
            this.RaisePropertyChanged(() => SelectedCells);
        }


        /// <summary> Дискретные входа </summary>
        public IEnumerable<IuDiscreteInputViewModel> Input
        {
            get
            {
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                // Distinct drops repeated devices, so each device is passed to GetInputs only
                // once.
                var modules = LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct();
                var inputs = GetInputs(modules);
                var list = new List<IuDiscreteInputViewModel>();
                list.AddRange(inputs.Select(i => new IuDiscreteInputViewModel(i, _currentMeterings)));

                NLog.LogManager.GetCurrentClassLogger().Info(
                    "Входа ТC ИУ обработаны за {0} мс, {1} шт",
                    sw.ElapsedMilliseconds, list.Count);
                return list;
            }
        }
    }
}
