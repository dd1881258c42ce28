/*
 * Builds absolute paths to the IEC 61850 executable and its default SCL template. Both live under
 * ThirdParty/Iec61850 next to the running process's main module.
 */
using System.Diagnostics;
using System.IO;

namespace Melnoro.Model.Services.Iec61850
{
	public static class DefaultStrings
	{
		public const string ThirdParty = "ThirdParty";
		public const string Domain = "Iec61850";
		public const string Templates = "Templates";

		public const string Executable = "61850.exe";
		public const string DefaultTemlpate = "template.cid";
		public const string DefaultSclName = "kpr_model.cid";

		/// <summary>
		/// Computed once, when the type is first used, from the main module's directory.
		/// </summary>
		private static string root = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

		public static string PathToExecutable
		{
			get
			{
				return Path.Combine(root, ThirdParty, Domain, Executable);
			}
		}

		public static string PathToDefaultTemplate
		{
			get
			{
				return Path.Combine(root, ThirdParty, Domain, Templates, DefaultTemlpate);
			}
		}
	}
}
