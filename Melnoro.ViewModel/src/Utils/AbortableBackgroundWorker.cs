/*
 * Extends BackgroundWorker so that running work can be stopped by aborting its thread. OnDoWork
 * records the thread it runs on, and Abort raises ThreadAbortException there. OnDoWork catches it,
 * marks the run cancelled and resets the abort.
 */
using System.ComponentModel;
using System.Threading;

namespace Melnoro.ViewModel.Utils
{
    /// <summary>
    /// Прерываемый BackgroundWorker
    /// </summary>
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        private System.Threading.Thread _workerThread; 
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            _workerThread = System.Threading.Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true; //We must set Cancel property to true!
                System.Threading.Thread.ResetAbort(); //Prevents ThreadAbortException propagation
            } 
        } 
        public void Abort() 
        { 
            if (_workerThread != null) 
            { 
                _workerThread.Abort(); 
                // Clearing the field makes a repeated Abort call do nothing until the next run
                // records a new thread.
                _workerThread = null; 
            } 
        } 
    } 
}
