/*
 * Represents one host in a list and checks whether it answers a ping. The constructor stores the
 * host, marks the entry as Pinging and at once starts ControllerUtils.PingAsync with PingCompleted
 * as the callback. PingCompleted turns the reply into Ok or NoPing. Each state change is raised
 * for both State and IntState, so bindings to either one stay current.
 */
namespace Melnoro.ViewModel.PageViewModels.Main
{
    using System;
    using System.Net.NetworkInformation;

    using GalaSoft.MvvmLight;

    using NLog;

    using Melnoro.Model.Services.Utils;

    public class IpEntryViewModel : ViewModelBase
    {
        #region Fields

        private PingState _state;

        #endregion

        #region Constructors and Destructors

        public IpEntryViewModel(string host)
        {
            Host = host;
            // Set on the field rather than through the property, so no change is raised while the
            // object is still being built.
            _state = PingState.Pinging;

            PingHost();
        }

        #endregion

        #region Public Properties

        public string Host { get; private set; }

        public PingState State
        {
            get
            {
                return _state;
            }
            set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;
                // IntState is computed from State, so it has to be raised here as well or a
                // binding to it would go stale.
                RaisePropertyChanged(() => State);
                RaisePropertyChanged(() => IntState);
            }
        }

        public int IntState
        {
            get
            {
                return GetStateValue(State);
            }
        }

        #endregion

        #region Public Methods and Operators

        public override string ToString()
        {
            return Host;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The display numbers differ from the enum values: Ok (1) gives 3, NoPing (2) gives 1, and
        /// Pinging or anything else gives 0. Casting the enum to int therefore does not give the
        /// same result.
        /// </summary>
        private static int GetStateValue(PingState state)
        {
            switch (state)
            {
                case PingState.Ok:
                    return 3;
                case PingState.NoPing:
                    return 1;
                default:
                    return 0;
            }
        }

        private void PingCompleted(object sender, PingCompletedEventArgs e)
        {
            // A missing reply counts as a failure, the same as any status other than Success.
            State = e.Reply != null && e.Reply.Status == IPStatus.Success ? PingState.Ok : PingState.NoPing;
        }

        private void PingHost()
        {
            try
            {
                // An empty or blank host is never pinged and becomes NoPing at once.
                if (string.IsNullOrWhiteSpace(Host))
                {
                    State = PingState.NoPing;
                    return;
                }

                ControllerUtils.PingAsync(Host, PingCompleted);
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while starting the ping reach this catch. The entry is
                // then logged and shown as NoPing instead of staying at Pinging.
                LogManager.GetCurrentClassLogger().Error(ex);
                State = PingState.NoPing;
            }
        }

        #endregion

        public enum PingState
        {
            Pinging = 0,

            Ok = 1,

            NoPing = 2
        }
    }
}
