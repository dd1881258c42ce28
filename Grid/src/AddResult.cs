/*
 * Enumerates the possible outcomes of an add operation, from success to a missing insert point.
 */
namespace Grid
{
    public enum AddResult
    {
        Success,
        Fail,
        UnknownType,
        InsertPointNotFounded
    }
}
