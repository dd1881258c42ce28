/*
 * Maps each KP_FN_QNX value to its file name and holds shell redirection suffixes that send a
 * command's stdout and stderr into file0100 or file0101.
 */
namespace Melnoro.IKPBasis.Files
{
	public static class KP_FN_QNX_Consts
	{
		#region Константы
		public const string FilesrvIniName = "filesrv.ini";
		public const string File0100Name = "file0100";
		public const string File0101Name = "file0101";
		public const string File0102Name = "file0102";

		/// <summary>
		/// A single &gt; truncates the file before writing stdout, and 2&gt;&gt; then appends
		/// stderr to the same file.
		/// </summary>
		public const string CmdResultInFile0100 = " >file0100 2>>file0100";
		public const string CmdResultAddInFile0100 = " >>file0100 2>>file0100";
		public const string CmdResultInFile0101 = " >file0101 2>>file0101";
		#endregion

		public static string GetFileName(KP_FN_QNX fNum)
		{
			switch (fNum)
			{
				case KP_FN_QNX.FilesrvIni:
					return FilesrvIniName;
				case KP_FN_QNX.File0100:
					return File0100Name;
				case KP_FN_QNX.File0101:
					return File0101Name;
				case KP_FN_QNX.File0102:
					return File0102Name;
				default:
					return string.Empty;
			}
		}
	}
}
