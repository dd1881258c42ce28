/*
 * Contract for a module input with a settable Name and Number, a TOI getter and an equality check
 * whose isCommand flag defaults to false.
 */
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.TM.Modules
{
    public interface IModInputTSBase
    {
        string Name { set; get; }

        int Number { set; get; }

        TOI GetToi();

        bool IsEqual(IModInputTSBase input, bool isCommand = false);
    }
}
