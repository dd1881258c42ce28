/*
 * Measurement group node that adds nothing to Base beyond construction.
 */
using Grid;

namespace Melnoro.Model.KP
{
	/// <summary>
	/// Группа измерений
	/// </summary>
	public class MeasurementsGroup: Base
	{
		public MeasurementsGroup(Base parent, IObjectBase @object) : base(parent, @object)
		{
		}
	}
}
