using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Uf;

namespace Melnoro.CfgFiles.TM_csv_udcp2uf
{
	/// <summary>
	/// The CP2's telemechanics settings package (udcp2.uf), of type TM_CP2.
	/// </summary>
	public class Ufcp2 : UfPackage
	{
		public Ufcp2(string filename)
			: base(TypeUf.TM_CP2, filename)
		{
		}
	}
}
