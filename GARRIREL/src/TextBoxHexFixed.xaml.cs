/*
 * A hex text box fixed to NumberOfDigits bytes, written as two-digit pairs separated by spaces.
 * Setting NumberOfDigits rebuilds the Mask regular expression and resets TextLastValid to all
 * zeros. Each Text change is checked against Mask and HexStringTools, and text that fully passes
 * is copied to TextLastValid. Escape or losing keyboard focus puts TextLastValid back into Text.
 * The background is red while Text doesn't fully pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Media.Effects;

namespace GARRIREL
{
    /// <summary>
    /// Interaction logic for TextBoxHexFixed.xaml
    /// </summary>
    public partial class TextBoxHexFixed : UserControl
    {
        /// <summary>
        /// The default of 1 doesn't run UpdateNumberOfDigits, so Mask keeps its empty default until
        /// NumberOfDigits is set.
        /// </summary>
        public static DependencyProperty NumberOfDigitsProperty =
            DependencyProperty.Register("NumberOfDigits", 
            typeof(int), typeof(TextBoxHexFixed), 
            new FrameworkPropertyMetadata(1, UpdateNumberOfDigits));

        /// <summary>
        /// TextLastValid starts at "00", the zero value for one byte.
        /// </summary>
        public static DependencyProperty TextLastValidProperty =
            DependencyProperty.Register("TextLastValid", typeof(string), typeof(TextBoxHexFixed), new
                FrameworkPropertyMetadata("00", UpdateTextLastValid));

        public static DependencyProperty TextProperty = 
            DependencyProperty.Register("Text", typeof(string), typeof(TextBoxHexFixed), new 
            FrameworkPropertyMetadata("", OnTextUpdate));

        public static DependencyProperty MaskProperty =
            DependencyProperty.Register("Mask", typeof(string), typeof(TextBoxHexFixed), new FrameworkPropertyMetadata(""));


        /// <summary>
        /// Last accepted text. A change equal to it returns at once, and a rejected change is
        /// replaced by it.
        /// </summary>
        private string _textLastWorking = string.Empty;
  
        /// <summary>
        /// Text matching Mask is taken as is. Other text must pass TestAndFixTextSymbolsMasked,
        /// which may rewrite it, or it is reverted and shown red.
        /// </summary>
        private static void OnTextUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBoxHexFixed ctrl = d as TextBoxHexFixed;

            var txt = ctrl.Text;

            if (txt == null)
                return;

            if (txt == ctrl._textLastWorking)
                return;

            if (!HexStringTools.CheckMask(ctrl.Mask, txt))
            {
                if (!HexStringTools.TestAndFixTextSymbolsMasked(ref txt))
                {
                    // This assignment re-enters the callback, which returns early because the
                    // value equals _textLastWorking.
                    ctrl.Text = ctrl._textLastWorking;
                    ctrl.MakeRed();
                    return;
                }
            }

            // Stored before the write-back below, so the nested callback that write triggers stops
            // at the equality check.
            ctrl._textLastWorking = txt;

            if (txt != ctrl.Text)
                ctrl.Text = txt;

            // Only complete text that also matches Mask becomes TextLastValid; partial input stays
            // in Text, shown red.
            if (HexStringTools.TestAndFixTextSymbols(ref txt) && HexStringTools.TestTextComplete(txt) && HexStringTools.CheckMask(ctrl.Mask, txt))
            {
                ctrl.MakeWhite();
                ctrl.SetValue(TextLastValidProperty, txt);
            }
            else
            {
                ctrl.MakeRed();
            }
          
        }

        /// <summary>
        /// Accepts a new value only when it passes all three checks, then mirrors it into Text.
        /// Otherwise the old value is set back, which re-runs this callback with that value.
        /// </summary>
        private static void UpdateTextLastValid(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

            TextBoxHexFixed ctrl = sender as TextBoxHexFixed;
            var txt = e.NewValue as string;

            if (txt == null)
                return;

            if (HexStringTools.TestAndFixTextSymbols(ref txt)
                 && HexStringTools.TestTextComplete(txt)
                 && HexStringTools.CheckMask(ctrl.Mask, txt))
            {
                if (ctrl.TextLastValid != txt)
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

        /// <summary>
        /// A null or a count below 1 is reverted by setting the old value again, so setting 0
        /// leaves the previous count in place.
        /// </summary>
        private static void UpdateNumberOfDigits(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                sender.SetValue(NumberOfDigitsProperty, e.OldValue);
                return;
            }

            var newnd = (int)e.NewValue;

            if (newnd < 1)
            {
                sender.SetValue(NumberOfDigitsProperty, e.OldValue);
                return;
            }

            ModifyMask(sender as TextBoxHexFixed, newnd);
        }

        /// <summary>
        /// Each byte adds two hex classes and a "\s" to the mask, and "00 " to the zero value. The
        /// trailing "\s" and space are then cut, so nDigits = 2 gives a mask of two hex pairs
        /// separated by "\s", and "00 00".
        /// </summary>
        private static void ModifyMask(TextBoxHexFixed sender, int nDigits)
        {
            StringBuilder regExp = new StringBuilder();
            regExp.Append("^");
            StringBuilder basicValue = new StringBuilder();

            string prevText = sender.viewText.Text;
            for (int i = 0; i < nDigits; i++)
            {    
                regExp.Append("[0-9A-Fa-f][0-9A-Fa-f]\\s");
                basicValue.Append("00 ");
            }

            regExp.Remove(regExp.Length - 2, 2);
            basicValue.Remove(basicValue.Length - 1, 1);
            regExp.Append("$");

            // The box is cleared before Mask changes. Afterwards the previous text is put back,
            // cut to at most the length of the mask string.
            sender.viewText.Text = "";
            sender.Mask = regExp.ToString();
            // SetValue runs UpdateTextLastValid, which pushes the zero value into Text when it
            // passes the new mask.
            sender.SetValue(TextLastValidProperty, basicValue.ToString());

            sender.viewText.Text = new string(prevText.ToCharArray(0, Math.Min(regExp.Length, prevText.Length)));
        }


        public TextBoxHexFixed()
        {
            InitializeComponent();
            this.Text = string.Empty;
        }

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
        /// Количество байт
        /// </summary>
        /// 
        public int NumberOfDigits
        {
            get
            {
                return (int)this.GetValue(NumberOfDigitsProperty);
            }
            set
            {
                this.SetValue(NumberOfDigitsProperty, value);
            }
        }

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
            get
            {
                return this.GetValue(TextProperty) as string;
            }
            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        public string Mask
        {
            get
            {
                return this.GetValue(MaskProperty) as string;
            }
            set
            {
                this.SetValue(MaskProperty, value);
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
            // Blocks input once Text reaches n pairs plus n−1 separators, e.g. 8 characters for n
            // = 3.
            if (this.Text.Length >= NumberOfDigits*2 + NumberOfDigits - 1)
            {
                e.Handled = true;
                return;
            }

            // The anchored pattern lets only a single hex character through per input event.
            if (!Regex.IsMatch(e.Text, "^[0-9a-fA-F]$"))
            {
                 e.Handled = true;
                return;
            }

        }

        private void ResultText_LostFocus(object sender, RoutedEventArgs e)
        {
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

        private void ViewText_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Leaving the box reverts Text to the last fully valid value, dropping partial input.
            Text = TextLastValid;
        }
    }
}
