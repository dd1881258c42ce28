/*
 * The long operation currently running, or Nothing when none is running.
 */
namespace Melnoro.ViewModel
{
	public enum RunningOperationType
	{
		Nothing,
		ReadingConfiguration
	}
}
