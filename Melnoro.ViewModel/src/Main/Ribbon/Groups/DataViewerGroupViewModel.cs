/*
 * Builds the data viewer group with one large credential archive button whose command comes from
 * CommandViewModel through the service locator.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Melnoro.Model.KP;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    public class DataViewerGroupViewModel : GroupViewModelBase
    {
        public DataViewerGroupViewModel()
        {
            Title = "Просмотр данных";
            if (IsInDesignMode)
            {
                Items = new ObservableCollection<ViewModelBase>();
            }
            else
            {

                // Unlike the other groups, the button goes directly into Items, with no
                // surrounding ButtonGroupViewModel.
                Items = new ObservableCollection<ViewModelBase>
                            {
                                ButtonViewModel.Create("Архив учетных данных", CredentialArchiveCommand,
							null, "/Melnoro.View;component/Images/Large/Archive.png", ButtonSize.Large)
                            };
            }
        }

        /// <summary>
        /// Resolved again on each read.
        /// </summary>
        public ICommand CredentialArchiveCommand { get { return Service.GetInstance<CommandViewModel>().CredentialArchiveCommand; } }
    }
}
