/*
 * Two command kinds: Clear is 0, the default value, and Setting is 1.
 */
namespace Melnoro.ViewModel.PageViewModels
{
    public enum TypeCommand
    {
        Clear,
        Setting
    }
}
