/*
 * Holds one property value of an owning object with its type id, timestamp and quality; only the
 * ids are fixed.
 */
using System;
using Grid;

namespace AddressSpaceStorage.Xml
{
    internal class PropertyStub
    {
        public int Id { get; private set; }

        public int OwnerId { get; private set; }

        public int TypeId { get; private set; }

        public object Value { get; set; }

        public DateTime Timestamp { get; set; }

        public Grid.Quality Quality { get; set; }

        public PropertyStub(int id, int ownerId, int typeId, object value, DateTime timestamp, Quality quality)
        {
            this.Id = id;
            this.OwnerId = ownerId;
            this.TypeId = typeId;
            this.Value = value;
            // Keeps the ticks but relabels them as UTC without converting, so a local 10:00 is
            // stored as 10:00 UTC.
            this.Timestamp = new DateTime(timestamp.Ticks, DateTimeKind.Utc);
            this.Quality = quality;
        }
    }
}
