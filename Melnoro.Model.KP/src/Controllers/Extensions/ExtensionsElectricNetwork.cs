/*
 * Converts voltages between linear and phase values of a three-phase network by the factor √3,
 * then snaps the result to a round number. The UInt32 conversions round to the nearest whole volt,
 * align the value with GetAlignNearest1Percent to a step chosen from its size, and then let the
 * standard tables override the result for listed inputs. The AccessionConfig extensions use these
 * conversions to keep the phase and linear voltage properties in step. The remaining helpers are
 * the rounding primitives this chain relies on.
 */
using System;
using System.Collections.Generic;
using Grid;

namespace Melnoro.Model.KP.Controllers.Extensions
{
	public static class ExtensionsElectricNetwork
	{
		/// <summary>
		/// This table is consulted after the computed conversion, and a listed linear voltage
		/// returns its entry instead: 10000 maps to 5780 rather than the computed 5775.
		/// </summary>
		public static readonly Dictionary<UInt32, UInt32> LinearToPhaseStandartRow =
			new Dictionary<UInt32, UInt32>
			{
				{40,23}, {100,57}, {110,64}, {172,100}, {190,110}, {220,127}, {380,220},
				{400,230}, {415,240}, {480,277}, {500,290}, {600,347}, {660,380}, {690,400},
				{3 * 1000,1700}, {6 * 1000,3470}, {10 * 1000,5780}, {17200,10 * 1000}, {20000,11600},
				{ 35000,20000}, {110000,64000}, {150000, 87000}, {220000,127000}, {330000,190000},
				{400000, 230000},{500000, 300000}
			};

		/// <summary>
		/// The reverse lookup used by PhaseToLinear(UInt32); several phase values share one result,
		/// so both 99 and 100 give 172.
		/// </summary>
		public static readonly Dictionary<UInt32, UInt32> PhaseToLinearStandartRow =
			new Dictionary<UInt32, UInt32>
			{
				{23, 40}, {57, 100}, {64, 110}, {99, 172}, {100, 172}, {110, 190}, {127, 220},
				{220, 380}, {230, 400}, {240, 415},{277, 480}, {290, 500}, {347, 600}, {380, 660},
				{400, 690},{1700, 3000}, {3000, 5200},
				{3470, 6000}, {5750, 10000},
				{5780, 10000}, {6000, 10000}, {10000, 17200},
				{11600, 20000}, {13800, 24000}, {15750, 28000}, {18000, 31000}, {20000,35000},
				{35000, 60000}, {64000, 110000}, {87000, 150000},
				{110000, 190000}, {127000, 220000}, {150000, 260000}, {190000, 330000},
				{220000, 380000}, {230000, 400000}, {300000, 500000}, {330000, 570000}
			};

		public static readonly UInt32 [] VoltagesStandardRowPrimary = new UInt32 [] 
		{
			57, 100, 110, 172, 190, 220, 380, 400, 500, 660, 3000, 6000, 10 * 1000, 13800, 15750, 18000, 35000, 110000, 150000, 220000, 330000
		};

		public static readonly UInt32 LinearVoltageMin = 57;

		public static readonly double Sqrt3 = Math.Sqrt(3);

		public static void ValidatePhaseVoltage(this AccessionConfig config)
		{
			// Nothing changes for a null config or a linear secondary voltage below 57; otherwise
			// both phase voltages are overwritten from the linear ones.
			if (config == null || config.LinearSecondaryVoltage < LinearVoltageMin)
				return;

			config.Properties.PhasePrimaryVoltage.Set(LinearToPhase(config.LinearPrimaryVoltage));
			config.Properties.PhaseSecondaryVoltage.Set(LinearToPhase(config.LinearSecondaryVoltage));
		}

		public static void ValidateLinearVoltage(this AccessionConfig config)
		{
			config.Properties.LinearPrimaryVoltage.Set(PhaseToLinear(config.PhasePrimaryVoltage));
			config.Properties.LinearSecondaryVoltage.Set(PhaseToLinear(config.PhaseSecondaryVoltage));
		}

		public static int FloatToInt(double x)
		{
			if (x >= Convert.ToDouble(Int32.MaxValue)) return Int32.MaxValue;
			if (x <= Convert.ToDouble(Int32.MinValue)) return Int32.MinValue;

			return (int)x;
		}

		public static UInt32 FloatToUInt(double x)
		{
			if (x < 0.0) return (UInt32)FloatToInt(x);
			if (x >= Convert.ToDouble(UInt32.MaxValue)) return UInt32.MaxValue;
			return (UInt32)x;
		}

		public static double Modf(double x)
		{
			double iptr;
			return Modf(x, out iptr);
		}

		/// <summary>
		/// Splits x into an integer part truncated toward zero and a fraction carrying x's sign:
		/// -2.5 gives iptr -2 and returns -0.5.
		/// </summary>
		public static double Modf(double x, out double iptr)
		{
			if (x > 0.0f)
			{
				iptr = Math.Floor(x);
				return x - iptr;
			}

			iptr = Math.Ceiling(x);

			return x - iptr;
		}

		/// <summary>
		/// Rounds halves away from zero: 2.5 truncates to 2 and its fraction 0.5 raises it to 3,
		/// while -2.5 gives -2 with fraction -0.5 and steps down to -3.
		/// </summary>
		public static int NearestInt32(double x)
		{
			if (x <= Convert.ToDouble(Int32.MinValue)) return Int32.MinValue;
			if (x >= Convert.ToDouble(Int32.MaxValue)) return Int32.MaxValue;

			Int32 res = FloatToInt(x);
			if (x < 0.0)
			{
				if ((double)Modf(x) <= -0.5) res--;
			}
			else if (x > 0.0)
				if ((double)Modf(x) >= 0.5) res++;

			return res;
		}

		public static UInt32 NearestUInt32(double x)
		{
			if (x < 0.0) return 0;
			if (x >= Convert.ToDouble(UInt32.MaxValue)) return UInt32.MaxValue;

			UInt32 res = FloatToUInt(x);

			if ((double)Modf(x) >= 0.5) res++;
			return res;
		}

		///expects the object to align
		///returns the delta to alignment
		public static double AbsDeltaToNearest(UInt32 Vx, double Rx)
		{
			double dVx = Vx;
			double dGuard = GetAlignNearest(Vx, Rx);
			if (dVx > dGuard)
				return dVx - dGuard;
			return dGuard - dVx;
		}

		/// <summary>
		/// Rounds Vx to the nearest multiple of Rx, with ties going up, and leaves Vx unchanged
		/// when Rx is 1 or less. For 5774 and 5 the remainder 4 is at least 2, so the result is
		/// 5775.
		/// </summary>
		public static UInt32 GetAlignNearest(UInt32 Vx, double Rx)
		{
			if (Rx > 1.0)
			{
				UInt32 m_temp = Vx;
				UInt32 mod = (UInt32)(m_temp % Rx);
				if (mod >= (UInt32)(Rx / 2))
					Vx = (UInt32)(m_temp - mod + Rx);
				else
					Vx = m_temp - mod;
			}
			return Vx;
		}

		public static Double Abs(Double x)
		{
			return x < 0 ? -x : x;
		}

		/// <summary>
		/// For 3.146 with 2 digits, the integer part 3 and the scaled fraction 14.6 give 3.14, and
		/// the leftover 0.6 is above 0.5, so 0.01 is added to make 3.15.
		/// </summary>
		public static Double GetRoundFract(Double Vx, int Digits)
		{
			Double iptr;
			Double exp = Math.Pow(10, Digits);
			Double fractIptr;
			Double recursive = Modf(Modf(Vx, out iptr) * exp, out fractIptr);

			Vx = iptr + fractIptr / exp;

			if (recursive > 0.5)
				Vx = Vx + Math.Pow(0.1, Digits);
			else if (recursive < -0.5)
				Vx = Vx - Math.Pow(0.1, Digits);

			return Vx;
		}

		/// <summary>
		/// Returns the first candidate within 0.5 percent of x: the snapped nearest integer, then x
		/// rounded to 0 through 9 decimals, and otherwise x itself. For 219.39 the tolerance is
		/// about 1.10, and 219 snaps to 220, which is 0.61 away.
		/// </summary>
		public static double GetRoundedValue(Double x)
		{
			const Double delta = (Double)0.5f;

			Double a = (Double)(delta * (Abs(x)/100.0));   // precission
			Double y = GetAlignNearest1Percent(NearestInt32(x));

			if (Abs(x - y) <= a)
				return y;

			for (int i = 0; i < 10; i++)
			{
				y = GetRoundFract(x, i);
				if (Abs(x - y) <= a)
					return y;
			}

			return x;
		}


		/// <summary>
		/// The loop skips powers of ten more than a thousand times smaller than the value and
		/// evaluates only the first remaining one, since every path breaks. At that factor it
		/// chooses half the factor, then the factor itself, when that step moves the value by a
		/// nonzero amount of at most 1/750 and by less than the next coarser step. Failing that, it
		/// chooses five or two times the factor when the move is within 1/125. For 5774 the factor
		/// is 10, and the half step 5 moves the value by 1, which is under 7.7, giving 5775.
		/// </summary>
		public static UInt32 GetAlignNearest1Percent(UInt32 Vx)
		{

			const UInt32	max_power = 10;
			const UInt32	max_base  =  5;
			const UInt32	max_jump  = 10;

			Double dVx = (Vx > 0) ? (Double)Vx : -(Double)Vx;

			UInt32 factor  = 1;
			Double min1pc = dVx / 125.0f;   // min 0.8 %
			Double min1 = dVx / 750.0f;   // min 0.13 %

			for (; factor < dVx; factor *= max_power)
			{
				if (dVx / (100.0 * factor) > max_jump)
					continue;

				Double d5 = AbsDeltaToNearest(Vx, (Double)(factor * max_base));
				Double d2 = AbsDeltaToNearest(Vx, (Double)(factor * 2));
				Double d1 = AbsDeltaToNearest(Vx, (Double)(factor));
				Double d05 = AbsDeltaToNearest(Vx, (Double)(factor / 2));

				if (d05 > 0 && d05 < d1 && d05 <= min1)
				{
					factor = factor / 2;
					break;
				}

				if (d1 > 0 && d1 < d2  && d1 <= min1)
				{
					factor = factor;
					break;
				}

				if (d5 <= min1pc)
				{
					factor *= max_base;
					break;
				}

				if (d2 <= min1pc)
				{
					factor *= 2;
					break;
				}

				break;
			}

			return GetAlignNearest(Vx, (Double)(factor));
		}

		public static int GetAlignNearest(int Vx, double Rx)
		{
			if (Rx > 1.0)
			{
				int m_temp = Vx;
				int mod = (int)(m_temp % Rx);
				if (mod >= (int)(Rx / 2))
					Vx = (int)(m_temp - mod + Rx);
				else
					Vx = m_temp - mod;
			}
			return Vx;
		}

		///expects the object to align
		///returns the delta to alignment
		public static double AbsDeltaToNearest(int Vx, double Rx)
		{
			double dVx = Vx;
			double dGuard = GetAlignNearest(Vx, Rx);
			if (dVx > dGuard)
				return dVx - dGuard;
			return dGuard - dVx;
		}

		/// <summary>
		/// Uses the same step selection as the UInt32 overload; GetRoundedValue reaches it through
		/// NearestInt32.
		/// </summary>
		public static int GetAlignNearest1Percent(int Vx)
		{

			const int	max_power = 10;
			const int	max_base  =  5;
			const int	max_jump  = 10;

			Double dVx = (Vx > 0) ? (Double)Vx : -(Double)Vx;

			int factor  = 1;
			Double min1pc = dVx / 125.0f;   // min 0.8 %
			Double min1 = dVx / 750.0f;   // min 0.13 %

			for (; factor < dVx; factor *= max_power)
			{
				if (dVx / (100.0 * factor) > max_jump)
					continue;

				Double d5 = AbsDeltaToNearest(Vx, (Double)(factor * max_base));
				Double d2 = AbsDeltaToNearest(Vx, (Double)(factor * 2));
				Double d1 = AbsDeltaToNearest(Vx, (Double)(factor));
				Double d05 = AbsDeltaToNearest(Vx, (Double)(factor / 2));

				if (d05 > 0 && d05 < d1 && d05 <= min1)
				{
					factor = factor / 2;
					break;
				}

				if (d1 > 0 && d1 < d2  && d1 <= min1)
				{
					factor = factor;
					break;
				}

				if (d5 <= min1pc)
				{
					factor *= max_base;
					break;
				}

				if (d2 <= min1pc)
				{
					factor *= 2;
					break;
				}

				break;
			}

			return GetAlignNearest(Vx, (Double)(factor));
		}

		public static double LinearToPhase(double linearVoltage)
		{
			double phaseVoltage = linearVoltage / Sqrt3;
			return phaseVoltage;
		}

		public static double PhaseToLinear(double phaseVoltage)
		{
			double linearVoltage = phaseVoltage * Sqrt3;
			return linearVoltage;
		}

		public static UInt32 LinearToPhase(UInt32 linearVoltage)
		{
			// The computed value is replaced only by a table entry. For example, 1000 is not
			// listed: it divides to 577.35, rounds to 577 and snaps by step 5 to 580.
			var value = GetAlignNearest1Percent(NearestUInt32(LinearToPhase((double)linearVoltage)));
			UInt32 value1;
			if (LinearToPhaseStandartRow.TryGetValue(linearVoltage, out value1))
				return value1;
			return value;
		}

		public static UInt32 PhaseToLinear(UInt32 phaseVoltage)
		{
			var value = GetAlignNearest1Percent(NearestUInt32(PhaseToLinear((double)phaseVoltage)));
			UInt32 value1;
			if (PhaseToLinearStandartRow.TryGetValue(phaseVoltage, out value1))
				return value1;
			return value;
		}
	}
}
