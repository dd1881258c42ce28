/*
 * A hex-digit text box control. Typed input is limited to hex characters, and each change of Text
 * is passed through HexStringTools. TextLastValid holds the last text that
 * HexStringTools.TestTextComplete accepted. Text and TextLastValid update each other through their
 * change callbacks. Escape or losing keyboard focus puts TextLastValid back into the box, so
 * incomplete text doesn't stay once the user leaves. The background turns white for complete text
 * and red otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Media.Effects;

namespace GARRIREL
{
    /// <summary>
    /// Interaction logic for TextBoxHex.xaml
    /// </summary>
    public partial class TextBoxHex : UserControl
    {
        public static DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBoxHex), 
            new FrameworkPropertyMetadata("", OnTextUpdate));

        public static DependencyProperty TextLastValidProperty =
            DependencyProperty.Register("TextLastValid", typeof(string), typeof(TextBoxHex), new
                FrameworkPropertyMetadata("", OnTextLastValidUpdate));


        public bool IsReadOnly
        {
            get
            {
                return viewText.IsReadOnly;
            }
            set
            {
                viewText.IsReadOnly = value;
            }
        }

        /// <summary>
        /// Last text that passed TestAndFixTextSymbols; a later change that fails the check is
        /// replaced by it.
        /// </summary>
        private string _textLastWorking;

        /// <summary>
        /// Последнее рабочее состояние
        /// </summary>

        public string TextLastValid
        {
            get
            {
                return this.GetValue(TextLastValidProperty) as string;
            }
            set
            {
                this.SetValue(TextLastValidProperty, value);
            }
        }

        public string Text
        {
            get { return this.GetValue(TextProperty) as string; }
            set
            {
                viewText.Text = value;
            }
        }

        /// <summary>
        /// Runs on every Text change. Text failing TestAndFixTextSymbols is replaced by
        /// _textLastWorking and handling stops. Otherwise the possibly fixed text is stored and,
        /// when complete, copied to TextLastValid. Incomplete text turns red only while the box
        /// lacks focus, so input isn't flagged mid-entry.
        /// </summary>
        private static void OnTextUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBoxHex ctrl = d as TextBoxHex;
            var txt = ctrl.Text;

            if (HexStringTools.TestAndFixTextSymbols(ref txt))
            {
                ctrl._textLastWorking = txt;
                // Writing the fixed text back re-enters this callback only if it differs, since
                // WPF skips the callback when the value is unchanged.
                ctrl.SetValue(TextProperty, txt);
            }
            else
            {
                ctrl.Text = ctrl._textLastWorking;
                return;
            }

            if (HexStringTools.TestTextComplete(txt))
            {
                ctrl.MakeWhite();
                ctrl.TextLastValid = txt;
            }
            else
            {
                if (!ctrl.viewText.IsFocused)
                    ctrl.MakeRed();
            }

        }
      

        /// <summary>
        /// Accepts a new TextLastValid only when it passes both checks, then mirrors it into Text.
        /// Otherwise the old value is set back, which runs this callback once more with that old
        /// value.
        /// </summary>
        private static void OnTextLastValidUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as TextBoxHex;
            var txt = e.NewValue as string;

            if (HexStringTools.TestAndFixTextSymbols(ref txt) && HexStringTools.TestTextComplete(txt))
            {
                if (txt != ctrl.TextLastValid)
                {
                    ctrl.TextLastValid = txt;
                }

                if (ctrl.Text != txt)
                {
                    ctrl.Text = txt;
                }
            }
            else
            {
                ctrl.TextLastValid = e.OldValue as string;
            }
        }


        public TextBoxHex()
        {
            InitializeComponent();
            this.Text = string.Empty;
        }

        /// <summary>
        /// These forward to the inner text box, so MinWidth, MaxWidth and
        /// HorizontalContentAlignment set through these members size and align viewText rather than
        /// the user control.
        /// </summary>
        public double MinWidth
        {
            get
            {
                return this.viewText.MinWidth;
            }
            set
            {
                this.viewText.MinWidth = value;
            }
        }

        public double MaxWidth
        {
            get
            {
                return this.viewText.MaxWidth;
            }
            set
            {
                this.viewText.MaxWidth = value;
            }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get
            {
                return this.viewText.HorizontalContentAlignment;
            }
            set
            {
                this.viewText.HorizontalContentAlignment = value;
            }
        }


        #region User Logic

        private void MakeRed()
        {
            var b = new SolidColorBrush(Color.FromRgb(255, 128, 128));
            this.viewText.Background = b;
        }

        private void MakeWhite()
        {
            var b = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            this.viewText.Background = b;
        }



        private void ResultText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects a piece of typed text unless it contains at least one hex digit; the pattern
            // isn't anchored, so it doesn't require every character to be hex.
            e.Handled = !Regex.IsMatch(e.Text, @"[0-9a-fA-F]");
        }

        private void ResultText_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs of whitespace collapse to one space before the comparison, so "0A  0B" is
            // compared as "0A 0B".
            this.Text = Regex.Replace(this.Text, @"\s+", " ");
            if (this.Text == TextLastValid)
                this.MakeWhite();
            else
                this.MakeRed();

        }
        #endregion

        private void viewText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Text = TextLastValid;
            }
        }

        private void viewText_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Leaving the box always reverts to TextLastValid, discarding incomplete input.
        /// </summary>
        private void ViewText_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Text = TextLastValid;
        }
    }
}
