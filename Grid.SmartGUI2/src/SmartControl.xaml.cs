using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace Grid.SmartGUI2 {
    /// <summary>
    /// Interaction logic for SmartControl.xaml
    /// </summary>
    public partial class SmartControl
    {
        /// <summary>
        /// One generator instance is shared by every SmartControl, so it serves all panels in the
        /// application.
        /// </summary>
        private static readonly SmartGUI _smartGui = new SmartGUI(false, true);

        //** For WPF to XAML binding
        public static readonly DependencyProperty ObjectPropertyProperty = DependencyProperty.Register("ObjectProperty", typeof(IPropertyBase), typeof(SmartControl), new UIPropertyMetadata(GenerateAndPlace));
        public IPropertyBase ObjectProperty
        {
            get { return (IPropertyBase)GetValue(ObjectPropertyProperty); }
            set { SetValue(ObjectPropertyProperty, value); }
        }

        public static readonly DependencyProperty ShowHiddenProperty = DependencyProperty.Register("ShowHidden", typeof(bool), typeof(SmartControl), new UIPropertyMetadata(ChangeVisibilityHiddenElements));
        public bool ShowHidden
        {
            get { return (bool)GetValue(ShowHiddenProperty); }
            set { SetValue(ShowHiddenProperty, value); }
        }

        public SmartControl()
        {
            InitializeComponent();
        }

        public static void ChangeVisibilityHiddenElements(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var sc = (SmartControl)obj;

            if (sc == null || sc.Content == null)
                return;

            // A value that is not a bool is treated as false.
            var showHidden = (args.NewValue as bool?) ?? false;
            // This expects the layout built by GenerateAndPlace, a ContentControl wrapping a
            // Panel. For any other content nothing changes.
            var panel = (sc.Content as ContentControl)?.Content as Panel;
            if (panel == null || panel.Children == null || panel.Children.Count == 0)
            {
                return;
            }

            foreach (var child in panel.Children)
            {
                _smartGui.OnChangeShowHiddenElements(child as Control, showHidden);
            }
        }

        public static void GenerateAndPlace(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var sc = (SmartControl)obj;

            var newVal = (IPropertyBase)args.NewValue;
            // Only an IProperty can be generated. Any other IPropertyBase is ignored and the
            // previous content stays.
            if (newVal == null || !(newVal is IProperty))
            {
                return;
            }

            string extended = null;
            // Dispatcher processing is suspended while the tree is built and styled, so no layout
            // or render pass sees a half-configured control.
            using (sc.Dispatcher.DisableProcessing())
            {
                var smartGUI = _smartGui.Generate((IProperty)newVal, out extended);
                if (smartGUI is ContentControl)
                {
                    // The inner content is either a Control or a Panel. Each SetVisual overload
                    // returns on null, so only the matching call takes effect.
                    SetVisual(((smartGUI as ContentControl).Content as Control), sc, true);
                    SetVisual((smartGUI as ContentControl).Content as Panel, sc);
                }
                SetVisual(smartGUI, sc, true);
                // The root first takes the panel's margin and then has it cleared. The
                // SmartControl already carries that margin, so keeping it here would apply it
                // twice.
                smartGUI.Margin = new Thickness(0);
                sc.Content = smartGUI;
            }
        }

        //Restrictions:
        //  When controls or containers are nested deeply, it is possible that after the one SetVisual() call for the root control, 
        //  the sizes or positions of the inner elements are wrong or they do not look similar. In that case, extend the method and 
        //  call it recursively for every element in the tree. It has already been done for the Panels with children as in the case 
        //  of ContentControl.
        //  Also, in this particular case, better should be to create a new control derived from ContentControl with its own style.
        private static void SetVisual(Control control, Control place, bool setMargin = true)
        {
            if (control == null)
                return;

            control.Width = place.Width;
            control.MinWidth = place.MinWidth;
            control.MaxWidth = place.MaxWidth;
            if (setMargin)
                control.Margin = place.Margin;
            control.VerticalAlignment = place.VerticalAlignment;
            control.HorizontalAlignment = place.HorizontalAlignment;
            control.FontFamily = place.FontFamily;
            if (place.Style == null)
                return;
            // The style is applied only when its TargetType matches the element or a base of it.
            // WPF rejects a style whose TargetType does not fit the element.
            if (control.GetType() == place.Style.TargetType || control.GetType().IsSubclassOf(place.Style.TargetType))
            {
                control.Style = place.Style;
            }
            if (!setMargin)
                control.Margin = new Thickness(0);
        }

        private static void SetVisual(Panel panel, Control place)
        {
            if (panel == null)
                return;

            panel.Width = place.Width;
            panel.MinWidth = place.MinWidth;
            panel.MaxWidth = place.MaxWidth;
            panel.VerticalAlignment = place.VerticalAlignment;
            panel.HorizontalAlignment = place.HorizontalAlignment;
            if (place.Style == null)
                return;
            if (panel.GetType() == place.Style.TargetType || panel.GetType().IsSubclassOf(place.Style.TargetType))
            {
                panel.Style = place.Style;
            }

            // Only direct Control children are styled. Nested panels and their contents keep their
            // own layout.
            foreach (var ctrl in panel.Children.OfType<Control>())
            {
                SetVisual(ctrl, place, false);
            }
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus moves to the first focusable element inside, so the panel itself never keeps
            // it.
            MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Down));
        }
    }
}
