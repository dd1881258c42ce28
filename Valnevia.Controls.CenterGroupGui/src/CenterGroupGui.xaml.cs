/*
 * A checkbox list control edits a flag mask in one of two modes. When IsGroupItem is true (the
 * default), it edits 17 group flags; when it is false, it edits 8 center flags. A new SelectedItem
 * is decoded into the flag array for the current mode. The control then rebuilds the CenGroSource
 * rows from the ItemsSource dictionary and rebuilds the comma-separated Text. A checkbox click
 * toggles the flag whose index is the checkbox's Tag, rebuilds Text and writes the re-encoded mask
 * back into SelectedItem. Rows only change when SelectedItem changes, so set ItemsSource before
 * the mask.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System;
using System.Windows;
using System.ComponentModel;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;

namespace Valnevia.Controls.CenterGroupGui
{
    /// <summary>
    /// Interaction logic for CenterGroupGui.xaml
    /// </summary>
    public partial class CenterGroupGui : INotifyPropertyChanged
    {
        /// <summary>
        /// The setter raises no change notification; SetActiveCenters raises "CenGroSource" itself
        /// once the new list is filled.
        /// </summary>
        public List<CenGro> CenGroSource
        {
            get { return _cenGroSource; }
            set { _cenGroSource = value; }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(CenterGroupGui), new UIPropertyMetadata(null));

       
        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(CenterGroupGui), new FrameworkPropertyMetadata(null, SelectedItemPropertyChanged));


        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        
        public static readonly DependencyProperty IsGroupItemProperty =
            DependencyProperty.Register("IsGroupItem", typeof(bool), typeof(CenterGroupGui), new PropertyMetadata(true));

        public bool IsGroupItem
        {
            get { return (bool)GetValue(IsGroupItemProperty); }
            set { SetValue(IsGroupItemProperty, value); }
        }

        /// <summary>
        /// Center flags are indexed by checkbox Tag and by dictionary key, 0 to 7.
        /// </summary>
        private bool[] _selectedCenters = new bool[8];
        /// <summary>
        /// Group flags use indexes 0 to 16.
        /// </summary>
        private bool[] _selectedGroups = new bool[17];
        private string _text = string.Empty;
        private List<CenGro> _cenGroSource = new List<CenGro>();

        public CenterGroupGui()
        {
            InitializeComponent();
           
        }
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }
      
        public bool[] SelectedCenters
        {
            get { return _selectedCenters; }
            set { _selectedCenters = value; }
        }

        public bool[] SelectedGroups
        {
            get { return _selectedGroups; }
            set { _selectedGroups = value; }
        }
        
        private void SetActiveCenters()
        {
            // The list is assigned empty first and only announced at the end, so bound views see
            // it once it is complete.
            CenGroSource = new List<CenGro>();
            if (IsGroupItem)
            {
                // `as` does no generic conversion here, so a Dictionary<int, object> in group mode
                // gives null and no rows, and the same holds the other way round in center mode.
                var groupDictionary = ItemsSource as Dictionary<int, string>;
                if (groupDictionary != null)
                    foreach (var singleItem in groupDictionary)
                        CenGroSource.Add(
                            new CenGro
                                {
                                    Key = singleItem.Key,
                                    IsSelected = SelectedGroups.ElementAt(singleItem.Key),
                                    Value = singleItem.Value
                                });
            }

            if (!IsGroupItem)
            {
                var centersDictionary = ItemsSource as Dictionary<int, object>;
                if (centersDictionary != null)
                    foreach (var singleItem in centersDictionary)
                        CenGroSource.Add(
                            new CenGro
                                {
                                    Key = singleItem.Key,
                                    IsSelected = SelectedCenters.ElementAt(singleItem.Key),
                                    Value = singleItem.Value
                                });
            }
            // Rows are rebuilt into a new list, so every SelectedItem change replaces the full set.
            RaisePropertyChanged("CenGroSource");
        }
        
        /// <summary>
        /// The tag comes from the clicked checkbox; an index outside the active array throws
        /// IndexOutOfRangeException.
        /// </summary>
        private void GetByteCode(int tag)
        {
           if (IsGroupItem)
            {
                SelectedGroups[tag] = !SelectedGroups[tag];
            }
            if (!IsGroupItem)
            {
                SelectedCenters[tag] = !SelectedCenters[tag];
            }
        }

        private void GetStringCode()
        {
            // Each assignment to Text raises PropertyChanged, so clearing it and adding each index
            // all raise the event.
            Text = "";
            if(IsGroupItem)
            for (int i = 0; i < SelectedGroups.Count() ; i++)
            {
                if (SelectedGroups.ElementAt(i))
                    Text = String.IsNullOrEmpty(Text) ? i.ToString() : String.Format(Text + ", " + i.ToString());

            }
            if (!IsGroupItem)
            for (int i = 0; i < SelectedCenters.Count(); i++)
            {
                if (SelectedCenters.ElementAt(i))
                    Text = String.IsNullOrEmpty(Text) ? i.ToString() : String.Format(Text + ", " + i.ToString());

            }

        }
        
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var cbo = sender as CheckBox;
            if (cbo != null)
            {
                // Convert.ToInt32 accepts a numeric or string Tag; a null Tag gives 0, which
                // toggles flag 0.
                GetByteCode(Convert.ToInt32(cbo.Tag));
                GetStringCode();
            }
            // This runs even if sender is not a CheckBox, so the current flags are always encoded
            // back into SelectedItem.
            if (!IsGroupItem)
            SelectedItem = MasksCenters.MaskCentersFromArray(SelectedCenters);
            // Setting SelectedItem runs SelectedItemPropertyChanged, which decodes the mask into
            // the flag array again and rebuilds the rows.
            if (IsGroupItem)
                SelectedItem = MasksCenters.MaskGroupsFromArray(SelectedGroups);
        }
        
        static void SelectedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            uint mask;
            var CCent = d as CenterGroupGui;
            // A null mask leaves the flags, rows and Text as they were.
            if (e.NewValue == null)
                return;
            else
                
                mask = Convert.ToUInt32(e.NewValue);
            if (!CCent.IsGroupItem)
            CCent.SelectedCenters = MasksCenters.ArrayToMaskCenters((byte)mask);
            if (CCent.IsGroupItem)
                CCent.SelectedGroups = MasksCenters.ArrayToMaskGroups(mask);
            // The flags have to be replaced before this call, because it reads them to set each
            // row's IsSelected.
            CCent.SetActiveCenters();
                CCent.GetStringCode();
        }
        
        

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string name)
        {
            // The handler is copied to a local, so an unsubscribe between the null check and the
            // call cannot leave a null handler to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
