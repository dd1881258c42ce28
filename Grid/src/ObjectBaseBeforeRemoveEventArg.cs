/*
 * Event data raised for an object before its removal; holds only that object.
 */
namespace Grid
{
	public class ObjectBaseBeforeRemoveEventArg : ObjectBaseEventArg
	{
		public ObjectBaseBeforeRemoveEventArg(IObjectBase @object)
			: base(@object)
		{
		}
	}

}
