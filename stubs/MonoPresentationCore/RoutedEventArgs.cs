// Stand-in for WPF's PresentationCore at run time under Mono: the routed-event argument types that the view models'
// drag-and-drop arguments (Melnoro.ViewModel ItemsDragArgs, the configuration tree's drop command) derive from and set.
namespace System.Windows
{
    public sealed class RoutedEvent
    {
    }

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEvent RoutedEvent { get; set; }
    }
}
