using System;
using System.Windows;
using System.Windows.Controls;

namespace GARRIREL
{
    /// <summary>
    /// A button captioned TextName that drops down the list of values to choose from (Items); choosing one
    /// raises SelectItem with it in SelectedItem.
    /// </summary>
    public class ButtonsComboBox : UserControl
    {
        private readonly Button _button;
        private readonly ComboBox _list;
        private string _textName;

        public ButtonsComboBox()
        {
            _button = new Button();
            _list = new ComboBox { MinWidth = 24 };
            _button.Click += (s, e) => _list.IsDropDownOpen = true;
            _list.SelectionChanged += (s, e) =>
            {
                if (_list.SelectedItem != null) SelectItem?.Invoke(this, EventArgs.Empty);
            };

            var panel = new DockPanel();
            DockPanel.SetDock(_list, Dock.Right);
            panel.Children.Add(_list);
            panel.Children.Add(_button);
            Content = panel;
        }

        public string TextName
        {
            get { return _textName; }
            set
            {
                _textName = value;
                _button.Content = value;
            }
        }

        public ItemCollection Items
        {
            get { return _list.Items; }
        }

        public object SelectedItem
        {
            get { return _list.SelectedItem; }
        }

        public event EventHandler SelectItem;
    }
}
