/*
 * Event data for a quality change: only the old quality is stored, while NewQuality reads the
 * property's current quality on each access, so it follows later changes.
 */
using System;

namespace OPCBase
{
  public class PropertyValueQualityChangedArg : EventArgs
  {
    public IProperty Property { get; private set; }

    public IQuality OldQuality { get; private set; }

    /// <summary>
    /// Новое значение свойства
    /// </summary>
    public IQuality NewQuality
    {
      get
      {
        return Property.Quality;
      }
    }

    public PropertyValueQualityChangedArg(IProperty property, IQuality oldQuality)
    {
      Property = property;
      OldQuality = oldQuality;
    }
  }
}
