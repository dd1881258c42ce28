/*
 * Builds a ribbon group of three large controls for the event log page: a read button, a filter
 * toggle and an export button. Every command and state value comes from the EventLogsViewModel
 * that Service resolves on each access, so the group keeps no state of its own. The filter toggle
 * reads and writes that view model's FilterIsVisible property.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Melnoro.ViewModel.Commands;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.EventLogs;
using Common.Strings.Properties;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    public class EventLogsGroupViewModel : GroupViewModelBase
    {
        public EventLogsGroupViewModel()
        {
            Title = Resources.Data;
            // In the designer the group is left with an empty item list, and no service lookups
            // are made.
            if (IsInDesignMode)
            {
                Items = new ObservableCollection<ViewModelBase>();
                return;
            }

            Items = new ObservableCollection<ViewModelBase>
                                   {
                                       ButtonViewModel.Create(Resources.Read, ReadCommand,
                                                              size: ButtonSize.Large,
                                                              largeImage: "/Melnoro.View;component/Images/Large/Read.png"),
                                       RadioButtonViewModel.Create("Фильтр запроса", string.Empty, FilterIsVisible, SetFilterVisibility,
                                                              size: ButtonSize.Large,
                                                              largeImage: "/Melnoro.View;component/Images/Large/filter_download.png"),
                                       ButtonViewModel.Create(Resources.Export, ExportCommand,
                                                              size: ButtonSize.Large,
                                                              largeImage: "/Melnoro.View;component/Images/Large/Export.png")
                                   };
        }

        public ICommand ReadCommand
        {
            get { return EventLogsVm.RecieveCommand;}
        }

        public ICommand ExportCommand
        {
            get { return EventLogsVm.ExportCommand; }
        }

        /// <summary>
        /// Supplies the toggle's checked state by reading the page view model's current flag rather
        /// than a stored copy.
        /// </summary>
        private bool FilterIsVisible()
        {
            return EventLogsVm.FilterIsVisible;
        }

        /// <summary>
        /// Each call inverts the current FilterIsVisible value on the page view model.
        /// </summary>
        private void SetFilterVisibility(bool isVisible)
        {
            EventLogsVm.FilterIsVisible = !EventLogsVm.FilterIsVisible;
        }

        private EventLogsViewModel EventLogsVm
        {
            get { return Service.GetInstance<EventLogsViewModel>();}
        }
    }
}
