/*
 * Abstract MVVM Light view-model base whose subclasses must implement navigation to a given
 * object, optionally narrowed to one property type.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Grid;

namespace Melnoro.ViewModel
{
    public abstract class NavigatedViewModel : ViewModelBase
    {
        protected NavigatedViewModel() : base()
        {
        }

        protected NavigatedViewModel(IMessenger messenger) : base(messenger)
        {
        }

        public abstract void NavigateTo(IObjectBase @object, PropertyType? propertyType = null);
    }
}
