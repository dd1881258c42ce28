/*
 * Directed link between two objects. From, To, the relation definition and the owning address
 * space are fixed at construction, while Relation can still be reassigned.
 */
namespace Grid
{
    public class LinkOld : ILink
    {
        private readonly IObject FFrom;
        private readonly IObject FTo;
        private readonly ChangesState FState;
        private readonly IAddressSpaceCommon FAddressSpace;
        private readonly IObjectRelation FDefinition;

        public LinkOld(IAddressSpaceCommon AddressSpace, IObject From, IObject To, Relation Relation, IObjectRelation Definition)
        {
            FFrom = From;
            FTo = To;
            this.Relation = Relation;
            // Every link starts as Changed, and nothing in this class updates it.
            FState = ChangesState.Changed;
            FAddressSpace = AddressSpace;
            FDefinition = Definition;
        }

        public IObject From
        {
            get { return FFrom; }
        }

        public IObject To
        {
            get { return FTo; }
        }

        public bool ForOPC
        {
            // False when no relation definition was given.
            get { return (Definition != null) && Definition.ForOPC; }
        }

        public Relation Relation { get; set; }
        public ChangesState State
        {
            get { return FState; }
        }

        public IObjectRelation Definition
        {
            get { return FDefinition; }
        }

        /// <summary>
        /// Delegates to the address space's RemoveLink, so this removal takes the same path as any
        /// other link removal, including its events.
        /// </summary>
        public void Delete()
        {
            FAddressSpace.RemoveLink(this);
        }

        public override string ToString()
        {
            return string.Format("{0} - {1} - {2}", From.Name, Relation, To.Name);
        }
    }
}
