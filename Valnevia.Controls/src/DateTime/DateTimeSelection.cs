namespace Valnevia.Controls.DateTime
{
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Date and time entry: a date picker for the day and a box for the time of day (HH:mm:ss), both
    /// kept in step with the DateTime property.
    /// </summary>
    public class DateTimeSelection : UserControl
    {
        private const string TimeFormat = "HH:mm:ss";

        public static readonly DependencyProperty DateTimeProperty =
            DependencyProperty.Register("DateTime", typeof(System.DateTime), typeof(DateTimeSelection),
                new FrameworkPropertyMetadata(System.DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDateTimeChanged));

        private readonly DatePicker _date;
        private readonly TextBox _time;
        private bool _updating;

        public DateTimeSelection()
        {
            _date = new DatePicker { Margin = new Thickness(0, 0, 4, 0) };
            _time = new TextBox { MinWidth = 64, VerticalContentAlignment = VerticalAlignment.Center };
            _date.SelectedDateChanged += (s, e) => ReadParts();
            _time.LostFocus += (s, e) => ReadParts();

            var panel = new DockPanel();
            DockPanel.SetDock(_date, Dock.Left);
            panel.Children.Add(_date);
            panel.Children.Add(_time);
            Content = panel;
            ShowParts();
        }

        public System.DateTime DateTime
        {
            get { return (System.DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        /// <summary>Forbids editing; the value stays visible.</summary>
        public void SetReadOnly()
        {
            _date.IsEnabled = false;
            _time.IsReadOnly = true;
        }

        public void UnsetReadOnly()
        {
            _date.IsEnabled = true;
            _time.IsReadOnly = false;
        }

        public override string ToString()
        {
            return DateTime.ToString(CultureInfo.CurrentCulture);
        }

        private static void OnDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DateTimeSelection)d).ShowParts();
        }

        private void ShowParts()
        {
            if (_updating) return;
            _updating = true;
            _date.SelectedDate = DateTime.Date;
            _time.Text = DateTime.ToString(TimeFormat, CultureInfo.InvariantCulture);
            _updating = false;
        }

        /// <summary>
        /// Joins the picked day and the typed time; a time that does not parse is put back to the
        /// current one.
        /// </summary>
        private void ReadParts()
        {
            if (_updating) return;
            var day = _date.SelectedDate ?? DateTime.Date;
            System.DateTime time;
            if (!System.DateTime.TryParseExact(_time.Text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                ShowParts();
                return;
            }
            DateTime = day.Date + time.TimeOfDay;
        }
    }
}
