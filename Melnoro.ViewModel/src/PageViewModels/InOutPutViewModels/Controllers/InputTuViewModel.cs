/*
 * Grid row for one telecontrol output. It shows the retention time and the parameter priority, and
 * it can send an on or off command to the controller. The priority is exposed both as a raw number
 * and as a HighPriority flag, and a subscription to the property's Changed event keeps the flag's
 * binding current. The command asks for two confirmations, chooses the main or reserve controller
 * from the controller list, builds a TUWriter for the output's main address and runs it in a modal
 * progress dialog that can be cancelled.
 */
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.Model.Services;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Melnoro.ViewModel.Utils;
using System.Windows;
using System.Windows.Input;
using CommonServiceLocator;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.Iec870;
using ServiceLocator = CommonServiceLocator.ServiceLocator;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public sealed class InputTuViewModel : BaseInputWithCenterAOIViewModel
    {
        /// <summary>
        /// Created on first access to TurnOnOffCommand and reused after that.
        /// </summary>
        private ICommand _turnOnOffCommand;

        public InputTuViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings) : base(input, currentMeterings)
        {
            UpdateColumn();

            // Outputs that have no priority property get no subscription, so HighPriority then
            // raises no change notification from the model.
            if (ParameterPriority != null)
            {
                ParameterPriority.Changed += Priority_Changed;
            }
        }

        public IPropertyBase TimeRetention => Input.Properties.TimeRetention;

        public IPropertyBase ParameterPriority => Input.Properties.ParameterPriority;

        public int Priority
        {
            // Falls back to 0 when no value has been stored.
            get => ParameterPriority.Get(0);
            // The null-conditional call makes the write do nothing when the output has no priority
            // property.
            set => ParameterPriority?.Set(value);
        }

        /// <summary>
        /// Приоритет параметра.
        /// </summary>
        public bool HighPriority
        {
            // Any value other than zero counts as high: a stored priority of 2 reads as true, and
            // 0 reads as false.
            get => Priority != 0;
            set
            {
                // The notification is raised here as well as from Priority_Changed, so the flag
                // refreshes even if the property raises no event.
                Priority = value.ToInt();
                RaisePropertyChanged(() => HighPriority);
            }
        }

        public ICommand TurnOnOffCommand => _turnOnOffCommand ?? (_turnOnOffCommand = new MelnoroCommand(TurnOnOffAction, CanTurnOnOffAction));

        private bool CanTurnOnOffAction()
        {
            // Enabled only while the row is active and the output is a KPR or MP telecontrol
            // output.
            return Activity && ((Input is OutputTU_KPR) || (Input is OutputTU_MP));
        }

        private void TurnOnOffAction()
        {
            // The action checks the output type again and also requires a controller agent,
            // because GetConnectionString and TUWriter below both need it.
            if (!((Input is OutputTU_KPR) || (Input is OutputTU_MP)) ||
                Input.Controller?.Agent == null)
            {
                return;
            }

            var result =
                DialogServiceExtentions.MessageBox(Resources.QuestionAreYouSureYouWantToUseRemoteControl,
                 string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK);
            // Any answer other than Yes to the general warning stops here.
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // The second answer chooses the command: Yes switches on, No switches off, and Cancel
            // aborts.
            result = DialogServiceExtentions.MessageBox(string.Format(Resources.QuestionEnableTelecontrolForTemplate, Input.Name),
                 string.Empty, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.OK);
            if (result == MessageBoxResult.Cancel)
            {
                return;
            }

            // If the controller list has this agent selected as its reserve, the command goes to
            // the reserve controller and the connection string is built for hot standby.
            var hotReserveType = this.Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(Input.Controller.Agent) 
                ? KP_HotReserveType.Reserve
                : KP_HotReserveType.MainController;
            bool onHotStandby = hotReserveType == KP_HotReserveType.Reserve;

            var conStr = Input.Controller?.Agent.GetConnectionString(onHotStandby, true, true);
            // The object address comes from the main protocol addressing of the output's TOI.
            var toi = Input.GetToi().GetIoa(DefaultProtoAddresing.Main);
            // The writer receives the agent, the address, the on/off flag from the second answer,
            // the service locator, the count 1 and the reserve type.
            var tuWriter = new TUWriter(Input.Controller?.Agent, (uint)toi, result == MessageBoxResult.Yes, Locator(), 1, hotReserveType);

            var vmTUWriter = new ServiceWorkProgressViewModel(Resources.TUEntry, conStr, tuWriter, false);

            // The modal dialog's OK button acts as Cancel, and its handler stops the running
            // writer service.
            Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmTUWriter, vmTUWriter.Title,
                MessageBoxButton.OK,
                new Dialogs.Config
                {
                    AutoClosePropertyName = vmTUWriter.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true,
                    CancelHandler = () => { vmTUWriter.StopService(); }
                });

            // Runs once the modal dialog has returned, whether the writer finished or was
            // cancelled.
            vmTUWriter.Cleanup();
        }

        private void Priority_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // Relays model-side priority changes to the bound HighPriority flag.
            RaisePropertyChanged(() => HighPriority);
        }

        private IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }
    }
}
