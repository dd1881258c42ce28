// Stand-in for Syncfusion WPF (SfChart): the chart with its series and its two axes, line and step-line
// series with their adornments and the series collection, kept as data (the chart is not drawn here).
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Charts
{
    public enum ChartSymbol
    {
        Custom,
        Ellipse,
        Circle,
        Cross,
        Diamond,
        Square,
        Triangle
    }

    public enum LabelContent
    {
        YValue,
        XValue,
        Percentage,
        LabelContentPath,
        DateTime
    }

    public class ChartAdornmentInfo : DependencyObject
    {
        public ChartSymbol Symbol { get; set; }
        public bool ShowMarker { get; set; }
        public double SymbolHeight { get; set; }
        public double SymbolWidth { get; set; }
        public LabelContent SegmentLabelContent { get; set; }
        public string SegmentLabelFormat { get; set; }
    }

    public abstract class ChartSeriesBase : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(ChartSeriesBase), new PropertyMetadata(null));

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string Label { get; set; }
        public bool EnableAnimation { get; set; }
        public string XBindingPath { get; set; }
    }

    public abstract class ChartSeries : ChartSeriesBase
    {
        public string YBindingPath { get; set; }
        public double StrokeThickness { get; set; }
    }

    public abstract class AdornmentSeries : ChartSeries
    {
        public ChartAdornmentInfo AdornmentsInfo { get; set; }
    }

    public class LineSeries : AdornmentSeries
    {
    }

    public class StepLineSeries : AdornmentSeries
    {
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public abstract class ChartAxis : Control
    {
    }

    public abstract class ChartAxisBase2D : ChartAxis
    {
    }

    public abstract class RangeAxisBase : ChartAxisBase2D
    {
    }

    public class DateTimeAxis : RangeAxisBase
    {
    }

    public class NumericalAxis : RangeAxisBase
    {
    }

    public class SfChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register("Series", typeof(ChartSeriesCollection), typeof(SfChart), new PropertyMetadata(null));

        public ChartSeriesCollection Series
        {
            get { return (ChartSeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public ChartAxisBase2D PrimaryAxis { get; set; }
        public RangeAxisBase SecondaryAxis { get; set; }
    }
}
