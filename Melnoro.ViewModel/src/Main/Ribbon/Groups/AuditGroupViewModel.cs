/*
 * Builds the audit group with one large journal button, and offers an F1 key handler that opens
 * the application's help file at the topic for user activity registration.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Common.Strings.Properties;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    public class AuditGroupViewModel : GroupViewModelBase
    {
		private readonly HelpIndex _helpIndex;

        public AuditGroupViewModel()
        {
            Title = Resources.Audit;
			if (IsInDesignMode)
			{
			    Items = new ObservableCollection<ViewModelBase>();
			}
			else
			{
				var group = new ObservableCollection<ViewModelBase>();

				group.Add(ButtonGroupViewModel.Create(
					ButtonViewModel.Create(Resources.Journal, JournalAudit, null, "/Melnoro.View;component/Images/Large/book.png", ButtonSize.Large)

					)
				);
				Items = group;
			}
			// Assigned outside the design-mode branch, so the help index is set in both modes.
			_helpIndex = HelpIndex.UserActivitiesRegistration;
        }
		/// <summary>
		/// Only F1 acts. The help path joins the settings' DocPath and HelpFileName, and the topic
		/// is passed as the enum's numeric value, converted to text, through HelpNavigator.TopicId.
		/// </summary>
		public void ShowHelp(object sender, System.Windows.Input.KeyEventArgs e)
		{			
			if(e.Key == System.Windows.Input.Key.F1)
			Help.ShowHelp(null,
            Path.Combine(Melnoro.ViewModel.Properties.Settings.Default.DocPath,Melnoro.ViewModel.Properties.Settings.Default.HelpFileName),
            HelpNavigator.TopicId, ((int)_helpIndex).ToString());			
		}
		public ICommand JournalAudit { get { return Service.GetInstance<CommandViewModel>().JournalAuditCommand; } }
    }
}
