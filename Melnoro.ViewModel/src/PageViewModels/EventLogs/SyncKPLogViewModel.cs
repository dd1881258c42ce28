/*
 * Builds the rows of a controller time-synchronization journal for every selected object that is a
 * controller, reading its time.csv and optional time.csv.bak through FileCache and parsing them
 * with TimeCsv. Refresh rebuilds the whole list, turns each parsed record into a row view model
 * through AddRecord, and then raises change notifications for Records, SourceVisible and Visible.
 * Those three properties are only read back, so the view shows new data only after Refresh has
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grid;
using Grid.Logic;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.TimeCsv;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Journals;
using Melnoro.ViewModel.PageViewModels.EventLogs.Records;
using Common.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
  public class SyncKPLogViewModel: ViewModelBase
  {
    List<SyncKPLogRecordViewModel> _records;

    readonly ViewModelState _viewState;

    public SyncKPLogViewModel()
    {
      // Start with an empty list so that Records and Visible work before the first Refresh and in
      // the designer, where _viewState stays unset.
      _records = new List<SyncKPLogRecordViewModel>();
      if (IsInDesignMode)
      {
        return;
      }
      _viewState = Locator().GetInstance<ViewModelState>();
    }

    public void Refresh()
    {
      // Build a new list instead of clearing the old one, so Records hands bindings a new instance
      // that the later notifications announce.
      _records = new List<SyncKPLogRecordViewModel>();

      foreach (var controller in _viewState.SelectedObjects.Where(o => o.IsController()).ToList())
      {
        try
        {
          // Look in /TM/JRN first. The /TM location is read only when the JRN time.csv is missing,
          // and its .bak then replaces whatever the JRN .bak read returned.
          var csvTime = FileCache.ReadFile(controller, "/TM/JRN/time.csv");
          var csvTimeBak = FileCache.ReadFile(controller, "/TM/JRN/time.csv.bak");
          if (csvTime == null)
          {
            csvTime = FileCache.ReadFile(controller, "/TM/time.csv");
            csvTimeBak = FileCache.ReadFile(controller, "/TM/time.csv.bak");
          }

          if (csvTime == null)
          {
            continue;
          }

          var timeCsv = new TimeCsv();
          // A missing backup gives an empty array, which also makes the offset below zero.
          var recordsBak = csvTimeBak != null ? timeCsv.GetRecords(new MemoryStream(csvTimeBak)).ToArray() : new TimeCsvRecord[] { };
          var recordsCurrent = timeCsv.GetRecords(new MemoryStream(csvTime)).ToArray();
          var baseIndex = Math.Max(recordsCurrent.Count(), recordsBak.Count());
          // With a backup present, current indices are lifted by ten to the power of one more than
          // the digit count of the larger record count. For example, 250 records gives
          // "250".Length = 3, so the offset is 10^4 = 10000.
          var offset = recordsBak.Any() ? (int)Math.Pow(10, baseIndex.ToString().Length + 1) : 0;
          var controllerDevice = controller.GetDeviceController();
          // ЖУ контроллера
          foreach (var record in recordsCurrent.AsEnumerable().Reverse())
          {
            // Current records are added first, in reverse file order.
            AddRecord(controllerDevice, record, offset);
          }
          // Архивный ЖУ контроллера
          foreach (var record in recordsBak.AsEnumerable().Reverse())
          {
            // Backup records follow the current ones and keep their own indices.
            AddRecord(controllerDevice, record, 0);
          }
        }
        catch (Exception ex)
        {

          // A failure skips the rest of this controller only, and any rows it already added stay
          // in the list.
          LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при обработке журнала событий контроллера для {0}", controller.Name));
        }
      }

      RaisePropertyChanged(() => Records);
      RaisePropertyChanged(() => SourceVisible);
      RaisePropertyChanged(() => Visible);
    }

    public IEnumerable<SyncKPLogRecordViewModel> Records { get { return _records; } }
    public bool SourceVisible
    {
      get
      {
        if (IsInDesignMode)
        {
          return true;
        }
        // The source column is shown only when more than one controller is selected.
        return _viewState.SelectedObjects.Count(o => o.IsController()) > 1;
      }
    }
    public bool Visible { get { return _records.Any(); } }

    private void AddRecord(IObjectBase source, TimeCsvRecord record, int offset = 0)
    {
      _records.Add(new SyncKPLogRecordViewModel
      {
        Source = source,
        Index = offset + record.Index,
        SourceTime = SyncTimeControllerJournal.GetSourceName(record.SourceTime),
        TimeZone = SyncTimeControllerJournal.TimeZone(record.TimeZone),
        TimeAfter = record.TimeAfter,
        TimeBefore = record.TimeBefore,
        DiffMs = (record.TimeAfter- record.TimeBefore).TotalMilliseconds,
        TimeAfterSummer = record.TimeAfterSummer ? Resources.Summer : Resources.Winter,
        TimeBeforeSummer = record.TimeBeforeSummer ? Resources.Summer : Resources.Winter
      });
    }

    private IServiceLocator Locator()
    {
      return ServiceLocator.Current;
    }
  }
}
