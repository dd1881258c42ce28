/*
 * Property name string for the selected controller, kept in one place.
 */
namespace Melnoro.ViewModel.PageViewModels
{
    public static class ComponentsConfigViewModelConsts
    {
        public const string SelectedController = "SelectedController";
    }
}
