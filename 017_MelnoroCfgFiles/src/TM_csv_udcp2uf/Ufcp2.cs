using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Uf;

namespace Melnoro.CfgFiles.TM_csv_udcp2uf
{
	/// <summary>
	/// Package with no fixed setting-file type, opened by file name.
	/// </summary>
	public class Ufcp2 : UfPackage
	{
		public Ufcp2(string filename)
			: base(TypeUf.Invalid, filename)
		{
		}
	}
}
