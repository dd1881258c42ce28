/*
 * Subblock of TS2 discrete inputs. It lists its SubInputTS2 children and finds one by number
 * through the inherited lookup.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.Model.KP.Task.TM.Subblocks
{
	public class SubblocTS2 : SubblocBase
	{
		protected internal SubblocTS2(Controller controller, Grid.IObjectBase module) : base(controller, module)
		{
		}

		public IEnumerable<SubInputTS2> InputsTS()
		{
			return Children.OfType<SubInputTS2>();
		}

		public SubInputTS2 InputsTSByNumber(int number)
		{
			return InputByNumber<SubInputTS2>(number);
		}
	}
}
