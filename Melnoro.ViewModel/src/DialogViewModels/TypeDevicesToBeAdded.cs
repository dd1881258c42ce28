/*
 * Whether an add-devices dialog is adding a controller or a module.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
	public enum TypeDevicesToBeAdded
	{
		Controller,
		Module
	}
}
