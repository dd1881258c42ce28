/*
 * Hex-only password entry built on an inner PasswordBox (viewText), with two string dependency
 * properties: Password, the current text, and TextLastValid, the last text that passed both
 * HexStringTools checks. Typed characters are filtered first. viewText's PasswordChanged then
 * copies the text into Password, whose callback runs the symbol test, rolls back rejected text and
 * publishes complete text to TextLastValid. Writing TextLastValid from outside runs the same tests
 * and pushes the accepted value back into the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;

namespace GARRIREL
{
    /// <summary>
    /// Interaction logic for PasswordHexTextBox.xaml
    /// </summary>
    public partial class PasswordHexTextBox : UserControl
    {
        public string TextLastValid
        {
            get { return this.GetValue(TextLastValidProperty) as string; }
            set { this.SetValue(TextLastValidProperty, value); }
        }

        /// <summary>
        /// Reads the dependency property but writes the inner PasswordBox, so a set reaches
        /// the property through the PasswordChanged handler.
        /// </summary>
        public string Password
        {
            get { return this.GetValue(TextProperty) as string; }
            
            set { viewText.Password = value; }
        }

        public static DependencyProperty TextProperty =
          DependencyProperty.Register("Password", typeof(string), typeof(PasswordHexTextBox),
            new FrameworkPropertyMetadata("", OnTextUpdate));

        public static DependencyProperty TextLastValidProperty =
          DependencyProperty.Register("TextLastValid", typeof(string), typeof(PasswordHexTextBox),
            new FrameworkPropertyMetadata("", OnTextLastValidUpdate));



        /// <summary>
        /// Last text that passed TestAndFixTextSymbols, used to roll back a rejected edit. It stays
        /// null until a first text passes.
        /// </summary>
        private string _textLastWorking;
        /// <summary>
        /// Runs on every change of the Password property. Text that fails the symbol test is
        /// replaced by _textLastWorking, and writing viewText raises PasswordChanged again, so this
        /// callback re-enters with the old text. Text that passes may have been altered through the
        /// ref argument, and it is written back before the completeness check.
        /// </summary>
        private static void OnTextUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordHexTextBox textBox = d as PasswordHexTextBox;
            string textNew = textBox.Password;
            
            if(HexStringTools.TestAndFixTextSymbols(ref textNew))
            {
                textBox._textLastWorking = textNew;
                textBox.SetValue(PasswordHexTextBox.TextProperty, textNew);
            }
            else
            {
                textBox.Password = textBox._textLastWorking;
                return;
            }

            // Only complete text reaches TextLastValid and turns the box white. Incomplete text
            // leaves TextLastValid at its previous value.
            if (HexStringTools.TestTextComplete (textNew))
            {
                textBox.MakeWhite();
                textBox.TextLastValid = textNew;
            }
            else
            { 
                if(!textBox.viewText.IsFocused)
                {//Текст может быть не полным при вводе
                    textBox.MakeRed();
                }
            }
        }

        /// <summary>
        /// A value that fails either check is replaced by the old value, which fires this callback
        /// again with that old value. A value that passes is stored in its fixed form if the test
        /// altered it. It is copied into the box only when it differs, which stops the two
        /// properties from updating each other endlessly.
        /// </summary>
        private static void OnTextLastValidUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordHexTextBox textBox = d as PasswordHexTextBox;
            string textNew = e.NewValue as string ;
            
            if(HexStringTools.TestAndFixTextSymbols(ref textNew) &&
            HexStringTools.TestTextComplete (textNew))
            {
                if (textNew != textBox.TextLastValid)
                    textBox.TextLastValid = textNew;

                if (textBox.Password != textNew)
                    textBox.Password = textNew;
            }
            else
                textBox.TextLastValid = e.OldValue as string ;
        }

        public double MinWidth
        {
            get { return viewText.MinWidth; }
            set { viewText.MinWidth = value; }
        }

        public double MaxWidth
        {
            get { return viewText.MaxWidth; }
            set { viewText.MaxWidth = value; }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return viewText.HorizontalContentAlignment; }
            set { viewText.HorizontalContentAlignment = value; }
        }

        public PasswordHexTextBox()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because viewText exists only from then on.
            Password = string.Empty;
        }

        private void MakeRed()
        {
        	Brush red = new SolidColorBrush(Color.FromRgb(255,128,128));
            viewText.Background = red;
        }

        private void MakeWhite()
        {
        	Brush withe = new SolidColorBrush(Color.FromRgb(255,255,255));
            viewText.Background = withe;
        }

        private void ResultText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Cancels the input unless it contains a hex digit. IsMatch is unanchored, so one hex
            // character anywhere in e.Text is enough.
            e.Handled = !Regex.IsMatch(e.Text, "[0-9a-fA-F]");
        }

        private void ResultText_LostFocus(object sender, RoutedEventArgs e)
        {
            // Collapses each run of whitespace to one space, so "ab  cd" becomes "ab cd". The box
            // turns white only if the result equals TextLastValid.
            Password = Regex.Replace(Password, @"\s+", " ");
            if (Password == TextLastValid)
            {
                MakeWhite();
            }
            else
            {
                MakeRed();
            }
        }

        /// <summary>
        /// Escape drops the current edit by loading TextLastValid back into the box.
        /// </summary>
        private void viewText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        	//Escape
            if(e.Key == Key.Escape)
                Password = TextLastValid;
        }

        private void viewText_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Carries user input into the Password property and starts the OnTextUpdate chain.
            SetValue(TextProperty, viewText.Password);
        }
    }
}
