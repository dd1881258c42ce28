/*
 * Turns per-phase power, voltage and current measures into the values a phasor diagram draws:
 * voltage magnitudes, each phase current's angle derived from its P and Q, and each current scaled
 * against the largest of the three. The constructor picks measures by type, subscribes to those
 * that raise PropertyChanged, and runs a full calculation. Afterwards each Value change recomputes
 * only the group that measure feeds and raises Calculated. Dispose detaches the handlers, and
 * measures that are absent read as zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Thread.Utils;

namespace Diagrams.Phasor
{
	public class Calculator : IDisposable
	{
		private const double MaxIFactor = 1.0;

		private readonly IMeasure _pa;
		private readonly IMeasure _pb;
		private readonly IMeasure _pc;
		private readonly IMeasure _qa;
		private readonly IMeasure _qb;
		private readonly IMeasure _qc;
		private readonly IMeasure _ua;
		private readonly IMeasure _ub;
		private readonly IMeasure _uc;
		private readonly IMeasure _ia;
		private readonly IMeasure _ib;
		private readonly IMeasure _ic;

		/// <summary>
		/// A null argument marks the initial pass and recomputes every group; otherwise only
		/// outputs depending on the changed measure's type are refreshed. ChangedMeasure in the
		/// event carries that measure, or null on the first pass.
		/// </summary>
		private void Calculate(IMeasure changed = null)
		{
			var isInit = changed == null;

			if (changed == null || changed.Type == MeasureType.Ua)
			{
				Ua = _ua.ValueOrDefault();
			}

			if (isInit || changed.Type == MeasureType.Ub)
			{
				Ub = _ub.ValueOrDefault();
			}

			if (isInit || changed.Type == MeasureType.Uc)
			{
				Uc = _uc.ValueOrDefault();
			}

			if (isInit || changed.Type == MeasureType.Pa || changed.Type == MeasureType.Qa)
			{
				var p = _pa.ValueOrDefault();
				var q = _qa.ValueOrDefault();

				IaAngle = CalculateIxAngle(p, q);
			}

			if (isInit || changed.Type == MeasureType.Pb || changed.Type == MeasureType.Qb)
			{

				var p = _pb.ValueOrDefault();
				var q = _qb.ValueOrDefault();

				IbAngle = CalculateIxAngle(p, q);
			}

			if (isInit || changed.Type == MeasureType.Pc || changed.Type == MeasureType.Qc)
			{
				var p = _pc.ValueOrDefault();
				var q = _qc.ValueOrDefault();

				IcAngle = CalculateIxAngle(p, q);
			}

			// All three factors are recomputed together because each is relative to the shared
			// maximum, so a change in one current shifts the others.
			if (isInit || changed.Type == MeasureType.Ia || changed.Type == MeasureType.Ib || changed.Type == MeasureType.Ic)
			{
				var ia = _ia.ValueOrDefault();
				var ib = _ib.ValueOrDefault();
				var ic = _ic.ValueOrDefault();

				IaFactor = CalculateIxFactor(ia, ia, ib, ic);
				IbFactor = CalculateIxFactor(ib, ia, ib, ic);
				IcFactor = CalculateIxFactor(ic, ia, ib, ic);
			}

			if (Calculated != null)
			{
				Calculated.Raise(
					new CalculatedEventArgs(changed),
					this);
			}
		}

		/// <summary>
		/// Returns the angle in degrees from atan2(q, p), covering -180..180; e.g. p=100, q=100
		/// gives 45, and p=-100, q=0 gives 180. When p is zero the result is forced to 90 for
		/// positive q and to -90 otherwise, including q of zero.
		/// </summary>
		private static double CalculateIxAngle(double p, double q)
		{
			if (p == 0)
				return q > 0 ? 90 : -90;

			return Math.Atan2(q, p) * 180 / Math.PI;
		}

		/// <summary>
		/// Returns the ratio of this phase current to the largest of the three; e.g. ia=5, ib=10,
		/// ic=2 gives 0.5, 1 and 0.2. When all are zero, 0/0 yields NaN and the factor falls back
		/// to 1.
		/// </summary>
		private static double CalculateIxFactor(double i, double ia, double ib, double ic)
		{
			var max = Math.Max(ia, Math.Max(ib, ic));
			var value = i / max;
			if (Double.IsNaN(value))
				return 1;

			return value; 
		}

		/// <summary>
		/// Only an explicit Dispose detaches handlers; the finalizer passes false and does nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				Unsubscribe();
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Notifications for other properties are ignored. The sender is the measure itself, and
		/// its Type selects what Calculate refreshes.
		/// </summary>
		private void OnMeasureValueChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != Measure.ValuePropertyName)
				return;

			Calculate((IMeasure)sender);
		}

		private void Subscribe()
		{
			Subscribe(_pa);
			Subscribe(_pb);
			Subscribe(_pc);
			Subscribe(_qa);
			Subscribe(_qb);
			Subscribe(_qc);
			Subscribe(_ua);
			Subscribe(_ub);
			Subscribe(_uc);
			Subscribe(_ia);
			Subscribe(_ib);
			Subscribe(_ic);
		}

		/// <summary>
		/// Null measures and ones without INotifyPropertyChanged are skipped, so their values are
		/// picked up only when a calculation touching their group runs.
		/// </summary>
		private void Subscribe(IMeasure measure)
		{
			var notifyPropertyChanged =
				measure as INotifyPropertyChanged;

			if (notifyPropertyChanged == null)
				return;

			notifyPropertyChanged.PropertyChanged += OnMeasureValueChanged;
		}

		private void Unsubscribe()
		{
			Unsubscribe(_pa);
			Unsubscribe(_pb);
			Unsubscribe(_pc);
			Unsubscribe(_qa);
			Unsubscribe(_qb);
			Unsubscribe(_qc);
			Unsubscribe(_ua);
			Unsubscribe(_ub);
			Unsubscribe(_uc);
			Unsubscribe(_ia);
			Unsubscribe(_ib);
			Unsubscribe(_ic);
		}

		private void Unsubscribe(IMeasure measure)
		{
			var notifyPropertyChanged =
				measure as INotifyPropertyChanged;

			if (notifyPropertyChanged == null)
				return;

			notifyPropertyChanged.PropertyChanged -= OnMeasureValueChanged;
		}

		/// <summary>
		/// Null entries and types other than the twelve per-phase ones are ignored. If a type
		/// appears twice, the later measure wins.
		/// </summary>
		public Calculator(IEnumerable<IMeasure> measures)
		{
			foreach (var measure in measures)
			{
				if (measure == null)
					continue;

				switch (measure.Type)
				{
					case MeasureType.Pa:
						_pa = measure;
						break;
					case MeasureType.Pb:
						_pb = measure;
						break;
					case MeasureType.Pc:
						_pc = measure;
						break;
					case MeasureType.Qa:
						_qa = measure;
						break;
					case MeasureType.Qb:
						_qb = measure;
						break;
					case MeasureType.Qc:
						_qc = measure;
						break;
					case MeasureType.Ua:
						_ua = measure;
						break;
					case MeasureType.Ub:
						_ub = measure;
						break;
					case MeasureType.Uc:
						_uc = measure;
						break;
					case MeasureType.Ia:
						_ia = measure;
						break;
					case MeasureType.Ib:
						_ib = measure;
						break;
					case MeasureType.Ic:
						_ic = measure;
						break;
				}
			}

			Subscribe();
			Calculate();
		}

		~Calculator()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		#region Value/Angle/Properties

		public double Ua
		{
			get;
			private set;
		}

		public double Ub
		{
			get;
			private set;
		}

		public double Uc
		{
			get;
			private set;
		}

		/// <summary>
		/// Current angles in degrees are taken from phase P and Q rather than from a measured
		/// angle.
		/// </summary>
		public double IaAngle
		{
			get;
			private set;
		}
		
		public double IbAngle
		{
			get;
			private set;
		}
		
		public double IcAngle
		{
			get;
			private set;
		}
	
		/// <summary>
		/// These are relative current lengths, at most 1 when all three currents are non-negative.
		/// </summary>
		public double IaFactor
		{
			get;
			private set;
		}
		
		public double IbFactor
		{
			get;
			private set;
		}
		
		public double IcFactor
		{
			get;
			private set;
		}

		#endregion

		public event EventHandler<CalculatedEventArgs> Calculated;
	}

	public class CalculatedEventArgs : EventArgs
	{
		public CalculatedEventArgs(IMeasure changed)
		{
			ChangedMeasure = changed;
		}

		public IMeasure ChangedMeasure
		{
			get;
			private set;
		}
	}
}
