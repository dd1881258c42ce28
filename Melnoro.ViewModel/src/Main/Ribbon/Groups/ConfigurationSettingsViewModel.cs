/*
 * Builds the Configuration ribbon group: one button group holding Options, connection setup and
 * hot-standby settings buttons, whose commands come from ServiceViewModel through the service
 * locator. In design mode the group stays empty.
 */
namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
	using Grid;
	using Melnoro.ImportExport;
	using Melnoro.ViewModel.PageViewModels.Service;
	using System.Collections.Generic;
	using System.Linq;

	public class ConfigurationSettingsViewModel : GroupViewModelBase
	{
		#region Constructors

		/// <summary>
		/// Builds one button group with Options, connection setup and hot-standby settings.
		/// </summary>
		public ConfigurationSettingsViewModel()
		{
			Title = global::Common.Strings.Properties.Resources.Configuration;
			// Created before the design-mode return, so Items is never null; it is replaced after
			// the buttons are built.
			Items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>();

			if (IsInDesignMode)
				return;


			// Options is the only Large button; the two Medium buttons share the same
			// network-configuration image.
			var resList = new List<ButtonViewModel>
			{
				ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.Options, RecordConfiguration, null,
					"/Melnoro.View;component/Images/Large/UpgradeFirmware.png", ButtonSize.Large),
				ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.ConnectionSetup,
					NetworkSettings, null,
					"/Melnoro.View;component/Images/Large/network-configuration.png", ButtonSize.Medium),
				ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.HotStandbySettings,
					HotStandbySettings, null,
					"/Melnoro.View;component/Images/Large/network-configuration.png", ButtonSize.Medium)
			};

			// Replaces the empty collection instead of adding to it, so Items ends up with exactly
			// one ButtonGroupViewModel.
			Items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>
			{
				ButtonGroupViewModel.Create(resList.ToArray())
			};
		}

		#endregion

		#region Commands

		/// <summary>
		/// Each command property resolves ServiceViewModel again on every read.
		/// </summary>
		public System.Windows.Input.ICommand RecordConfiguration => Service.GetInstance<ServiceViewModel>().RecordConfigurationCommand;

		public System.Windows.Input.ICommand HotStandbySettings => Service.GetInstance<ServiceViewModel>().HotStandbySettingsCommand;

		/// <summary>
		/// This is the same command that ConfigGroupViewModel binds to its connection setup button.
		/// </summary>
		public System.Windows.Input.ICommand NetworkSettings => Service.GetInstance<ServiceViewModel>().NetworkSettingsCommand;
		#endregion
	}
}
