/*
 * A PropertyListViewModel subtype that adds no members; both constructors pass the module, an
 * orientation defaulting to vertical where accepted, and the property rows straight to the base.
 */
using Grid;
using Melnoro.Model.KP;
using System.Windows.Controls;
using Melnoro.Features;

namespace Melnoro.ViewModel.PageViewModels
{
    public class CheckBoxPropertyListViewModel : PropertyListViewModel
    {
        public CheckBoxPropertyListViewModel(Base module, Orientation orientation = Orientation.Vertical, params PropertyViewModel[] properties)
            : base(module, orientation, properties) { }

        public CheckBoxPropertyListViewModel(Base module, params PropertyViewModel[] properties)
            : base(module, properties) { }
    }
}
