/*
 * Describes a TU state signal on a module and the queue priority used for it. The polling period
 * is stored on the parent module's object rather than on this signal, so every state on the same
 * module shares one value (default 1). A change raises a notification named PeriodPollingTU.
 */
using Grid;

namespace Melnoro.Model.KP.Task.TM.Modules
{
	public class ModStateTU : IOState
	{
		internal ModStateTU(ModuleBase module, IObjectBase inputOutput) : base(module, inputOutput)
		{
			SetToiInputZeroNumber(Melnoro.IKPBasis.ObjId.ETypePin.TUstate);
		}

		public int PeriodPolling
		{
			get => Parent.Object.Get(PropertyType.PropModulTUPollingPeriodTU, 1);
			set
			{
				Parent.Object.Set(PropertyType.PropModulTUPollingPeriodTU, value);
				RaisePropertyChanged("PeriodPollingTU");
			}
		}

		public Melnoro.IKPBasis.PriorityQueueQnx PriorityQueue
		{
			get => Properties.PriorityQueue.Get(Melnoro.IKPBasis.PriorityQueueQnx.Low);
			set
			{
				Properties.PriorityQueue.Set(value);
				RaisePropertyChanged("PriorityQueue");
			}
		}
	}
}
