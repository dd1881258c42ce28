/*
 * Rebuilds a bindable list of oscillogram items from a raw list buffer. RefreshData reads a
 * four-byte version header, then decodes records with the matching reader until it returns null.
 * Each valid record becomes a filled item, and Records is notified once at the end.
 */
using Grid;
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using Melnoro.IKPBasis.Oscillograms;
using Melnoro.Model.Services.Oscillograms;

namespace Melnoro.ViewModel.PageViewModels.Oscillograms
{
    public class OscillogramsListViewModel : ViewModelBase
    {
        private readonly ObservableCollection<OscillogramItemViewModel> _records;

        public OscillogramsListViewModel()
        {
            _records = new ObservableCollection<OscillogramItemViewModel>();
        }

        public void Dispose()
        {
            _records.Clear();
        }

        public void RefreshData(byte[] data, string sourceName)
        {
            // Input that is too short returns before clearing, so the previous list stays shown.
            if (data.IsNullOrEmpty() || data.Length < 4)
                return;

            _records.Clear();

            Int32 position = 0;

            UInt32 version = BitConverter.ToUInt32(data, position);
            position += 4;

            OscillogramItemViewModel oscItem = null;
            OscillogramsListCommonRecordViewModel oscRec = null;
            // An unknown version leaves oscRec null, so the first validity check fails and the
            // loop exits with an empty list. Invalid records are skipped but reading continues,
            // because the loop stops only on null.
            do
            {
                switch ((OscListVersionKPR)version)
                {
                    case OscListVersionKPR.V1:
                        oscRec = OscillogramsListExtensions.GetRecordOscListV1(data, ref position);
                        break;
                    case OscListVersionKPR.V2:
                        oscRec = OscillogramsListExtensions.GetRecordOscListV2(data, ref position);
                        break;
                }

                if (oscRec.IsValidOscillogramm())
                {
                    oscItem = new OscillogramItemViewModel();
                    oscItem.FillOscillogramItem(oscRec, sourceName);

                    _records.Add(oscItem);
                }
            }
            while (oscRec != null);

            RaisePropertyChanged(() => Records);
        }

        public ObservableCollection<OscillogramItemViewModel> Records
        {
            get { return _records; }
        }
    }
}
