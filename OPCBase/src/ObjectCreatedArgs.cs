/*
 * Event data naming both the created object and the owner it was added under.
 */
namespace OPCBase
{
  public class ObjectCreatedArgs : ObjectEventArgs
  {
    public IObject Owner { get; private set; }

    public ObjectCreatedArgs(IObject owner, IObject @object) : base(@object)
    {
      Owner = owner;
    }
  }
}
