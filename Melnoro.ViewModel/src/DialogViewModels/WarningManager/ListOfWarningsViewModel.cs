using System.Collections.Generic;
using Grid;
using Melnoro.Model.Services.WarningManager;

namespace Melnoro.ViewModel.DialogViewModels.WarningManager
{
    /// <summary>
    /// Отображает список выявленных ошибок.
    /// </summary>
    public class ListOfWarningsViewModel
    {
        private readonly List<WarningItem> _warnings;
        private readonly string _title;

        /// <summary>
        /// The title is fixed at construction; the list starts empty and is filled only through the
        /// Add overloads.
        /// </summary>
        public ListOfWarningsViewModel(string title)
        {
            _warnings = new List<WarningItem>();
            _title = title;
        }

        /// <summary>
        /// Добавить список предупреждений
        /// </summary>
        /// <param name="items">Список предупреждений</param>
        public void Add(List<WarningItem> items)
        {
            // Null and empty lists are both ignored, so callers may pass the result of a search
            // that found nothing without checking it first.
            if (items.IsNullOrEmpty())
                return;

            foreach (var i in items)
            {
                _warnings.Add(i);
            }
        }

        /// <summary>
        /// Добавить предупреждение
        /// </summary>
        /// <param name="warning">Предупреждения</param>
        public void Add(WarningItem warning)
        {
            _warnings.Add(warning);
        }

        /// <summary>
        /// Очистить список
        /// </summary>
        public void Clear()
        {
            _warnings.Clear();
        }

        /// <summary>
        /// Список предупреждений
        /// </summary>
        public List<WarningItem> Warnings
        {
            // Returns the live list, not a copy, so anything done to it by a caller changes what
            // this view model holds and shows.
            get { return _warnings; }
        }

        /// <summary>
        /// Заголовок списка
        /// </summary>
        public string Title
        {
            get { return _title; }
        }
    }
}
