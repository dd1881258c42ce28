/*
 * Outcome of a link attempt: Success is 0, and the three failure kinds follow as 1, 2 and 3.
 */
namespace OPCBase
{
    public enum LinkResult
    {
        Success = 0,
        ReferenceOnReference,
        CyclycReference,
        Fail
    }
}
