/*
 * User-id codes for links, with -1 standing for all links together.
 */
namespace OPCBase
{
    public static class LinkUserId
    {
        public const int AllLinks = -1;
        public const int Link = 0;
    }
}
