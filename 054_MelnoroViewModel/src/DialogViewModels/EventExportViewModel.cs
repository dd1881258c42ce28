using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.Model.Services;
using Common.Strings;
using Melnoro.Model.KP;
using System.Windows.Input;
using Melnoro.ViewModel.PageViewModels.EventLogs;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.DialogViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Export dialog state. It holds which logs are ticked and the files written so far, and
    /// derives the path shown to the user.
    /// </summary>
    public class EventExportViewModel : ViewModelBase
    {
        public EventExportViewModel(EventLogsViewModel eventLogs)
        {
            // The list order here is the order the logs are shown. Every log starts unticked, so
            // export stays disabled until one is chosen.
            this.Logs = new ObservableCollection<EventLogsChecker>
            {
				new EventLogsChecker{ Events = eventLogs.TimeSync.Records, Name="КП - Корректировки времени", IsCheck = false },
				new EventLogsChecker{ Events = eventLogs.ControllerLog.Records, Name="КП - События", IsCheck = false },
				new EventLogsChecker{ Events = eventLogs.SelfDiagLog.Records, Name="КП - Самодиагностика", IsCheck = false },
				new EventLogsChecker{ Events = eventLogs.SyncKPLog.Records, Name="КП - Синхронизация времени", IsCheck = false },
				new EventLogsChecker{ Events = eventLogs.TULog.Records, Name="КП - ТУ", IsCheck = false },
			};
            _savedFileNames = new List<string>();
            _exportedFilePath = String.Empty;
        }

        #region Fields

        private ICommand _exportCommand;
        private ICommand _openCommand;
        private ICommand _copyCommand;
        private string _exportedFilePath;
        private readonly List<string> _savedFileNames;

        #endregion

        #region Properties

        public IEnumerable<string> SavedFileNames
        {
            get { return _savedFileNames; }
        }

        /// <summary>
        /// Every recorded file name recomputes ExportedFilePath at once.
        /// </summary>
        public void SaveFileName(string fileName)
        {
            _savedFileNames.Add(fileName);
            CalculateExportedFilePath();
        }

        /// <summary>
        /// ExportedFilePath keeps its old value until the next SaveFileName.
        /// </summary>
        public void ClearSavedFileNames()
        {
            _savedFileNames.Clear();
        }

        /// <summary>
        /// One file gives the file itself. Several files give the directory of the first one, for
        /// example "C:\out\a.csv" and "C:\out\b.csv" give "C:\out". No files give an empty string.
        /// </summary>
        public void CalculateExportedFilePath()
        {
            string path = String.Empty;
            if (_savedFileNames.Count == 1)
            {
                path = _savedFileNames.FirstOrDefault();
            }
            else if (_savedFileNames.Count > 1)
            {
                path = Path.GetDirectoryName(_savedFileNames.FirstOrDefault());
            }
            _exportedFilePath = path;
            RaisePropertyChanged(() => ExportedFilePath);
        }

        public ObservableCollection<EventLogsChecker> Logs { get; set; }

        public string ExportedFilePath
        {
            get { return _exportedFilePath; }
        }
        #endregion

        #region Commands

        public ICommand ExportCommand
        {
            get
            {
                return _exportCommand ?? (_exportCommand = new MelnoroCommand(
                                                                () => { }, CanExport
                                                             ));
            }
        }

        /// <summary>
        /// Export is enabled only while at least one log is ticked.
        /// </summary>
        private bool CanExport()
        {
            return this.Logs.Any(x => x.IsCheck);
        }

        public ICommand OpenCommand
        {
            get
            {
                return _openCommand ?? (_openCommand = new MelnoroCommand(
                                                                () => { }, CanOpen
                                                             ));
            }
        }


        /// <summary>
        /// Open is enabled once any non-blank file name has been recorded.
        /// </summary>
        private bool CanOpen()
        {
            return _savedFileNames.Any(x => !string.IsNullOrWhiteSpace(x));
        }

        public ICommand CopyCommand
        {
            get
            {
                return _copyCommand ?? (_copyCommand = new MelnoroCommand(
                                                                () => { }, CanCopy
                                                             ));
            }
        }

        /// <summary>
        /// Copy depends on the derived path, not on the raw file list.
        /// </summary>
        private bool CanCopy()
        {
            return !string.IsNullOrWhiteSpace(_exportedFilePath);
        }

        #endregion
    }
}
