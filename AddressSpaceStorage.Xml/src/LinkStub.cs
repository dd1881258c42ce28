/*
 * Holds one directed link of a given Relation from one object id to another; the ids and relation
 * are fixed after construction.
 */
using System;
using Grid;

namespace AddressSpaceStorage.Xml
{
    internal class LinkStub
    {
        public int Id { get; private set; }

        public Relation Relation { get; private set; }

        public int FromId { get; private set; }

        public int ToId { get; private set; }

        public DateTime TimeInstall { get; set; }

        public double K { get; set; }

        public LinkStub(int id, Relation relation, int fromId, int toId)
        {
            this.Id = id;
            this.Relation = relation;
            this.FromId = fromId;
            this.ToId = toId;
            // New links start stamped with the current UTC time and a K of 1.
            this.TimeInstall = DateTime.UtcNow;
            this.K = 1;
        }
    }
}
