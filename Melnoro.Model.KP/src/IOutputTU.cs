/*
 * Contract exposing an output's InputOutput, parent Base and object, a settable Activity flag and
 * IoaCommand, and three methods that each return a TOI.
 */
using Grid;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP
{
    public interface IOutputTu
    {
        InputOutput Self { get; }

        Base Parent { get; }

        IObjectBase Object { get; }

        bool Activity { set; get; }

        int IoaCommand { set; get; }

        TOI GetUniqueToiCommand();

        TOI GetToiCommand();

        TOI GetToi();
    }
}
