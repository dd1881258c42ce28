/*
 * Declares an empty measurement channel type with no members or behaviour.
 */
namespace Grid
{
    public class MeasurementChannel
    {
    }
}
