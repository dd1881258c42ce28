/*
 * A user control that draws disk usage as four star-sized grid columns and shows a text summary in
 * its tooltip. The constructor installs one DiskSpaceInfo instance, subscribes to its Changed
 * event, and binds the columns' widths and the control's ToolTip to its own notifying properties.
 * Each Changed event rebuilds the tooltip text and the four star weights from the current sizes.
 * The bindings then push those values into the layout. Later DiskInfo assignments go to the
 * existing instance rather than replacing it, so the one subscription keeps working.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Grid;
using System;
using System.ComponentModel;

namespace GARRIREL
{
    /// <summary>
    /// Interaction logic for AmountOfSpace.xaml
    /// </summary>
    public partial class AmountOfSpace : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by HelpTip and the four length setters, and only when the value actually changes;
        /// the bindings created in SetBindings listen to it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// After construction this always refers to the same object, which is why the Changed
        /// subscription made in the constructor never has to be moved.
        /// </summary>
        Grid.DiskSpaceInfo _di = null;
        String _helptip;
        /// <summary>
        /// Star weights for the four columns; only their ratio to each other affects the layout.
        /// </summary>
        GridLength _sysLength, _estLength, _appLength, _freLength;

        /// <summary>
        /// The CLR property below reads _di rather than GetValue; its setter only mirrors _di into
        /// this property.
        /// </summary>
        public static DependencyProperty DiskInfoProperty = DependencyProperty.Register("DiskInfo", typeof(Grid.DiskSpaceInfo), typeof(AmountOfSpace));

        public AmountOfSpace()
        {
            InitializeComponent();
            // Goes through the setter while _di is still null, so the setter's first branch adopts
            // this new instance.
            DiskInfo = new DiskSpaceInfo();
            // Must come after the assignment above, because _di is null until then.
            _di.Changed += new System.EventHandler(DiskInfo_Changed);
            // All columns start at zero weight until the first Changed event supplies real sizes.
            _sysLength = new GridLength(0, GridUnitType.Star);
            _estLength = new GridLength(0, GridUnitType.Star);
            _appLength = new GridLength(0, GridUnitType.Star);
            _freLength = new GridLength(0, GridUnitType.Star);
            // Runs after InitializeComponent because it binds the named ColumnDefinitions created
            // from the XAML.
            SetBindings();
        }

        public Grid.DiskSpaceInfo DiskInfo
        {
            get
            {
                return _di;
            }
            set
            {
                if (_di == value)
                    return;

                // Only the constructor's assignment stores a new reference. Any later value is
                // passed to SetValues on the existing instance, so the object that raises Changed
                // stays the same.
                if (_di == null)
                    _di = value;
                else
                    _di.SetValues(value);

                // Stores _di, not value, so the dependency property and the getter report the same
                // instance.
                this.SetValue(DiskInfoProperty, _di);
            }
        }

        public String HelpTip
        {
            get { return (_helptip); }
            set
            {
                // Equal text is ignored, so recomputing an unchanged summary raises no
                // PropertyChanged.
                if (_helptip == value)
                    return;
                _helptip = value;
                if (PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HelpTip"));
            }
        }
        public GridLength SysLength
        {
            get { return (_sysLength); }
            set
            {
                // GridLength equality compares both the number and the unit type.
                if (_sysLength == value)
                    return;
                _sysLength = value;
                if (PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SysLength"));
            }
        }
        public GridLength EstLength
        {
            get { return (_estLength); }
            set
            {
                // Same pattern as SysLength; its binding targets EstimatedSpaceWidth.
                if (_estLength == value)
                    return;
                _estLength = value;
                if (PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("EstLength"));
            }
        }
        public GridLength AppLength
        {
            get { return (_appLength); }
            set
            {
                // Its binding targets the UsedSpaceWidth column.
                if (_appLength == value)
                    return;
                _appLength = value;
                if (PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AppLength"));
            }
        }
        public GridLength FreeLength
        {
            get { return (_freLength); }
            set
            {
                // Its binding targets the FreeSpaceWidth column.
                if (_freLength == value)
                    return;
                _freLength = value;
                if (PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("FreeLength"));
            }
        }

        /// <summary>
        /// Runs on every Changed event of _di and rebuilds all displayed values from DiskInfo.
        /// </summary>
        private void DiskInfo_Changed(object sender, EventArgs e)
        {
            // The tooltip lists the total, system, application and free sizes, each after a
            // space-padded label. The estimated size appears only as a column.
            this.HelpTip = "Всего места                  " + KBytesToShort(this.DiskInfo.TotalSizeKb) + Environment.NewLine
                         + "Занято системным ПО места    " + KBytesToShort(this.DiskInfo.SystemSizeKb) + Environment.NewLine
                         + "Занято прикладным ПО места   " + KBytesToShort(this.DiskInfo.ApplicationSizeKb) + Environment.NewLine
                         + "Свободно места               " + KBytesToShort(this.DiskInfo.FreeSizeKb);
            // The raw kilobyte counts serve as star weights, so each column takes its share of the
            // width. For example, sizes of 20000, 10000, 30000 and 40000 give 20%, 10%, 30% and
            // 40%. The GridLength constructor throws on a negative value.
            this.SysLength = new GridLength(this.DiskInfo.SystemSizeKb, GridUnitType.Star);
            this.EstLength = new GridLength(this.DiskInfo.EstimatedSizeKb, GridUnitType.Star);
            this.AppLength = new GridLength(this.DiskInfo.ApplicationSizeKb, GridUnitType.Star);
            this.FreeLength = new GridLength(this.DiskInfo.FreeSizeKb, GridUnitType.Star);
        }

        private void SetBindings()
        {
            // Each binding is one-way with this control as source, so PropertyChanged from the
            // setters updates the matching ColumnDefinition.Width.
            Binding newBind = new Binding("SysLength")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.SystemSpaceWidth.SetBinding(ColumnDefinition.WidthProperty, newBind);

            newBind = new Binding("EstLength")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.EstimatedSpaceWidth.SetBinding(ColumnDefinition.WidthProperty, newBind);

            newBind = new Binding("AppLength")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.UsedSpaceWidth.SetBinding(ColumnDefinition.WidthProperty, newBind);

            newBind = new Binding("FreeLength")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.FreeSpaceWidth.SetBinding(ColumnDefinition.WidthProperty, newBind);

            newBind = new Binding("HelpTip")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            // Binds the control's own ToolTip, so the text built in DiskInfo_Changed appears on
            // hover.
            this.SetBinding(ToolTipProperty, newBind);
        }

        /// <summary>
        /// Takes a size in kilobytes and divides it by 1024 up to twice, with integer truncation.
        /// 500 gives "500 Кб", 1536 gives "1 Мб", and 3145728 gives "3 Гб". Values under 1024,
        /// including negatives, stay in Кб. Гб is the largest unit, so 2097152000 prints as "2000
        /// Гб".
        /// </summary>
        public static String KBytesToShort(int val) // ret val in Kb, Mb, Gb
        {
            String retVal;
            int kb = val / 1024;
            if (kb <= 0)
                retVal = val.ToString() + " Кб";
            else
            {
                int mb = kb / 1024;
                if (mb <= 0)
                    retVal = kb.ToString() + " Мб";
                else
                    retVal = mb.ToString() + " Гб";
            }

            return retVal;
        }
    }
}
