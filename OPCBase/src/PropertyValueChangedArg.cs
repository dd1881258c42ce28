using System;

namespace OPCBase
{
  /// <summary>
  /// The old value is captured when the change is raised. The new value is read live.
  /// </summary>
  public class PropertyValueChangedArg : EventArgs
  {
    public PropertyValueChangedArg(IProperty property, object oldValue)
    {
      Property = property;
      OldValue = oldValue;
    }
    
    /// <summary>
    /// Свойство объекта
    /// </summary>
    public IProperty Property { get; private set; }

    /// <summary>
    /// Старое значение свойства
    /// </summary>
    public object OldValue { get; private set; }


    /// <summary>
    /// Новое значение свойства
    /// </summary>
    public object NewValue
    {
      get
      {
        // Read live from the property, so it shows any later change rather than the value at event
        // time.
        return Property.Value;
      }
    }
  }
}
