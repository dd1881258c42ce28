/*
 * Describes a measure unit by its ID, short name and full name.
 */
namespace Grid
{
    public interface IMeasureUnit
    {
        int ID { get; }
        string Name { get; }
        string FullName { get; }
    }
}
