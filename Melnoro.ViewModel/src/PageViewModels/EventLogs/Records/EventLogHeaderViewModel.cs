/*
 * Presents the header of an event log as bindable properties: capacity, record count, record
 * sizes, write position and marker indexes. Either Fill overload copies a header into these
 * properties. The KpHeader overload computes the total size itself and has no marker list. The
 * HeadTbl overload takes the total size and the marker indexes directly. Each setter ignores an
 * equal value, so refilling from an unchanged header raises no change notices. Fill touches
 * neither Visible nor DetailView.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using Valnevia.Melnoro.Journals;
using Melnoro.CfgFiles.Common.Wrappers.Tbl;

namespace Melnoro.ViewModel.PageViewModels.EventLogs.Records
{
    public class EventLogHeaderViewModel : ViewModelBase
    {
        #region fields

        private int _maxRecordsCount;
        private int _recordsCount;
        private int _recordSize;
        private int _fullRecordSize;
        private int _currentIndex;
        private string _indexMarker;
        bool _visible;
        private bool _detailView;

        #endregion

        public EventLogHeaderViewModel()
        {
            // Visible starts true, so the header is shown until a caller hides it; DetailView
            // keeps its default of false.
            _visible = true;
        }

        #region methods

        public void Fill(KpHeader header)
        {
            // A null header leaves every property at its previous value.
            if (header == null) { return; }

            MaxRecordsCount = header.MaxRecord;
            RecordsCount = header.Count;
            RecordSize = header.SizeRecord;
            // The total size is derived from the current count rather than MaxRecord. For example,
            // 16-byte records and 10 stored records give 160.
            FullRecordSize = header.SizeRecord * header.Count;
            // This overload leaves IndexMarker unchanged, so a marker string from an earlier
            // HeadTbl fill stays visible.
            CurrentIndex = header.LastRecord;
        }

        public void Fill(HeadTbl header)
        {
            if (header == null) { return; }

            MaxRecordsCount = (int)header.MaxRecords;
            RecordsCount = (int)header.ExistRecords;
            RecordSize = header.SizeRecord;
            FullRecordSize = header.SizeRecordAll;
            CurrentIndex = (int)header.IndexWrite;

            // Aggregate puts ", " before every element. Marks 3 and 7 give ", 3, 7", and TrimStart
            // then strips the leading comma and space to leave "3, 7". An empty list yields an
            // empty string.
            var indexLmString = header.IndexLastMark.Aggregate(string.Empty, (i, s) => i + ", " + s);
            IndexMarker = indexLmString.TrimStart(' ', ',');
        }

        #endregion

        #region props

        public int MaxRecordsCount
        {
            get { return _maxRecordsCount; }
            set
            {
                if (_maxRecordsCount == value) { return; }
                _maxRecordsCount = value;
                RaisePropertyChanged(() => MaxRecordsCount);
            }
        }

        public int RecordsCount
        {
            get { return _recordsCount; }
            set
            {
                if (_recordsCount == value) { return; }
                _recordsCount = value;
                RaisePropertyChanged(() => RecordsCount);
            }
        }

        public int RecordSize
        {
            get { return _recordSize; }
            set
            {
                if (_recordSize == value) { return; }
                _recordSize = value;
                RaisePropertyChanged(() => RecordSize);
            }
        }

        public int FullRecordSize
        {
            get { return _fullRecordSize; }
            set
            {
                if (_fullRecordSize == value) { return; }
                _fullRecordSize = value;
                RaisePropertyChanged(() => FullRecordSize);
            }
        }

        public int CurrentIndex
        {
            get { return _currentIndex; }
            set
            {
                if (_currentIndex == value) { return; }
                _currentIndex = value;
                RaisePropertyChanged(() => CurrentIndex);
            }
        }

        public string IndexMarker
        {
            get { return _indexMarker; }
            set
            {
                if (_indexMarker == value) { return; }
                _indexMarker = value;
                RaisePropertyChanged(() => IndexMarker);
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value) { return; }
                _visible = value;
                RaisePropertyChanged(()=> Visible);
            }
        }
        public bool DetailView
        {
            get { return _detailView; }
            set
            {
                if (_detailView == value) { return; }
                _detailView = value;
                RaisePropertyChanged(() => DetailView);
            }
        }

        #endregion
    }
}
