/*
 * Mutable carrier for one property value; AddObject fills Property after creating it.
 */
using System;

namespace OPCBase
{
  public class ObjectPropertyArg
  {
    public IPropertyDefinition PropertyDefinition;
    public object Value;
    public DateTime Timestamp;
    public QualityType Quality;
    public IProperty Property;
  }
}
