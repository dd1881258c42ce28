/*
 * Builds the manual-start group with two medium buttons, one for the running waveform and one for
 * the running envelope, both forwarding commands from OscillogramsViewModel. The filled collection
 * is assigned to Items only after the button group has been added.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Melnoro.ViewModel.PageViewModels.Oscillograms;
using Melnoro.Strings.Properties;
using Melnoro.Model.Services;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
    class ActionsOscillogramsTUGroupViewModel : GroupViewModelBase
    {
        public ActionsOscillogramsTUGroupViewModel()
        {
            Title = Resources.ManualStart;
            // Design mode leaves Items empty, so no command has to be resolved.
            if (IsInDesignMode)
            {
                Items = new ObservableCollection<ViewModelBase>();
            }
            else
            {

                var group = new ObservableCollection<ViewModelBase>();
                group.Add(ButtonGroupViewModel.Create(
                    ButtonViewModel.Create(Resources.RunningWaveform, TUOscExecuteCommand, "/Melnoro.View;component/Images/Small/tu_waveform.png", null, ButtonSize.Medium),
                    ButtonViewModel.Create(Resources.RunningEnvelope, TURMSExecuteCommand, "/Melnoro.View;component/Images/Small/tu_waveform.png", null, ButtonSize.Medium)
                    )
                    );
                Items = group;
            }
        }
        /// <summary>
        /// Forwarded through the locator on each read, including the reads the constructor makes
        /// when it creates the buttons.
        /// </summary>
        public ICommand TUOscExecuteCommand { get { return Service.GetInstance<OscillogramsViewModel>().TUOscExecuteCommand; } }
        public ICommand TURMSExecuteCommand { get { return Service.GetInstance<OscillogramsViewModel>().TURMSExecuteCommand; } }
    }
}
