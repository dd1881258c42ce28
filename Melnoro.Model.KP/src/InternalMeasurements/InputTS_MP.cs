/*
 * Digital input whose inversion, event, timing and priority settings are typed object properties
 * read with defaults; most setters announce the change by property name. The constructor sets only
 * the pin type and leaves the module at the enum's default. GetToi copies the inherited Pinnum
 * into the TOI on each call. IsEqual lets it be compared through IModInputTSBase.
 */
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Task.TM.Modules;

namespace Melnoro.Model.KP.InternalMeasurements
{
	public class InputTS_MP : InputOutputPU8<IO_CenterBase>, IModInputTSBase
	{	
		internal InputTS_MP(Controller device, Grid.IObjectBase inputOutput) : base(device, inputOutput)
        {
		    // default(EModule) is the enum's zero value, so no module is chosen here.
		    Toi.Set(default(EModule), ETypePin.DIGIT);
		}

		public bool Inversion
		{
		    get { return Properties.Inversion.Get(false); }
			set { Properties.Inversion.Set(value); RaisePropertyChanged("Inversion"); }
		}

		public int TypeEvent
		{
		    get { return Properties.TypeEvent.Get(0); }
			// This setter raises no PropertyChanged, unlike its neighbours.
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

        /// <summary>
        /// Приоритет сообщений (актуально только для Linux)
        /// </summary>
        public PriorityQueueLinux PriorityQueueLinux
        {
            // Stored in ParameterPriority, separate from the PriorityQueue property below, so both
            // values persist independently.
            get { return Properties.ParameterPriority.Get(PriorityQueueLinux.Priority_500); }
            set { Properties.ParameterPriority.Set(value); RaisePropertyChanged("PriorityQueueLinux"); }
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

		public override TOI GetToi()
        {
		    Toi.SetPinnum(Pinnum);
            return Toi;
		}

        /// <summary>
        /// A null input, or one that is not an InputOutput, gives false without reaching the base
        /// comparison.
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
