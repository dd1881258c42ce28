namespace Melnoro.ViewModel.DialogViewModels
{
    /// <summary>
    /// Edits an integer held to the range [Min, Max].
    /// </summary>
    public class ChangeIntValueViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private int _value;


        public ChangeIntValueViewModel(int value, int min, int max, string valueName)
        {
            _value = value;
            Max = max;
            Min = min;
            ValueName = valueName;
        }

        public string ValueName { get; set; }

        public int Max { get; private set; }
        public int Min { get; private set; }

        public int Value
        {
            get { return _value; }
            set { 
                // A value outside the range is clamped to the nearest bound. For example, with
                // Min 5 and Max 10, setting 12 gives 10.
                _value = value < Min ? Min : (value > Max ? Max : value); 
                RaisePropertyChanged(() => Value); 
            }
        }
    }
}
