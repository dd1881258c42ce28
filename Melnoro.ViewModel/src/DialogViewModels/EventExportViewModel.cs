/*
 * Lets the user pick any of five event journals and write each to a CSV file. The constructor
 * wraps the journals' record collections in unchecked EventLogsChecker entries. Export asks for
 * one target file and writes through the static ExportLog, which reflects over the records' simple
 * properties. Every written path is recorded in _savedFileNames, and CalculateExportedFilePath
 * derives the single path shown, opened by Open and copied by Copy. CanExport, CanOpen and CanCopy
 * gate the three commands on that state.
 */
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

    public class EventExportViewModel : ViewModelBase
    {
        public EventExportViewModel(EventLogsViewModel eventLogs)
        {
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
        /// <summary>
        /// Paths written by the last confirmed export, in write order.
        /// </summary>
        private readonly List<string> _savedFileNames;

        #endregion

        #region Properties

        public IEnumerable<string> SavedFileNames
        {
            get { return _savedFileNames; }
        }

        public void SaveFileName(string fileName)
        {
            _savedFileNames.Add(fileName);
            CalculateExportedFilePath();
        }

        public void ClearSavedFileNames()
        {
            // Does not recompute ExportedFilePath; the following SaveFileName calls do that.
            _savedFileNames.Clear();
        }

        /// <summary>
        /// One saved file yields that file's path; several yield the directory of the first, e.g.
        /// D:\out\r - A.csv and D:\out\r - B.csv give D:\out; none yields an empty string.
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
                                                                Export, CanExport
                                                             ));
            }
        }

        private bool CanExport()
        {
            // Export is offered only while at least one journal is checked, which keeps First() in
            // Export from seeing an empty list.
            return this.Logs.Any(x => x.IsCheck);
        }

        public ICommand OpenCommand
        {
            get
            {
                return _openCommand ?? (_openCommand = new MelnoroCommand(
                                                                Open, CanOpen
                                                             ));
            }
        }


        private bool CanOpen()
        {
            // Requires at least one non-blank saved path, which Open's fallback relies on.
            return _savedFileNames.Any(x => !string.IsNullOrWhiteSpace(x));
        }

        public ICommand CopyCommand
        {
            get
            {
                return _copyCommand ?? (_copyCommand = new MelnoroCommand(
                                                                Copy, CanCopy
                                                             ));
            }
        }

        private bool CanCopy()
        {
            return !string.IsNullOrWhiteSpace(_exportedFilePath);
        }

        /// <summary>
        /// Запрашивает файл и пишет в него отмеченный журнал (CSV, разделитель ";"); при
        /// нескольких отмеченных журналах каждый пишется рядом, в файл с именем журнала.
        /// </summary>
        private void Export()
        {
            // The save dialog proposes the first checked journal's name as the file name.
            var logs = Logs.Where(l => l.IsCheck).ToList();
            var first = logs.First();
            var dialog = Dialogs.Service.SaveFileDialogService("CSV (*.csv)|*.csv", 1, "csv", first.Name + ".csv");
            // A cancelled dialog returns before the saved names are cleared, so the previous
            // export's paths stay usable.
            if (!dialog.Confirmed)
                return;
            ClearSavedFileNames();
            foreach (var log in logs)
            {
                // With one journal the chosen file is used as is. With several, each goes next to
                // it: choosing D:\out\r.csv for journals A and B writes D:\out\r - A.csv and
                // D:\out\r - B.csv. A null directory falls back to an empty string, giving a
                // relative path.
                var fileName = logs.Count == 1
                    ? dialog.FileName
                    : Path.Combine(Path.GetDirectoryName(dialog.FileName) ?? string.Empty,
                        Path.GetFileNameWithoutExtension(dialog.FileName) + " - " + log.Name + ".csv");
                ExportLog(log, fileName);
                SaveFileName(fileName);
            }
        }

        /// <summary>
        /// Журнал в CSV: строка заголовка из имен свойств записи, затем по строке на запись.
        /// Берутся открытые свойства простых типов (строки, числа, даты, перечисления), объявленные
        /// в записях журнала (не в базовых классах MvvmLight).
        /// </summary>
        public static void ExportLog(EventLogsChecker log, string fileName)
        {
            var records = (log.Events ?? Enumerable.Empty<object>()).ToList();
            // Columns come from the first record's runtime type. Properties must be readable,
            // non-indexed and of a simple type, and declared in that type's own assembly. With no
            // records there are no columns, and the file holds a single empty header line.
            var properties = records.Count == 0
                ? new System.Reflection.PropertyInfo[0]
                : records[0].GetType().GetProperties()
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType)
                                && p.DeclaringType.Assembly == records[0].GetType().Assembly)
                    .ToArray();
            // Overwrites any existing file and writes UTF-8.
            using (var writer = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
            {
                writer.WriteLine(string.Join(";", properties.Select(p => Escape(p.Name))));
                foreach (var record in records)
                    writer.WriteLine(string.Join(";", properties.Select(p => Escape(Convert.ToString(p.GetValue(record, null))))));
            }
        }

        private static bool IsSimple(Type type)
        {
            // Unwraps Nullable<T>, so int? and DateTime? count as simple like their underlying
            // types.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                   || type == typeof(DateTime) || type == typeof(TimeSpan);
        }

        private static string Escape(string value)
        {
            value = value ?? string.Empty;
            // Fields containing a semicolon, quote, CR or LF are quoted with inner quotes doubled:
            // a"b becomes "a""b"; other values pass through unchanged.
            return value.IndexOfAny(new[] { ';', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Открывает записанный файл (или папку с записанными файлами).
        /// </summary>
        private void Open()
        {
            // Process.Start hands the path to the shell, so a file opens in its associated program
            // and a directory opens as a folder.
            System.Diagnostics.Process.Start(string.IsNullOrWhiteSpace(_exportedFilePath) ? _savedFileNames.First(x => !string.IsNullOrWhiteSpace(x)) : _exportedFilePath);
        }

        /// <summary>
        /// Копирует путь записанного файла (папки) в буфер обмена.
        /// </summary>
        private void Copy()
        {
            System.Windows.Clipboard.SetText(_exportedFilePath);
        }

        #endregion
    }
}
