namespace Valnevia.Controls.Smart.Wpf.Components
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// A search box with a drop-down list of hints: the items of ItemsSource whose text (DisplayMemberPath,
    /// else ToString) contains what is typed. Choosing a hint raises Select with that item.
    /// </summary>
    public class TextBoxDropDownHint : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(TextBoxDropDownHint), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(TextBoxDropDownHint), new PropertyMetadata(null));

        private readonly TextBox _text;
        private readonly ListBox _hints;
        private readonly Popup _popup;

        public TextBoxDropDownHint()
        {
            _text = new TextBox();
            _hints = new ListBox { MaxHeight = 240 };
            _popup = new Popup { Child = _hints, PlacementTarget = _text, Placement = PlacementMode.Bottom, StaysOpen = false };
            _text.TextChanged += (s, e) => Filter();
            _text.PreviewKeyDown += OnTextKeyDown;
            _hints.MouseUp += (s, e) => Choose();
            _hints.KeyDown += (s, e) => { if (e.Key == Key.Enter) Choose(); };

            var panel = new Grid();
            panel.Children.Add(_text);
            panel.Children.Add(_popup);
            Content = panel;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public string Text
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        public event EventHandler<SelectionChanged> Select;

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxDropDownHint)d).Filter();
        }

        private string TextOf(object item)
        {
            if (item == null) return string.Empty;
            if (string.IsNullOrEmpty(DisplayMemberPath)) return item.ToString();
            var property = item.GetType().GetProperty(DisplayMemberPath);
            return property?.GetValue(item)?.ToString() ?? string.Empty;
        }

        private void Filter()
        {
            var typed = _text.Text ?? string.Empty;
            var items = ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();
            var hints = string.IsNullOrWhiteSpace(typed)
                ? items.ToList()
                : items.Where(i => TextOf(i).IndexOf(typed, StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
            _hints.ItemsSource = hints.Select(i => new HintItem(i, TextOf(i))).ToList();
            _popup.IsOpen = _text.IsKeyboardFocusWithin && hints.Count > 0;
        }

        private void OnTextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && _popup.IsOpen)
            {
                _hints.SelectedIndex = 0;
                (_hints.ItemContainerGenerator.ContainerFromIndex(0) as UIElement)?.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && _hints.Items.Count == 1)
            {
                _hints.SelectedIndex = 0;
                Choose();
                e.Handled = true;
            }
        }

        private void Choose()
        {
            var hint = _hints.SelectedItem as HintItem;
            if (hint == null) return;
            _popup.IsOpen = false;
            _text.Text = hint.Text;
            Select?.Invoke(this, new SelectionChanged(hint.Item));
        }

        private sealed class HintItem
        {
            public HintItem(object item, string text)
            {
                Item = item;
                Text = text;
            }

            public object Item { get; }
            public string Text { get; }

            public override string ToString()
            {
                return Text;
            }
        }
    }
}
