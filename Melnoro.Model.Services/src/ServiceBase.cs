/*
 * Base for services that report a text State, a Progress from 0 to 1 and one success flag.
 * StateChanged is raised when State or Progress changes, and Completed when a subclass finishes.
 * Stop only sets a flag that subclasses poll through StopRequested.
 */
using System;
using Thread.Utils;

namespace Melnoro.Model.Services
{
    /// <summary>
    /// Chooses how ControllerServiceBase folds a child into its own progress: Step copies the
    /// child's completed stage count, and SubService adds the child's fractional progress.
    /// </summary>
    public enum ProgressType
    {
        Step,
        SubService
    }
    public abstract class ServiceBase
    {
        protected static readonly byte[] EmptyArray = new byte[0];

        protected ServiceBase()
        {
            // A service counts as successful until NotifyComplete(false) is called.
            Succeded = true;
        }

        public virtual void Run()
        {
        }

        public virtual void Stop()
        {
            this._stopRequested = true;
        }

        public event EventHandler StateChanged;
        public event EventHandler Completed;

        public string State
        {
            get { return _state; }
            protected set
            {
                // Assigning the same value raises no event.
                if (this._state == value)
                {
                    return;
                }
                this._state = value;
                NotifyStateChanged();
            }
        }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Значение от 0 до 1, что означает от 0 до 100%.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                // Progress only moves forward: an equal or lower value is dropped without an
                // event, so it never decreases on an instance.
                if (this._progress == value || value < this._progress)
                {
                    return;
                }
                this._progress = value;
                NotifyStateChanged();
            }
        }

        public bool Succeded { get; private set; }

        protected virtual void NotifyComplete(bool succeded)
        {
            // Succeded is set before Completed is raised, so handlers can read the outcome from
            // the sender.
            this.Succeded = succeded;
            if (this.Completed != null)
                this.Completed.Raise(this);
        }

        protected void ClearErrors()
        {
            this.ErrorMessage = String.Empty;
        }
        
        protected void NotifyFail(string errorMessage)
        {
            // ErrorMessage is set first so Completed handlers can read it.
            this.ErrorMessage = errorMessage;
            NotifyComplete(false);
        }

        protected bool StopRequested
        {
            get { return _stopRequested; }
        }

        private void NotifyStateChanged()
        {
            if (this.StateChanged != null)
                this.StateChanged.Raise(this);
        }
        private string _state;
        private double _progress;
        private bool _stopRequested;
    }

}
