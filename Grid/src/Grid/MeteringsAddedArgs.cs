/*
 * Event arguments carrying the sequence of meterings just added, kept as passed in.
 */
using System;
using System.Collections.Generic;

namespace Grid
{
	public class MeteringsAddedArgs : EventArgs
	{
		public IEnumerable<Metering> Meterings { get; private set; }

		public MeteringsAddedArgs(IEnumerable<Metering> meterings)
		{
			Meterings = meterings;
		}
	}
}
