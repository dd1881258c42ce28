/*
 * Digital input on the MODULE_DIG_IN module, index 0, whose inversion, event, timing and queue
 * settings are typed object properties read with defaults. Its pin number is offset by 900 from
 * the inherited one, and GetToi writes that offset pin into the TOI on each call. It can be
 * compared through IModInputTSBase, which IsEqual forwards to the base comparison.
 */
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Task.TM.Modules;

namespace Melnoro.Model.KP.InternalMeasurements
{
	public class InputTS_KPR : InputOutputPU8<IO_CenterBase>, IModInputTSBase
	{
	    internal InputTS_KPR(Controller device, Grid.IObjectBase inputOutput) : base(device, inputOutput)
        {
            Toi.Set(EModule.MODULE_DIG_IN, (short)0);
        }

		public bool Inversion
		{
			get { return Properties.Inversion.Get(false); }
			set { Properties.Inversion.Set(value); RaisePropertyChanged("Inversion"); }
		}

		public int TypeEvent
		{
			get { return Properties.TypeEvent.Get(0); }
			// Unlike the other setters, this one raises no PropertyChanged.
			set { Properties.TypeEvent.Set(value); }
		}

		public int PeriodMeasure
		{
			get { return Properties.PeriodMeasure.Get(0); }
			set { Properties.PeriodMeasure.Set(value); RaisePropertyChanged("PeriodMeasure"); }
		}
		
		public int TimeSwitching
		{
			get { return Properties.TimeSwitching.Get(0); }
			set { Properties.TimeSwitching.Set(value); RaisePropertyChanged("TimeSwitching"); }
		}
		
		public int TimeRetention
		{
			get { return Properties.TimeRetention.Get(0); }
			set { Properties.TimeRetention.Set(value); RaisePropertyChanged("TimeRetention"); }
		}

		public PriorityQueueQnx PriorityQueue
		{
			get { return Properties.PriorityQueue.Get(PriorityQueueQnx.MAIN_STAMP_A); }
			set { Properties.PriorityQueue.Set(value); RaisePropertyChanged("PriorityQueue"); }
		}

		public string TextTrue
		{
			get { return Object.GetTextTrue(); }
			set { Object.SetTextTrue(value); RaisePropertyChanged("TextTrue"); }
		}

		public string TextFalse
		{
			get { return Object.GetTextFalse(); }
			set { Object.SetTextFalse(value); RaisePropertyChanged("TextFalse"); }
		}

        public override int Pinnum
        {
            // The offset is applied on every read; an inherited pin of 3 yields 903, and GetToi
            // stores that value.
            get { return 900 + base.Pinnum; }
        }

        public override TOI GetToi()
        {
            Toi.SetPinnum(Pinnum);
            return Toi;
        }

        /// <summary>
        /// Returns false for any IModInputTSBase that is not an InputOutput, including null, before
        /// the base comparison runs.
        /// </summary>
        public bool IsEqual(IModInputTSBase input, bool isCommand = false)
        {
            var concreteInput = input as InputOutput;
            if (concreteInput == null)
            {
                return false;
            }

            return base.IsEqual(concreteInput, isCommand);
        }
    }
}
