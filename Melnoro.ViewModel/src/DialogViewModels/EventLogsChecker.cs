using System.Collections.Generic;
using System.ComponentModel;

namespace Melnoro.ViewModel.DialogViewModels
{
    /// <summary>
    /// Bindable row for the export dialog: a journal's display name, its records and whether the
    /// user checked it. Each setter raises PropertyChanged on every assignment, even when the value
    /// is unchanged.
    /// </summary>
    public class EventLogsChecker : INotifyPropertyChanged
    {
        private bool _isCheck;

        public bool IsCheck
        {
            get
            {
                return _isCheck;
            }
            set
            {
                _isCheck = value;
                OnPropertyChanged("IsCheck");
            }
        }
        private string _name;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Untyped records; ExportLog reads their columns by reflection.
        /// </summary>
        private IEnumerable<object> _events;

        public IEnumerable<object> Events
        {
            get
            {
                return _events;
            }
            set
            {
                _events = value;
                OnPropertyChanged("Events");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot null out the handler being invoked.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }
}
