using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GARRIREL
{
    /// <summary>
    /// dec_value is summed into the mask, so each item should carry its own distinct bits.
    /// str_value is joined into the comma-separated form.
    /// </summary>
    public class CheckBoxListItem
    {
        public UInt32 dec_value;
        public String str_value;
        public String description_text;
        internal Boolean is_checked;
    }

    /// <summary>
    /// Interaction logic for CheckedListBox.xaml
    /// </summary>
    public partial class CheckedListBox : UserControl
    {
        public readonly static DependencyProperty SelMaskProperty = DependencyProperty.Register("SelMask", typeof(UInt32), typeof(CheckedListBox), new PropertyMetadata((UInt32)0));
        public readonly static DependencyProperty SelMaskStrbitsProperty = DependencyProperty.Register("SelMaskStrbits", typeof(String), typeof(CheckedListBox), new PropertyMetadata(""));

        private List<CheckBoxListItem> _items;
        public List<CheckBoxListItem> items
        {
            get { return _items; }
            // An empty list is ignored and the previous items are kept.
            set
            {
                if (value.Any())
                    _items = value;
            }
        }

        #region VisibleItemCount property
        /// <summary>
        /// The listbox height is capped at this many rows; 0 or less disables the cap.
        /// </summary>
        public Int32 VisibleItemCount = 3;
        #endregion

        public CheckedListBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Values are added rather than ORed, so two items sharing a bit would carry into other
        /// bits.
        /// </summary>
        private void CalculateNewMasks()
        {
            UInt32 ret_value = 0;
            String ret_str = "";
            foreach (CheckBoxListItem cbli in this.items)
                if (cbli.is_checked)
                {
                    ret_value += cbli.dec_value;
                    ret_str += cbli.str_value + ",";
                }

            // Strips the trailing comma, e.g. "1,3," becomes "1,3". With nothing checked the
            // result is "".
            ret_str = ret_str.TrimEnd(new char[] { ',' });

            this.SetValue(SelMaskProperty, ret_value);
            this.SetValue(SelMaskStrbitsProperty, ret_str);
        }

        private void FillCheckListBox()
        {
            UInt32 ret_value = 0;
            String ret_str = "";
            this.listbox.Items.Clear();
            foreach (CheckBoxListItem cbli in this.items)
            {
                CheckBox tmpCB = new CheckBox();
                tmpCB.Content = cbli.description_text;
                // IsChecked is set before the handlers are attached, so building the list does not
                // run them.
                tmpCB.IsChecked = cbli.is_checked;
                tmpCB.Unchecked += new RoutedEventHandler(chbx_Unchecked);
                tmpCB.Checked += new RoutedEventHandler(chbx_Checked);
                this.listbox.Items.Add(tmpCB);
                if (cbli.is_checked)
                {
                    ret_value += cbli.dec_value;
                    ret_str += cbli.str_value + ",";
                }
            }

            ret_str = ret_str.TrimEnd(new char[] { ',' });

            this.SetValue(SelMaskProperty, ret_value);
            this.SetValue(SelMaskStrbitsProperty, ret_str);
        }

        public UInt32 SelMaskValue
        {
            get { return (UInt32)GetValue(SelMaskProperty); }
            set
            {
                if (this._items == null)
                    return;
                // Any shared bit checks an item: an item worth 6 is checked by a mask of 2.
                this.Reparse(value);
                this.FillCheckListBox();
            }
        }

        public String SelMaskStrbits
        {
            get { return (String)GetValue(SelMaskStrbitsProperty); }
            set
            {
                if (this._items == null)
                    return;
                // Reparse on strings only sets checks and never clears ones already set.
                String[] strs = value.Split(new char[] { ',' });
                foreach (CheckBoxListItem cbli in this._items)
                    cbli.is_checked = false;
                this.Reparse(strs);
                this.FillCheckListBox();
            }
        }

        private void chbx_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox ch = (CheckBox)sender;
            // Matches by visible text, so items with equal descriptions resolve to the first one.
            CheckBoxListItem item = this._items.First(o => o.description_text.Equals(ch.Content.ToString()));
            item.is_checked = true;
            this.CalculateNewMasks();
        }

        private void chbx_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox ch = (CheckBox)sender;
            CheckBoxListItem item = this._items.First(o => o.description_text.Equals(ch.Content.ToString()));
            item.is_checked = false;
            this.CalculateNewMasks();
        }

        private void Reparse(UInt32 value)
        {
            foreach (CheckBoxListItem cbli in items)
                cbli.is_checked = ((cbli.dec_value & value) != 0);
        }

        private void Reparse(String[] value)
        {
            foreach (String str in value)
                if (!String.IsNullOrEmpty(str))
                {
                    CheckBoxListItem tmp = this.items.FirstOrDefault(o => o.str_value.Equals(str));
                    if (tmp != null)
                        tmp.is_checked = true;
                }
        }

        private void listbox_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.VisibleItemCount > 0)
                if (this.listbox.Items.Count >= this.VisibleItemCount)
                {
                    CheckBox chb = (CheckBox)(this.listbox.Items.GetItemAt(0));
                    // Row height is taken from the first checkbox; the extra 5 px leaves room for
                    // the border.
                    this.listbox.MaxHeight = chb.ActualHeight * this.VisibleItemCount + 5;
                }
        }
    }
}
