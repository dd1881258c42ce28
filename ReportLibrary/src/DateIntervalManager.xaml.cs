/*
 * A date-range picker control that keeps its DateType, StartTime and EndTime properties in step
 * with a single DateIntervalHandler object. A change to any of the three properties builds a new
 * handler from the current one, updates the changed field and assigns it back. The handler's own
 * change callback then writes its values into the three properties. The forward and backward
 * buttons shift the range by its own length, switch the interval type to CustomDate and raise a
 * bubbling NavigationButtonPressed routed event so that enclosing elements can reload their data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Telerik.Windows.Data;

namespace ReportLibrary
{
	/// <summary>
	/// Логика взаимодействия для DateIntervalManager.xaml
	/// </summary>
    public partial class DateIntervalManager : UserControl
    {
        /// <summary>
        /// Bubbling routed event, raised by both navigation buttons only after the new StartTime
        /// and EndTime have been set, so handlers already see the shifted range.
        /// </summary>
        public static readonly RoutedEvent NavigationButtonPressedEvent = EventManager.RegisterRoutedEvent("NavigationButtonPressed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DateIntervalManager));
        
        /// <summary>
        /// Each of the three range properties shares the OnTimeChanged callback, which tells them
        /// apart by e.Property.
        /// </summary>
        public static DependencyProperty DateTypeProperty = DependencyProperty.Register("DateType", typeof(DateIntervals), typeof(DateIntervalManager), new FrameworkPropertyMetadata(DateIntervals.CustomDate, new PropertyChangedCallback(OnTimeChanged)));
        /// <summary>
        /// These defaults are worked out once, when the type is first initialized, so the default
        /// range is the day before that date up to its midnight.
        /// </summary>
        public static DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(DateTime), typeof(DateIntervalManager), new FrameworkPropertyMetadata(DateTime.Today.AddDays(-1), new PropertyChangedCallback(OnTimeChanged)));
        public static DependencyProperty EndTimeProperty = DependencyProperty.Register("EndTime", typeof(DateTime), typeof(DateIntervalManager), new FrameworkPropertyMetadata((DateTime.Today), new PropertyChangedCallback(OnTimeChanged)));

        /// <summary>
        /// Setting this property runs OnHandlerChanged, which copies the handler's type and bounds
        /// into DateType, StartTime and EndTime.
        /// </summary>
        public static DependencyProperty DateIntervalHandlerProperty = DependencyProperty.Register("DateIntervalHandler", typeof(DateIntervalHandler), typeof(DateIntervalManager), new FrameworkPropertyMetadata(new DateIntervalHandler(DateIntervals.CustomDate), new PropertyChangedCallback(OnHandlerChanged)));
        /// <summary>
        /// Plain flag with no change callback; it defaults to true.
        /// </summary>
        public static DependencyProperty IsNavigationVisibleProperty = DependencyProperty.Register("IsNavigationVisible", typeof(Boolean), typeof(DateIntervalManager), new FrameworkPropertyMetadata(true));

        public DateIntervalManager()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a fresh sequence of view models for the members of the DateIntervals enum each
        /// time it is read.
        /// </summary>
        public IEnumerable<EnumMemberViewModel> DateIntervalList
        {
            get
            {
                return EnumDataSource.FromType(typeof(DateIntervals));
            }
        }

        /// <summary>
        /// CLR wrapper so that code and XAML can subscribe to the routed event with ordinary +=
        /// syntax.
        /// </summary>
        public event RoutedEventHandler NavigationButtonPressed
        {
            add { AddHandler(NavigationButtonPressedEvent, value); }
            remove { RemoveHandler(NavigationButtonPressedEvent, value); }
        }

        private static void OnTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DateIntervalManager control = (DateIntervalManager)sender;
            // Works on a new handler built from the current one because changing fields on the
            // existing instance would not pass through SetValue and would raise no change
            // notification.
            DateIntervalHandler nvalue = new DateIntervalHandler(((DateIntervalManager)sender).DateIntervalHandler);

            if (e.Property == DateIntervalManager.StartTimeProperty)
            {
                nvalue.StartTime = (DateTime)e.NewValue;
            }
            else if (e.Property == DateIntervalManager.EndTimeProperty)
            {
                nvalue.EndTime = (DateTime)e.NewValue;
            }
            else if (e.Property == DateIntervalManager.DateTypeProperty)
            {
                nvalue.DateInterval = (DateIntervals)e.NewValue;
                    // Only CustomDate lets the user edit the two pickers; any preset interval
                    // locks them.
                    if ((DateIntervals)e.NewValue != DateIntervals.CustomDate)
                    {
                        control.StartPicker.SetReadOnly();
                        control.EndPicker.SetReadOnly();
                    }
                    else
                    {
                        control.StartPicker.UnsetReadOnly();
                        control.EndPicker.UnsetReadOnly();
                    }
            }
            // This assignment runs OnHandlerChanged, which writes the values back into the three
            // properties. WPF skips callbacks for values that have not changed, so the round trip
            // ends once the values match.
            control.DateIntervalHandler = nvalue;
        }

        /// <summary>
        /// Null handlers are ignored and leave the current properties as they are. DateType is
        /// written first, so its callback runs before the bounds are copied.
        /// </summary>
        private static void OnHandlerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DateIntervalHandler nvalue = (DateIntervalHandler)e.NewValue;
            DateIntervalManager control = (DateIntervalManager)sender;
            if (nvalue != null)
            {
                control.DateType = nvalue.DateInterval;
                control.StartTime = nvalue.StartTime;
                control.EndTime = nvalue.EndTime;
            }
        }

        public DateIntervalHandler DateIntervalHandler
        {
            get
            {
                return (DateIntervalHandler)GetValue(DateIntervalHandlerProperty);
            }
            set
            {
                SetValue(DateIntervalHandlerProperty, value);
            }
        }

        public DateIntervals DateType
        {
            get
            {
                return (DateIntervals)GetValue(DateTypeProperty);
            }
            set
            {
                SetValue(DateTypeProperty, value);
            }
        }

        public Boolean IsNavigationVisible
        {
            get
            {
                return (Boolean)GetValue(IsNavigationVisibleProperty);
            }
            set
            {
                SetValue(IsNavigationVisibleProperty, value);
            }
        }

        public DateTime StartTime
        {
            get
            {
                return (DateTime)GetValue(StartTimeProperty);
            }
            set
            {
                SetValue(StartTimeProperty, value);
            }
        }

        public DateTime EndTime
        {
            get
            {
                return (DateTime)GetValue(EndTimeProperty);
            }
            set
            {
                SetValue(EndTimeProperty, value);
            }
        }

        /// <summary>
        /// Moves the range one span forward, for example 1st 00:00–2nd 00:00 gives delta of one day
        /// and becomes 2nd 00:00–3rd 00:00. Setting CustomDate first unlocks the pickers and marks
        /// the range as hand-made.
        /// </summary>
        private void ForwardButtonClick(object sender, RoutedEventArgs e)
        {
            DateType = DateIntervals.CustomDate;
            TimeSpan delta = EndTime - StartTime;
            // Start is moved before End, and each assignment goes through OnTimeChanged
            // separately.
            StartTime += delta;
            EndTime += delta;
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DateIntervalManager.NavigationButtonPressedEvent, this);
            RaiseEvent(newEventArgs);
        }

        private void BackwardButtonClick(object sender, RoutedEventArgs e)
        {
            // Mirror of ForwardButtonClick: 2nd–3rd becomes 1st–2nd, a range of the same length
            // ending where the old one began.
            DateType = DateIntervals.CustomDate;
            TimeSpan delta = EndTime - StartTime;
            StartTime -= delta;
            EndTime -= delta;
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DateIntervalManager.NavigationButtonPressedEvent, this);
            RaiseEvent(newEventArgs);
        }
    }

}
