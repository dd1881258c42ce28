/*
 * Builds the rows of a controller TU journal from /TM/JRN/tu.csv for each selected controller,
 * parsing the file with TUCsv. Refresh replaces the record list, adds the rows in reverse file
 * order through AddRecord, and then notifies bindings of Records, SourceVisible and Visible, which
 * only read the current state.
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
using Melnoro.CfgFiles.TUCsv;
using Melnoro.Model.Services;
using Melnoro.ViewModel.PageViewModels.EventLogs.Records;

namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
  public class TULogViewModel: ViewModelBase
  {
    List<TULogRecordViewModel> _records;

    readonly ViewModelState _viewState;

    public TULogViewModel()
    {
      // An empty list keeps Records and Visible usable before Refresh and in the designer, where
      // _viewState stays unset.
      _records = new List<TULogRecordViewModel>();
      if (IsInDesignMode)
      {
        return;
      }
      _viewState = Locator().GetInstance<ViewModelState>();
    }

    public void Refresh()
    {
      _records = new List<TULogRecordViewModel>();

      foreach (var controller in _viewState.SelectedObjects.Where(o => o.IsController()).ToList())
      {
        try
        {
          // There is no fallback path here, so a missing file just leaves this controller with no
          // rows.
          var csvTime = FileCache.ReadFile(controller, "/TM/JRN/tu.csv");
          var timeCsv = new global::Melnoro.CfgFiles.TUCsv.TUCsv();
          // A null read becomes an empty array, so no rows are added for that controller and
          // nothing is thrown.
          var records = csvTime != null ? timeCsv.GetRecords(new MemoryStream(csvTime)).ToArray() : new TUCsvRecord[] { };
          var controllerDevice = controller.GetDeviceController();
          foreach (var record in records.AsEnumerable().Reverse())
          {
            AddRecord(controllerDevice, record);
          }
        }
        catch (Exception ex)
        {

          // Errors are logged per controller, and rows already added for it are kept.
          LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при обработке журнала событий контроллера для {0}", controller.Name));
        }
      }

      RaisePropertyChanged(() => Records);
      RaisePropertyChanged(() => SourceVisible);
      RaisePropertyChanged(() => Visible);
    }

    public IEnumerable<TULogRecordViewModel> Records { get { return _records; } }

    /// <summary>
    /// Refresh never passes an offset, so Index is always the file's own index.
    /// </summary>
    private void AddRecord(IObjectBase source, TUCsvRecord record, int offset = 0)
    {
        _records.Add(new TULogRecordViewModel
        {
          Source = source,
          Index = offset + record.Index,
          Time = record.Time,
          SourceItem = record.SourceItem,
          KeyDu = record.KeyDU,
          Event = record.Event,
          Command = record.Command,
          Object = record.ObjectItem,
          Value = record.Value
        });
    }

    public bool SourceVisible
    {
      get
      {
        if (IsInDesignMode)
        {
          return true;
        }
        // This is true only when more than one selected object is a controller.
        return _viewState.SelectedObjects.Count(o => o.IsController()) > 1;
      }
    }

    public bool Visible { get { return _records.Any(); } }

    private IServiceLocator Locator()
    {
      return ServiceLocator.Current;
    }
  }
}
