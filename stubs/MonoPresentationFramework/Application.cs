// Stand-in for WPF's PresentationFramework at run time under Mono: the application object that view-model code looks
// up (Thread.Utils DispatchedObservableCollection, the dialogs) and shuts down (the restart after a password reset); no WPF
// application runs under Mono, so there is none current.
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public Dispatcher Dispatcher { get; private set; }

        public void Shutdown()
        {
        }
    }
}
