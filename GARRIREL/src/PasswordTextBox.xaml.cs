/*
 * Password entry that shows its text either masked in a PasswordBox (ResultText) or in plain form
 * in a TextBox (VisibleText), as chosen by ShowHidden. An edit in either box goes to TestText,
 * which checks it against RegExpr. When the text passes, TestText writes it through the Password
 * setter into both boxes and the Password dependency property. The _inSet flag keeps the change
 * events raised by that setter from calling TestText again. Each box also remembers a value for
 * Escape to restore, and UpKey reports whether F12 is held down in the masked box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;

namespace GARRIREL
{
    /// <summary>
    /// Interaction logic for PasswordTextBox.xaml
    /// </summary>
    public partial class PasswordTextBox : UserControl
    {
        public static readonly DependencyProperty PasswordProperty =
           DependencyProperty.Register("Password", typeof(string), typeof(PasswordTextBox),
             new FrameworkPropertyMetadata("", OnTextChanged));

        /// <summary>
        /// Holds Key.F12 while F12 is down in the masked box and null otherwise.
        /// </summary>
        public static readonly DependencyProperty UpKeyProperty =
           DependencyProperty.Register("UpKey", typeof(object), typeof(PasswordTextBox),
             new FrameworkPropertyMetadata(null));
        
        public static readonly DependencyProperty ShowHiddenDataProperty  =
            DependencyProperty.Register("ShowHidden", typeof(bool), typeof(PasswordTextBox),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnShowHiddenChanged)));

        /// <summary>
        /// True only while the Password setter runs; TestText returns at once while it is set.
        /// </summary>
        private bool _inSet;

        public PasswordTextBox()
        {
            InitializeComponent();

            OnChangeVisibilityPassword(ShowHidden);
        }

        /// <summary>
        /// Does the same setup as the parameterless constructor, then sets the pattern that
        /// TestText matches against.
        /// </summary>
        public PasswordTextBox(string RegExprPattern)
        {
            InitializeComponent();
            
            OnChangeVisibilityPassword(ShowHidden);
            RegExpr = RegExprPattern;
        }

        public string Password
        {
            get
            {
                return this.GetValue(PasswordProperty) as string;
            }

            // Each target is updated only when it differs, so a value that already matches raises
            // no change event. The order is PasswordBox, then TextBox, then the property. The
            // property callback also reaches TestText, but returns there because _inSet is still
            // true.
            set
            {
                _inSet = true;

                if (ResultText.Password != value)
                {
                    ResultText.Password = value;
                }

                if (VisibleText.Text != value)
                {
                    VisibleText.Text = value;
                }

                if (Password != value)
                {
                    this.SetValue(PasswordProperty, value);
                }

                _inSet = false;
            }
        }

        public object UpKey
        {
            get
            {
                return this.GetValue(UpKeyProperty);
            }
            set
            {
                this.SetValue(UpKeyProperty,  value);
            }
        }


        public bool ShowHidden
        {
            get
            {
                return (bool)this.GetValue(ShowHiddenDataProperty);
            }

            // The boxes switch here, through OnChangeVisibilityPassword, and only when the value
            // actually changes.
            set
            {
                if ((bool)this.GetValue(ShowHiddenDataProperty) != value)
                {
                    this.SetValue(ShowHiddenDataProperty, value);
                    OnChangeVisibilityPassword(ShowHidden);
                }
            }
        }

        /// <summary>
        /// This is the inner box currently shown. The enabled, width and alignment properties below
        /// forward to it alone, so after a switch the other box keeps its earlier values.
        /// </summary>
        public Control VisibleControl
        {
            get
            {
                return ShowHidden ?  (Control)VisibleText : (Control)ResultText;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.VisibleControl.IsEnabled;
            }
            set
            {
                this.VisibleControl.IsEnabled = value;
            }
        }

        public double MinWidth
        {
            get
            {
                return this.VisibleControl.MinWidth;
            }
            set
            {
                this.VisibleControl.MinWidth = value;
            }
        }

        public double MaxWidth
        {
            get
            {
                return this.VisibleControl.MaxWidth;
            }
            set
            {
                this.VisibleControl.MaxWidth = value;
            }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get
            {
                return this.VisibleControl.HorizontalContentAlignment;
            }
            set
            {
                this.VisibleControl.HorizontalContentAlignment = value;                
            }
        }

        private string _regExpr = "";
        public string RegExpr
        {
            get { return _regExpr; }
            set { _regExpr = value; }
        }

        static void OnShowHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisControlInst = d as PasswordTextBox;
            if (thisControlInst == null)
                return;
            bool? newValue = e.NewValue as bool?;
            if (newValue != null)
            {
                if (newValue.HasValue)
                {
                }
            }
        }

        /// <summary>
        /// Fires for any change of Password, including one from a binding. TestText returns early
        /// when the change comes from the setter.
        /// </summary>
        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordTextBox textBox = d as PasswordTextBox;
            if (textBox != null)
            {
                string text = e.NewValue as string;
                textBox.TestText(text);
            }
        }

        /// <summary>
        /// Shows exactly one of the two boxes and hides PopupInfo together with the masked box. It
        /// copies the current Password into the TextBox and moves focus to the shown box.
        /// </summary>
        private void OnChangeVisibilityPassword(bool isVisible)
        {
            ResultText.Visibility = isVisible ? Visibility.Collapsed : Visibility.Visible;
            PopupInfo.Visibility = isVisible ? Visibility.Collapsed : Visibility.Visible;
            VisibleText.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            VisibleText.Text = Password;
            VisibleControl.Focus();
        }

        private void makeRed()
        {
            Brush Red = new SolidColorBrush(Color.FromRgb(255, 128, 128));
            ResultText.Background = Red;
            VisibleText.Background = Red;
        }

        private void makeWhite()
        {
            Brush withe = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            ResultText.Background = withe;
            VisibleText.Background = withe;
        }

        /// <summary>
        /// A text passes when it is null or empty, or when RegExpr matches anywhere in it, since
        /// IsMatch is not anchored. Passing text goes through the setter into both boxes and the
        /// property, on a white background. Failing text turns both boxes red and leaves the
        /// Password property unchanged.
        /// </summary>
        private void TestText(string password)
        {
            if (_inSet) return;

            if (string.IsNullOrEmpty(password)||Regex.IsMatch(password, _regExpr))
            {
                makeWhite();
                Password = password;
            }
            else
            {
                makeRed();
            }
        }

        /// <summary>
        /// Shared by both boxes: the text a box held when it last gained focus with non-empty
        /// content. Escape restores it.
        /// </summary>
        string _prevPassword = "";
        private void ResultText_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ResultText.Password.Length > 0)
                _prevPassword = ResultText.Password;
        }

        private void ResultText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ResultText.Password = _prevPassword;
            }

            if (e.Key == Key.F12)
            {
                UpKey = null;
            }
        }

        /// <summary>
        /// F12 sets UpKey on key down; key up or losing focus clears it.
        /// </summary>
        private void ResultText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12)
            {
                UpKey = e.Key;
            }
        }

        private void ResultText_PasswordChanged(object sender, RoutedEventArgs e)
        {
            TestText(ResultText.Password);
        }

        private void ResultText_LostFocus(object sender, RoutedEventArgs e)
        {
            UpKey = null;
        }

        private void VisibleText_TextChanged(object sender, TextChangedEventArgs e)
        {
            TestText(VisibleText.Text);
        }

        private void VisibleText_GotFocus(object sender, RoutedEventArgs e)
        {
            if (VisibleText.Text.Length > 0)
                _prevPassword = VisibleText.Text;
        }

        private void VisibleText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                VisibleText.Text = _prevPassword;
            }
        }

        /// <summary>
        /// When focus lands on the user control itself, it is passed on to the shown inner box.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.IsFocused)
            {
                VisibleControl.Focus();
            }
        }
    }
}
