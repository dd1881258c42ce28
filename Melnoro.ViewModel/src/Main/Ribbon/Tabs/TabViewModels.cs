/*
 * Defines three ribbon tabs. The current data tab applies to agents and to devices whose
 * definition carries its tag, with an extra Linux query check for the selected controller. The
 * configuration tab applies to agents and rebuilds its four groups whenever the selected
 * controller changes or reports a change of OS type. The main tab applies to every object and
 * holds four groups, including the access and audit groups.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.ViewModel.Main.Ribbon.Groups;
using Melnoro.ViewModel.Messages;

namespace Melnoro.ViewModel.Main.Ribbon.Tabs
{
    public class CurrentDataTabViewModel : TabViewModelBase
    {
        public CurrentDataTabViewModel()
        {
            Title = Strings.Properties.Resources.CurrentData;
            Groups = new List<GroupViewModelBase>
                         {
                             new CurrentDataGroupViewModel()
                         };
        }

        /// <summary>
        /// Same lookup as the base class: the first selected object, or the connection root's
        /// server object, mapped to a controller.
        /// </summary>
        private Melnoro.Model.KP.Controller GetSelectedController()
        {
            var obj = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ??
             	(Grid.ObjectBaseExtentions.ServerObject(Service.GetInstance<IAddressSpace>().Root(ObjectConsts.CONN, false)));

            return Service.GetInstance<Melnoro.Model.KP.Workspace>().ControllerByObject(obj);
        }

        public override bool Support(IObjectBase @object)
        {
            // The device branch is taken when the object has a device for its agent; otherwise the
            // tab applies only if the object is itself an agent.
            IObjectBase device = @object.DeviceForAgent();
            if (device != null)
            {
                // In this branch Support also rebuilds the groups, so each such call replaces
                // Groups and notifies bindings.
                Groups = new List<GroupViewModelBase>
                                 {
                                     new CurrentDataGroupViewModel()
                                 };

                bool result = device.Definition.CheckTag(Function);
                Melnoro.Model.KP.Controller ctrl = GetSelectedController();
                // The Linux check applies only when the selected controller belongs to this same
                // device; for example, with a controller for another device selected, only the tag
                // result counts.
                if (ctrl == null || ctrl.Object != device)
                    return result;

                if (Melnoro.Model.KP.ExtensionsModel.OnLinux(ctrl))
                {
                    return result &&  Melnoro.Model.KP.ExtensionsModel.SupportQueryOnLinux(ctrl);
                }
                return result;
            }

            return @object.IsAgent();
        }

        public override TagID Function
        {
            get { return TagID.CurrentDataTab; }
        }
    }

    public class ConfigTabViewModel : TabViewModelBase
    {
        /// <summary>
        /// The controller whose ChangedOSType event is currently subscribed; null when none is.
        /// </summary>
        private Melnoro.Model.KP.Controller _selectedController;

        public ConfigTabViewModel()
        {
            Title = global::Common.Strings.Properties.Resources.Configuration;
            Groups = new List<GroupViewModelBase>
                         {
                             new ConfigGroupViewModel(),
                             new ModulesGroupViewModel(),
                             new DiagnosticsButtonViewModel()
                             ,new ConfigBrowseGroupViewModel()
                         };

            // Selection changes arrive through the messenger and drive OnSelectionChanged.
            MessengerInstance.Register<SelectionChangedMessage>(this, OnSelectionChanged);
        }

        public override bool Support(IObjectBase @object)
        {
            return @object.IsAgent();
        }

        public override TagID Function
        {
            get
            {
                return TagID.ConfigurationTab;
            }
        }

        private void OnSelectionChanged(SelectionChangedMessage obj)
        {
            // The handler is removed from the old controller before switching, so a former
            // selection no longer triggers rebuilds.
            if (_selectedController != null && _selectedController != SelectedController){
                _selectedController.ChangedOSType -= SelectedController_ChangedOSType;
            }
            // When the selection still maps to the same controller, nothing is rebuilt;
            // SelectedController is recomputed on each comparison.
            if (_selectedController != SelectedController)
            {
                _selectedController = SelectedController;
                if(_selectedController != null){
                    _selectedController.ChangedOSType += SelectedController_ChangedOSType;
                }
                UpdateGroups();
            }
        }

        private void SelectedController_ChangedOSType(object sender, PropertyBaseChangedEventArg e)
        {
            UpdateGroups();
        }

        /// <summary>
        /// Fresh group instances are created, so each group rebuilds its buttons from the current
        /// state.
        /// </summary>
        private void UpdateGroups()
        {
            Groups = new List<GroupViewModelBase>
                         {
                             new ConfigGroupViewModel(),
                             new ModulesGroupViewModel(),
                             new DiagnosticsButtonViewModel(),
                             new ConfigBrowseGroupViewModel()                             
                         };
        }
    }

    public class MainTabViewModel : TabViewModelBase
    {
        public MainTabViewModel()
        {
            Title = global::Common.Strings.Properties.Resources.MainTab;
            Groups = new List<GroupViewModelBase>
				{
					new DevicesGroupViewModel(),
					new AccessGroupViewModel(),
					new AuditGroupViewModel(),
					new ConfigurationSettingsViewModel()
				};
        }

        /// <summary>
        /// The main tab is offered for any object.
        /// </summary>
        public override bool Support(IObjectBase @object)
        {
            return true;
        }

		public override TagID Function
		{
			get
			{
				return TagID.MainTab;
			}
		}
    }
}
