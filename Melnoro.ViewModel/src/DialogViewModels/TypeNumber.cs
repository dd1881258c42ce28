/*
 * What kind of number a numeric dialog asks for.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
	public enum TypeNumber
	{
		FileNumber,
		AddressNumber,
		NumberOfCopies,
	}
}
