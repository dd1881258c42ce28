/*
 * Device categories; each value has a Description attribute with the text used when it is
 * displayed.
 */
using System.ComponentModel;

namespace Melnoro.ViewModel.DialogViewModels
{
	public enum TypeOfDevices
	{
		[Description("ИУ")]
		SmartDevices,
		[Description("СЭЭ")]
		ElectMeters,
		[Description("Центр")]
		Centers,
		[Description("Устройства НПО МИР")]
		Devices_VALNEVIA
	}
}
