/*
 * Subblock of telecontrol outputs. It lists its SubOutputTU and SubStateTU children separately and
 * finds an output by number.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.Model.KP.Task.TM.Subblocks
{
	public class SubblocTU : SubblocBase
	{
		protected internal SubblocTU(Controller controller, Grid.IObjectBase module) : base(controller, module)
		{
		}

		public IEnumerable<SubOutputTU> OutputsTU()
		{
			return Children.OfType<SubOutputTU>();
		}

		public IEnumerable<SubStateTU> StatesTU()
		{
			return Children.OfType<SubStateTU>();
		}

		public SubOutputTU OutputTUByNumber(int number)
		{
			return InputByNumber<SubOutputTU>(number);
		}
	}
}
