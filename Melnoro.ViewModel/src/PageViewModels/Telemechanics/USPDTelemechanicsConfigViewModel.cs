/*
 * Exposes a USPD controller's telemechanics options. The page content is a property list with the
 * TI meter address. The backup-power input choice is read from and written straight to the
 * controller's SelectReserveInputsTS. A clear command resets that choice to null and is enabled
 * only while an input is selected.
 */
using Melnoro.Model.KP;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Strings.Properties;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.Services;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.ViewModel.PageViewModels.Telemechanics
{
    public class USPDTelemechanicsConfigViewModel : ContentViewModel
    {
        private readonly ControllerUSPD _controller;

        private ICommand _clearSelectedCommand;

        public USPDTelemechanicsConfigViewModel(ControllerUSPD controller) : base(controller)
        {
            // The field must be set before SelectContentFor runs, because that method reads
            // _controller.
            _controller = controller;
            Content = SelectContentFor(controller);
        }

        internal override PageID ID { get { return PageID.USPDTelemechanicsConfig; } }
        public override void NavigateTo(Grid.IObjectBase @object, Grid.PropertyType? propertyType = null)
        {}
        public override void Refresh()
        {
            // BackupPowerVisible is computed from the controller's reserve inputs and has no
            // setter, so Refresh is where its change is announced.
            RaisePropertyChanged(() => BackupPowerVisible);
            base.Refresh();
        }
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
            get { return _controller.SoftwareType == KP_Software.USPD; }
        }
        public bool EventsIVKE
        {
            get { return _controller.EventsIVKE; }
            set { _controller.EventsIVKE = value; }
        }
        public bool BackupPowerVisible
        {
            // The null check means a controller without a reserve input list hides the section
            // instead of throwing.
            get { return Inputs!=null&&Inputs.Any();  }
        }
        public IEnumerable<InputTSTII_USPD> Inputs { get { return _controller.ReserveInputsTS; } }
        public InputTSTII_USPD Input
        {
            get { return _controller.SelectReserveInputsTS; }
            // Any value, including null, is stored without validation and then announced.
            set { _controller.SelectReserveInputsTS = value; RaisePropertyChanged(() => Input);}      
        }
        protected override PageViewModel SelectContentFor(Base module)
        {
            var vm = new PropertyListViewModel(_controller);

            vm.AddProperties(new PropertyViewModel(_controller.AddressMeterTIProperty, Resources.TISecMeterAddress, Length.Normal));

            return vm;
        }

        public ICommand ClearSelecteedCommand
        {
            // Created on first access and cached, so every binding shares one command instance.
            get { return _clearSelectedCommand ?? (_clearSelectedCommand = new MelnoroCommand(ClearAction, CanClear)); }
        }

        private bool CanClear()
        {
            // Enables the clear command only while an input is selected; whether the view
            // re-queries this after Input changes depends on MelnoroCommand.
            return Input != null;
        }

        private void ClearAction()
        {
            Input = null;
        }

    }
}
