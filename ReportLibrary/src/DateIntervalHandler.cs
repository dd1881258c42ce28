/*
 * Turns a chosen DateIntervals value into a concrete start and end date, computed from
 * DateTime.Today. Both date getters rerun VerefyDates before returning. For every matched
 * interval, each read rebuilds the range from the current day and replaces any value stored
 * through a setter. Only an interval with no matching case keeps set values. End dates fall on the
 * midnight after the last day covered; for example, Today runs from today's midnight to
 * tomorrow's.
 */
using System;

namespace ReportLibrary
{
	[Serializable]
	public class DateIntervalHandler
	{
		public DateIntervals DateInterval { get; set; }

		/// <summary>
		/// Defaults of yesterday to today; these survive only when the interval matches no case.
		/// </summary>
		DateTime _startTime = DateTime.Today.AddDays(-1);

		public DateTime StartTime
		{
			get 
			{
				VerefyDates();
				return _startTime;
			}
			set 
			{
				_startTime = value; 
			}
		}

		DateTime _endTime = DateTime.Today;

		public DateTime EndTime
		{
			get 
			{
				VerefyDates();
				return _endTime;
			}
			set 
			{
				_endTime = value; 
			}
		}

		public DateIntervalHandler(DateIntervals interval)
		{
			DateInterval = interval;
			VerefyDates();
		}

		void VerefyDates()
		{
			VerefyDates(DateInterval);
		}
		void VerefyDates(DateIntervals dateInterval)
		{
			switch (dateInterval)
			{
				case DateIntervals.Today:
					_startTime = DateTime.Today;
					_endTime = DateTime.Today.AddDays(1);
					break;

				case DateIntervals.Yesterday:
					_startTime = DateTime.Today.AddDays(-1);
					_endTime = DateTime.Today;
					break;

				case DateIntervals.ThisWeek:
					// (DayOfWeek + 6) % 7 counts the days since Monday, with Sunday (0) giving 6;
					// on a Wednesday (3) it is 2, so the week starts two days back.
					_startTime = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
					_endTime = DateTime.Today.AddDays(1);
					break;
				case DateIntervals.PreviousWeek:
					// Runs from the Monday seven days before this week's Monday up to this week's
					// Monday.
					_startTime = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7) - 7);
					_endTime = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
					break;
				case DateIntervals.ThisMonth:
					// Going back Day - 1 days reaches the 1st; the 17th goes back 16 days.
					_startTime = DateTime.Today.AddDays(-DateTime.Today.Day + 1);
					_endTime = DateTime.Today.AddDays(1);
					break;
				case DateIntervals.PreviousMonth:
					_startTime = DateTime.Today.AddDays(-DateTime.Today.Day + 1).AddMonths(-1);
					_endTime = DateTime.Today.AddDays(-DateTime.Today.Day + 1);
					break;
				case DateIntervals.ThisQuarter:
					DateTime startTime;
					DateTime endTime;
					GetCurrentQuarter(out startTime, out endTime);
					_startTime = startTime;
					_endTime = endTime;
					break;
				case DateIntervals.FirstQuarter:
					// AddMonths runs before AddDays here, yet the result is still January 1st.
					// January has 31 days, so the current day is never clamped before it is
					// subtracted; the same holds for the July, October and January targets in the
					// cases below.
					_startTime = DateTime.Today.AddMonths(-DateTime.Today.Month + 1).AddDays(-DateTime.Today.Day + 1);
					_endTime = DateTime.Today.AddDays(-DateTime.Today.Day + 1).AddMonths(-DateTime.Today.Month + 4);
					// (Month - 1) / 3 compared with the quarter number decides whether the year moves
					// back; e.g. in May ((5 - 1) / 3 = 1), the second quarter moves to last year.
					if ((DateTime.Today.Month - 1) / 3 < 1)
					{
						_startTime = _startTime.AddYears(-1);
						_endTime = _endTime.AddYears(-1);
					}
					break;
				case DateIntervals.SecondQuarter:
					_startTime = DateTime.Today.AddDays(-DateTime.Today.Day + 1).AddMonths(-DateTime.Today.Month + 4);
					_endTime = DateTime.Today.AddMonths(-DateTime.Today.Month + 7).AddDays(-DateTime.Today.Day + 1);
					// A quarter is taken from the current year only once it has fully passed;
					// otherwise the same quarter of last year is used.
					if ((DateTime.Today.Month - 1) / 3 < 2)
					{
						_startTime = _startTime.AddYears(-1);
						_endTime = _endTime.AddYears(-1);
					}
					break;
				case DateIntervals.ThirdQuarter:
					_startTime = DateTime.Today.AddMonths(-DateTime.Today.Month + 7).AddDays(-DateTime.Today.Day + 1);
					_endTime = DateTime.Today.AddMonths(-DateTime.Today.Month + 10).AddDays(-DateTime.Today.Day + 1);
					if ((DateTime.Today.Month - 1) / 3 < 3)
					{
						_startTime = _startTime.AddYears(-1);
						_endTime = _endTime.AddYears(-1);
					}
					break;
				case DateIntervals.FourthQuarter:
					_startTime = DateTime.Today.AddMonths(-DateTime.Today.Month + 10).AddDays(-DateTime.Today.Day + 1);
					_endTime = DateTime.Today.AddMonths(-DateTime.Today.Month + 13).AddDays(-DateTime.Today.Day + 1);
					// (Month - 1) / 3 never exceeds 3, so the fourth quarter always comes from the
					// previous year.
					if ((DateTime.Today.Month - 1) / 3 < 4)
					{
						_startTime = _startTime.AddYears(-1);
						_endTime = _endTime.AddYears(-1);
					}
					break;
				case DateIntervals.ThisYear:
					_startTime = DateTime.Today.AddDays(-DateTime.Today.DayOfYear + 1);
					_endTime = DateTime.Today.AddDays(1);
					break;
				case DateIntervals.PreviousYear:
					_startTime = DateTime.Today.AddDays(-DateTime.Today.DayOfYear + 1).AddYears(-1);
					_endTime = DateTime.Today.AddDays(-DateTime.Today.DayOfYear + 1);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// deltaMonth is how far into its quarter the current month lies. In May, (5 - 1) % 3 = 1,
		/// so the start is April 1st and the end is tomorrow.
		/// </summary>
		void GetCurrentQuarter(out DateTime startTime, out DateTime endTime)
		{
			int deltaMonth = (DateTime.Today.Month - 1) % 3;
			startTime = DateTime.Today.AddDays(-DateTime.Today.Day + 1).AddMonths(-deltaMonth);
			endTime = DateTime.Today.AddDays(1);
		}
		/// <summary>
		/// Reading oldHandler's dates makes it recompute them first; because the setters skip
		/// recalculation, the copy holds those values until its own getters run.
		/// </summary>
		public DateIntervalHandler(DateIntervalHandler oldHandler)
		{
			DateInterval = oldHandler.DateInterval;
			StartTime = oldHandler.StartTime;
			EndTime = oldHandler.EndTime;
		}
	}
}
