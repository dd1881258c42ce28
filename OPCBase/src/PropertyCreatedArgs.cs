/*
 * Event data carrying a newly created property in a public field.
 */
using System;

namespace OPCBase
{
  public class PropertyCreatedArgs : EventArgs
  {
    public IProperty Property;

    public PropertyCreatedArgs( IProperty property )
    {
      this.Property = property;
    }
  }
}
