/*
 * Builds the ribbon's access group: one button group holding a users button and a change-user
 * button, whose commands and help commands come from the shared CommandViewModel through the
 * service locator.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Common.Strings.Properties;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    public class AccessGroupViewModel : GroupViewModelBase
    {
        

        public AccessGroupViewModel()
        {
            Title = Resources.Authorization;
			// In design mode the group stays empty, so the designer never has to resolve commands
			// from the locator.
			if (IsInDesignMode)
			{
			    Items = new ObservableCollection<ViewModelBase>();
			}
			else
			{
				var group = new ObservableCollection<ViewModelBase>();

				group.Add(ButtonGroupViewModel.Create(
                    ButtonViewModel.CreateWithHelp(Resources.Users, AccessLevel,Help_AccessLevel,
					"/Melnoro.View;component/Images/Large/users.png", null,ButtonSize.Medium),
                    ButtonViewModel.CreateWithParamAndHelp(Resources.ChangeUser, ChangeUser,true,
                    Help_AccessLevel,"/Melnoro.View;component/Images/Large/user.png", null,ButtonSize.Medium)
                    )
				);

				Items = group;
			}
        }
        /// <summary>
        /// Each read resolves CommandViewModel again, with no caching; the constructor reads these
        /// properties while it builds the buttons, so CommandViewModel must be obtainable before
        /// the group is created.
        /// </summary>
        public ICommand AccessLevel { get { return Service.GetInstance<CommandViewModel>().AccessLevelCommand; } }
        public ICommand ChangeUser { get { return Service.GetInstance<CommandViewModel>().LogonCommand; } }
        public ICommand Help_AccessLevel { get { return Service.GetInstance<CommandViewModel>().Help_AccessLevel; } }
    }
}
