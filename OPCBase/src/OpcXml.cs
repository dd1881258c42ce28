using System;
using System.Collections.Generic;
using OPCBase.Interfaces;

namespace OPCBase
{
  public class OpcXml : OpcXmlBase<IObject, IProperty, ObjectPropertyArg, IDictionary>
  {
    /// <summary>
    /// Null means every imported root is created without a parent.
    /// </summary>
    protected override IObject GetImportDestination()
    {
      return null;
    }

    #region реализация абстрактных методов для работы с объектом
    /// <summary>
    /// Имя экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Имя.</returns>
    protected override string GetNameObject(IObject obj)
    {
      return obj.Name;
    }

    /// <summary>
    /// Тип экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Тип.</returns>
    protected override long GetTypeObject(IObject obj)
    {
      // The type enum is cast to int and then widened to long for the DicParentID attribute.
      return (int) obj.Definition.Type;
    }

    /// <summary>
    /// Подтип экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Подтип.</returns>
    protected override long GetUserIdObject(IObject obj)
    {
      return obj.Definition.UserID;
    }

    /// <summary>
    /// Номер экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Номер.</returns>
    protected override short GetNumberObject(IObject obj)
    {
      return obj.Number;
    }

    /// <summary>
    /// ID экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Номер.</returns>
    protected override long GetIdObject(IObject obj)
    {
      return obj.ID;
    }

    /// <summary>
    /// Описание экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Описание.</returns>
    protected override string GetDescriptionObject(IObject obj)
    {
      return obj.Description;
    }
    #endregion // реализация абстрактных методов для работы с объектом
    #region реализация абстрактных методов для работы со свойством - импорт
    /// <summary>
    /// Id определения свойства.
    /// </summary>
    /// <param name="prop">Свойство.</param>
    /// <returns>Id определения свойства.</returns>
    protected override long GetDicIdProperty(IProperty prop)
    {
      return prop.Definition.ID;
    }

    /// <summary>
    /// Значение свойства в виде строки.
    /// </summary>
    /// <param name="prop">Свойство.</param>
    /// <returns>Значение.</returns>
    protected override string GetValueProperty(IProperty prop)
    {
      // Throws if EncodedValue returns null.
      return prop.EncodedValue().ToString();
    }

    /// <summary>
    /// Метка времени значения свойства.
    /// </summary>
    /// <param name="prop">Свойство.</param>
    /// <returns>Время актуальности значения.</returns>
    protected override DateTime GetTimestampProperty(IProperty prop)
    {
      return prop.Timestamp;
    }

    /// <summary>
    /// Код качества значения.
    /// </summary>
    /// <param name="prop">Свойство.</param>
    /// <returns>Код качества.</returns>
    protected override QualityType GetQualityProperty(IProperty prop)
    {
      return prop.Quality.Type;
    }

    /// <summary>
    /// Время года контроллера.
    /// </summary>
    /// <param name="prop">Свойство.</param>
    /// <returns>Время года.</returns>
    protected override SeasonType GetSeasonProperty(IProperty prop)
    {
      return prop.Season;
    }
    #endregion // реализация абстрактных методов для работы со свойством - импорт

    /// <summary>
    /// Дочерние объекты.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Дочерние объекты.</returns>
    protected override IEnumerable<IObject> GetChildren(IObject obj)
    {
      return obj.Children;
    }

    /// <summary>
    /// Only link objects that have a resolved target produce an ItemID. For every other object the
    /// empty string makes WriteRealItemId write nothing.
    /// </summary>
    protected override string GetRealItemId(IObject @object)
    {
      if (@object is IRefObject)
      {
        IRefObject refObject = @object as IRefObject;
        if (refObject.RealObject != null)
        {
          return refObject.RealObject.FullName;
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Получить свойства объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Свойства.</returns>
    protected override IEnumerable<IProperty> GetPropertiesObject(IObject obj)
    {
      return obj.Properties;
    }

    protected IObject CreateNewObject(IObject parent, long type, long subType,
                                      string name, long id, int number,
                                      string description, IDictionary dictionary)
    {
      // The type and subtype are narrowed to ObjectType and int. A missing definition yields null,
      // and LoadObject then skips that subtree.
      IObjectDefinition definition = dictionary.GetObjectByType((ObjectType) type, (int) subType);

      if (definition == null) return null;

      // The id and number are narrowed to int and short. -1 from a missing attribute is passed
      // through unchanged.
      return new Object((int) id, (short) number, name, description, null, new List<IProperty>(), definition, parent);
    }

    /// <summary>
    /// Left empty, so this class never reports progress.
    /// </summary>
    protected override void Report()
    {
    }

    protected override IObject CreateObject(IObject parent, IEnumerable<ObjectPropertyArg> propertiesUpdate, long type, 
      long subType, string name, long id, int number, string description, IDictionary dictionary)
    {
      var obj = CreateNewObject(parent, type, subType, name, id, number, description, dictionary);
      if (obj == null)
        return null;

      foreach (ObjectPropertyArg update in propertiesUpdate)
      {
        // Each Property is created only for its constructor's effect on obj. The constructed
        // instance itself is not kept.
        new Property(-1, obj, update.PropertyDefinition, update.Value, update.Timestamp, update.Quality);
      }

      return obj;
    }

    /// <summary>
    /// Left empty, so imported links are not connected to their targets here.
    /// </summary>
    protected override void SetLink(IObject linkObject, string realPath)
    {
    }

    protected override ObjectPropertyArg CreatePropertyUpdate(long type, long id, string valueString,
                                                              QualityType quality, DateTime timestamp, IDictionary dictionary)
    {
      // Property types missing from the dictionary are dropped from the import.
      var definition = dictionary.GetPropertyByID((int) type);
      if (definition == null) return null;

      return new ObjectPropertyArg()
               {
                 PropertyDefinition = definition,
                 Value = Utils.GetTypedValue(valueString, definition.ValueType),
                 Quality = quality,
                 Timestamp = timestamp
               };
    }
  }
}
