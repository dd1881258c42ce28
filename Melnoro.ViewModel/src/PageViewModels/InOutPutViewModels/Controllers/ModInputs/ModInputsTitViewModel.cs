using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs
{
    /// <summary>
    /// Класс, определяющий модель представления.Группы оборудования(вкладка Телеизмерения).
    /// </summary>
    public class ModInputsTitViewModel : BaseInputsViewModel<ModInputTIT>
    {
        /// <summary>
        /// Поле,описывающее модель представления.Фильтр результатов.
        /// </summary>
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="component">Компонент.</param>
        /// <param name="currentMeterings"> Модель представления. Фильтр результатов.</param>
        public ModInputsTitViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Resources.ModInputTit;
            _currentMeterings = currentMeterings;
        }

        /// <summary>
        /// Обработка команды поиска объекта.Найденный таким образом объект выносится в качестве выбранного по стрелочкам.
        /// </summary>
        /// <param name="object">Объект поиска.</param>
        /// <param name="propertyType">Тип свойства.</param>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var input = Service.GetInstance<Workspace>().ModelByObject(@object);
            // If no listed input wraps the found model, selectCell is null and the selection still
            // gets one entry.
            var selectCell = Input.FirstOrDefault(x => x.Input.Equals(input));

            // The selection is replaced with a single cell, so any earlier multi-cell selection is
            // dropped.
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>>
            {
                new KeyValuePair<BaseInputViewModel, string>(selectCell, propertyType.ToString())
            };
            // The change is raised explicitly so the grid moves to and selects the new cell.
            RaisePropertyChanged(() => SelectedCells);
        }

        /// <summary>
        /// Свойство возвращает список моделей представлений вложенных входов.
        /// </summary>
        public IEnumerable<ModInputTitViewModel> Input
        {
            // Every read builds new ModInputTitViewModel instances from the current module
            // selection, so two reads never return the same objects.
            get
            {
                // Only AgentDevice modules contribute inputs, and Distinct keeps a module selected
                // more than once from listing its inputs twice.
                return GetInputs(LogicGetModule.GetModule(Component.SelectedModules)
                       .Where(ag => ag is AgentDevice).Distinct())
                       .Select(input => new ModInputTitViewModel(input, _currentMeterings)).ToList();
            }
        }

        /// <summary>
        /// Обработка команды обновления ресурсов.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            // The list is read once and kept, so the instances that are checked and refreshed are
            // the same set.
            var input = Input;
            if (input.IsNullOrEmpty())
                return;

            foreach (var input1 in input)
            {
                input1.Refresh();
            }
        }
    }
}
