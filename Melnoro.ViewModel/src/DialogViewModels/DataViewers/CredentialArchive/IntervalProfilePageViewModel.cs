/*
 * Shows the interval-profile records of one counter one calendar day at a time. UpdateUnits stores
 * the full set and moves to the date of its newest record. SelectedDate, which the previous and
 * next commands shift by one day, narrows that set to the records of that day, and Units exposes
 * only the narrowed result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Grid;
using GalaSoft.MvvmLight;
using Melnoro.Model.Services;
using Melnoro.ViewModel.PageViewModels;

namespace Melnoro.ViewModel.DialogViewModels.DataViewers.CredentialArchive
{
    public class IntervalProfilePageViewModel : PageViewModel
    {
        private IEnumerable<AccountingUnitViewModel> _filteredUnits;
        private IEnumerable<AccountingUnitViewModel> _units;

        private ICommand _previewDateCommand;
        private ICommand _nextDateCommand;

        private DateTime _selectedDate;

        public IntervalProfilePageViewModel()
        {
            Title = "Интервальный профиль";
            _selectedDate = DateTime.Now.Date;
        }
      
        internal override PageID ID => PageID.IntervalProfilePage;

        public override TagID Function => TagID.NULL;

        public override bool FunctionSupported(TagID tagID = TagID.NULL)
        {
            return true;
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public bool IsEmpty()
        {
            return _units.IsNullOrEmpty();
        }

        public void UpdateUnits(IEnumerable<AccountingUnitViewModel> units)
        {
            _units = units;
            if (_units.IsNullOrEmpty())
            {
                SelectedDate = DateTime.Now.Date;
            }
            else
            {
                // Opens the page on the latest day that has data: a newest record at 14:30 on the
                // 5th gives the 5th at midnight.
                SelectedDate = _units.Max(m => m.Timestamp).Date;
            }

            // The SelectedDate setter returns early when the date is unchanged, so without this
            // call a new set landing on the same day would never be filtered.
            UpdateFilteredUnits();
            RaisePropertyChanged(()=>Units);
        }

        public void UpdateFilteredUnits()
        {
            // With no date or no records nothing is filtered, and Units returns the stored set as
            // is.
            if(SelectedDate == DateTime.MinValue || _units.IsNullOrEmpty())
            {
                _filteredUnits = _units;
                return;
            }

            // Where is deferred and reads SelectedDate when enumerated; the newest-first order
            // from the caller is kept within the day.
            _filteredUnits = _units.Where(u => u.Timestamp.Date == SelectedDate);
        }

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                if (_selectedDate == value)
                    return;

                _selectedDate = value;
                UpdateFilteredUnits();
                RaisePropertyChanged(() => SelectedDate);
                RaisePropertyChanged(()=>Units);
            }
        }

        public ICommand PreviewDateCommand => _previewDateCommand ?? (_previewDateCommand = new MelnoroCommand(PreviewDate));

        public ICommand NextDateCommand => _nextDateCommand ?? (_nextDateCommand = new MelnoroCommand(NextDate));

        public IEnumerable<AccountingUnitViewModel> Units => _filteredUnits;

        private void PreviewDate()
        {
            SelectedDate = _selectedDate.AddDays(-1);
            RaisePropertyChanged(()=>Units);
        }

        private void NextDate()
        {
            SelectedDate = SelectedDate.AddDays(1);
            RaisePropertyChanged(() => Units);
        }
    }
}
