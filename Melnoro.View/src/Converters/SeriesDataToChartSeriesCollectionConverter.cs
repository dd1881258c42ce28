/*
 * Builds a chart series collection from a sequence of SeriesData, one series per item in sequence
 * order. Null, or any value that is not an IEnumerable<SeriesData>, yields null. Each item's data
 * source id picks the series kind: the object types listed in the switch get a step line, and
 * every other type gets a line with markers. Both kinds plot Timestamp against Value and take the
 * source's Name as label. Conversion is one-way.
 */
using System;
using System.Collections.Generic;
using Melnoro.IKPBasis.ObjId;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Syncfusion.UI.Xaml.Charts;
using System.Windows.Data;
namespace Melnoro.View.Converters
{
    /// <summary>
    /// Declares the source and target types to WPF tooling; it does not change the conversion.
    /// </summary>
    [ValueConversion(typeof(IEnumerable<SeriesData>), typeof(ChartSeriesCollection))]
    public class SeriesDataToChartSeriesCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var seriesDatas = value as IEnumerable<SeriesData>;
            if (seriesDatas == null)
            {
                return null;
            }

            var collection = new ChartSeriesCollection();

            foreach (SeriesData seriesData in seriesDatas)
            {
                ChartSeries series = null;

                switch (seriesData.DataSource.Id.Module.TObjId_OType())
                {
                    case EOType.Rb:
                    case EOType.CPS:
                    case EOType.BU:
                    case EOType.RBUP:
                    case EOType.RD:
                    case EOType.gen:
                        // A step line holds each value flat until the next timestamp instead of
                        // drawing a slope between points.
                        series = new StepLineSeries
                        {
                            Label = seriesData.DataSource.Name,
                            EnableAnimation = false,
                            XBindingPath = "Timestamp",
                            YBindingPath = "Value",
                            StrokeThickness = 3,
                        };
                        break;
                    default:
                        // Markers are 10 by 10 circles with the Y value printed in the format
                        // "#.##", so 3.14159 shows as 3.14, 0.5 as .5 and 0 as an empty label.
                        series = new LineSeries
                        {
                            Label = seriesData.DataSource.Name,
                            EnableAnimation = false,
                            XBindingPath = "Timestamp",
                            YBindingPath = "Value",
                            StrokeThickness = 3,
                            AdornmentsInfo = new ChartAdornmentInfo
                            {
                                Symbol = ChartSymbol.Circle,
                                ShowMarker = true,
                                SymbolHeight = 10,
                                SymbolWidth = 10,
                                SegmentLabelContent = LabelContent.YValue,
                                SegmentLabelFormat = "#.##"
                            }
                        };
                        break;
                }

                // ItemsSource is bound to the item's Data property rather than assigned once, so
                // the binding engine reads the points through the SeriesData instance.
                series.SetBinding(ChartSeriesBase.ItemsSourceProperty, new Binding("Data") { Source = seriesData });

                collection.Add(series);
            }
            return collection;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
