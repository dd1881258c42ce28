// Stand-in for Telerik UI for WPF: the ribbon window, ribbon view, backstage, tabs, groups, buttons and
// the RibbonView.ButtonSize enum, each on its nearest WPF control.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadRibbonWindow : Window
    {
    }

    public class RadRibbonView : ItemsControl
    {
        public static readonly DependencyProperty BackstageProperty =
            DependencyProperty.Register("Backstage", typeof(RadRibbonBackstage), typeof(RadRibbonView), new PropertyMetadata(null));

        public static readonly DependencyProperty IsBackstageOpenProperty =
            DependencyProperty.Register("IsBackstageOpen", typeof(bool), typeof(RadRibbonView), new PropertyMetadata(false));

        public RadRibbonBackstage Backstage
        {
            get { return (RadRibbonBackstage)GetValue(BackstageProperty); }
            set { SetValue(BackstageProperty, value); }
        }

        public bool IsBackstageOpen
        {
            get { return (bool)GetValue(IsBackstageOpenProperty); }
            set { SetValue(IsBackstageOpenProperty, value); }
        }
    }

    public class RadRibbonBackstage : ItemsControl
    {
    }

    public class RadRibbonBackstageItem : HeaderedContentControl
    {
    }

    public class RadRibbonTab : HeaderedItemsControl
    {
    }

    public class RadRibbonGroup : HeaderedItemsControl
    {
    }

    public class RadRibbonButton : Button
    {
    }

    public class RadRibbonComboBox : ComboBox
    {
    }
}

namespace Telerik.Windows.Controls.RibbonView
{
    public enum ButtonSize
    {
        Small,
        Medium,
        Large
    }
}
