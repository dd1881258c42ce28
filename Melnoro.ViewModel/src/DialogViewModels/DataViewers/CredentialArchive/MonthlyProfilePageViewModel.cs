/*
 * Holds the month records of the selected counter for the monthly profile page. The archive view
 * model filters these records, orders them newest first and hands them in through UpdateUnits, and
 * the page exposes them unchanged through Units.
 */
using System.Collections.Generic;
using Grid;
using GalaSoft.MvvmLight;
using Melnoro.ViewModel.PageViewModels;

namespace Melnoro.ViewModel.DialogViewModels.DataViewers.CredentialArchive
{
    
    public class MonthlyProfilePageViewModel : PageViewModel
    {
        private IEnumerable<AccountingUnitViewModel> _units;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public MonthlyProfilePageViewModel()
        {
            Title = "Месячный профиль";
        }
        internal override PageID ID => PageID.MonthlyProfilePage;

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

        /// <summary>
        /// Replaces the whole set and raises the change for Units so a bound view re-reads it. A
        /// null argument makes Units return null.
        /// </summary>
        public void UpdateUnits(IEnumerable<AccountingUnitViewModel> units)
        {
            _units = units;
            RaisePropertyChanged(() => Units);
        }

        public IEnumerable<AccountingUnitViewModel> Units => _units;
    }
}
