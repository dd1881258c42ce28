/*
 * Counts down whole seconds on a System.Timers.Timer that fires once a second, publishing
 * RemainingTime on each tick. It raises Timeout once the count is exhausted. Dispose only sets
 * NeedClose for a bound view.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
    using System;
    using System.Timers;

    public class SimpleProgressViewModel : GalaSoft.MvvmLight.ViewModelBase, IDisposable
    {
        private int remainingTime;
        private string message;
        private bool needClose = false;

        public bool NeedClose
        {
            get { return needClose; }
            set
            {
                needClose = value;
                this.RaisePropertyChanged("NeedClose");
            }
        }

        readonly Timer timer;

        /// <summary> Создать прогресс-бар, который закроется по истечении timeoutTime секунд. </summary>
        public SimpleProgressViewModel(int timeoutTime)
        {
            remainingTime = timeoutTime;
            timer = new Timer(1000);
            // Elapsed runs on a thread-pool thread, so Tick, its change notifications and the
            // Timeout handlers run off the UI thread.
            timer.Elapsed += (s, e) => this.Tick();
            timer.Enabled = true;
        }
        ~SimpleProgressViewModel()
        {
            timer.Dispose();
        }

        public string Message
        {
            get { return message; }
            set { message = value;
                this.RaisePropertyChanged("Message");
            }
        }

        public int RemainingTime { get { return remainingTime; } }

        public event EventHandler Timeout;

        public void Tick()
        {
            // Timeout comes one tick after the count reaches zero. With timeoutTime 2 the ticks
            // show 1, then 0, then stop and raise it, about three seconds in. A value of 0 or less
            // raises it on the first tick.
            if(remainingTime < 1)
            {
                timer.Stop();
                this.Timeout?.Invoke(this, EventArgs.Empty);
                return;
            }
            remainingTime--;
            this.RaisePropertyChanged("RemainingTime");
        }

        public void Dispose()
        {
            NeedClose = true;
        }
    }
}
