/*
 * A ribbon tab with two oscillogram action groups, offered only for objects whose device and
 * selected controller support oscillograms.
 */
using System.Collections.Generic;
using Grid;
using Melnoro.Model.KP;
using Melnoro.ViewModel.Main.Ribbon.Groups;

namespace Melnoro.ViewModel.Main.Ribbon.Tabs
{
    public class OscillogramsTabViewModel : TabViewModelBase
    {
        public OscillogramsTabViewModel()
        {
            Title = Strings.Properties.Resources.Oscillograms;
            Groups = new List<GroupViewModelBase>
            {
                new ActionsOscillogramsGroupViewModel(), 
                new ActionsOscillogramsTUGroupViewModel()
            };
        }

        public override TagID Function
        {
            get { return TagID.MelnoroTabOscillograms; }
        }

        /// <summary>
        /// Requires a device for the object, the oscillogram tag in the device definition, and
        /// oscillogram support on the selected controller. Objects without a device are rejected.
        /// </summary>
        public override bool Support(IObjectBase @object)
        {
            var device = @object.DeviceForAgent();
            if (device == null)
                return false;

            return device.Definition.CheckTag(Function) && ExtensionsModel.SupportOscillograms(SelectedController);
        }
    }
}
