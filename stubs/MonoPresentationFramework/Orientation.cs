// Stand-in for WPF's PresentationFramework at run time under Mono: the layout orientation enum, with WPF's values,
// that the page view models keep for their property lists (Melnoro.ViewModel PropertyListViewModel.Orientation).
namespace System.Windows.Controls
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }
}
