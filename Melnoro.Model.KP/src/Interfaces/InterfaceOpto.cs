/*
 * Adds no members to InterfaceKP; the constructor only forwards the controller and identifier to
 * its base.
 */
using Grid;
using Melnoro.IKPBasis.KP;
using Thread.Utils;


namespace Melnoro.Model.KP.Interfaces
{
    public class InterfaceOpto : InterfaceKP
    {
        internal InterfaceOpto(Controller controller, KP_Interface ident) : base(controller, ident)
        {
        }
    }
}
