/*
 * A ribbon service tab whose group list is rebuilt when the user is authorized, when the selection
 * or main window changes, and on each Support call. Each rebuild starts from the current Groups.
 * Each Refresh method removes its own group type and reinserts a fresh instance only when its
 * condition on the user or the selected controller holds. The call order in RefreshAnyGroups fixes
 * the layout: the factory and disk groups are inserted at the front, with the disk group ending
 * ahead of the factory group, while the file and viewer groups go after the firmware and report
 * groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Strings;
using Grid;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.Model.KP;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Models;
using Melnoro.ViewModel.Main.Ribbon.Groups;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels;

namespace Melnoro.ViewModel.Main.Ribbon.Tabs
{
    public class ServiceTabViewModel : TabViewModelBase
    {
        /// <summary>
        /// Access service resolved once from SimpleIoc; its UserAuthorized event triggers a
        /// rebuild.
        /// </summary>
        readonly IAccessLevel _access;
        private List<GroupViewModelBase> _defaultGroups;

        public ServiceTabViewModel()
        {
            Title = global::Common.Strings.Properties.Resources.Service;
            _defaultGroups = new List<GroupViewModelBase>
                                 {
                                     new ControllerServiceGroupViewModel(),
                                     new FirmwareServiceGroupViewModel(),
                                     new ReportServiceViewModel()
                                 };
            Groups = _defaultGroups;
            _access = SimpleIoc.Default.GetInstance<IAccessLevel>();
            _access.UserAuthorized += _access_UserAuthorized;

            MessengerInstance.Register<SelectionChangedMessage>(this, OnSelectionChanged);
            MessengerInstance.Register<SelectedMainWindowChangedMessage>(this, msg => RefreshAnyGroups());
        }

        /// <summary>
        /// Each call resets Groups to three new default groups and reapplies the conditional ones
        /// before reporting whether the object is an agent, so the group instances are replaced on
        /// every check.
        /// </summary>
        public override bool Support(IObjectBase @object)
        {
            _defaultGroups = new List<GroupViewModelBase>
                                 {
                                     new ControllerServiceGroupViewModel(),
                                     new FirmwareServiceGroupViewModel(),
                                     new ReportServiceViewModel()
                                 };
            Groups = _defaultGroups;
            RefreshAnyGroups();
            return @object.IsAgent();
        }
        public override TagID Function
        {
            get { return TagID.VELRENIAService; }
        }

        /// <summary>
        /// Example: for a Linux controller that supports the archive viewer and a non-factory user,
        /// [Controller, Firmware, Report] becomes [Controller, Firmware, ReadWriteFiles, Report,
        /// DataViewer]. The disk group is skipped on Linux.
        /// </summary>
        private void RefreshAnyGroups()
        {
            RefreshFactorySectionVisible();
            RefreshManagingDisksSelectionVisible();
            RefreshReadWriteFilesViewModelVisible();
            RefreshDataViewerGroupViewModelVisible();
        }

        private void _access_UserAuthorized(object sender, EventArgs e)
        {
            RefreshAnyGroups();
        }

        private void OnSelectionChanged(SelectionChangedMessage obj)
        {
            RefreshAnyGroups();
        }

        private void RefreshFactorySectionVisible()
        {
            // When the filtered sequence is assigned directly, Groups becomes a deferred LINQ
            // query over the previous value rather than a list.
            var withoutFactorySection = Groups.Select(g => g as GroupViewModelBase).Where(g => !(g is FactoryServiceGroupViewModel));
            // Shown only when the user name equals this exact literal, compared case-sensitively,
            // and the selected controller's agent channel is direct.
            if (_access.CurrentUser.Username == "Производитель" && IsControllerOnDirectChannelSelected())
            {
                var groupsWithFactorySection = new List<GroupViewModelBase>(withoutFactorySection);
                groupsWithFactorySection.Insert(0, new FactoryServiceGroupViewModel());
                Groups = groupsWithFactorySection;
            }
            else
                Groups = withoutFactorySection;
        }

        private void RefreshManagingDisksSelectionVisible()
        {
            var withoutManagingDiskSection = Groups.Select(g => g as GroupViewModelBase).Where(g => !(g is ManagingDiskViewModel));
            var groupsWithManagingSection = new List<GroupViewModelBase>(withoutManagingDiskSection);
            if (!IsControllerOnLinux())
            {
                // The disk group is built only for non-Linux controllers, with its commands
                // enabled by the user's access to that function. It is kept only if it lists at
                // least one item.
                var diskModel = new ManagingDiskViewModel { EnabledDiskControlCommands = _access.AllowedFunction((FuncAccessUser)8192) };
                if (diskModel.Items.Count() > 0)
                {
                    groupsWithManagingSection.Insert(0, diskModel);
                    Groups = groupsWithManagingSection;
                }
                else
                    Groups = withoutManagingDiskSection;
            }
            else
                Groups = withoutManagingDiskSection;
        }

        private void RefreshReadWriteFilesViewModelVisible()
        {
            var withoutReadWriteFileSection = Groups.Select(g => g as GroupViewModelBase).Where(g => !(g is ReadWriteFilesViewModel));
            var groupsWithReadWriteFileSection = new List<GroupViewModelBase>(withoutReadWriteFileSection);
            if (IsControllerOnLinux())
            {
                var model = new ReadWriteFilesViewModel();
                int index = 0;
                // The index ends one past the first FirmwareServiceGroupViewModel. With no
                // firmware group, it equals the list count, so the file group is appended at the
                // end.
                foreach (var groupViewModelBase in groupsWithReadWriteFileSection)
                {
                    index++;
                    if (groupViewModelBase is FirmwareServiceGroupViewModel)
                        break;
                }
                groupsWithReadWriteFileSection.Insert(index, model);
                Groups = groupsWithReadWriteFileSection;
            }
            else
                Groups = withoutReadWriteFileSection;
        }

        private void RefreshDataViewerGroupViewModelVisible()
        {
            var withoutViewerSection = Groups.Select(g => g as GroupViewModelBase).Where(g => !(g is DataViewerGroupViewModel));
            var groupsWithViewerSection = new List<GroupViewModelBase>(withoutViewerSection);
            if (IsSupportCredentialArchiveViewer())
            {
                var model = new DataViewerGroupViewModel();
                int index = 0;
                // Same placement rule, anchored on ReportServiceViewModel.
                foreach (var groupViewModelBase in groupsWithViewerSection)
                {
                    index++;
                    if (groupViewModelBase is ReportServiceViewModel)
                        break;
                }
                groupsWithViewerSection.Insert(index, model);
                Groups = groupsWithViewerSection;
            }
            else
                Groups = withoutViewerSection;
        }

        private bool IsControllerOnLinux()
        {
            return SelectedController.OnLinux();
        }

        /// <summary>
        /// Null-checked, so with no selected controller no factory group is shown.
        /// </summary>
        private bool IsControllerOnDirectChannelSelected()
        {
            return SelectedController != null && SelectedController.Agent.Channel.IsDirect();
        }

        private bool IsSupportCredentialArchiveViewer()
        {
            return SelectedController.SupportCredentialArchiveViewer();
        }
    }
}
