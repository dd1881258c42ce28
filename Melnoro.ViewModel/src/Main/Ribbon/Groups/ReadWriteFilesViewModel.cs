/*
 * Builds the file transfer group with medium buttons for accepting and for sending a file, both
 * forwarding commands from ServiceViewModel through the service locator.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.Strings.Properties;
using Melnoro.Model.Services;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    public class ReadWriteFilesViewModel: GroupViewModelBase
    {
        public ReadWriteFilesViewModel()
        {
			Title = Resources.TransferFiles;
			// Design mode gets an empty Items collection, so no commands are resolved.
			if (IsInDesignMode)
			{
			    Items = new ObservableCollection<ViewModelBase>();
			}
			else
			{
				var group = new ObservableCollection<ViewModelBase>();

				group.Add(ButtonGroupViewModel.Create(
					ButtonViewModel.Create(Resources.AcceptFile, AcceptFileCommand, "/Melnoro.View;component/Images/Small/Read.png", null, ButtonSize.Medium),
					ButtonViewModel.Create(Resources.SendFile, SendFileCommand, "/Melnoro.View;component/Images/Small/Save.png", null, ButtonSize.Medium)
					)
				);
				Items = group;
			}
        }
		/// <summary>
		/// Resolved on every read; the constructor reads both while it creates the buttons.
		/// </summary>
		public ICommand SendFileCommand { get { return Service.GetInstance<ServiceViewModel>().SendFileCommand; } }
		public ICommand AcceptFileCommand { get { return Service.GetInstance<ServiceViewModel>().AcceptFileCommand; } }
    
    }
}
