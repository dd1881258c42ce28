/*
 * Holds the choices, prompt text and name path for a dialog that picks one object from a list, and
 * tracks the current pick with change notification.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
    using System.Collections.Generic;
    using System.Linq;

    using GalaSoft.MvvmLight;

    public class SelectObjectViewModel : ViewModelBase
    {
        #region Fields

        private object _selectedObject;

        #endregion

        #region Constructors

        public SelectObjectViewModel(IEnumerable<object> objects, string selectNote, string namePath)
        {
            Objects = objects;
            // The first object is preselected; an empty sequence makes First() throw, so callers
            // must supply at least one item.
            SelectedObject = Objects.First();
            SelectNote = selectNote;
            NamePath = namePath;
        }

        #endregion

        #region Properties

        public IEnumerable<object> Objects { get; private set; }

        public object SelectedObject
        {
            get
            {
                return _selectedObject;
            }
            set
            {
                // Compared by reference, since both operands are typed as object.
                if (_selectedObject == value)
                {
                    return;
                }

                _selectedObject = value;
                RaisePropertyChanged("SelectedObject");
            }
        }

        public string SelectNote { get; private set; }

        public string NamePath { get; private set; }

        #endregion
    }
}
