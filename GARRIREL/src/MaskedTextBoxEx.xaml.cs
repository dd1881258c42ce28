/*
 * Wraps an inner editor named viewText, forwarding its read-only flag, mask, width limits and
 * content alignment, and colouring its background by its error state when focus leaves it. Text
 * keeps its own copy in _text. In password mode, SetView pushes that copy, or an assigned
 * Password, into the editor, and each edit in the editor re-applies the stored Text through the
 * same path.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GARRIREL
{
    /// <summary>
    /// Interaction logic for MaskedTextBoxEx.xaml
    /// </summary>
    public partial class MaskedTextBoxEx : UserControl
    {
        /// <summary>
        /// Registered with "" defaults. The Text and Mask wrappers below use _text and the inner
        /// editor instead, and only Password goes through GetValue and SetValue.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MaskedTextBoxEx), new PropertyMetadata(""));
        public static DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(MaskedTextBoxEx), new PropertyMetadata(""));
        public static DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(MaskedTextBoxEx), new PropertyMetadata(""));

        /// <summary>
        /// Starts as null, so Text returns null until it is first assigned.
        /// </summary>
        private string _text;

        public bool IsReadOnly
        {
            get { return this.viewText.IsReadOnly; }
            set { this.viewText.IsReadOnly = value; }
        }

        public string Mask
        {
            get { return this.viewText.Mask; }
            set { this.viewText.Mask = value; }
        }

        /// <summary>
        /// These hide the inherited members of the same name. Code holding a MaskedTextBoxEx
        /// reference therefore sizes and aligns the inner editor, while the outer control's own
        /// values stay unchanged.
        /// </summary>
        public double MinWidth
        {
            get { return this.viewText.MinWidth; }
            set { this.viewText.MinWidth = value; }
        }

        public double MaxWidth
        {
            get { return this.viewText.MaxWidth; }
            set { this.viewText.MaxWidth = value; }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return this.viewText.HorizontalContentAlignment; }
            set { this.viewText.HorizontalContentAlignment = value; }
        }

        public string Text
        {
            get { return this._text; }
            set
            {
                this._text = value;
                SetView(this._text);
            }
        }

        public MaskedTextBoxEx()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read by SetView on each call. Changing it does not refresh the editor by itself.
        /// </summary>
        public bool IsPassword { get; set; }

        public string Password
        {
            get { return GetValue(PasswordProperty) as string; }
            set
            {
                // The value lands in PasswordProperty, and SetView then mirrors it into the editor
                // only in password mode.
                SetValue(PasswordProperty, value);
                makeText(value);
                SetView(value);
            }
        }

        void MakeRed()
        {
            Brush brush = new SolidColorBrush(Color.FromRgb(255, 128, 128));
            this.viewText.Background = brush;
        }

        void MakeWhite()
        {
            Brush brush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            this.viewText.Background = brush;
        }

        /// <summary>
        /// The background turns pink while the editor reports an error and white otherwise. It is
        /// checked only on focus loss.
        /// </summary>
        void makeColor()
        {
            if (!this.viewText.HasError)
                MakeWhite();
            else
                MakeRed();
        }

        /// <summary>
        /// Colouring runs only here, so an error fixed while the editor keeps focus stays pink
        /// until focus leaves again.
        /// </summary>
        private void viewText_LostFocus(object sender, RoutedEventArgs e)
        {
            makeColor();
        }

        private void makeText(string text)
        {
        }

        /// <summary>
        /// The view is pushed back only in password mode, and only when it differs from the given
        /// text.
        /// </summary>
        private void SetView(string text)
        {
            // Comparing first stops the write, and the TextChanged it raises, when the editor
            // already shows the text.
            if((text != viewText.Text) && IsPassword)
                this.viewText.Text = text;
        }

        /// <summary>
        /// Re-assigning Text routes the change through SetView.
        /// </summary>
        private void viewText_TextChanged(object sender, TextChangedEventArgs e)
        {
            makeText(this.viewText.Text);
            // In password mode, this writes the last assigned Text back over the edit. The nested
            // TextChanged raised by that write finds the two values equal in SetView and stops.
            // Outside password mode, nothing is written.
            this.Text = this._text;
        }
    }
}
