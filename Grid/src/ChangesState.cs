/*
 * Lists the change states a tracked object or property can be in, from unmodified to canceled.
 */
namespace Grid
{
    public enum ChangesState
    {
        Unmodified,
        Changed,
        Deleted,
        Created,
        Canceled
    }
}
