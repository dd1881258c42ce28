/*
 * Holds a date range, which starts at today's local midnight and ends at the next midnight,
 * editable through both properties.
 */
using System;
using GalaSoft.MvvmLight;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class SetTimeRangeViewModel : ViewModelBase
    {
        public SetTimeRangeViewModel()
        {
            DateTimeStart = DateTime.Now.Date;
            DateTimeEnd = DateTime.Now.Date.AddDays(1);
        }
        
        public DateTime DateTimeStart { get; set; }
        public DateTime DateTimeEnd { get; set; }
    }
}
