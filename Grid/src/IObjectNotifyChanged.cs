/*
 * Extends INotifyPropertyChanged with a method that raises a change notification for a named
 * expression.
 */
using System.ComponentModel;

namespace Grid
{
    public interface IObjectNotifyChanged : INotifyPropertyChanged
    {
        void ChangeNotify(string expression);
    }
}
