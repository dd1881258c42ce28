using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GARRIREL
{
    /// <summary>
    /// Number chosen in named ranges (AddRange): a list of the ranges, a slider over the chosen range in its
    /// steps and a box with the value as text (Text). A typed value outside every range is put back.
    /// </summary>
    public class ValueSlider : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ValueSlider),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        private readonly List<Range> _ranges = new List<Range>();
        private readonly ComboBox _rangeList;
        private readonly Slider _slider;
        private readonly TextBox _value;
        private bool _updating;

        public ValueSlider()
        {
            _rangeList = new ComboBox { Visibility = Visibility.Collapsed, MinWidth = 60 };
            _slider = new Slider { IsSnapToTickEnabled = true, VerticalAlignment = VerticalAlignment.Center };
            _value = new TextBox { MinWidth = 60, VerticalContentAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Right };

            _rangeList.SelectionChanged += (s, e) => ApplyRange(_rangeList.SelectedIndex);
            _slider.ValueChanged += (s, e) => { if (!_updating) Text = _slider.Value.ToString(CultureInfo.CurrentCulture); };
            _value.LostFocus += (s, e) => ReadTypedValue();

            var panel = new DockPanel();
            DockPanel.SetDock(_rangeList, Dock.Left);
            DockPanel.SetDock(_value, Dock.Right);
            panel.Children.Add(_rangeList);
            panel.Children.Add(_value);
            panel.Children.Add(_slider);
            Content = panel;
        }

        public string Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>Adds a range of allowed values from min to max in steps of step.</summary>
        public void AddRange(double min, double max, double step, string name)
        {
            _ranges.Add(new Range { Min = min, Max = max, Step = step > 0 ? step : 1, Name = name });
            _rangeList.Items.Add(string.IsNullOrEmpty(name) ? string.Format(CultureInfo.CurrentCulture, "{0}..{1}", min, max) : name);
            _rangeList.Visibility = _ranges.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            ShowValue();
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ValueSlider)d).ShowValue();
        }

        private void ShowValue()
        {
            if (_updating) return;
            _updating = true;
            _value.Text = Text;
            double number;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number) && _ranges.Count > 0)
            {
                var index = _ranges.FindIndex(r => number >= r.Min && number <= r.Max);
                if (index < 0) index = 0;
                if (_rangeList.SelectedIndex != index) _rangeList.SelectedIndex = index;
                ApplyRange(index);
                _slider.Value = Math.Max(_slider.Minimum, Math.Min(_slider.Maximum, number));
            }
            _updating = false;
        }

        private void ApplyRange(int index)
        {
            if (index < 0 || index >= _ranges.Count) return;
            var range = _ranges[index];
            _slider.Minimum = range.Min;
            _slider.Maximum = range.Max;
            _slider.TickFrequency = range.Step;
            _slider.SmallChange = range.Step;
            _slider.LargeChange = range.Step;
        }

        private void ReadTypedValue()
        {
            double number;
            if (!double.TryParse(_value.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number)
                || (_ranges.Count > 0 && !_ranges.Any(r => number >= r.Min && number <= r.Max)))
            {
                _value.Text = Text;
                return;
            }
            Text = _value.Text;
        }

        private sealed class Range
        {
            public double Min;
            public double Max;
            public double Step;
            public string Name;
        }
    }
}
