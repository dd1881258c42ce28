/*
 * Exposes a NeedClose flag that a dialog watches to close itself. Setting a new value raises
 * change notices for NeedClose and for the name in AutoClosePropertyName, which is the same
 * constant, so a view may bind either way.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class AutoCloseOperationViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public const string DefaultAutoClosePropertyName = "NeedClose";
        private bool _needClose;

        public AutoCloseOperationViewModel()
        { }

        public AutoCloseOperationViewModel(IMessenger messenger) : base(messenger)
        { }

        public bool NeedClose
        {
            get { return _needClose; }
            set
            {
                if (_needClose == value) return;
                _needClose = value;
                RaisePropertyChanged(() => NeedClose);
                RaisePropertyChanged(AutoClosePropertyName);
            }
        }

        public string AutoClosePropertyName
        {
            get { return DefaultAutoClosePropertyName; }
        }
    }
}
