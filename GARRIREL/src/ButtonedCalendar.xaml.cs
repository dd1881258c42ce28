/*
 * A button paired with a dropdown: clicking btn opens cbox's dropdown, and when cal's dropdown
 * closes, the chosen value is stored as text in date and SelectDate is raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace GARRIREL
{
    /// <summary>
    /// Interaction logic for ButtonedCalendar.xaml
    /// </summary>
    public partial class ButtonedCalendar : UserControl
    {
        private String _textname;
        /// <summary>
        /// The setter also writes the button's Content. The getter returns only the last value
        /// assigned here, not whatever the button currently shows.
        /// </summary>
        public string TextName
        {
            get { return _textname; }
            set
            {
                this._textname = value;
                this.btn.Content = this._textname;
            }
        }

        public ButtonedCalendar()
        {
            InitializeComponent();
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            this.cbox.IsDropDownOpen = true;
        }

        public string date;
        public event EventHandler SelectDate;
        private void cal_DropDownClosed(object sender, RoutedEventArgs e)
        {
            // Convert.ToString turns a null selection into an empty string.
            date = System.Convert.ToString(this.cal.SelectedValue);
            // Raised on every close, whether or not the selection changed; the sender is this
            // control.
            if (SelectDate != null) SelectDate(this, e);
        }

    }
}
