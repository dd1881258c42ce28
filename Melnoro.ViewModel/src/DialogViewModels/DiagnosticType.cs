/*
 * Kinds of diagnostic output; values 0, 1 and 2 are fixed.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
	public enum DiagnosticType
	{
		QnxDefaultTxtFile = 0,
		QnxDefaultArchive,
		LinuxHotReserveArchive = 2,
	}
}
