/*
 * Declares two contracts that each expose a set of IOutputTu base sources plus settable on and off
 * sources; IOutputDtu is public and is itself an IOutputTu.
 */
using Grid;
using System.Collections.Generic;

namespace Melnoro.Model.KP
{
    interface IInputDts
    {
        IEnumerable<IOutputTu> BaseSources { get; }

        IOutputTu BaseSourceOn { get; set; }

        IOutputTu BaseSourceOff { get; set; }
    }

    public interface IOutputDtu:IOutputTu
    {

        IEnumerable<IOutputTu> BaseSources { get;}

        IOutputTu BaseSourceOn { get; set; }

        IOutputTu BaseSourceOff { get; set; }
    }
}
