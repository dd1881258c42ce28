/*
 * Only one exact configuration file path may be written without confirmation.
 */
namespace Melnoro.Logic.KP
{
    public static class ExtensionSettingsFiles
    {
		public static bool CanWritedWithoutConfirmation(this string filePath)
		{
			// The match is exact and case-sensitive, so a null path returns false.
			return filePath == "/KPR/BASE/CFG/net.conf";
		}
    }
}
