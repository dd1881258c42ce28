/*
 * Carries one kit's connection-availability change as the new availability and time, plus the
 * previous availability and time, so handlers can compare before and after.
 */
using System;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Common;

namespace Melnoro.Model.KP.Controllers
{
	public class ConnectionAvailabilityEventArgs : EventArgs
	{
		/// <summary>
		/// The new pair comes before the old pair in the argument order, and
		/// TemporaryData.SaveConnectionAvailabilityFor passes them that way.
		/// </summary>
		public ConnectionAvailabilityEventArgs(KitNumber kit, ConnectionAvailability availability, DateTime availabilityDateTime,
			ConnectionAvailability oldAvailability, DateTime oldAvailabilityDateTime)
        {
            Kit = kit;
			Availability = availability;
			AvailabilityDateTime = availabilityDateTime;
			OldAvailability = oldAvailability;
			OldAvailabilityDateTime = oldAvailabilityDateTime;
        }

        public KitNumber Kit { get; private set; }
		public ConnectionAvailability OldAvailability { get; private set; }
		public DateTime OldAvailabilityDateTime { get; private set; }
		public ConnectionAvailability Availability { get; private set; }
		public DateTime AvailabilityDateTime { get; private set; }

	}
}
