/*
 * Season of a timestamp, with -1 meaning no season is set.
 */
namespace OPCBase
{
    public enum SeasonType
    {
        NotSet = -1,
        Summer = 0,
        Winter = 1
    }
}
