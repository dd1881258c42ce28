// Stand-in for WPF's PresentationFramework at run time under Mono: the window class that the views' windows
// (Melnoro.View ControllersListView, ContentControllerView) derive from, so that a view model holding them (Melnoro
// StartViewModel) loads outside WPF; no window is shown under Mono.
namespace System.Windows
{
    public class Window
    {
    }
}
