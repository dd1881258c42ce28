/*
 * Behaviour modes for the element selection window.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
	public enum TypeWindowSelectElements
	{
		Default,
		WithChangeItems,
		SelectAndCloseItems
	}
}
