/*
 * Keeps an address space in memory, and Load must run first to store the dictionary, create both
 * ID maps and build the root. AddObject gives each object an ID, registers it, fills its
 * properties through AddProperty and raises ObjectCreated; ObjectByID and PropertyByID read back
 * from the maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Thread.Utils;

namespace OPCBase
{
  public class PluginsAddressSpaceStub : IAddressSpace
  {
    #region IAddressSpace Members
    /// <summary>
    /// One static counter serves every instance and both objects and properties, so IDs are not
    /// reset by Load.
    /// </summary>
    private static int FNextID = 1;
    private Object FRoot;
    private IDictionary FDictionary;
    private Dictionary<int, Object> FObjects;
    private Dictionary<int, Property> FProperties;

    private int GenerateID()
    {
      lock (this)
      {
        return FNextID++;
      }
    }

    public string ConnectionString { get; set; }

    public IObject Root
    {
      get { return FRoot; }
    }

    public IDictionary Dictionary
    {
      get { return FDictionary; }
    }

    public IEnumerable<IProperty> Properties
    {
      get { return FProperties.Values; }
    }

    public IEnumerable<IObject> Objects
    {
      get { return FObjects.Values; }
    }

    public void Load(IDictionary Dictionary)
    {
      FDictionary = Dictionary;
      FObjects = new Dictionary<int, Object>();
      FProperties = new Dictionary<int, Property>();
      IObjectDefinition def = FDictionary.GetObjectByType(ObjectType.Root, 0);
      // The root gets number 1 and no parent, and is not put into FObjects, so ObjectByID cannot
      // find it.
      FRoot = new Object(GenerateID(), 1, "Адресное пространство", "", null, new List<IProperty>(), def, null);
    }

    public void Unload()
    {
      // Only the root and dictionary are dropped; FObjects and FProperties keep their entries
      // until the next Load replaces them.
      FRoot.Clear();
      FRoot = null;
      FDictionary = null;
    }

    public IObject AddObject(IObject Owner, IObjectDefinition Definition, string Name, string descrition, bool allProperties, int Number)
    {
      if (allProperties)
      {
        // Every property of the definition gets its default value; AddProperty receives only the
        // definition and value, so it sets its own UtcNow time and Good quality.
        return AddObject(Owner, Definition, Name, descrition, Number, Definition.Properties.Select(p => new ObjectPropertyArg() { PropertyDefinition = p, Value = p.DefaultValue, Quality = QualityType.Good, Timestamp = DateTime.UtcNow }));
      }

      return AddObject(Owner, Definition, Name, descrition, Number, null);
    }

    public IObject AddObject(IObject Owner, IObjectDefinition Definition, string Name, int Number, IEnumerable<ObjectPropertyArg> Properties)
    {
      return AddObject(Owner, Definition, Name, "", Number, Properties);
    }

    private IObject AddObject(IObject Owner, IObjectDefinition Definition, string Name, string Description, int Number, IEnumerable<ObjectPropertyArg> Properties)
    {
      // Сохраняем объект
      Object Object = new Object(GenerateID(), (short) Number, Name, Description, null, new List<IProperty>(), Definition, Owner);
      // The object is registered before any property is added; in the default unchecked context
      // the short cast above wraps out-of-range numbers, so 40000 becomes -25536.
      FObjects[Object.ID] = Object;

      // Добавляем обязательные свойства
      var requiredProperties = from p in Definition.Properties where p.Required && p.Visibility == PropertyVisibility.Anywhere select p;
      // Required properties visible Anywhere are added first with defaults; a supplied argument
      // with the same definition ID then overwrites that value rather than adding a second
      // property, when Owner.PropertyByID finds the first.
      foreach (IPropertyDefinition p in requiredProperties)
      {
        AddProperty(Object, p, p.DefaultValue);
      }

      // Добавляем свойства
      if (Properties != null)
      {
        foreach (ObjectPropertyArg arg in Properties)
        {
          // The created or updated property is written back into the caller's argument.
          arg.Property = AddProperty(Object, arg.PropertyDefinition, arg.Value);
        }
      }

      // Raised only after all properties exist, so handlers see the finished object.
      if (ObjectCreated != null)
        EventArgExtensions.Raise(new ObjectCreatedArgs(Owner, Object), this, ref ObjectCreated);
      return Object;
    }

    public IProperty AddProperty(IObject Owner, IPropertyDefinition Definition, object Value)
    {
      var prop = Owner.PropertyByID(Definition.ID);
      if (Value == null)
      {
        Value = Definition.DefaultValue;
      }

      if (prop == null)
      {
        Property property = new Property(GenerateID(), Owner, Definition, Value, DateTime.UtcNow, QualityType.Good);
        FProperties[property.ID] = property;
        return property;
      }

      // An existing property only gets its value replaced; its ID, timestamp and quality stay, and
      // it is not registered again.
      prop.Value = Value;
      return prop;
    }

    public IObject ObjectByID(int ID)
    {
      Object Result;
      // On a miss TryGetValue leaves Result null, so an unknown ID returns null.
      FObjects.TryGetValue(ID, out Result);
      return Result;
    }

    public IProperty PropertyByID(int ID)
    {
      Property Result;
      FProperties.TryGetValue(ID, out Result);
      return Result;
    }

    public void SaveChanges(IProperty Property)
    {
      throw new NotImplementedException();
    }

    public void SaveChanges(IObject Object)
    {
      throw new NotImplementedException();
    }

    public int GetFreeObjectNumber(IObject Owner, IObjectDefinition ObjDef)
    {
      // A null Owner means the root. Example: same-type children numbered 1, 2, 4 with MinNum 1
      // give 3; with MaxNum 3 and 1 to 3 taken, the result is -1.
      return AddressSpaceHelpers.GetFreeObjectNumber(this, Owner, ObjDef);
    }

    public bool DeleteProperties(IEnumerable<int> propertyIds)
    {
      throw new NotImplementedException();
    }

    public bool DeleteObjects(IEnumerable<IObject> objects)
    {
      throw new NotImplementedException();
    }

    public event EventHandler<ObjectCreatedArgs> ObjectCreated;
    public event EventHandler<ObjectEventArgs> ObjectDeleted;
    public event EventHandler<ConnectionFailArg> ConnectionFailed;
    #endregion
  }
}
