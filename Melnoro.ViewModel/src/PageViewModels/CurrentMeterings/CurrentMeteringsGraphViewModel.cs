/*
 * Plots the live values of a group of meterings in a chart dialog. CurrentMeteringsGraphViewModel
 * makes one SeriesData per metering with a limit of 20 points. Each series listens to its
 * metering's data source, converts each new value to double and appends it on the UI dispatcher,
 * dropping the oldest point once the limit is passed. Cleanup on the graph unsubscribes every
 * series.
 */
namespace Melnoro.ViewModel.PageViewModels.CurrentMeterings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Grid;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Threading;

    using Melnoro.Model.Services.Data;

    /// <summary>
    /// Элемент данных, который отображается на графике.
    /// </summary>
    public class DataEntity
    {
        public DataEntity(double value, DateTime timestamp)
        {
            Value = value;
            Timestamp = timestamp;
        }

        public double Value { get; private set; }
        public DateTime Timestamp { get; private set; }
    }

    /// <summary>
    /// Серия данных, в том изображение одного входа на графике (отображаемые значения и список последних полученных значений).
    /// </summary>
    public class SeriesData : ViewModelBase
    {
        private readonly MeteringViewModel _dataSource;
        private readonly System.Collections.ObjectModel.ObservableCollection<DataEntity> _data;
        private readonly int _pointsCountLimit;

        public SeriesData(MeteringViewModel dataSource, int pointsCountLimit)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }

            _dataSource = dataSource;
            _pointsCountLimit = pointsCountLimit;
            // The handler is subscribed in the constructor, so Cleanup must run to remove it from
            // the data source.
            _dataSource.DataSource.Changed += OnDataSourceChanged;
            _data = new System.Collections.ObjectModel.ObservableCollection<DataEntity>();
        }

        public override void Cleanup()
        {
            _dataSource.DataSource.Changed -= OnDataSourceChanged;
            base.Cleanup();
        }

        /// <summary>
        /// Список отображаемых элементов данных.
        /// </summary>
        public IEnumerable<DataEntity> Data { get { return _data; } }

        public MeteringViewModel DataSource { get { return _dataSource; } }

        private void OnDataSourceChanged(object sender, DataSourceEventArgs e)
        {
            try
            {
                // The value is captured now, while the timestamp is read from e.Source only when
                // the queued action runs.
                var value = System.Convert.ToDouble(e.Source.Value);
                // The collection is bound to the chart, so it is changed only inside the
                // dispatcher action.
                DispatcherHelper.RunAsync(() =>
                                          {
                                              // The value is converted before dispatching, so a
                                              // value that does not convert to double is caught
                                              // by the try block around it.
                                              _data.Add(new DataEntity(value, e.Source.Timestamp));

                                              // With a limit of 20, the 21st point is added and
                                              // the oldest is then removed, leaving 20; the window
                                              // slides by one point per value.
                                              if (_data.Count <= _pointsCountLimit)
                                              {
                                                  return;
                                              }

                                              _data.RemoveAt(0);
                                          });
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Класс, описывающий графики текущих параметров с группой входов.
    /// </summary>
    public class CurrentMeteringsGraphViewModel : PageViewModel
    {
        private readonly List<SeriesData> _series;
        private readonly int _maxPointsCount;

        public CurrentMeteringsGraphViewModel(IEnumerable<MeteringViewModel> dataSources)
        {
            _maxPointsCount = 20; // Нужное кол-во точек на графике
            // Every series gets the same limit, so each line shows at most its 20 latest values.
            _series = dataSources.Select(ds => new SeriesData(ds, _maxPointsCount)).ToList();
        }

        internal override PageID ID
        {
            get
            {
                return PageID.CurrentMeteringsGraph;
            }
        }

        #region Overrides of ViewModelBase
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public override bool FunctionSupported(TagID tagID = TagID.None)
        {
            return tagID == Function;
        }

        public override TagID Function
        {
            get
            {
                return TagID.None;
            }
        }

        public override void Cleanup()
        {
            // Each series unsubscribes from its data source before the base cleanup runs.
            _series.ForEach(s => s.Cleanup());
            base.Cleanup();
        }

        #endregion

        /// <summary>
        /// Отображаемые данные.
        /// </summary>
        public IEnumerable<SeriesData> Series { get { return _series; } }

        /// <summary>
        /// First() throws on an empty list; the chart command creates this view model only when at
        /// least one metering is selected.
        /// </summary>
        public SeriesData FirstSerie { get { return _series.First(); } }
    }

}
