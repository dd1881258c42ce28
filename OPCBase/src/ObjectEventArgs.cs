/*
 * Event data carrying one object, set once in the constructor.
 */
using System;

namespace OPCBase
{
  public class ObjectEventArgs : EventArgs
  {
    public IObject Object { get; private set; }
    public ObjectEventArgs(IObject @object)
    {
      this.Object = @object;
    }
  }
}
