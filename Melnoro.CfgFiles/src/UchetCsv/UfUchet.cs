/*
 * Wraps a named file as a UfPackage of type TypeUf.ACCOUNT, adding no members.
 */
namespace Melnoro.CfgFiles.UchetCsv
{
    using Melnoro.CfgFiles.Common.Wrappers;
    using Melnoro.CfgFiles.Common.Wrappers.Uf;

    public class UfUchet : UfPackage
    {
        public UfUchet(string filename)
            : base(TypeUf.ACCOUNT, filename)
        {
        }
    }
}
