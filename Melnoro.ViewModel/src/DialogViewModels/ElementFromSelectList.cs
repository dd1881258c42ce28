/*
 * One selectable row of a list dialog, with a fixed ID plus a name and a selection flag that
 * announce every assignment. SelectItemCommand is created on its first read and then reused.
 * Running it only sets Selected to true and never sets it back to false.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class ElementFromSelectList : ViewModelBase
    {
        private readonly int _id;
        private string _name;
        private bool _selected;

        private ICommand _selectItemCommand;

        public ElementFromSelectList(int id, string name, bool selected = false)
        {
            _id = id;
            _name = name;
            _selected = selected;
        }

        public int ID
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; RaisePropertyChanged("Selected"); }
        }

        public ICommand SelectItemCommand
        {
            get
            {
                return _selectItemCommand ?? (_selectItemCommand = new Model.Services.MelnoroCommand(SelectItem));
            }
        }

        private void SelectItem()
        {
            Selected = true;
        }
    }
}
