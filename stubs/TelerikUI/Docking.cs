// Stand-in for Telerik UI for WPF: RadDocking with its document host, split containers, pane groups and
// panes, and the flyout behaviour contract (IFlyoutBehavior, IFlyoutHost, FlyoutState).
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public enum DockState
    {
        DockedLeft,
        DockedBottom,
        DockedRight,
        DockedTop,
        FloatingDockable,
        FloatingOnly
    }

    public class RadDocking : ItemsControl
    {
        public static readonly DependencyProperty DocumentHostProperty =
            DependencyProperty.Register("DocumentHost", typeof(object), typeof(RadDocking), new PropertyMetadata(null));

        public static readonly DependencyProperty FlyoutBehaviorProperty =
            DependencyProperty.Register("FlyoutBehavior", typeof(Docking.IFlyoutBehavior), typeof(RadDocking), new PropertyMetadata(null));

        public object DocumentHost
        {
            get { return GetValue(DocumentHostProperty); }
            set { SetValue(DocumentHostProperty, value); }
        }

        public Docking.IFlyoutBehavior FlyoutBehavior
        {
            get { return (Docking.IFlyoutBehavior)GetValue(FlyoutBehaviorProperty); }
            set { SetValue(FlyoutBehaviorProperty, value); }
        }
    }

    public class RadSplitContainer : ItemsControl
    {
        public static readonly DependencyProperty InitialPositionProperty =
            DependencyProperty.Register("InitialPosition", typeof(DockState), typeof(RadSplitContainer), new PropertyMetadata(DockState.DockedLeft));

        public DockState InitialPosition
        {
            get { return (DockState)GetValue(InitialPositionProperty); }
            set { SetValue(InitialPositionProperty, value); }
        }
    }

    public class RadPaneGroup : TabControl
    {
    }

    public class RadPane : HeaderedContentControl
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(RadPane), new PropertyMetadata(false));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}

namespace Telerik.Windows.Controls.Docking
{
    public enum FlyoutState
    {
        Closed,
        Opening,
        Opened,
        Closing
    }

    public interface IFlyoutHost
    {
        FlyoutState CurrentState { get; }
        RadPane SelectedPane { get; }
        void SetSelectedPane(RadPane pane);
        void StartOpenAnimation();
        void StartCloseAnimation();
        void Close();
    }

    public interface IFlyoutBehavior
    {
        void OnPaneActivated(IFlyoutHost host, RadPane targetPane);
        void OnPaneDeactivated(IFlyoutHost host, RadPane targetPane);
        void OnPaneMouseLeftButtonDown(IFlyoutHost host, RadPane targetPane);
        void OnMouseEnter(IFlyoutHost host, RadPane targetPane);
        void OnMouseLeave(IFlyoutHost host);
        void OnOpeningTimerTimeout(IFlyoutHost host);
        void OnClosingTimerTimeout(IFlyoutHost host);
    }
}
