/*
 * Selects Windows or Sql authentication; Windows is zero and so the default.
 */
namespace OPCBase
{
    public enum SqlAuthentication
    {
        Windows = 0,
        Sql = 1
    }
}
