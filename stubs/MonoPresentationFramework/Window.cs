// Stand-in for WPF's PresentationFramework at run time under Mono: the window class that the views' windows
// (052 ControllersListView, ContentControllerView) derive from, so that a view model holding them (027
// StartViewModel) loads outside WPF; no window is shown under Mono.
namespace System.Windows
{
    public class Window
    {
    }
}
