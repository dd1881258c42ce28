/*
 * Wraps a Telerik RadBusyIndicator together with a button (TtButton) whose tooltip panel
 * (ToolTipMain) shows a caption (TtButtonTitle). The control's own ProgressValue, IsBusy and
 * BusyContent dependency properties are bound one way into the indicator, so callers set them here
 * and not on the indicator. Many inherited layout and appearance properties are hidden with new
 * and forwarded to the indicator or to OwnerGrid. Opening the tooltip dims the indicator and
 * copies its caption and font into the title, and closing it restores the opacity saved at
 * construction. Clicks on the button are re-raised as this control's Click event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using Telerik.Windows.Controls;

namespace GARRIREL
{
    /// <summary>
    /// Interaction logic for RoundSmartProgressBar.xaml
    /// </summary>
    public partial class RoundSmartProgressBar : UserControl
    {
        /// <summary>
        /// InitializeComponent must come first, because the bindings and the saved opacity read
        /// named elements that exist only after it.
        /// </summary>
        public RoundSmartProgressBar()
        {
            InitializeComponent();
            BindInit();
            SetDefaultToolTipMainParam();
        }

        public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register("ProgressValue", typeof(double), typeof(RoundSmartProgressBar),
    new PropertyMetadata(100.0));

        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(Boolean), typeof(RoundSmartProgressBar),
        new PropertyMetadata(false));

        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register("BusyContent", typeof(Object), typeof(RoundSmartProgressBar),
        new PropertyMetadata("Выполнение..."));

        /// <summary>
        /// Registered under the name DataContext on this type. The DataContext property below
        /// stores the value here as well as in the inherited one.
        /// </summary>
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(Object), typeof(RoundSmartProgressBar),
        new PropertyMetadata(null));

        #region === Get&Set Property ===

        /// <summary>
        /// The getter and the setter use this control's dependency property, which reaches the
        /// indicator through its binding.
        /// </summary>
        public Boolean IsBusy
        {
            // Convert.ToBoolean accepts a bool or strings such as "true"; a FormatException gives
            // false.
            get { return ConvertStringToBool(this.GetValue(IsBusyProperty)); }
            set { this.SetValue(IsBusyProperty, value); }
        }

        public double ProgressValue
        {
            get { return ConvertStringToDouble(this.GetValue(ProgressValueProperty)); }
            // Writes the dependency property, which reaches the indicator through its binding.
            set { this.SetValue(ProgressValueProperty, value); }
        }

        /// <summary>
        /// Expects a non-null value, since ToString is called on it before it is stored. The title
        /// text is set directly here, and the indicator receives the value through its binding.
        /// </summary>
        public Object BusyContent
        {
            get { return this.GetValue(BusyContentProperty); }
            set { 
                TtButtonTitle.Text = value.ToString(); 
                this.SetValue(BusyContentProperty, value); 
            }
        }

        /// <summary>
        /// Hides the inherited DataContext. The value is stored here, passed to the inherited
        /// DataContext and given to the caption panel.
        /// </summary>
        public Object DataContext
        {
            get { return this.GetValue(DataContextProperty); }
            set
            {
                this.SetValue(DataContextProperty, value);
                base.DataContext = value;
                ToolTipMain.DataContext = value;
            }
        }

        /// <summary>
        /// Reads and writes the indicator's Visibility, not the user control's own.
        /// </summary>
        public new Visibility Visibility
        {
            get { return Busyindicator.Visibility; }
            set { Busyindicator.Visibility = value; }
        }

        public new Thickness Margin
        {
            get { return Busyindicator.Margin; }
            set { Busyindicator.Margin = value; }
        }

        public new FontWeight FontWeight
        {
            get { return Busyindicator.FontWeight; }
            set { Busyindicator.FontWeight = value; }
        }

        public new bool IsIndeterminate
        {
            get { return Busyindicator.IsIndeterminate; }
            set { Busyindicator.IsIndeterminate = value; }
        }

        public new TimeSpan DisplayAfter
        {
            get { return Busyindicator.DisplayAfter; }
            set { Busyindicator.DisplayAfter = value; }
        }

        /// <summary>
        /// Exposes the named parts so callers can reach them directly. Assigning one replaces only
        /// the field reference, not the element in the visual tree.
        /// </summary>
        public new Button RadButton_TtButton
        {
            get { return TtButton; }
            set { this.TtButton = value; }
        }

        public new RadBusyIndicator RadBusyIndicator_Busyindicator
        {
            get { return Busyindicator; }
            set { this.Busyindicator = value; }
        }

        public new StackPanel ToolTip_ToolTipMain
        {
            get { return ToolTipMain; }
            set { this.ToolTipMain = value; }
        }
        public new TextBlock TextBlock_TtButtonTitle
        {
            get { return TtButtonTitle; }
            set { this.TtButtonTitle = value; }
        }

        /// <summary>
        /// Sets the title and the indicator together. SaveOpacity is not changed here, so closing
        /// the tooltip returns the indicator to the opacity read at construction.
        /// </summary>
        public new double BusyindicatorOpacity
        {
            get { return Busyindicator.Opacity; }
            set 
            { 
                this.TtButtonTitle.Opacity = value;
                this.Busyindicator.Opacity = value; 
            }
        }

        public new double ToolTipMainOpacity
        {
            get { return ToolTipMain.Opacity; }
            set { ToolTipMain.Opacity = value; }
        }

        public new double ButtonOpacity
        {
            get { return TtButton.Opacity; }
            set { TtButton.Opacity = value; }
        }

        public new Object ButtonContent
        {
            get { return TtButton.Content; }
            set { TtButton.Content = value; }
        }

        public new Point RenderTransformOrigin
        {
            get { return Busyindicator.RenderTransformOrigin; }
            set { Busyindicator.RenderTransformOrigin = value; }
        }


        /// <summary>
        /// From here on, the enabled, size and alignment properties go to OwnerGrid. Note that
        /// HorizontalContentAlignment sets the grid's HorizontalAlignment.
        /// </summary>
        public new bool IsEnabled
        {
            get { return OwnerGrid.IsEnabled; }
            set { OwnerGrid.IsEnabled = value; }
        }

        public new double MinWidth
        {
            get { return OwnerGrid.MinWidth; }
            set { OwnerGrid.MinWidth = value; }
        }

        public new double MaxWidth
        {
            get { return OwnerGrid.MaxWidth; }
            set { OwnerGrid.MaxWidth = value; }
        }

        public new double MinHeight
        {
            get { return OwnerGrid.MinHeight; }
            set { OwnerGrid.MinHeight = value; }
        }

        public new double MaxHeight
        {
            get { return OwnerGrid.MaxHeight; }
            set { OwnerGrid.MaxHeight = value; }
        }

        public new double Width
        {
            get { return OwnerGrid.Width; }
            set { OwnerGrid.Width = value; }
        }

        public new double Height
        {
            get { return OwnerGrid.Height; }
            set { OwnerGrid.Height = value; }
        }

        public new HorizontalAlignment HorizontalContentAlignment
        {
            get { return OwnerGrid.HorizontalAlignment; }
            set { OwnerGrid.HorizontalAlignment = value; }
        }

        public new VerticalAlignment VerticalAlignment
        {
            get { return OwnerGrid.VerticalAlignment; }
            set { OwnerGrid.VerticalAlignment = value; }
        }

        #endregion

        private double ConvertStringToDouble(Object value)
        {
            double sDouble;
            try
            {
                sDouble = System.Convert.ToDouble(value);
            }
            catch (System.FormatException)
            {
                return 0;
            }
            return sDouble;
        }

        private Boolean ConvertStringToBool(Object value)
        {
            bool sBool;
            try
            {
                sBool = System.Convert.ToBoolean(value);
            }
            catch (System.FormatException)
            {
                return false;
            }
            return sBool;
        }




        /// <summary>
        /// Copies the indicator's caption and font into the tooltip title; a null BusyContent gives
        /// an empty title. Opacity is copied too, so when called from ToolTipMain_Opened the title
        /// takes the dimmed value.
        /// </summary>
        private void SetParamProppertyTtButtonTitle()
        {
            TtButtonTitle.Text = (Busyindicator.BusyContent != null) ? Busyindicator.BusyContent.ToString() : string.Empty;
            TtButtonTitle.FontFamily = Busyindicator.FontFamily;
            TtButtonTitle.FontSize = Busyindicator.FontSize;
            TtButtonTitle.FontStyle = Busyindicator.FontStyle;
            TtButtonTitle.Foreground = Busyindicator.Foreground;
            TtButtonTitle.FontStretch = Busyindicator.FontStretch;
            TtButtonTitle.Opacity = Busyindicator.Opacity;
            TtButtonTitle.FontWeight = Busyindicator.FontWeight;
        }

        private double saveOpacity;

        /// <summary>
        /// Captures the indicator's opacity after InitializeComponent, meaning the value set in
        /// XAML, as the level to dim from and restore to.
        /// </summary>
        private void SetDefaultToolTipMainParam()
        {
            saveOpacity = Busyindicator.Opacity;
        }

        /// <summary>
        /// Each binding has this control as Source and is OneWay. The indicator therefore follows
        /// ProgressValue, IsBusy and BusyContent set here, while changes made directly on the
        /// indicator are not copied back.
        /// </summary>
        private void BindInit()
        {
            Binding bnd_radBusyIndicator_Busyindicator_ProgressValue = new Binding("ProgressValue")
            {
                Mode = BindingMode.OneWay,
                Source = this
            };
            this.Busyindicator.SetBinding(RadBusyIndicator.ProgressValueProperty, bnd_radBusyIndicator_Busyindicator_ProgressValue);

            Binding bnd_radBusyIndicator_Busyindicator_IsBusy = new Binding("IsBusy")
            {
                Mode = BindingMode.OneWay,
                Source = this
            };
            this.Busyindicator.SetBinding(RadBusyIndicator.IsBusyProperty, bnd_radBusyIndicator_Busyindicator_IsBusy);

            Binding bnd_radBusyIndicator_Busyindicator_BusyContent = new Binding("BusyContent")
            {
                Mode = BindingMode.OneWay,
                Source = this
            };
            this.Busyindicator.SetBinding(RadBusyIndicator.BusyContentProperty, bnd_radBusyIndicator_Busyindicator_BusyContent);
        }

        public delegate void SampleEventHandler(object sender, RoutedEventArgs e);

        public event SampleEventHandler Click;

        /// <summary>
        /// Copies the delegate before the null check, then raises Click with this control as sender
        /// instead of the button.
        /// </summary>
        private void TtButton_Click(object sender, RoutedEventArgs e)
        {
            SampleEventHandler handler = Click;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #region === Hander ===

        private double SaveOpacity { get { return saveOpacity; } set { saveOpacity = value; } }

        private void ToolTipMain_Opened(object sender, RoutedEventArgs e)
        {
            ToolTipMain.Visibility = Visibility.Visible;

            // Dims to 65% of the saved opacity: a saved 1.0 gives 0.65, and a saved 0.8 gives
            // 0.52. The title then picks up that dimmed value in the next call.
            Busyindicator.Opacity = SaveOpacity - (SaveOpacity * 0.35);
            SetParamProppertyTtButtonTitle();
        }

        private void ToolTipMain_Closed(object sender, RoutedEventArgs e)
        {
            // Hides the panel again and returns the indicator to the undimmed saved level.
            ToolTipMain.Visibility = Visibility.Collapsed;

            Busyindicator.Opacity = SaveOpacity;
        }

        #endregion
    }
}
