/*
 * Event data for a timestamp change, holding the property and its previous timestamp.
 */
using System;

namespace OPCBase
{
  public class PropertyValueTimestampChangedArg : EventArgs
  {
    public IProperty Property { get; private set; }

    public DateTime OldTimestamp { get; private set; }

    /// <summary>
    /// Новое значение свойства
    /// </summary>
    public DateTime NewTimestamp
    {
      get
      {
        // The new timestamp is read from the property on each access, not captured, so a later
        // change shows here too.
        return Property.Timestamp;
      }
    }

    public PropertyValueTimestampChangedArg(IProperty property, DateTime oldTimestamp)
    {
      Property = property;
      OldTimestamp = oldTimestamp;
    }
  }
}
