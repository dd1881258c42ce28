/*
 * Decides how a docking flyout host reacts when panes are activated, deactivated or left-clicked.
 * Panes listed in notFlyPane never open as flyouts and only close one that is open. Any other pane
 * is selected in the host and opened with an animation; the flyout closes when the selected pane
 * loses activity, and each click toggles it. The hover and timer callbacks are empty, so mouse
 * enter, mouse leave and timeouts never open or close the flyout.
 */
namespace Melnoro.View
{
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.Docking;
    public class AnimatedFlyoutBehavior : IFlyoutBehavior
    {
        /// <summary>
        /// A pane is left out only when its Name equals one of these strings exactly, by
        /// case-sensitive ordinal comparison.
        /// </summary>
        private static readonly string[] notFlyPane = new [] { "ExitPaneBottom", "LabelPaneBottom1"};
        void IFlyoutBehavior.OnPaneActivated(IFlyoutHost host, RadPane targetPane)
        {
            // The method returns before SetSelectedPane, so an excluded pane never becomes the
            // host's selected pane.
            if (IsNotFlyPane(targetPane))
            {
                if (host.CurrentState == FlyoutState.Opened)
                {
                    host.Close();
                }
                return;
            }
            host.SetSelectedPane(targetPane);
            // Opening only from Closed keeps an already opened flyout from starting its open
            // animation again.
            if (host.CurrentState == FlyoutState.Closed)
            {
                host.StartOpenAnimation();
            }
        }

        void IFlyoutBehavior.OnPaneDeactivated(IFlyoutHost host, RadPane targetPane)
        {
            var selectedPane = host.SelectedPane;
            // The check uses the selected pane's IsActive, not targetPane's. Deactivating some
            // other pane therefore leaves the flyout open while the selected pane is still active.
            if (selectedPane != null && (!selectedPane.IsActive && (host.CurrentState == FlyoutState.Opened)))
            {
                host.StartCloseAnimation();
            }
        }

        void IFlyoutBehavior.OnPaneMouseLeftButtonDown(IFlyoutHost host, RadPane targetPane)
        {
            // A click on an excluded pane calls Close whatever the current state is, while
            // activation closes only when the flyout is Opened.
            if (IsNotFlyPane(targetPane))
            {
                host.Close();
            }
            else if (host.CurrentState != FlyoutState.Opened)
            {
                // Any state other than Opened starts opening and Opened starts closing, so
                // repeated clicks on the same pane toggle the flyout.
                host.StartOpenAnimation();
            }
            else
            {
                host.StartCloseAnimation();
            }
        }

        void IFlyoutBehavior.OnMouseEnter(IFlyoutHost host, RadPane targetPane)
        {
        }

        void IFlyoutBehavior.OnMouseLeave(IFlyoutHost host)
        {
        }

        void IFlyoutBehavior.OnOpeningTimerTimeout(IFlyoutHost host)
        {
        }

        void IFlyoutBehavior.OnClosingTimerTimeout(IFlyoutHost host)
        {
        }
        /// <summary>
        /// Scans the names one by one. A pane whose Name is null never matches, but a null pane
        /// throws.
        /// </summary>
        private bool IsNotFlyPane(RadPane pane)
        {
            foreach (string s in notFlyPane)
            {
                if (s == pane.Name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
