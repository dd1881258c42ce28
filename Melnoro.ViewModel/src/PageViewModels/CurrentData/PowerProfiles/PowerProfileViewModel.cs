/*
 * Holds one power profile as a titled list of interval rows, plus a small value type that names an
 * interval kind by profile title and period length in minutes.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using Melnoro.Dictionary;
using System.Collections.ObjectModel;
using Melnoro.Model.Services.PowerProfiles;

namespace Melnoro.ViewModel.PageViewModels.CurrentData.PowerProfiles
{
    public class PowerProfileViewModel : PowerProfilesViewModelBase
    {
        public PowerProfileViewModel(IServiceLocator services,
                IMessenger messenger, string title)
                : base(services, messenger)
        {
            Powers = new ObservableCollection<PowerOnIntervalViewModel>();
            Title = title;
        }

        public PowerOnIntervalViewModel SelectedPower { get; set; }

        public ObservableCollection<object> SelectedPowers { get; set; }

        public ObservableCollection<PowerOnIntervalViewModel> Powers { get; set; }

        /// <summary>
        /// Appends a row and also raises PropertyChanged for Powers, in addition to the
        /// collection's own change notification.
        /// </summary>
        public void AddPower(PowerOnIntervalViewModel powerItem)
        {
            Powers.Add(powerItem);
            RaisePropertyChanged(()=> Powers);
        }
    }

    public class TypeIntervalProfile
    {
        private const string _to_string_format = "{0} ({1} мин)";

        public string _name;
        public long _periodLengthMin;

        public TypeIntervalProfile(string Name, long PeriodLengthMin)
        {
            _name = Name;
            _periodLengthMin = PeriodLengthMin;
        }

        /// <summary>
        /// Formats the title with the period, e.g. name "Профиль 1" with period 30 gives "Профиль 1
        /// (30 мин)".
        /// </summary>
        public override string ToString()
        {
            return string.Format(_to_string_format, _name, _periodLengthMin);
        }

    }
}
