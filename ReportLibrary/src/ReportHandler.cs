/*
 * Holds the settings of one report request (type, date interval, accuracy, checked objects and the
 * channel measurements offered for selection) and raises PropertyChanged for data binding. The
 * report definition is looked up lazily from the ReportDialogViewModel's ReportList by ReportType.
 * The channel list is built lazily from ReportMeteringChannelLoader.GetAllChannels and filtered by
 * the report's allowed tags and types. Setting Report or calling SetMemento clears that cached
 * list so the next read rebuilds it. GetMemento turns the checked measurements into rows of the
 * memento's table, plus the ids of the checked objects, and SetMemento resolves them back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Data;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Grid.Measures;
using CommonServiceLocator;
using ReportLibrary.Interfaces;
using ReportLibrary.ViewModel;

namespace ReportLibrary
{
    /// <summary>
    /// Serializable, but _report and the PropertyChanged event are excluded, so serialization
    /// carries the type, name, profiles, checked objects and date handler; after deserialization
    /// Report is found again through ReportType.
    /// </summary>
    [Serializable]
    public class ReportHandler: INotifyPropertyChanged, IReportHandler
    {
        #region Представление

        /// <summary>
        /// Cache for the Report getter; null means it is not resolved yet, and SetMemento resets
        /// it.
        /// </summary>
        [NonSerialized]
        private ReportExtended _report;
        /// <summary>
        /// Cache for MeterProfiles; null means it is not built yet, so the Report setter and
        /// SetMemento null it to force a rebuild under the current report's filters.
        /// </summary>
        private ObservableCollection<ReportChannelProfile> _meterProfiles;
        private ReportsTypes _reportType;
        private int _accuracy;

        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string Name { get; set; }
        /// <summary>
        /// Unresolved reads query the service locator each time until a match is found; a null
        /// ReportList or no report with this ReportType gives null.
        /// </summary>
        public ReportExtended Report 
        { 
            get
            {
                if(_report != null)
                    return _report;
                var vm = ServiceLocator.Current.GetInstance<ReportDialogViewModel>();
                var list = vm.ReportList;
                if (list != null)
                    _report = list.FirstOrDefault(report => report.ReportType == ReportType);
                return _report;
            }
            // Value must not be null, since its ReportType is read; that also raises ReportType's
            // change notification.
            set
            {
                _report = value;
                ReportType = value.ReportType;

                // Dropped so the channel list is filtered again by the new report's rules.
                _meterProfiles = null;

                NotifyPropertyChanged("Report");
                NotifyPropertyChanged("HaveSelectibleObjects");
                NotifyPropertyChanged("IsHaveParameters");
                NotifyPropertyChanged("TargetObject");
                NotifyPropertyChanged("TreeViewModel");
                NotifyPropertyChanged("ReportParametersList");
                NotifyPropertyChanged("MeterProfiles");

            }
        }

        /// <summary>
        /// Null while Report cannot be resolved; otherwise built once and cached, even when empty.
        /// </summary>
        public ObservableCollection<ReportChannelProfile> MeterProfiles
        {
            get
            {
                if (_meterProfiles == null && Report != null)
                {
                    // Загружаем все профили каналов и фильтруем согласно параметрам отчета
                    ObservableCollection<ReportChannelProfile> channels = ReportMeteringChannelLoader.GetAllChannels();
                    var report = Report;
                    var list = new ObservableCollection<ReportChannelProfile>();
                    if (channels != null)
                    {
                        // A channel passes only if it carries the report's interval tag (when one
                        // is set), matches an allowed interval type (when a list is set), and
                        // keeps at least one measurement after FilterTypes.
                        foreach (var channel in channels)
                        {
                            // Проверяем наличие тэга вычисляемого канала
                            if (report.AllowedIntervalTagId != null)
                            {
                                TagID tagId = report.AllowedIntervalTagId.Value;
                                if (!Grid.ObjectDefinitionExtentions.CheckTag(ReportStorage.ReportAddressSpace.Dictionary.GetObjectByID(channel.ChannelDefinitionID), tagId))
                                    continue;
                            }

                            // Фильтруем каналы по типу
                            if (report.AllowedIntervalTypes != null)
                            {
                                foreach (IntervalType type in report.AllowedIntervalTypes)
                                {
                                    var channelIntervalType = MeteringsExtentions.PluginIntervalType(channel.ChannelDefinitionID);
                                    if (type == channelIntervalType)
                                    {
                                        // Replaces the channel's Types in place with the filtered
                                        // list, e.g. types A and B with only A allowed leaves
                                        // Types = [A], and the channel is added; a channel left
                                        // with no types is dropped.
                                        channel.Types = FilterTypes(channel.Types);
                                        if (channel.Types.Count != 0)
                                        {
                                            list.Add(channel);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                channel.Types = FilterTypes(channel.Types);
                                if (channel.Types.Count != 0)
                                {
                                    list.Add(channel);
                                }
                            }
                        }
                    }
                    // Cached as is, so an empty result is not reloaded until the cache is cleared.
                    _meterProfiles = list;
                }
                return _meterProfiles;
            }
        }

        /// <summary>
        /// False while Report cannot be resolved.
        /// </summary>
        public bool IsReportHaveCheckableObjects
        {
            get { return Report != null && Report.IsHaveSelectibleObjects; }
        }

        public bool IsReportHaveParametrs
        {
            get { return Report != null && Report.IsHaveParameters; }
        }

        /// <summary>
        /// Only the first rule that is set applies: the metering tag, else the allowed measurement
        /// types, else every type is kept. Kept types have their indication or consumption display
        /// switched off when the report collapses it. Called only after Report is known to be
        /// non-null.
        /// </summary>
        private ObservableCollection<ReportMeteringType> FilterTypes(ObservableCollection<ReportMeteringType> types)
        {
            var report = Report;
            var list = new ObservableCollection<ReportMeteringType>();
            foreach (ReportMeteringType type in types)
            {
                // Фильтрация по тэгу
                if (report.AllowedMeteringTagId != null)
                {
                    if (Grid.ObjectDefinitionExtentions.CheckTag(ReportStorage.ReportAddressSpace.Dictionary.GetObjectByID(type.DefId), report.AllowedMeteringTagId.Value))
                    {
                        if (report.IsIndicationCollapsed)
                            type.IsIndicationShowed = false;
                        if (report.IsConsumptionCollapsed)
                            type.IsConsumptionShowed = false;
                        list.Add(type);
                    }
                    // With a metering tag set, the allowed-types list is ignored for this type.
                    continue;
                }
                
                // Фильтрация по виду измерения
                if(report.AllowedMeteringTypes != null )
                {
                    foreach (Grid.Measures.Type t in report.AllowedMeteringTypes)
                    {
                        // Matches by the enum's numeric value against the measurement definition
                        // id.
                        if ((int)t == type.DefId)
                        {
                            if (report.IsIndicationCollapsed)
                                type.IsIndicationShowed = false;
                            if (report.IsConsumptionCollapsed)
                                type.IsConsumptionShowed = false;
                            list.Add(type);
                        }
                    }
                    continue;
                }
                // Если никаких ограничений не установлено то добавляем все
                if (report.IsIndicationCollapsed)
                    type.IsIndicationShowed = false;
                if (report.IsConsumptionCollapsed)
                    type.IsConsumptionShowed = false;
                list.Add(type);
            }
            return list;
        }
        
        public ReportsTypes ReportType
        {
            get { return _reportType; }
            set { _reportType = value; NotifyPropertyChanged("ReportType");}
        }

        public DateTime GenerationTime { get; set; }

        #endregion

        /// <summary>
        /// Starts empty rather than null; SetMemento also replaces it with a new list.
        /// </summary>
        private List<IObjectBase> _checkedObjects = new List<IObjectBase>();

        /// <summary>
        /// Leaves Report to be resolved lazily from this type on first read.
        /// </summary>
        public ReportHandler(ReportsTypes reportType)
        {
            ReportType = reportType;
        }

        /// <summary>
        /// The report must not be null, because the Report setter dereferences it.
        /// </summary>
        public ReportHandler(ReportExtended report)
        {
            Report = report;
        }

        public ReportHandler()
        {
        }

        #region Модель

        /// <summary>
        /// Defaults to a custom date interval until one is assigned.
        /// </summary>
        private DateIntervalHandler _dateHandler = new DateIntervalHandler(DateIntervals.CustomDate);

        // Объекты, над которыми будет проводиться отчет
        public List<IObjectBase> CheckedObjects
        {
            get { return _checkedObjects; }
            set
            {
                _checkedObjects = value;
                NotifyPropertyChanged("CheckedObjects");
            }
        }

        /// <summary>
        /// Raises no change notification, unlike ReportType and CheckedObjects.
        /// </summary>
        public int Accuracy
        {
            get { return _accuracy; }

            set { _accuracy = value; }
        }

        /// <summary>
        /// Builds "0." followed by Accuracy zeros, e.g. Accuracy 3 gives "0.000"; Accuracy 0 or
        /// less gives "0".
        /// </summary>
        public string GetStringAccuracyFormat()
        {
            var strAccuracy = Accuracy > 0 ? "0." : "0";
            for (int i = 0; i < Accuracy; i++)
            {
                strAccuracy += "0";
            }
            return strAccuracy;
        }

        /// <summary>
        /// The getter returns the stored instance, while the setter stores a copy of the assigned
        /// one.
        /// </summary>
        public DateIntervalHandler DateHandler
        {
            get { return _dateHandler; }

            set
            {
                // копируем заданный вид интервала, чтобы можно было автоматически вычислять даты, если заданный вид интервала не настраиваемый
                var tempDateHandler = value;
                _dateHandler = new DateIntervalHandler(tempDateHandler);
            }
        }

        #endregion

        /// <summary>
        /// Reading MeterProfiles may build the channel list here. The memento gets the same
        /// DateHandler instance the handler holds.
        /// </summary>
        public ReportHandlerMemento GetMemento()
        {
            var memento = new ReportHandlerMemento();
            #region -----LastParams Добавление даты запросов в мементо-----
            memento.Name = Name;
            memento.DateHandler = DateHandler;
            memento.GenerationTime = GenerationTime;
            memento.ReportType = ReportType;

            #endregion

            #region -----CheckedObjects Добавление объектов для отчета в мементо-----

            // Each measurement adds up to two rows: one with Indication when IsChecked is true and
            // one with ConsumptionWithK when IsConsumptionChecked is true, so a type with both
            // checked yields two rows and a null check state yields none.
            DataRow dr;
            foreach (ReportChannelProfile channel in MeterProfiles)
            {
                foreach (ReportMeteringType type in channel.Types)
                {
                    if (type.IsChecked == true)
                    {
                        dr = memento.CheckedProfiles.NewRow();
                        dr["ChannelId"] = type.ChannelDefinitionID;
                        dr["EnergyId"] = type.DefId;
                        dr["Interpretation"] = (int) ValueInterpretation.Indication;
                        memento.CheckedProfiles.Rows.Add(dr);
                    }
                    if (type.IsConsumptionChecked == true)
                    {
                        dr = memento.CheckedProfiles.NewRow();
                        dr["ChannelId"] = type.ChannelDefinitionID;
                        dr["EnergyId"] = type.DefId;
                        dr["Interpretation"] = (int) ValueInterpretation.ConsumptionWithK;
                        memento.CheckedProfiles.Rows.Add(dr);
                    }
                }
            }
            // With CheckedObjects null, the memento's own CheckedObjects is left as it was
            // created.
            if (CheckedObjects != null)
            {
                memento.CheckedObjects = CheckedObjects.Select(obj => obj.Id).ToList();
            }

            #endregion
            return memento;
        }

        /// <summary>
        /// ReportType is set before _report and _meterProfiles are cleared, so the lazy getters
        /// rebuild the report and channels for the restored type.
        /// </summary>
        public void SetMemento(ReportHandlerMemento memento)
        {
            Name = memento.Name;
            DateHandler = memento.DateHandler;
            GenerationTime = memento.GenerationTime;
            ReportType = memento.ReportType;
            CheckedObjects = new List<IObjectBase>();

            _report = null;
            _meterProfiles = null;
            
            #region -----Приведение Toggle к состояниию из мементо-----
            
            foreach (DataRow profile in memento.CheckedProfiles.Rows)
            {
                // Single throws unless exactly one rebuilt channel has the stored ChannelId and
                // exactly one of its types has the stored EnergyId.
                if ((int)profile["Interpretation"] == ((int) ValueInterpretation.Indication))
                {
                    // Ленивая подгрузка каналов из БД
                    MeterProfiles.Single(_channel => _channel.ChannelDefinitionID == (int) profile["ChannelId"]).
                        Types.
                        Single(type => type.DefId == (int) profile["EnergyId"]).
                        IsChecked = true;
                }   
                if ((int)profile["Interpretation"] == ((int) ValueInterpretation.ConsumptionWithK))
                {
                    MeterProfiles.Single(_channel => _channel.ChannelDefinitionID == (int) profile["ChannelId"]).
                        Types.
                        Single(type => type.DefId == (int) profile["EnergyId"]).
                        IsConsumptionChecked = true;
                }
            }

            #endregion

            // Ids that the address space cannot resolve are skipped without error.
            if (memento.CheckedObjects.Any())
            {
                foreach (int checkedId in memento.CheckedObjects)
                {
                    
                    var obj = ReportStorage.ReportAddressSpace.ObjectById(checkedId);
                    if (obj != null)
                    {
                        CheckedObjects.Add(obj);
                    }
                }
            }
        }
    }
}
