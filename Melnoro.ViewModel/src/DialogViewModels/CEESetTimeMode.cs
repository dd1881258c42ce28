/*
 * Time-setting modes for meters, with explicit numeric values starting from an error mode at 0.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
	public enum CEESetTimeMode
	{
		ErrorMode=0,
		SetTimeMode = 1,
		ShiftTimeMode = 2,
		WinterSummerTransitionMode = 3,
		DisableTransitionMode = 4,
	}
}
