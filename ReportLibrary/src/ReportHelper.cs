/*
 * Builds the list of report instances for the viewer or dialog, keeping only those whose
 * AllowedApp matches the running application. It also offers static helpers that turn tree
 * selections and channel choices into MeteringRequestParams for ReportStorage.MeteringsStorage.
 * The selection helpers walk the object tree and collect target objects, connection points or
 * meter agents into hash sets, so each object appears once. The request helpers read the shared
 * ReportStorage.TimeZone and log object and channel counts before querying storage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalaSoft.MvvmLight;
using Grid;
using NLog;
using ReportLibrary.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Grid.Measures;

namespace ReportLibrary
{
    public class ReportHelper
    {
        /// <summary>
        /// Static, so one locator is shared by every ReportHelper. The first constructor overwrites
        /// its ReportViewerViewModel.ReportList, and the last instance built wins.
        /// </summary>
        private static ViewModelLocator _vMLocator = new ViewModelLocator();

        /// <summary>
        /// Picks the report of the given type from the dialog's already filtered list. Single
        /// throws InvalidOperationException when no report, or more than one, has that ReportType,
        /// so each type must appear at most once in vm.ReportList.
        /// </summary>
        public void DisplayReport(
            ReportDialogViewModel vm, ReportsTypes type, DataTable table)
        {
            vm.CurrentHandler.Report = vm.ReportList.Single(report => report.ReportType == type);
        }

        /// <summary>
        /// Fills the shared viewer view model rather than a dialog view model, using a fixed set of
        /// report instances.
        /// </summary>
        public ReportHelper(ReportsApp currentApp)
        {
            CurrentApp = currentApp;

            VMLocator.ReportViewerViewModel.ReportList =
            new List<ReportExtended> {
                new Reports.NextGenPTKReports.BalanceFull(),
                new Reports.NextGenPTKReports.BalanceShort(),
                new Reports.NextGenPTKReports.BalanceMeteringReport(),
                new Reports.NextGenPTKReports.ConsumersReport(),
                new Reports.NextGenPTKReports.LostMeterings(),
                new Reports.NextGenPTKReports.MeterImp(),
                new reports.VELRENIA.ReportDeviceConf.ReportDeviceConf(),
                new Reports.NextGenPTKReports.ConsumerActReport(),
                new Reports.NextGenPTKReports.ActualMeteringsReport(),
                new Reports.NextGenPTKReports.MeteringReadout(),
                new ReportLibraryWeb.Reports.NextGenPTKReports.ReadoutStatisticsReport()
            };            
            // The filter lambda reads CurrentApp, so the property must be assigned before this
            // line, as it is above. Reports for other applications are dropped after they have
            // been constructed.
            VMLocator.ReportViewerViewModel.ReportList = VMLocator.ReportViewerViewModel.ReportList.Where(
                 report => report.AllowedApp == CurrentApp).ToList();
        }

        /// <summary>
        /// Fills a dialog view model with every ReportExtended subclass found by reflection,
        /// filtered to the current application.
        /// </summary>
        public ReportHelper(ReportDialogViewModel vm, ReportsApp currentApp)
        {
            CurrentApp = currentApp;

            // GetReportList is lazy, so each report instance is created here during filtering,
            // including the ones the filter rejects.
            vm.ReportList = GetReportList().Where(
                 report => report.AllowedApp == CurrentApp).ToList();
        }

        public Theme CurrentTheme { get; set; }

        public ReportsApp CurrentApp { get; set; }

        public static ViewModelLocator VMLocator
        {
            get { return _vMLocator; }
        }

        /// <summary>
        /// Запрос измерений для списка типов и объектов, базовый метод
        /// </summary>
        /// <param name="objectList">Объекты</param>
        /// <param name="types">Типы измерений</param>
        /// <param name="intervalType">Интервал усреднения</param>
        /// <param name="valueInterpretation">Интерпретация значения</param>
        public static IEnumerable<Metering> GetMeterings(
            IEnumerable<IObjectBase> objectList,
            IEnumerable<Grid.Measures.Type> types,
            IntervalType intervalType,
            ValueInterpretation valueInterpretation,
            DateTime beginTime,
            DateTime endTime)
        {
            // Delegates to the full overload with Aggregation.Server as the channel aggregation.
            return GetMeterings(objectList, types, intervalType, valueInterpretation, beginTime, endTime, Aggregation.Server);
        }


        /// <summary>
        /// Запрос измерений для списка типов и объектов, базовый метод
        /// </summary>
        /// <param name="objectList">Объекты</param>
        /// <param name="types">Типы измерений</param>
        /// <param name="intervalType">Интервал усреднения</param>
        /// <param name="valueInterpretation">Интерпретация значения</param>
        public static IEnumerable<Metering> GetMeterings(
            IEnumerable<IObjectBase> objectList,
            IEnumerable<Grid.Measures.Type> types,
            IntervalType intervalType,
            ValueInterpretation valueInterpretation,
            DateTime beginTime,
            DateTime endTime,
            Aggregation aggregation)
        {
            // Builds one ChannelDescription per requested type, all sharing the same interval and
            // interpretation. For example, two types with HalfHour give two half-hour channel
            // descriptions.
            var mparams = new MeteringRequestParams(
                objectList, from type in types
                            let type1 = type
                            select new ChannelDescription(type1, intervalType, valueInterpretation))
            {
                TimeBegin = beginTime,
                TimeEnd = endTime,
                TimeZoneId = ReportStorage.TimeZone,
                AggregationByChannels = aggregation
                
            };
            var logger = LogManager.GetCurrentClassLogger();

            // objectList.Count() enumerates the sequence here, and storage enumerates it again, so
            // a lazily built sequence is evaluated twice.
            logger.Info("Запрос измерений. объектов: {0}, уникальных каналов: {1}",
                        objectList.Count(), mparams.IdChannels.Count);
            return ReportStorage.MeteringsStorage.GetMeterings(mparams);
        }
        
        public static IEnumerable<Metering> GetLastMeterings(
          IEnumerable<IObjectBase> objectList,
          IEnumerable<Grid.Measures.Type> types,
          IntervalType intervalType,
          ValueInterpretation valueInterpretation)
        {
            // No TimeBegin or TimeEnd is set. The SamePeriodLastInterval aggregation is what
            // selects the latest values instead of a time range.
            var mparams = new MeteringRequestParams(
                objectList, from type in types
                            let type1 = type
                            select new ChannelDescription(type1, intervalType, valueInterpretation))
            {               
                TimeZoneId = ReportStorage.TimeZone,                
                AggregationByChannels = Aggregation.SamePeriodLastInterval

            };
            var logger = LogManager.GetCurrentClassLogger();

       
            logger.Info("Запрос измерений. объектов: {0}, уникальных каналов: {1}",
                        objectList.Count(), mparams.IdChannels.Count);
            return ReportStorage.MeteringsStorage.GetMeterings(mparams);
        }

        /// <summary>
        /// Запрос измерений для списка каналов и объектов
        /// </summary>
        /// <param name="objectList">Объекты</param>
        /// <param name="channels">Список каналов</param>
        /// <param name="beginTime">Время начала периода</param>
        /// <param name="endTime">Время окончания периода</param>
        public static IEnumerable<Metering> GetMeterings(
            IEnumerable<IObjectBase> objectList, IEnumerable<ChannelDescription> channels, DateTime beginTime, DateTime endTime)
        {
            // A null channel list yields null rather than an empty sequence, so callers must
            // null-check the result. A null objectList still fails at Count below.
            if (channels == null)
                return null;
            var mparams = new MeteringRequestParams(objectList, channels)
            {
                TimeBegin = beginTime,
                TimeEnd = endTime,
                TimeZoneId = ReportStorage.TimeZone
            };
            LogManager.GetCurrentClassLogger()
                      .Info("Запрос измерений. объектов: " + objectList.Count() + ", каналов: " + channels.Count());

            return ReportStorage.MeteringsStorage.GetMeterings(mparams);
        }

        /// <summary>
        /// Отобрать объекты из выделенного дерева
        /// </summary>
        /// <param name="selection">Выделенный объект(ы)</param>
        /// <param name="target">Тип объекта, который нужно вернуть</param>
        public static HashSet<IObjectBase> GetTargetObjectsFromSelect(IEnumerable<IObjectBase> selection, ObjectConsts target)
        {
            // A selected object that already has the target type is added itself, and its
            // descendants are skipped. Any other object contributes all descendants of the target
            // type. The hash set collapses repeats, so selecting a parent together with one of its
            // target children yields that child once.
            var connectionPoints = new HashSet<IObjectBase>();
            foreach (var o in selection)
            {
                if (o.IsType(target))
                {
                    connectionPoints.Add(o);
                    continue;
                }
                foreach (var p in o.GetChildFromTree(target))
                {
                    connectionPoints.Add(p);
                }
            }
            return connectionPoints;
        }

        /// <summary>
        /// Отобрать объекты из выделенного дерева
        /// </summary>
        /// <param name="selection">Выделенный объект(ы)</param>
        /// <param name="targets">Типы объекта, который нужно вернуть</param>
        public static HashSet<IObjectBase> GetTargetObjectsFromSelect(IEnumerable<IObjectBase> selection, List<ObjectConsts> targets)
        {
            var connectionPoints = new HashSet<IObjectBase>();
            foreach (var o in selection)
            {
                // An object matching any one of the target types counts as a target. Otherwise
                // GetChildFromTree receives the whole list of types.
                if (targets.Any(type => o.IsType(type)))
                {
                    connectionPoints.Add(o);
                    continue;
                }
                foreach (var p in o.GetChildFromTree(targets))
                {
                    connectionPoints.Add(p);
                }
            }
            return connectionPoints;
        }

       /// <summary>
        /// Отобрать объекты из выделенного дерева
        /// </summary>
        /// <param name="selection">Выделенный объект(ы)</param>
        public static HashSet<IObjectBase> GetConnectionPointsFromSelect(IEnumerable<IObjectBase> selection)
        {
            var connectionPoints = new HashSet<IObjectBase>();
            foreach (var o in selection)
            {
                if (o.IsType(ObjectConsts.TYPE_CONTROL_POINT_CHANNEL))
                {
                    // A channel maps up two levels, first to its device and then to that device's
                    // connection point. This requires the channel to sit under a device, and the
                    // device under a connection point.
                    connectionPoints.Add(o.ParentOfType(ObjectConsts.TYPE_DEVICE).ParentOfType(ObjectConsts.TYPE_CONNECTION_POINT));
                }
                else if (o.IsType(ObjectConsts.TYPE_DEVICE))
                {
                    connectionPoints.Add(o.ParentOfType(ObjectConsts.TYPE_CONNECTION_POINT));
                }
                else if (o.IsType(ObjectConsts.TYPE_CONNECTION_POINT))
                {
                    connectionPoints.Add(o);
                }
                else
                {
                    // Objects above connection point level, or of other types, contribute every
                    // connection point found below them.
                    foreach (var p in o.GetChildFromTree(ObjectConsts.TYPE_CONNECTION_POINT))
                    {
                        connectionPoints.Add(p);
                    }
                }
            }
            return connectionPoints;
        }

        /// <summary>
        /// Same pattern as the target selectors, but a selected meter agent is kept as is. Any
        /// other object contributes the meter agents found below it in the tree.
        /// </summary>
        public static HashSet<IObjectBase> GetAgentsFromSelect(IEnumerable<IObjectBase> selection)
        {
            var selectedAgents = new HashSet<IObjectBase>();
            foreach (var selectedObject in selection)
            {
                if (selectedObject.IsMeterAgent())
                {
                    selectedAgents.Add(selectedObject);
                    continue;
                }

                foreach (var agent in selectedObject.GetChildAgentFromTree())
                {
                    selectedAgents.Add(agent);
                }
            }
            return selectedAgents;
        }
        
        /// <summary>
        /// Requests exactly one channel built from the parameter object. This is the only overload
        /// here that passes Period and a Status filter to storage.
        /// </summary>
        public static IEnumerable<Metering> GetMeterings(MeteringsGetParameters parametrs)
        {

            var chanDescription = new ChannelDescription(parametrs.Type, parametrs.IntervalType,
                    parametrs.ValueInterpretation);
            var mparams = new MeteringRequestParams(parametrs.ObjectList, new[] 
                { 
                    chanDescription 
                })
            {
                Period = parametrs.Period,
                TimeBegin = parametrs.BeginTime,
                TimeEnd = parametrs.EndTime,
                TimeZoneId = ReportStorage.TimeZone,
                Status = parametrs.Status
            };


            LogManager.GetCurrentClassLogger()
                      .Info("Запрос измерений. каналов: " + mparams.IdChannels.Count);

            return ReportStorage.MeteringsStorage.GetMeterings(mparams);
        }

        /// <summary>
        /// Collects meter agents for objects of definition 1100004 that have an installed
        /// collection. It follows installed collection, installed, installation point and
        /// connection down to the connection points.
        /// </summary>
        public static IEnumerable<IObjectBase> GetMeters()
        {
            IEnumerable<IObjectBase> meters = ReportStorage.ReportAddressSpace.ObjectsByDefinitionId(1100004);

            var listForReturn = new List<IObjectBase>();

            foreach (IObjectBase meter in meters)
            {
                // проверка на наличие информации об объектах 
                if (meter.ChildOfType(ObjectConsts.TYPE_INSTALLED_COLLECTION) != null)
                {


                    // The chain assumes each intermediate child exists. Only the top installed
                    // collection is checked for null above.
                    IObjectBase subInstalled =
                        meter.ChildOfType(ObjectConsts.TYPE_INSTALLED_COLLECTION)
                             .
                             ChildOfType(ObjectConsts.TYPE_INSTALLED).
                             ChildOfType(
                                         ObjectConsts.TYPE_INSTALLATION_POINT);

                    IEnumerable<IObjectBase> connectionPointsFromMeter =
                        subInstalled.ChildOfType(ObjectConsts.TYPE_CONNECTION).
                                     GetChildFromTree(ObjectConsts.TYPE_CONNECTION_POINT);

                    // Deduplicates connection points within one meter before agents are taken.
                    // listForReturn is a List, so a connection point reached from two meters adds
                    // its agent twice.
                    var connectionPoints = new HashSet<IObjectBase>();

                    foreach (var cp in connectionPointsFromMeter)
                    {
                        connectionPoints.Add(cp);
                    }

                    foreach (var cp in connectionPoints)
                    {
                        // First throws InvalidOperationException if a connection point has no
                        // meter-agent child.
                        listForReturn.Add(cp.Children().First(o => o.IsMeterAgent()));
                    }
                }

            }
            return listForReturn;
        }

        #region Regions

        /// <summary>
        /// Возвращает коллекцию экземляров доступных для отображения отчетов
        /// </summary>
        private IEnumerable<ReportExtended> GetReportList()
        {
            // Finds subtypes of ReportExtended by its full type name. Activator.CreateInstance
            // then needs each subtype to have an accessible parameterless constructor, and yield
            // defers creation until the caller enumerates.
            var types = ReportsExt.GetChildTypes(System.Type.GetType("ReportLibrary.ReportExtended"));

            foreach (var type in types)
            {
                var report = (ReportExtended)Activator.CreateInstance(type);
                yield return report;
            }
        }

        /// <summary>
        /// Returns a fresh list of five report instances on every read, independent of CurrentApp
        /// and the view models.
        /// </summary>
        public List<ReportExtended> ReportsList
        {
            get
            {
                return new List<ReportExtended>
                           {
                               new Reports.NextGenPTKReports.BalanceFull(),
                               new Reports.NextGenPTKReports.BalanceShort(),
                               new Reports.NextGenPTKReports.ConsumersReport(),   
                               new Reports.NextGenPTKReports.LostMeterings(),   
                               new Reports.NextGenPTKReports.MeterImp()
                           };
            }
        }

        #endregion
    }
}
