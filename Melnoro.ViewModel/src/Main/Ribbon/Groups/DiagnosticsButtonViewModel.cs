/*
 * Builds the diagnostics management group: a single medium configuration diagnostics button inside
 * one button group, with its command forwarded from ServiceViewModel.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels.Service;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    public class DiagnosticsButtonViewModel : GroupViewModelBase
    {
        public DiagnosticsButtonViewModel()
        {
            Title = global::Common.Strings.Properties.Resources.DiagnosticManagement;
			// Design mode yields an empty group, so the locator is not queried.
			if (IsInDesignMode)
			{
			    Items = new ObservableCollection<ViewModelBase>();
			}
			else
			{
                // The medium button takes its small image in the first image argument and null in
                // the second.
                var buttons = new List<ButtonViewModel>
                                  {
                                      ButtonViewModel.Create("Диагностика конфигурации",
                                                             ConfigurationDiagnosticsCommand, "/Melnoro.View;component/Images/Small/Start.png", null, ButtonSize.Medium)
                                  };
                Items = new ObservableCollection<ViewModelBase>
				            {
                                ButtonGroupViewModel.Create(buttons.ToArray())
                            };
            }
        }

        /// <summary>
        /// Looked up in the locator on every read; the constructor reads it, so ServiceViewModel
        /// must be registered first.
        /// </summary>
        public ICommand ConfigurationDiagnosticsCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().ConfigurationDiagnosticsCommand; }
        }
        

    }
}
