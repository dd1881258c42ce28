/*
 * Adds cancellation and stage-based progress to ServiceBase. Run creates a fresh stop source and
 * links it with an external token given earlier through SetCancellation, so either Stop or an
 * outside caller can cancel the work. IsCancelled, IsStopRequested and GetCancellationToken all
 * read that shared state. Derived services call NextStage or UpdateStage as they advance, and each
 * call recomputes Progress as the completed share of a fixed stage count.
 */
using System;
using System.Threading;
using Grid.Commands;
using CommonServiceLocator;
using Melnoro.Model.SharedClasses.ModelExceptions;

namespace Melnoro.Model.Services
{
    public class CancelableServiceBase : ServiceBase
    {
        // Добавление токена для разрыва соединения по IEC и Ethernet
        protected CancellationTokenSource _serviceStopTokenSource;
        protected CancellationTokenSource _combinedServiceStopTokenSource;
        /// <summary>
        /// Until SetCancellation is called this is a default token that never cancels. It is linked
        /// only inside Run, so SetCancellation must come before Run to take effect.
        /// </summary>
        protected CancellationToken _externalToken;

        #region Private fiqlds

        private readonly IServiceLocator _services;

        #endregion

        private readonly int _stagesCount;
        private int _stagesCompleted;

        public CancelableServiceBase(IServiceLocator services, int stagesCount)
        {
            _services = services;
            _stagesCount = stagesCount;
        }

        public override void Run()
        {
            base.Run();
            _serviceStopTokenSource = new CancellationTokenSource();
            var stopToken = _serviceStopTokenSource.Token;
            // The linked source is cancelled when either the service's own source or the external
            // token is cancelled. Run builds a new one on each call.
            _combinedServiceStopTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stopToken, _externalToken);
        }

        public override void Stop()
        {
            // Cancelling the service's own source also cancels the linked source. Before the first
            // Run there is nothing to cancel.
            if (_serviceStopTokenSource != null) _serviceStopTokenSource.Cancel();
            base.Stop();
        }

        public void SetCancellation(CancellationToken externalToken)
        {
            _externalToken = externalToken;
        }

        public bool IsCancelled()
        {
            return _combinedServiceStopTokenSource != null && _combinedServiceStopTokenSource.IsCancellationRequested ||
                   _serviceStopTokenSource != null && _serviceStopTokenSource.IsCancellationRequested;
        }

        public bool IsStopRequested()
        {
            var cancelled = IsCancelled();
            if (cancelled)
                return cancelled;

            return StopRequested;
        }

        public CancellationToken GetCancellationToken()
        {
            // Before Run neither source exists, so callers get a token that never cancels.
            if (_serviceStopTokenSource == null && _combinedServiceStopTokenSource == null)
                return CancellationToken.None;
            if (_combinedServiceStopTokenSource != null)
                return _combinedServiceStopTokenSource.Token;
            return _serviceStopTokenSource.Token;
        }

        public int StagesComplitedCnt
        {
            get { return _stagesCompleted; }
        }

        public int StagesCnt
        {
            get { return _stagesCount; }
        }

        protected void NextStage()
        {
            if (_stagesCompleted < _stagesCount)
                _stagesCompleted++;
            Progress = CalcProgress(null, null);
        }

        protected void UpdateStage(int stagesCompleted)
        {
            // A count above the stage total is ignored and the previous value is kept.
            if (stagesCompleted <= _stagesCount)
                _stagesCompleted = stagesCompleted;
            Progress = CalcProgress(null, null);
        }

        protected virtual bool IsStopRequestedNotify()
        {
            if (IsStopRequested())
            {
                // Completion is reported with false before this returns true, so the caller only
                // has to exit when it sees true.
                NotifyComplete(false);
                return true;
            }
            return false;
        }

        protected IServiceLocator Services
        {
            get { return _services; }
        }

        private double CalcProgress(IObjectCommand command, ControllerServiceBase service)
        {
            // This check also covers a stage count of zero, which returns 1 instead of dividing by
            // zero.
            if (_stagesCompleted >= _stagesCount)
                return 1;

            var stageCost = (double) _stagesCompleted/_stagesCount;
            if (service != null)
                stageCost += service.Progress/_stagesCount;
            else if (command != null)
                stageCost += command.Progress/_stagesCount;
            // Rounds to four decimals, so one of three stages gives 0.3333.
            stageCost = Math.Round(stageCost, 4);
            return stageCost;
        }
    }
}
