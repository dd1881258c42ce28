/*
 * Builds a ribbon group with two large radio buttons that choose between the short and detailed
 * event log views. Both read and write the single DetailView flag of the EventLogsViewModel
 * resolved from Service, so exactly one of their getters is true at any time.
 */
using GalaSoft.MvvmLight;
using Melnoro.ViewModel.Commands;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.EventLogs;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Common.Strings.Properties;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    public class EventLogsViewGroupViewModel : GroupViewModelBase
    {
        /// <summary>
        /// Passed to both radio buttons as their shared group name.
        /// </summary>
        private const string ViewGroup = "ViewGroup";

        public EventLogsViewGroupViewModel()
        {
            Title = Resources.ViewGroup;
            if (IsInDesignMode)
            {
                Items = new ObservableCollection<ViewModelBase>();
                return;
            }

            // Checking the short view (value true) stores DetailView = false, and checking the
            // detailed view stores DetailView = true. The short button's getter is the negation of
            // the detailed one.
            Items = new ObservableCollection<ViewModelBase>
                 {
                     RadioButtonViewModel.Create(Melnoro.Strings.Properties.Resources.ShortView, ViewGroup,
                                                 () => !EventLogsVm.DetailView,
                                                 value => { EventLogsVm.DetailView = !value; },
                                                 null, "/Melnoro.View;component/Images/Large/ShortView.png", ButtonSize.Large),
                     RadioButtonViewModel.Create(Melnoro.Strings.Properties.Resources.DetailView, ViewGroup,
                                                 () => EventLogsVm.DetailView,
                                                 value => { EventLogsVm.DetailView = value; },
                                                 null, "/Melnoro.View;component/Images/Large/DetailView.png", ButtonSize.Large)
                 };
        }

        public ICommand ReadCommand
        {
            get { return EventLogsVm.RecieveCommand; }
        }

        private EventLogsViewModel EventLogsVm
        {
            get { return Service.GetInstance<EventLogsViewModel>(); }
        }
    }
}
