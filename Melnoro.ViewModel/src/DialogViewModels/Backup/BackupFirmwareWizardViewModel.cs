/*
 * Backs up or restores a controller's firmware as a zip archive, through a two-page wizard.
 * OnPageChanged calls BackupAction only when moving from page 0 to page 1. BackupAction gets a
 * path from a save or open dialog, runs a BackupControllersFirmware service in a progress window,
 * then publishes the service report. CreateAuditRecord builds each audit message and tags it with
 * the connection string of the main or reserve controller selected in ControllersListViewModel.
 * UpdateTitle sets the title and navigation flags for the page reached.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using Common.Strings;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Audit;
using Melnoro.Model.Services.Backup;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Utils;

namespace Melnoro.ViewModel.DialogViewModels.Backup
{
    /// <summary>
    /// Two-page wizard. Page 0 chooses backup or restore, and moving to page 1 runs the operation
    /// and shows its report.
    /// </summary>
    public class BackupFirmwareWizardViewModel : BaseWizardViewModel
    {
        private readonly AgentController _agentController;
        private readonly IAudit _audit;

        public BackupFirmwareWizardViewModel(AgentController agentController)
        {
            // The audit sink is resolved once here and reused for every record the wizard writes.
            _audit = Service.GetInstance<IAudit>();
            _agentController = agentController;
            // Backup is the default, so Next on page 0 runs a backup unless the view switches the
            // flags. IsRestore starts false.
            IsBackup = true;
            RaisePropertyChanged(nameof(IsBackup));
            // This puts page 0 in its starting state: Next is enabled and Finish is disabled.
            UpdateTitle(0);
        }

        /// <summary>
        /// The two flags are not kept exclusive here. BackupAction checks IsBackup first, so a
        /// backup runs if both are true.
        /// </summary>
        public bool IsBackup { get; set; }
        public bool IsRestore { get; set; }

        /// <summary>
        /// This stays null until an operation has run. It is assigned only after the progress
        /// window call returns.
        /// </summary>
        public string Report { get; private set; }

        protected override bool OnPageChanged(int oldSelectedIndex, int newSelectedIndex)
        {
            bool result = true;
            // Only the 0 to 1 move runs the operation. If it fails, the move is refused and the
            // title stays as it was.
            if (oldSelectedIndex == 0 && newSelectedIndex == 1)
            {
                result = BackupAction();
            }

            if (result)
            {
                UpdateTitle(newSelectedIndex);
            }
            return result;
        }

        private void UpdateTitle(int pageIndex)
        {
            switch (pageIndex)
            {
                case 0:
                    Title = Resources.BackupFirmwareWizardTitle;
                    Description = Resources.BackupFirmwareWizardDescription;
                    CanFinish = false;
                    CanMoveNext = true;
                    break;
                // Page 1 leaves Description unchanged, so page 0's description stays. Any other
                // index changes nothing.
                case 1:
                    Title = global::Common.Strings.Properties.Resources.Report;
                    CanFinish = true;
                    CanMoveNext = false;
                    break;
            }
        }

        /// <summary>
        /// Returns the service's success flag, or false on cancel, dialog failure or no mode, and
        /// false keeps the wizard on page 0. A normal run writes three audit records: start (empty
        /// state), chosen path, and result.
        /// </summary>
        private bool BackupAction()
        {
            string path;
            BackupOperation backupOperation;
            if (IsBackup)
            {
                backupOperation = BackupOperation.Backup;
                // The start record goes in before any dialog, with an empty state, giving
                // "label... (connection)".
                _audit.AddRecord(CreateAuditRecord(backupOperation, String.Empty), null);
                try
                {
                    // A failure while building the default name or showing the dialog aborts
                    // without an audit record.
                    string defaultBackupName = BackupControllersFirmware.GetDefaultBackupName(_agentController);

                    // The suggested name is cleaned first, so characters invalid in file names are
                    // offered as "-".
                    Dialogs.Service.FileDialogResult fileDialogResult = Dialogs.Service.SaveFileDialogService(Resources.ZipArchiveTypeFilter, false, true,
                        ReplaceUnallowableSymbolsInPath(defaultBackupName), null);
                    if (!fileDialogResult.Confirmed)
                    {
                        _audit.AddRecord(CreateAuditRecord(backupOperation, Resources.CommandIsCanceled), null);
                        return false;
                    }
                    path = fileDialogResult.FileName;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else if (IsRestore)
            {
                backupOperation = BackupOperation.Restore;
                _audit.AddRecord(CreateAuditRecord(backupOperation, String.Empty), null);
                // Unlike the backup branch, this dialog call has no try/catch, so an exception
                // from it leaves BackupAction and OnPageChanged.
                Dialogs.Service.FileDialogResult fileDialogResult = Dialogs.Service.OpenFileDialogService(Resources.ZipArchiveTypeFilter, false, true, null, false, null, null);
                if (!fileDialogResult.Confirmed)
                {
                    _audit.AddRecord(CreateAuditRecord(backupOperation, Resources.CommandIsCanceled), null);
                    return false;
                }
                path = fileDialogResult.FileName;
            }
            else
            {
                // With neither mode selected, nothing happens and the wizard stays on page 0.
                return false;
            }
            bool isReserve = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(_agentController);
            KP_HotReserveType hotReserve = isReserve ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
            // Here the state slot carries the chosen path, so the record reads "label...path
            // (connection)".
            _audit.AddRecord(CreateAuditRecord(backupOperation, path), null);
            var backupService = new BackupControllersFirmware(_agentController, path, Service, backupOperation, hotReserve);
            string title;
            // Only Backup or Restore can reach this switch from the branches above. The other
            // values fall back to the backup title.
            switch (backupOperation)
            {
                case BackupOperation.Backup:
                case BackupOperation.BackupArchive:
                    title = global::Common.Strings.Properties.Resources.CreatingBackup;
                    break;
                case BackupOperation.Restore:
                    title = Resources.RestoreFirmwareBackup;
                    break;
                default:
                    title = global::Common.Strings.Properties.Resources.CreatingBackup;
                    break;
            }
            var connectionStr = _agentController.GetConnectionString(isReserve);
            var serviceProgressViewModel = new ServiceWorkProgressViewModel(title, connectionStr, backupService, false);
            var confg = new Dialogs.Config
            {
                AutoClosePropertyName = serviceProgressViewModel.AutoClosePropertyName,
                ClosingHandler = () =>
                {
                    // Once the service has a report or an error message, the run counts as
                    // finished and the window closes without asking.
                    if (!string.IsNullOrWhiteSpace(backupService.Report)
                        || !string.IsNullOrWhiteSpace(backupService.ErrorMessage))

                    {
                        return true;
                    }

                    // Otherwise closing means cancelling mid-run. Yes logs the cancel and allows
                    // the close, and No returns false so the window stays open.
                    if (DialogServiceExtentions.MessageBox(string.Format(Resources.CancelThisOperationTemplate, title) + Resources.CancellationMayResultInEquipmentFailure + "!", global::Common.Strings.Properties.Resources.Cancel,
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation) ==
                        MessageBoxResult.Yes)
                    {
                        _audit.AddRecord(CreateAuditRecord(backupOperation, Resources.OperationWasCanceledByUser), null);
                        return true;
                    }
                    return false;
                }
            };

            Dialogs.Service.ShowWindowWithoutButtons(serviceProgressViewModel, serviceProgressViewModel.Title, confg);

            // Results are read only after the progress view model is cleaned up.
            serviceProgressViewModel.Cleanup();
            Report = backupService.Report;
            RaisePropertyChanged(nameof(Report));
            // The result is audited whether or not the user cancelled. A cancel adds its own
            // record first.
            _audit.AddRecord(CreateAuditRecord(backupOperation, backupService.Succeded ? Resources.StateSuccess : Resources.StateFail), null);
            // This flag alone decides whether the wizard may move to page 1.
            return backupService.Succeded;
        }

        /// <summary>
        /// The connection string is read again for each record, so it follows the controller list's
        /// current main or reserve selection. Backup and BackupArchive share one label. An unknown
        /// operation gives an empty string.
        /// </summary>
        private string CreateAuditRecord(BackupOperation backupOperation, string state)
        {
            var controllersListViewModel = Service.GetInstance<ControllersListViewModel>();
            var connectionString = _agentController.GetConnectionString(controllersListViewModel.IsSelectedReserveController(_agentController));
            switch (backupOperation)
            {
                case BackupOperation.Backup:
                    return $"{Resources.Backup}...{state} ({connectionString})";
                case BackupOperation.Restore:
                    return $"{Resources.RestoreFirmwareBackup}...{state} ({connectionString})";
                case BackupOperation.BackupArchive:
                    return $"{Resources.Backup}...{state} ({connectionString})";
                default:
                    return String.Empty;
            }
        }

        private string ReplaceUnallowableSymbolsInPath(string input)
        {
            // Both the file-name and path invalid sets are combined, and each character is escaped
            // inside a regex character class. For example, "a:b/c" becomes "a-b-c".
            string invalid = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            string escapedInvalid = Regex.Escape(invalid);
            string replacementForInvalid = "-";
            var re = new Regex("[" + escapedInvalid + "]");
            // Each invalid character is replaced one for one, so the name keeps its length.
            return re.Replace(input, replacementForInvalid);
        }
    }
}
