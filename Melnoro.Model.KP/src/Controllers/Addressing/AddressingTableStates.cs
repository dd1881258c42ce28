/*
 * Two named states: Added is zero and BeforeDelete is one.
 */
namespace Melnoro.Model.KP.Controllers.Addressing
{
    public enum AddressingTableStates
    {
        Added = 0,
        BeforeDelete = 1
    }
}
