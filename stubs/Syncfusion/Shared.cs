// Stand-in for Syncfusion WPF (Shared, Input): the numeric UpDown, the masked edit box and the focus
// helper attached property used in the grid's cell templates.
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Shared
{
    /// <summary>A number kept between MinValue and MaxValue and rounded to NumberDecimalDigits.</summary>
    public class UpDown : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(UpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(UpDown), new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(UpDown), new PropertyMetadata(double.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty NumberDecimalDigitsProperty =
            DependencyProperty.Register("NumberDecimalDigits", typeof(int), typeof(UpDown), new PropertyMetadata(-1, OnRangeChanged));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public int NumberDecimalDigits
        {
            get { return (int)GetValue(NumberDecimalDigitsProperty); }
            set { SetValue(NumberDecimalDigitsProperty, value); }
        }

        public double AnimationSpeed { get; set; }
        public bool AllowEdit { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public TextAlignment TextAlignment { get; set; }

        /// <summary>Selects the text of the editing box of the template, if there is one.</summary>
        public void SelectAll()
        {
            if (Template?.FindName("PART_TextBox", this) is TextBox box) box.SelectAll();
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var upDown = (UpDown)d;
            var value = baseValue as double?;
            if (!value.HasValue) return null;
            var v = Math.Max(upDown.MinValue, Math.Min(upDown.MaxValue, value.Value));
            if (upDown.NumberDecimalDigits >= 0 && upDown.NumberDecimalDigits <= 15)
                v = Math.Round(v, upDown.NumberDecimalDigits);
            return v;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }

    public static class FocusManagerHelper
    {
        public static readonly DependencyProperty FocusedElementProperty =
            DependencyProperty.RegisterAttached("FocusedElement", typeof(bool), typeof(FocusManagerHelper),
                new PropertyMetadata(false, OnFocusedElementChanged));

        public static bool GetFocusedElement(DependencyObject element)
        {
            return (bool)element.GetValue(FocusedElementProperty);
        }

        public static void SetFocusedElement(DependencyObject element, bool value)
        {
            element.SetValue(FocusedElementProperty, value);
        }

        /// <summary>An element marked true takes the keyboard focus once it is loaded.</summary>
        private static void OnFocusedElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element) || !(bool)e.NewValue) return;
            if (element.IsLoaded) element.Focus();
            else element.Loaded += (s, a) => element.Focus();
        }
    }
}

namespace Syncfusion.Windows.Controls.Input
{
    /// <summary>A text box whose text must match its Mask (a regular expression); HasError tells when it does not.</summary>
    public class SfMaskedEdit : TextBox
    {
        public static readonly DependencyProperty MaskProperty =
            DependencyProperty.Register("Mask", typeof(string), typeof(SfMaskedEdit), new PropertyMetadata(string.Empty, OnMaskChanged));

        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(SfMaskedEdit), new PropertyMetadata(false));

        public SfMaskedEdit()
        {
            TextChanged += (s, e) => Validate();
        }

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            private set { SetValue(HasErrorProperty, value); }
        }

        private static void OnMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SfMaskedEdit)d).Validate();
        }

        private void Validate()
        {
            if (string.IsNullOrEmpty(Mask))
            {
                HasError = false;
                return;
            }
            try
            {
                HasError = !Regex.IsMatch(Text ?? string.Empty, "^(?:" + Mask + ")$");
            }
            catch (ArgumentException)
            {
                HasError = true;
            }
        }
    }
}
