/*
 * Three length levels: normal, middle and long.
 */
namespace Melnoro.ViewModel.PageViewModels
{
	public enum Length
	{
		Normal,
		Middle,
		Long
	}
}
