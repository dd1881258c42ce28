/*
 * Builds the oscillogram actions group: five buttons in one button group, each bound to a command
 * forwarded from the OscillogramsViewModel registered in the service locator. Requesting the list
 * and requesting the selected records are large buttons; opening the selected record, showing the
 * location and changing it are medium ones.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Melnoro.ViewModel.PageViewModels.Oscillograms;
using Melnoro.Strings.Properties;
using Melnoro.Model.Services;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    class ActionsOscillogramsGroupViewModel : GroupViewModelBase
    {
        public ActionsOscillogramsGroupViewModel()
        {
            Title = Resources.Actions;
            if (IsInDesignMode)
            {
                Items = new ObservableCollection<ViewModelBase>();
            }
            else
            {
				var group = new ObservableCollection<ViewModelBase>();

				// Large buttons put their image in the second image argument and medium buttons in
				// the first, leaving the other slot null.
				group.Add(ButtonGroupViewModel.Create(
				ButtonViewModel.Create(Resources.RequestListOscillograms, RecieveOscListCommand, null, "/Melnoro.View;component/Images/Large/Read.png", ButtonSize.Large),
				ButtonViewModel.Create(Resources.RequestSelected, RecieveSelectedOscCommand, null, "/Melnoro.View;component/Images/Large/Read.png", ButtonSize.Large),
				ButtonViewModel.Create(Resources.OpenSelected, OpenSelectedOscCommand, "/Melnoro.View;component/Images/Small/file_waveform.png", null, ButtonSize.Medium),
				ButtonViewModel.Create(Resources.DiscoverLocation, OpenSourceOscCommand, "/Melnoro.View;component/Images/Small/Open.png", null, ButtonSize.Medium),
				ButtonViewModel.Create(Resources.ChangeLocation, ChangeSourceOscCommand, "/Melnoro.View;component/Images/Small/Test.png", null, ButtonSize.Medium)

				)
				);
				Items = group;
            }
        }
		/// <summary>
		/// These getters run while the constructor builds the buttons, so OscillogramsViewModel
		/// must already be obtainable from the locator; every read asks the locator again rather
		/// than caching the command.
		/// </summary>
		public ICommand RecieveOscListCommand { get { return Service.GetInstance<OscillogramsViewModel>().RecieveOscListCommand; } }
		public ICommand RecieveSelectedOscCommand { get { return Service.GetInstance<OscillogramsViewModel>().RecieveSelectedOscCommand; } }
		public ICommand OpenSelectedOscCommand { get { return Service.GetInstance<OscillogramsViewModel>().OpenSelectedOscCommand; } }
		public ICommand OpenSourceOscCommand { get { return Service.GetInstance<OscillogramsViewModel>().OpenSourceOscCommand; } }
		public ICommand ChangeSourceOscCommand { get { return Service.GetInstance<OscillogramsViewModel>().ChangeSourceOscCommand; } }
    }
}
