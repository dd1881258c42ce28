/*
 * Describes a link between two IObject instances, with its relation, change state, definition and
 * a delete operation.
 */
namespace Grid
{
    public interface ILink
    {
        IObject From { get; }
        IObject To { get; }
        bool ForOPC { get; }
        Relation Relation { get; set; }
        ChangesState State { get; }
        IObjectRelation Definition { get; }
        void Delete();
    }
}
