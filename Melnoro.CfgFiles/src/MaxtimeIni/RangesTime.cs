/*
 * Nested structs for time ranges: a start and end pair, and a set of numbered ranges for one date,
 * each with field-by-field equality.
 */
using System;
using System.Collections.Generic;

namespace Melnoro.CfgFiles.MaxtimeIni
{
	public class RangesTime
	{
		/// <summary>
		/// Заполненный участок времени
		/// </summary>
		public struct TimeRange
		{
			public DateTime StartTime;
			public DateTime EndTime;

			public override bool Equals (object obj)
			{
				// Equal only when both start and end instants match exactly; ToString shows just
				// the times of day, e.g. "08:00:00-09:30:00".
				return StartTime.CompareTo (( obj as TimeRange? ?? new TimeRange()).StartTime) == 0 &&
				EndTime.CompareTo (( obj as TimeRange? ?? new TimeRange()).EndTime) == 0;
			}
			public override int GetHashCode ()
			{
				return StartTime.GetHashCode () ^ EndTime.GetHashCode ();
			}

			public override string ToString ()
			{
				return StartTime.ToString ("HH:mm:ss") + "-" + EndTime.ToString ("HH:mm:ss");
			}
		}

		/// <summary>
		/// Набор заполненных участков времени
		/// </summary>
		public struct MaxTimeRange
		{
			public DateTime Date;
			public Dictionary<int, TimeRange> Ranges;

			public override bool Equals (object obj)
			{
				var flag = Date.CompareTo (( obj as MaxTimeRange? ?? new MaxTimeRange()).Date) == 0;
				var ranges = Ranges.Count == (( obj as MaxTimeRange? ?? new MaxTimeRange ()).Ranges?.Count ?? 0);
				// Ranges are compared by keys 1 to Count, so both dictionaries must hold
				// consecutive keys from 1, or a missing key throws KeyNotFoundException. Equal
				// values always share Date, so hashing Date alone stays consistent.
				for (int i = 1; ranges && i <= Ranges.Count; i++)
				{
					if (!Ranges[i].Equals (( obj as MaxTimeRange? ?? new MaxTimeRange ()).Ranges[i]))
						ranges = false;
				}
				return flag && ranges;
			}
			public override int GetHashCode ()
			{
				return Date.GetHashCode ();
			}
		}
	}
}
