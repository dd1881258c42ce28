/*
 * Internal enum of three directions, with Both as the default zero value.
 */
namespace Melnoro.Model.KP.Services
{
    enum SynchronizationDirection
    {
        Both,
        LeftToRight,
        RightToLeft
    }
}
