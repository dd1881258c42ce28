/*
 * A ribbon tab for monitoring, whose availability depends on the object's device definition and on
 * the operating system of the selected controller.
 */
using System.Linq;
using Grid;
using Melnoro.Model.KP;
using Melnoro.ViewModel.Main.Ribbon.Groups;
using Melnoro.ViewModel.PageViewModels;
using Base = Melnoro.Model.KP.Base;

namespace Melnoro.ViewModel.Main.Ribbon.Tabs
{
    public class DiagnosticsTabViewModel : TabViewModelBase
    {
        public DiagnosticsTabViewModel()
        {
            Title = Strings.Properties.Resources.Monitoring;
        }

        /// <summary>
        /// An object with a device is accepted when its definition carries the diagnostics tag. If
        /// the selected controller belongs to that same device, the controller must also not run on
        /// Linux. Objects without a device are accepted only if they are agents.
        /// </summary>
        public override bool Support(IObjectBase @object)
        {
            var device = @object.DeviceForAgent();
            if (device != null)
            {
                var supporDeviceDiagnostics = device.Definition.CheckTag(Function);
                var controller = GetSelectedController();
                if(controller == null || controller.Object != device)
                {
                    return supporDeviceDiagnostics;
                }
                return supporDeviceDiagnostics && !controller.OnLinux();
            }
            return @object.IsAgent();
        }

        public override TagID Function
        {
            get { return TagID.FunctionDiagnostics; }
        }

        /// <summary>
        /// Uses the first selected object, or the root's server object when nothing is selected,
        /// and asks the workspace for its controller, which may be null.
        /// </summary>
        private Controller GetSelectedController()
        {
            var selectedBase = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ??
                               Service.GetInstance<IAddressSpace>().Root(ObjectConsts.MelnoroRoot).ServerObject();

            return Service.GetInstance<Workspace>().ControllerByObject(selectedBase);
        }
    }
}
