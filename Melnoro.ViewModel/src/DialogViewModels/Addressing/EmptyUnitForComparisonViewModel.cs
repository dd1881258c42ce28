/*
 * Placeholder unit for an address with no data; it carries only an ID and the address it stands
 * for, which defaults to 0.
 */
namespace Melnoro.ViewModel.DialogViewModels.Addressing
{
    public class EmptyUnitForComparisonViewModel :UnitForComparisonViewModel
    {
        private readonly uint _emptyAddressNumber;

        public EmptyUnitForComparisonViewModel(uint id, uint address = 0 )
        {
            ID = id;
            _emptyAddressNumber = address;
        }

        public override uint Address
        {
            get { return _emptyAddressNumber; }
        }
    }
}
