/*
 * Holds one integer entered in a dialog and clamps it on every assignment to the range of its
 * TypeNumber. The ranges are 0..9999 for file numbers, 0..999999 for addresses and 1..100 for copy
 * counts. The type also picks the field label and the dialog width. The parameterless constructor
 * uses AddressNumber.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
    using System.Linq.Expressions;

    public class SelectNumberViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private readonly TypeNumber _type;

        private int _number;

        public SelectNumberViewModel()
        {
            _type = TypeNumber.AddressNumber;
            // Set through the setter, so for NumberOfCopies the initial 0 is clamped up to 1.
            this.Number = 0;
        }

        public SelectNumberViewModel(TypeNumber type)
        {
            _type = type;
            this.Number = 0;
        }

        public int Number
        {
            get => _number;
            set
            {
                // Clamping happens before storing, so the bound view receives the corrected value
                // through the notification; for example, 150 copies becomes 100.
                this.ValidateNumber(ref value);
                _number = value;
                this.RaisePropertyChanged(() => this.Number);
            }
        }

        public int Width
        {
            get
            {
                // Only the copy-count dialog is wider, at 300; every other type gets 200.
                if (_type != TypeNumber.NumberOfCopies)
                    return 200;
                else
                    return 300;
            }
        }

        public string PropertyName => this.GetPropertyName();

        private string GetPropertyName()
        {
            // A TypeNumber without a case here gets an empty label.
            switch (_type)
            {
                case TypeNumber.AddressNumber:
                    return global::Common.Strings.Properties.Resources.Address;
                case TypeNumber.FileNumber:
                    return global::Common.Strings.Properties.Resources.Number;
                case TypeNumber.NumberOfCopies:
                    return @"Количество копий";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// All bounds are inclusive: both ends are allowed values.
        /// </summary>
        private readonly int
            _maxFileNumber = 9999,
            _minFileNumber = 0;

        private readonly int
            _maxAddressNumber = 999999,
            _minAddressNumber = 0;

        private readonly int
            _maxNumberOfCopies = 100,
            _minNumberOfCopies = 1;

        private void ValidateNumber(ref int number)
        {
            switch (_type)
            {
                case TypeNumber.FileNumber:
                    // Each case checks the upper bound first and breaks, so the lower check runs
                    // only for values not above the maximum.
                    if (number > _maxFileNumber)
                    {
                        number = _maxFileNumber;
                        break;
                    }
                    if (number < _minFileNumber)
                        number = _minFileNumber;
                    break;
                case TypeNumber.AddressNumber:
                    if (number > _maxAddressNumber)
                    {
                        number = _maxAddressNumber;
                        break;
                    }
                    if (number < _minAddressNumber)
                        number = _minAddressNumber;
                    break;
                case TypeNumber.NumberOfCopies:
                    if (number > _maxNumberOfCopies)
                    {
                        number = _maxNumberOfCopies;
                        break;
                    }
                    if (number < _minNumberOfCopies)
                        number = _minNumberOfCopies;
                    break;
                // Any other TypeNumber value is stored unclamped.
                default:
                    break;
            }            
        }
    }
}
