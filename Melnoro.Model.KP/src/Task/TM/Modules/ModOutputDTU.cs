/*
 * Models a dual telecontrol (DTU) output that drives a pair of ordinary TU outputs on the same
 * parent module, one for "on" and one for "off". The pair is stored only as TU output numbers in
 * properties and resolved against the parent's TU children on every read. Assigning a source takes
 * that TU output away from every other DTU on the parent. Whenever the DTU is active, at
 * construction or when Activity is set, both resolved sources are switched active.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace Melnoro.Model.KP.Task.TM.Modules
{
	public class ModOutputDTU : InputOutputPU8<IO_CenterIED>, IOutputDtu, IOutputTu
	{
		internal ModOutputDTU(ModuleBase module, IObjectBase inputOutput) : base(module, inputOutput)
		{
			// A stored number of zero or less counts as unset. Each DTU then claims two
			// consecutive TU numbers, odd for on and even for off, so DTU 3 gets On = 5 and Off =
			// 6.
			if (NumberSourceOff <= 0)
			{
				NumberSourceOff = (Number - 1) * 2 + 2;
			}
			if (NumberSourceOn <= 0)
			{
				NumberSourceOn = (Number - 1) * 2 + 1;
			}
			SetToiInputZeroNumber(Melnoro.IKPBasis.ObjId.ETypePin.DTU);
            SetDefault(Properties.Activity.Get(false));
		}

		/// <summary>
		/// Lists the TU outputs that are free or already bound to this DTU, by testing each
		/// output's DTU link.
		/// </summary>
		public IEnumerable<ModOutputTU> Sources => OutputsTu.Where(i => i.DTU == null || i.DTU == this);

		private IEnumerable<ModOutputTU> OutputsTu => Parent.ChildrenOfType<ModOutputTU>();

		private IEnumerable<ModOutputDTU> OutputsDtu => Parent.ChildrenOfType<ModOutputDTU>();

		public override bool Activity
		{
			set
			{
				base.Activity = value;
                // Runs after the base setter so a DTU switched on also switches its TU sources on.
                // Switching it off leaves the sources unchanged.
                SetDefault(value);
            }
		}

		public int NumberSourceOff
		{
			get => Properties.NumberInputOff.Get(0);
			set
			{
				Properties.NumberInputOff.Set(value);
				RaisePropertyChanged("SelectedInputOff");
			}
		}

		public int NumberSourceOn
		{
			get => Properties.NumberInputOn.Get(0);
			set
			{
				Properties.NumberInputOn.Set(value);
				RaisePropertyChanged("SelectedInputOn");
			}
		}

		public int PeriodMeasure
		{
			get => Properties.PeriodMeasure.Get(0);
			set
			{
				Properties.PeriodMeasure.Set(value);
				RaisePropertyChanged("PeriodMeasure");
			}
		}

		public ModOutputTU SourceOff
		{
			get
			{
				var number = NumberSourceOff;
				// The number is copied to a local first so the property is read only once, not
				// once per TU output scanned. Returns null if no TU output has that number.
				return OutputsTu.FirstOrDefault(i => i.Number == number);
			}
			set
			{
				// A null value is ignored, so a source cannot be cleared through this setter.
				if (value != null)
				{
					NumberSourceOff = value.Number;
					// The other DTUs are copied to an array before any of them are changed. Any of
					// them using this TU output as its on or off source has that number reset to
					// 0, so one TU output serves at most one other DTU.
					var dtus = OutputsDtu.Where(d => d != this).ToArray();
					foreach (var dtu in dtus.Where(o => o.SourceOn == value))
					{
						dtu.NumberSourceOn = 0;
					}
					foreach (var dtu in dtus.Where(o => o.SourceOff == value))
					{
						dtu.NumberSourceOff = 0;
					}
				}
			}
		}

		public ModOutputTU SourceOn
		{
			get
			{
				var number = NumberSourceOn;
				return OutputsTu.FirstOrDefault(i => i.Number == number);
			}
			set
			{
				if (value != null)
				{
					NumberSourceOn = value.Number;
					var dtus = OutputsDtu.Where(d => d != this).ToArray();
					foreach (var dtu in dtus.Where(o => o.SourceOn == value))
					{
						dtu.NumberSourceOn = 0;
					}
					foreach (var dtu in dtus.Where(o => o.SourceOff == value))
					{
						dtu.NumberSourceOff = 0;
					}
				}
			}
		}
        public IOutputTu BaseSourceOff
        {
            get => SourceOff;
            // The cast turns any object that is not a ModOutputTU into null, which the SourceOff
            // setter ignores, so the current source is kept.
            set => SourceOff = value as ModOutputTU;
        }

        public IOutputTu BaseSourceOn
        {
            get => SourceOn;
            set => SourceOn = value as ModOutputTU;
        }

        public IEnumerable<IOutputTu> BaseSources => OutputsTu;

        public InputOutput Self => this;

        public string TextTrue
		{
			get => Object.GetTextTrue();
			set
			{
				Object.SetTextTrue(value);
				RaisePropertyChanged("TextTrue");
			}
		}

		public string TextFalse
		{
			get => Object.GetTextFalse();
			set
			{
				Object.SetTextFalse(value);
				RaisePropertyChanged("TextFalse");
			}
		}

		/// <summary>
		/// Commands use the same TOI as the DTU itself.
		/// </summary>
		public override Melnoro.IKPBasis.ObjId.TOI GetToiCommand()
		{
			return GetToi();
		}

		public override Melnoro.IKPBasis.ObjId.TOI GetToi()
		{
			// The parent device's number is written into the TOI on every call, so the result
			// always matches the current device.
			Toi.SetDevnum(Device.Devnum);
			return Toi;
		}

		private void SetDefault(bool activeDtu)
		{
			if (activeDtu)
			{
				var outputTu = SourceOff;
				if (outputTu != null)
				{
					outputTu.Activity = true;
				}
				outputTu = SourceOn;
				if (outputTu != null)
				{
					outputTu.Activity = true;
				}
			}
		}
	}
}
