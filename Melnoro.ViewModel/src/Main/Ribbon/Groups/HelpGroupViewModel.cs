/*
 * Builds the support group: buttons that open the manual and the context help, plus several medium
 * buttons that create debug, cache, diagnostics and controller report archives through
 * ServiceViewModel. An extra extended diagnostics button is added when the model reports support
 * for it. The manual and help paths are fixed in the constructor. The two open commands are built
 * locally, and the help command picks a topic from the tab currently selected in the active main
 * ribbon before it opens the help file.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Common.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.Service;

using System.IO;
using System.Windows.Forms;

using Help=Melnoro.ViewModel.Properties.Settings;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    class HelpGroupViewModel: GroupViewModelBase
    {
        /// <summary>
        /// Full path of the manual under the 32-bit Program Files folder, set once in the
        /// constructor.
        /// </summary>
        private readonly string _manual_full_name;

        private readonly string _help_full_name;
        public HelpGroupViewModel()
        {
            Title = Resources.Support;
            
            if (IsInDesignMode)
            {
                Items = new ObservableCollection<ViewModelBase>();
            }
            else
            {
                var buttonGroup = ButtonGroupViewModel.Create(
					ButtonViewModel.Create(Resources.Manual, OpenManualCommand, null, "/Melnoro.View;component/Images/Large/book.png", ButtonSize.Medium),
					ButtonViewModel.Create(Resources.Help, OpenHelpCommand, null, "/Melnoro.View;component/Images/Large/Book-Open.png", ButtonSize.Medium),
                    ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.CreateDebugReportArchive, CreateDebugReportArchiveCommand, null, "/Melnoro.View;component/Images/Large/Export.png", ButtonSize.Medium),
                    ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.CreateCacheDataArchive, CreateCacheDataArchiveCommand, null, "/Melnoro.View;component/Images/Large/Export.png", ButtonSize.Medium),
                    ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.CreateDiagnosticsArchive, CreateDiagnosticsArchiveCommand, null, "/Melnoro.View;component/Images/Large/Export.png", ButtonSize.Medium),
                    ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.CreateDebugControllerReportArchive, CreateDebugControllerReportArchiveCommand, null, "/Melnoro.View;component/Images/Large/Export.png", ButtonSize.Medium)
                    );
                // The check runs once, when the group is constructed; the extra button is appended
                // after the six fixed ones.
                if (ExtensionsModel.SupportCollectionAnyDiagnostics())
                {
                    buttonGroup.Buttons.Add(ButtonViewModel.Create("Расширенный сбор диагностики", CreateAnyDiagnosticsArchiveCommand, null, "/Melnoro.View;component/Images/Large/Export.png", ButtonSize.Medium));
                }
                Items = new ObservableCollection<ViewModelBase>
				            {
                                buttonGroup
                            };
            }
			// Both paths are computed outside the design-mode branch, so they are set in either
			// mode.
			_manual_full_name = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), Help.Default.DocMelnoroPath, Help.Default.ManualFileName);
			_help_full_name = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), Help.Default.DocMelnoroPath, Help.Default.HelpFileName);
        }
        /// <summary>
        /// Each read returns a new command object; it can execute only while the manual file
        /// exists, and it then hands the path to Process.Start.
        /// </summary>
        public ICommand OpenManualCommand 
        { 
            get
            {
                return new MelnoroCommand(() =>
                                          {
											    Process.Start(_manual_full_name);
                                          }, () => File.Exists(_manual_full_name));
            }
        }
		public ICommand OpenHelpCommand 
		{
            get
            {
                return new MelnoroCommand(() =>
                {
	                // b stays at default(TagID) when the locator is missing or no ribbon tab is
	                // selected.
	                string help_topic=string.Empty;
	                Grid.TagID b = default(Grid.TagID);
	                var locator= ViewModelLocator.Instance;
	                if (locator != null)
	                {
		                // The main ribbon is used when the main view model is current or none is
		                // set; the detail ribbon is used only when the detail view model is
		                // current.
		                if(Equals(locator.CurrentMainVM, locator.Main) || locator.CurrentMainVM == null)
		                {
			                if (locator.Main.Ribbon.SelectedTab != null)
		                		b = locator.Main.Ribbon.SelectedTab.Function;
		                }
		                if(Equals(locator.CurrentMainVM, locator.MainDetail))
		                	if (locator.MainDetail.Ribbon.SelectedTab != null)
		                		b = locator.MainDetail.Ribbon.SelectedTab.Function;
	                }	
                	
                	// Only these six tabs map to a topic page; any other value leaves help_topic
                	// as string.Empty.
                	switch (b)
				    {
					    case TagID.CurrentDataTab:
						    help_topic ="melnoro_descriptioninterface_ti.html";
						    break;
						case TagID.MainTab:
							help_topic ="melnoro_descriptioninterface_mainmenu.html";
							break;
						case TagID.ConfigurationTab:
							help_topic ="melnoro_descriptioninterface_config.html";
							break;
						case TagID.VELRENIAService:
							help_topic ="melnoro_descriptioninterface_service.html";
							break;
						case TagID.VELRENIAEventLogs:
							help_topic ="melnoro_descriptioninterface_log.html";
						    break;
						case TagID.HelpGroup:
							help_topic ="melnoro_descriptioninterface_help.html";
							break;
						}
                	// Opens the help file at the chosen topic; the command can execute only while
                	// the help file exists.
                	System.Windows.Forms.Help.ShowHelp(null,_help_full_name,HelpNavigator.Topic,help_topic);
                }, () => File.Exists(_help_full_name));
            }
        }

        /// <summary>
        /// The archive commands are forwarded from ServiceViewModel and resolved through the
        /// locator on every read.
        /// </summary>
        public ICommand CreateDebugReportArchiveCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().CreateDebugReportArchiveCommand; }
        }
        public ICommand CreateCacheDataArchiveCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().CreateCacheDataArchiveCommand; }
        }

        public ICommand CreateDiagnosticsArchiveCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().CreateDiagnosticsArchiveCommand; }
        }
    
        public ICommand CreateDebugControllerReportArchiveCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().CreateDebugControllerReportArchiveCommand; }
        }

        public ICommand CreateAnyDiagnosticsArchiveCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().CreateAnyDiagnosticsArchiveCommand; }
        }
    }
}
