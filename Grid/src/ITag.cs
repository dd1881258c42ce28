/*
 * Describes a tag by its TagID, name and description.
 */
namespace Grid
{
    public interface ITag
    {
        TagID ID { get; }

        string Name { get; }

        string Description { get; }
    }
}
