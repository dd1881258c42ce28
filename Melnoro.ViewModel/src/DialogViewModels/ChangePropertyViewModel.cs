/*
 * Wraps one grid property for a dialog that edits it; the property can be swapped later.
 */
using Grid;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class ChangePropertyViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public ChangePropertyViewModel(IPropertyBase property)
        {
            Property = property;
        }

        public IPropertyBase Property { get; set; }
    }
}
