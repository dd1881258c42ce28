/*
 * Shows an RS interface's transparent-mode configuration, exposing the interface name and a
 * read-only flag. It subscribes to the configuration's PropertiesChanged on construction so
 * IsReadOnly refreshes, and it unsubscribes in Cleanup.
 */
namespace Melnoro.ViewModel.PageViewModels.Communication.Interface
{
	using Grid;
	using Model.KP.Interfaces;
	using Model.KP.Interfaces.Config;
	using System;
	using Strings.Properties;

    #region Transparent Setting

    public class TransparentSettingRSInterface : GalaSoft.MvvmLight.ViewModelBase
	{
		private readonly InterfaceRS _interface;

		public TransparentSettingRSInterface(InterfaceRS @interface)
		{
			_interface = @interface;
			Init();
		}

		#region Overrides ViewModelBase

		public override void Cleanup()
		{
			base.Cleanup();
			if (Configuration != null)
				Configuration.PropertiesChanged -= Configuration_PropertiesChanged;
		}

		#endregion

		public string Name => _interface == null ? string.Empty : _interface.Name;

		/// <summary>
		/// A missing configuration counts as read-only, and so does an inactive one.
		/// </summary>
		public bool IsReadOnly => Configuration == null || !Configuration.Activity;

		public TransparentInterfaceModeConfig Configuration => _interface.TransparentMode;

		private void Init()
		{
			if (this.Configuration != null)
				this.Configuration.PropertiesChanged += Configuration_PropertiesChanged;
		}

		private void Configuration_PropertiesChanged(object sender, EventArgs e)
		{
			RaisePropertyChanged(() => IsReadOnly);
		}
	}
	#endregion
}
