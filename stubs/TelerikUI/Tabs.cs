// Stand-in for Telerik UI for WPF: RadTabControl and RadTabItem on the WPF tab control.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadTabControl : TabControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTabItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTabItem;
        }
    }

    public class RadTabItem : TabItem
    {
    }
}
