/*
 * Exposes a CP2 controller's telemechanics settings to the view. The constructor stores the
 * controller and then builds the page content as a property list. The remaining properties read or
 * write the controller directly. The list always holds the TI meter address row, and gains the
 * base IEC address row only when the controller's software type is USPD.
 */
using Melnoro.Model.KP;
using Melnoro.IKPBasis.KP;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.Telemechanics
{
    public class CP2TelemechanicsConfigViewModel : ContentViewModel
    {
        private readonly ControllerCP2 _controller;
        /// <summary>
        /// The field must be assigned before SelectContentFor is called, because that method and
        /// IsOldStruct read _controller; reversing the two lines would throw a
        /// NullReferenceException.
        /// </summary>
        public CP2TelemechanicsConfigViewModel(ControllerCP2 controller) : base(controller)
        {
            _controller = controller;
            Content = SelectContentFor(controller);
        }
        internal override PageID ID { get { return PageID.CP2TelemechanicsConfig; } }
        public override void NavigateTo(Grid.IObjectBase @object, Grid.PropertyType? propertyType = null)
        {}
        /// <summary>
        /// Function always returns NoTag, so this is true only for a tagID equal to NoTag.
        /// </summary>
        public override bool FunctionSupported(Grid.TagID tagID = 0)
        {
            return (tagID == Function);
        }
        public override Grid.TagID Function
        {
            get { return Grid.TagID.NoTag; }
        }
        public bool IsOldStruct
        {
            // Decides whether SelectContentFor adds the base IEC address row.
            get { return _controller.SoftwareType == KP_Software.USPD; }
        }
        public bool EventsIVKE
        {
            get { return _controller.EventsIVKE; }
            set { _controller.EventsIVKE = value; }
        }
        public Grid.IPropertyBase TM_prdataProp { get { return _controller.TM_prdataProp; } }
        public Grid.IPropertyBase ARK2ForeverProp { get { return _controller.ARK2ForeverProp; } }
        public Grid.IPropertyBase HashTITMode { get { return _controller.HashTITMode; } }
        protected override PageViewModel SelectContentFor(Base module)
        {
            var vm = new PropertyListViewModel(_controller);

            vm.AddProperties(new PropertyViewModel(_controller.AddressMeterTIProperty, Resources.TISecMeterAddress, Length.Normal));

            if(IsOldStruct)
                vm.AddProperties(new PropertyViewModel(_controller.AddresIec(),Resources.BaseIECAddress,Length.Normal));
            
            return vm;
        }
    }
}
