/*
 * Turns the meters selected on the components page into device commands: resetting load profile
 * data, resetting the event log and synchronising time. Each action first filters the selection
 * down to meters that use accounting and does nothing when none remain. The profile reset asks for
 * confirmation and a reset type, then either writes IEC 60870 parameters straight to a Linux
 * controller or sends text command lines. Only the profile reset reports a failure to the user.
 */
using System.Linq;
using System.Windows;
using Dialogs;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Melnoro.CfgFiles;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.Utils;

namespace Melnoro.ViewModel.Commands
{
    class ElectricityMetersCommands
    {
        private readonly ComponentsConfigViewModel _components;

        public ElectricityMetersCommands(ComponentsConfigViewModel components)
        {
            _components = components;
        }

        public void ResetProfileQuery()
        {
            // Profile reset checks UseAccounting on the meter, while the other two actions check
            // UseTaskAccounting().
            var agents = _components.SelectedModules.OfType<AgentMeter>().Where(IsUsingAccountingTask).ToList();
            
            var controller = ServiceLocator.Current.GetInstance<ViewModelState>().SelectedController;
            // Without a selected controller there is no kit to address, so the action stops
            // silently, just as it does when no meter qualifies.
            if (!agents.Any() || controller == null)
            {
                return;
            }

            // The confirmation text is formatted with the number of meters that passed the filter;
            // any answer other than Yes cancels.
            if (DialogServiceExtentions.MessageBox(string.Format(Resources.QuestionAreYouSureYouWantToResetDataOfProfileForSelectedMeters,
                agents.Count),
                Resources.ResetProfileQuery, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK) != MessageBoxResult.Yes)
            {
                return;
            }

            bool res = false;
            var kit = controller.SelectedKit();
            // OnLinux also returns, through tcp, the controller connection used by the parameter
            // write below.
            bool onLinux = controller.OnLinux(out Model.KP.Objects.AgentControllerIEC tcp);
            if (onLinux)
			{
                // Сброс профиля нагрузки для ЭУ через прямоке обращение к объектам 641-й ЕКЗ нового стандарта (Astro, Apator, Меркурий)
                var vm = new SelectProfileResetTypeViewModel(onLinux);
				if (Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM,
					vm, vm.Title, MessageBoxButton.OKCancel, null) == MessageBoxResult.Cancel)
				{
					return;
				}

                // Keyed by information object address; each meter adds one entry, and two meters
                // with the same ID_CEE would map to one key, with the later meter's value kept.
                var parametersList = new System.Collections.Generic.Dictionary<int, lib60870.ParamVariant>();
                foreach (var m in agents)
                {
                    var id = m.ID_CEE;
                    // Every meter gets the same reset code, taken from the type picked in the
                    // dialog.
                    var dopCode = (int)vm.ResetType;

                    var prm = new lib60870.ParamVariant();
                    prm.SetValue((short)dopCode);
                    // Ioa для параметра формируется следующим образом логическоеИмяБлока = 0, параметр = 6, порт = КИТ - 1, адрес модуля = ID_CEE, хвост = 0
                    parametersList[Melnoro.Model.Iec870.Uchet.IoaAllocatorUchet.IoaResetDataCeeById(id, 6)] = prm;
                }

                // A second kit is addressed as the hot reserve and any other kit as the main
                // controller.
                var kitMode = kit.IsSecond() ?
                Melnoro.IKPBasis.KP.KP_HotReserveType.Reserve :
                Melnoro.IKPBasis.KP.KP_HotReserveType.MainController;
                
                res = Melnoro.Model.Services.IEC60870.IECConnectionService.WriteParameters(tcp, kitMode, parametersList);
            }
            else
            {
                var vm = new SelectProfileResetTypeViewModel(onLinux);
                if (Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM,
                    vm, vm.Title, MessageBoxButton.OKCancel, null) == MessageBoxResult.Cancel)
                {
                    return;
                }

                // On non-Linux controllers each meter becomes one command line, built from the
                // command object's string form.
                var commands = agents.Select(m => new AgentResetProfileCommand(m, vm.ResetType).ToString()).ToArray();
                res = CommandLineService.ExecuteCommandLinesWithoutResults(Resources.ResetProfileQuery, false, commands);
            }
            
            // res is still false if the chosen path reported failure, and then a message box is
            // shown.
            if (!res)
            {
                MessageBox.Show(Resources.FailedToResetProfileData, Resources.ResetProfileQuery);
            }
        }

        internal void ResetEventLogQuery()
        {
            // Meters whose Device is not a Meter are left out, because the null-conditional
            // comparison gives false.
            var agents = _components.SelectedModules.OfType<AgentMeter>().Where(m => (m.Device as Meter)?.UseTaskAccounting() == true).ToList();
            
            if (!agents.Any())
            {
                return;
            }

            var commands = agents.Select(m => new AgentResetEventLogCommand(m).ToString()).ToArray();
            // The result is ignored here, so a failed event log reset is not reported.
            CommandLineService.ExecuteCommandLinesWithoutResults(Resources.ResetEventLogQuery, false, commands);
        }

        internal void SyncTime()
        {
            var agents = _components.SelectedModules.OfType<AgentMeter>().Where(m => (m.Device as Meter)?.UseTaskAccounting() == true).ToList();

            if (!agents.Any())
            {
                return;
            }

            var commands = agents.Select(m => new AgentSyncTimeCommand(m).ToString()).ToArray();
            // As with the event log reset, the result of the time sync commands is not checked.
            CommandLineService.ExecuteCommandLinesWithoutResults(Resources.TimeSyncCommand, false, commands);
        }

        /// <summary>
        /// Accepts a null agent or a non-Meter device and returns false for them.
        /// </summary>
        private bool IsUsingAccountingTask(AgentMeter agent) => (agent?.Device as Meter)?.UseAccounting == true;
    }
}
