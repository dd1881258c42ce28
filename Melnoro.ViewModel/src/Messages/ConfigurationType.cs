/*
 * Configuration areas that a message can refer to, from common settings to hot standby.
 */
namespace Melnoro.ViewModel.Messages
{
	public enum ConfigurationType
	{
		Common,
		Network,
		Accounting,
		HotStandby
	}
}
