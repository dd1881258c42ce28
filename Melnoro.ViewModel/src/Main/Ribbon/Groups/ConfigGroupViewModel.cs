/*
 * Builds the parameters ribbon group as a single button group. The group holds a Read split
 * button, a Write split button and the fixed medium buttons in _allItems, whose commands come from
 * CommandViewModel, ConfigViewModel and ServiceViewModel through the service locator. Each
 * SelectedConfigurationTabChangedMessage stores the current tab, or TagID.NULL when the tab
 * disappears, and then rebuilds the group through Init. Rebuilds reuse the two split buttons and
 * only replace their drop-down entries.
 */
namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
	using Grid;
	using Using = global::Common.Strings.Properties.Resources;
	using Melnoro.ImportExport;
	using Melnoro.ViewModel.Messages;
	using Melnoro.ViewModel.PageViewModels;
	using Melnoro.ViewModel.PageViewModels.Service;
	using System.Collections.Generic;
	using System.Linq;
	using MelnoroCommand = Melnoro.Model.Services.MelnoroCommand;

    public class ConfigGroupViewModel : GroupViewModelBase
	{
		/// <summary>
		/// Created on the first build and kept afterwards, so rebuilds put the same split-button
		/// instances back into the ribbon.
		/// </summary>
		private SplitButtonViewModel ReadSB;
		private SplitButtonViewModel WriteSB;

		#region Constructors

		public ConfigGroupViewModel()
		{
			Title = Using.Parameters;
			Items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>();

			// In the designer the group gets a title and an empty list. No message is registered
			// and no buttons are built.
			if (IsInDesignMode)
				return;

			_selectedConfigurationTabID = TagID.NULL;

			MessengerInstance.Register<SelectedConfigurationTabChangedMessage>(this, OnSelectedConfigurationTabChanged);

			// The command properties are read once here, so each button holds the command object
			// the locator returned when the group was constructed.
			_allItems = new System.Collections.ObjectModel.ObservableCollection<ButtonViewModel>
			{
				ButtonViewModel.Create(Using.Export, ExportCommand,
					"/Melnoro.View;component/Images/Small/Export.png", null,
					ButtonSize.Medium),
				ButtonViewModel.Create(Using.Import, ImportCommand,
					"/Melnoro.View;component/Images/Small/Import.png", null,
					ButtonSize.Medium),
				ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.IdentifyCP, IdentificationCommand,
					"/Melnoro.View;component/Images/Small/identification.png", null,
					ButtonSize.Medium),
				ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.CommunicationTest, TestConnectionCommand,
					"/Melnoro.View;component/Images/Small/Test.png", null,
					ButtonSize.Medium),
				ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.StatusPoll, StatusPollCommand,
					"/Melnoro.View;component/Images/Small/Refresh.png", null,
					ButtonSize.Medium),
				ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.ConnectionSetup, NetworkSettings,
					"/Melnoro.View;component/Images/Large/network-configuration.png", null,
					ButtonSize.Medium)
			};

			// Init must run after _allItems is filled, because it iterates that collection.
			Init();
		}
		#endregion
		#region Commands

        /// <summary>
        /// Each command property queries the service locator on every read; this class caches no
        /// command.
        /// </summary>
        public System.Windows.Input.ICommand ReadCommandFiles => Service.GetInstance<CommandViewModel>().ReadCommandFiles;

        public System.Windows.Input.ICommand ReadAccountingCommand => Service.GetInstance<CommandViewModel>().ReadAccountingCommand;

        public System.Windows.Input.ICommand WriteCommand => Service.GetInstance<CommandViewModel>().WriteCommand;

        public System.Windows.Input.ICommand WriteAccountingCommand => Service.GetInstance<CommandViewModel>().WriteAccountingCommand;
        
        public System.Windows.Input.ICommand ExportCommand => Service.GetInstance<ConfigViewModel>().ExportCommand;

        public System.Windows.Input.ICommand ImportCommand => Service.GetInstance<ConfigViewModel>().ImportCommand;

        public System.Windows.Input.ICommand IdentificationCommand => Service.GetInstance<ConfigViewModel>().IdentificationCommand;

        public System.Windows.Input.ICommand TestConnectionCommand => Service.GetInstance<ConfigViewModel>().TestConnectionCommand;

        public System.Windows.Input.ICommand StatusPollCommand => Service.GetInstance<ConfigViewModel>().StatusPollCommand;

		public System.Windows.Input.ICommand NetworkSettings => Service.GetInstance<ServiceViewModel>().NetworkSettingsCommand;
		#endregion

		private void OnSelectedConfigurationTabChanged(SelectedConfigurationTabChangedMessage msg)
		{
			if (msg == null)
				return;

			// A message whose Appeared flag is false resets the tab to TagID.NULL; otherwise the
			// tab carried by the message is stored.
			if (!msg.Appeared)
				_selectedConfigurationTabID = TagID.NULL;
			else
				_selectedConfigurationTabID = msg.ConfigurationTab;

			Init();
		}

		private SplitButtonViewModel GetReadSplitButtonViewModel()
		{
			// The first call creates the button whose main action is ReadCommandFiles. Later calls
			// clear its drop list, so the single accounting entry below appears once rather than
			// once per rebuild.
			if (ReadSB == null)
				ReadSB = SplitButtonViewModel.Create(Using.Read, ReadCommandFiles,
					"/Melnoro.View;component/Images/Small/Read.png", "/Melnoro.View;component/Images/Large/Read.png", ButtonSize.Large);
			else
				ReadSB.ClearDropItems();

			ReadSB.AddDropItem(ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.ReadMeteringSettings,
				ReadAccountingCommand, "/Melnoro.View;component/Images/Small/Read.png", null, ButtonSize.Medium));
			return ReadSB;
		}

		private SplitButtonViewModel GetWriteSplitButtonViewModel()
		{
			if (WriteSB == null)
				WriteSB = SplitButtonViewModel.Create(Using.Write, WriteCommand,
					"/Melnoro.View;component/Images/Small/Save.png", "/Melnoro.View;component/Images/Large/Save.png", ButtonSize.Large);
			else
				WriteSB.ClearDropItems();
			// As with Read, the drop list was just cleared or is new, so it ends up with exactly
			// one accounting entry.
			WriteSB.AddDropItem(ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.WriteMeteringSettings,
				WriteAccountingCommand, "/Melnoro.View;component/Images/Small/Save.png", null, ButtonSize.Medium));
			return WriteSB;
		}

		#region Settings
		/// <summary>
		/// Коллекция с дополнительными коммандами
		/// </summary>
		private readonly IEnumerable<ButtonViewModel> _allItems;

		TagID _selectedConfigurationTabID;


		private void Init()
		{
			// Order in the group is Read, then Write, then the buttons from _allItems that pass
			// ValidCommands, in their declared order.
			var resList = new List<ButtonViewModel>();

			resList.Add(GetReadSplitButtonViewModel());

			resList.Add(GetWriteSplitButtonViewModel());

			foreach (var buttonViewModel in _allItems)
				if (ValidCommands(buttonViewModel.Command))
					resList.Add(buttonViewModel);

			// Items is emptied and refilled with one ButtonGroupViewModel, so after each rebuild
			// the panel holds exactly one element.
			Items.Clear();
			Items.Add(ButtonGroupViewModel.Create(resList.ToArray()));
		}

		private bool ValidCommands(System.Windows.Input.ICommand command)
		{
			return true;
		}
		#endregion
	}
}
