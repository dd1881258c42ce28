/*
 * Holds one oscillogram entry for display and builds its one-line summary. The list-parsing
 * extensions fill the plain properties once. The two COMTRADE path setters and CheckIsDownloaded
 * raise notifications for Downloaded, which is recomputed from disk on each read. FullName joins
 * the fields through the pipe template.
 */
using GalaSoft.MvvmLight;
using Melnoro.Model.Services.Oscillograms;
using System;
using System.IO;

namespace Melnoro.ViewModel.PageViewModels.Oscillograms
{
    public class OscillogramItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Slots in order: source name, start time with milliseconds, description, start cause,
        /// size with unit, oscillogram ID.
        /// </summary>
        public const string TemplateFullName = "{0} | {1} | {2} | {3} | {4} | {5}";

        public const string DateTimeMSFormat = "dd.MM.yyyy HH:mm:ss,fff";


        public string SourceName { get; set; }

        public DateTime Time { get; set; }

        public uint OscID { get; set; }

        public string Description { get; set; }

        public uint FileSize { get; set; }

        public OscType Type { get; set; }

        public string StartCauseName { get; set; }

        public string BinFilePath { get; set; }


        private string _cfgComtradeFilePath;
        public string CfgComtradeFilePath
        {
            get { return _cfgComtradeFilePath; }
            set
            {
                _cfgComtradeFilePath = value;
                RaisePropertyChanged(() => CfgComtradeFilePath);
                RaisePropertyChanged(() => Downloaded);
            }
        }

        private string _datComtradeFilePath;
        public string DatComtradeFilePath
        {
            get { return _datComtradeFilePath; }
            set
            {
                _datComtradeFilePath = value;
                RaisePropertyChanged(() => DatComtradeFilePath);
                RaisePropertyChanged(() => Downloaded);
            }
        }

        /// <summary>
        /// File.Exists returns false for a null or empty path, so this stays false until both paths
        /// are set and both files exist. Nothing watches the disk, so callers use CheckIsDownloaded
        /// after files change.
        /// </summary>
        public bool Downloaded
        {
            get { return File.Exists(DatComtradeFilePath) && File.Exists(CfgComtradeFilePath); }
        }

        public string FullName
        {
            get { return GetFullName(); }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public void CheckIsDownloaded()
        {
            RaisePropertyChanged(() => Downloaded);
        }

        /// <summary>
        /// The plain auto-property setters raise no notification, so a binding to FullName updates
        /// only when something else raises a change for it.
        /// </summary>
        private string GetFullName()
        {
            return string.Format(
                TemplateFullName,
                SourceName,
                Time.ToString(DateTimeMSFormat),
                Description,
                StartCause(),
                FileSizeToString() + " байт",
                OscID);
        }

        /// <summary>
        /// Blank or whitespace-only cause text falls back to the fixed placeholder.
        /// </summary>
        private string StartCause()
        {
            if (!string.IsNullOrWhiteSpace(StartCauseName))
                return StartCauseName;

            return "неизвестно";
        }

        private string FileSizeToString()
        {
            return FileSize.ToString();
        }
    }
}
