/*
 * Input for the device's pulse and measurement channel, whose settings live in typed object
 * properties read with defaults; only the two state texts announce changes when set. GetToi
 * rebuilds the TOI on each call from TypeTII. When TypeTII is true, it targets the MD_MEW module
 * indexed by Number with pin Energy + 1. Otherwise it targets the extended digital module, index
 * 0, with the inherited pin number.
 */
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.InternalMeasurements
{
	public class InputTSTII_USPD : InputOutputPU8<IO_CenterBase>
	{
        internal InputTSTII_USPD(Controller device, Grid.IObjectBase inputOutput) : base(device, inputOutput) { }
    
        /// <summary>
		/// online/impuls
		/// </summary>
		public bool TypeTII
		{
			get { return Properties.TypeTII.Get(false); }
			set { Properties.TypeTII.Set(value); }
		}

		public int AddressIED
		{
			// Derived, not stored: Number 5 gives address 305.
			get { return 300 + Number; }
		}
		
		public int PeriodMeasure
		{
			get { return Properties.PeriodMeasure.Get(0); }
            set { Properties.PeriodMeasure.Set(value); }
		}

		public double Mechout
		{
			get { return Properties.Mechout.Get(1f); }
			set { Properties.Mechout.Set(value); }
		}
		
		public float KoefCurrent
		{
			get { return Properties.KoefCurrent.Get(1f); }
			set { Properties.KoefCurrent.Set(value); }
		}
		
		public float KoefVoltage
		{
			get { return Properties.KoefVoltage.Get(1f); }
			set { Properties.KoefVoltage.Set(value); }
		}

		public int Energy
		{
			get { return Properties.Energy.Get(5000); }
			set { Properties.Energy.Set(value); }
		}
		
		public System.DateTime Timestamp
		{
			get { return Properties.Timestamp.Get(default(System.DateTime)); }
			set { Properties.Timestamp.Set(value); }
		}
		
		public int FixedImplied
		{
			get { return Properties.FixedImplied.Get(5000); }
			set { Properties.FixedImplied.Set(value); }
		}

        /// <summary>
        /// (Reset Data) Обнулить показания при первой параметризации
        /// </summary>
        public bool ResetData
        {
            get { return Properties.ResetData.Get(false); }
            set { Properties.ResetData.Set(value); }
        }

        public string TextTrue
		{
			get { return Object.GetTextTrue(); }
			// The text is written to the object first, so listeners reading TextTrue see the new
			// value.
			set { Object.SetTextTrue(value); RaisePropertyChanged("TextTrue");}
		}

		public string TextFalse
		{
			get { return Object.GetTextFalse(); }
			set { Object.SetTextFalse(value); RaisePropertyChanged("TextFalse"); }
		}

        public override TOI GetToi()
        {
            // Both branches overwrite module and pin, so switching TypeTII takes effect on the
            // next GetToi call.
            if (TypeTII)
            {
                Toi.Set(EModule.MD_MEW, (short)Number); 
                // With the default Energy of 5000 the pin becomes 5001.
                Toi.SetPinnum(Energy + 1); 
            }
            else
            {
                Toi.Set(EModule.MODULE_DIG_EXTENDED, (short)0);
                Toi.SetPinnum(Pinnum);
            }

            return Toi;
        }
    }
}
