/*
 * Moves the tab selection in the event-log page when a tab item stops being visible, so selection
 * lands on a neighbouring visible tab: the nearest visible tab before it, or else the first
 * visible one after it.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for EventLogsPageView.xaml
    /// </summary>
    public partial class EventLogsPageView : UserControl
    {
        #region .ctor

        public EventLogsPageView()
        { InitializeComponent(); }

        #endregion .ctor

        /// <summary>
        /// The handler acts only when the sender is a RadTabItem that has just become non-visible
        /// and whose parent is a RadTabControl. It does not check whether the hidden tab was the
        /// selected one.
        /// </summary>
        private void RadTabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tabItem = sender as RadTabItem;
            if (tabItem is null || tabItem.Visibility == Visibility.Visible)
                return;

            var tabControl = tabItem.Parent as RadTabControl;
            if (tabControl is null)
                return;

            var tabs = tabControl.ChildrenOfType<RadTabItem>();
            var previousFlag = false;
            RadTabItem previousActiveTab = null;
            RadTabItem nextActiveTab = null;
            // Walks tabs in order. For tabs A (visible), B (hidden now), C (visible), A is kept as
            // the previous tab and the loop breaks at B. If B comes first, the flag is set and C
            // becomes the next tab.
            foreach (var tab in tabs)
            {
                if (tab == tabItem)
                {
                    if (previousActiveTab is not null)
                        break;
                    previousFlag = true;
                }
                if (tab.Visibility == Visibility.Visible)
                    if (previousFlag)
                    {
                        nextActiveTab = tab;
                        break;
                    }
                    else
                        previousActiveTab = tab;
            }

            // A visible tab before the hidden one wins over one after it. If neither exists, the
            // selection is left unchanged.
            if (previousActiveTab is not null)
            {
                tabControl.SelectedItem = previousActiveTab;
                return;
            }
            if (nextActiveTab is not null)
                tabControl.SelectedItem = nextActiveTab;
        }
    }
}
