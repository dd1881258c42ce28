/*
 * Wraps a module's telemechanics configuration in a page titled with the common-parameters string,
 * choosing the inner page once in the constructor. A Controller gets a
 * ControllerTelemechanicsConfigViewModel unless that page is empty. Otherwise the choice falls
 * through to the AgentDevice check and then to an EmptyPageViewModel. IsEmpty tells callers
 * whether anything is shown, and RefreshDeviceIO is forwarded only to a device page.
 */
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.Telemechanics
{
    public class TelemechanicsConfigViewModel : PageViewModel
    {
        private PageViewModel _content;

        public TelemechanicsConfigViewModel(Base module)
        {
            Title = Resources.CommonParameters;
            // The field is set directly rather than through Content, so no PropertyChanged is
            // raised during construction.
            _content = SelectContentFor(module);
        }
        internal override PageID ID { get { return PageID.TelemechanicsConfig; } }
        public override void NavigateTo(Grid.IObjectBase @object, Grid.PropertyType? propertyType = null)
        {}
        public override bool FunctionSupported(Grid.TagID tagID = 0)
        {
            return (tagID == Function);
        }
        public override Grid.TagID Function
        {
            get { return Grid.TagID.NoTag; }
        }
        
        public bool IsEmpty
        {
            // Null is checked as well because the public Content setter accepts null, even though
            // SelectContentFor never returns it.
            get { return _content == null || _content is EmptyPageViewModel; }
        }

        public void RefreshDeviceIO() 
        {
            // Any other content type ignores the call.
            if (_content is DeviceTelemechanicsConfigViewModel)
            {
                (_content as DeviceTelemechanicsConfigViewModel).RefreshDeviceIO();
            }
        }

        public PageViewModel Content
        {
            get { return _content; }
            set
            {
                // Assigning the same instance again raises no notification.
                if (_content == value) return;
                _content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        private PageViewModel SelectContentFor(Base module)
        {
            if(module is Controller)
            {
                var vm = new ControllerTelemechanicsConfigViewModel((Controller)module);
                if(!vm.IsEmpty)
                    return vm;
            }
            if(module is AgentDevice)
            {
                var vm = new DeviceTelemechanicsConfigViewModel((AgentDevice)module);
                // An empty device page is swapped for EmptyPageViewModel so that IsEmpty reports
                // true.
                if(vm.IsEmpty) 
                    return new EmptyPageViewModel();
                return vm;
            }
            return new EmptyPageViewModel();
        }
    }
}
