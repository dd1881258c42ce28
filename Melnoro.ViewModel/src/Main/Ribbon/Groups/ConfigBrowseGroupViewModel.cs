/*
 * Builds the configuration browse group: one button group with a large web-controller connect
 * button that carries a help command and a large cache-folder button. The commands come from
 * CommandViewModel and ServiceViewModel through the service locator.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Melnoro.ViewModel.PageViewModels.Service;
using Common.Strings.Properties;
using Melnoro.Model.Services;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    public class ConfigBrowseGroupViewModel : GroupViewModelBase
    {
		static readonly bool readedRegistry;

		public ConfigBrowseGroupViewModel()
        {
			Title = Resources.Browse;
			if (IsInDesignMode)
			{
			    Items = new ObservableCollection<ViewModelBase>();
				// Returning early in design mode skips building the buttons, which would otherwise
				// resolve commands from the locator.
				return;
			}

			// Both buttons are large and put their image in the second image argument. The list is
			// converted to an array for ButtonGroupViewModel.Create, and the CacheFolder caption
			// comes from the Melnoro string resources rather than the common ones.
			var buttons = new System.Collections.Generic.List<ButtonViewModel>
				              {
					              ButtonViewModel.CreateWithHelp(Resources.web, ConnectCommand,
					                                             Help_ConnectCommand, null,
					                                             "/Melnoro.View;component/Images/Large/Globe.png", ButtonSize.Large),
					              ButtonViewModel.Create(Strings.Properties.Resources.CacheFolder, OpenCacheCommand,
					                                     null, "/Melnoro.View;component/Images/Large/CacheFolder.png", ButtonSize.Large)
                                  
				              };
			Items = new ObservableCollection<ViewModelBase>{ButtonGroupViewModel.Create(buttons.ToArray())};
        }

        public ICommand OpenCacheCommand { get { return Service.GetInstance<ServiceViewModel>().OpenCacheCommand; } }
        public ICommand ConnectCommand { get { return Service.GetInstance<CommandViewModel>().ConnectToWebControllerCommand; } }
        public ICommand Help_ConnectCommand { get { return Service.GetInstance<CommandViewModel>().Help_ConnectCommand; } }
    }
}
