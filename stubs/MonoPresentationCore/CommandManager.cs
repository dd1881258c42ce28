// Stand-in for WPF's PresentationCore at run time under Mono: System.Windows.Input.CommandManager, whose
// InvalidateRequerySuggested the view models call after a job with the controller (Melnoro.ViewModel ServiceViewModel), and whose
// RequerySuggested event the commands' CanExecuteChanged hands on to; the event goes to those subscribed.
namespace System.Windows.Input
{
    public static class CommandManager
    {
        private static readonly object Lock = new object();
        private static EventHandler _requerySuggested;

        public static event EventHandler RequerySuggested
        {
            add { lock (Lock) _requerySuggested += value; }
            remove { lock (Lock) _requerySuggested -= value; }
        }

        public static void InvalidateRequerySuggested()
        {
            EventHandler handler;
            lock (Lock) handler = _requerySuggested;
            handler?.Invoke(null, EventArgs.Empty);
        }
    }
}
