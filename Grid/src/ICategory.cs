/*
 * Describes a category by a long identifier and a name.
 */
namespace Grid
{
    public interface ICategory
    {
        long Id { get; }
        string Name { get; }
    }
}
