using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using OPCBase.Properties;

namespace OPCBase
{
  /// <summary>
  /// Базовый класс импорта/экспорта в формат xml.
  /// </summary>
  /// <typeparam name="O">Тип объекта адресного пространства.</typeparam>
  /// <typeparam name="P">Тип свойства адресного пространства.</typeparam>
  /// <typeparam name="UP">Структура для обновления свойств адресного пространства.</typeparam>
  /// <typeparam name="D">Тип контейнера для определений объектов.</typeparam>
  public abstract class OpcXmlBase<O, P, UP, D>
  {
    /// <summary>
    /// Suffix used for library files written by Save and read by Read.
    /// </summary>
    public const string FileExtention = ".lib.xml";

    /// <summary>
    /// Name of the document root element; WriteHeader opens it and WriteFooter closes it, and
    /// RootObjectXPath depends on it.
    /// </summary>
    protected const string RootNodeName = "OPCBranchData";

    /// <summary>
    /// Информация о формате даты и времени исходной базы
    /// </summary>
    protected const string DateTimeSettingsNodeName = "DateTimeSettings";

    /// <summary>
    /// Название атрибута с именем владельца отрасли опроса.
    /// </summary>
    protected const string ObjectOwnerNameAttr = "OwnerName";

    /// <summary>
    /// Название элемента объекта.
    /// </summary>
    protected const string ObjectNodeName = "Object";

    /// <summary>
    /// Название элемента с объектом, на который ведёт ссылка.
    /// </summary>
    protected const string RealObjectNodeName = "RealObject";

    /// <summary>
    /// Название атрибута с именем объекта.
    /// </summary>
    protected const string ObjectNameAttr = "Name";

    /// <summary>
    /// Название атрибута с типом объекта.
    /// </summary>
    protected const string ObjectTypeAttr = "DicParentID";

    /// <summary>
    /// Название атрибута с подтипом объекта.
    /// </summary>
    protected const string ObjectSubTypeAttr = "DicUserID";

    /// <summary>
    /// Название атрибута с номером объекта.
    /// </summary>
    protected const string ObjectNumberAttr = "Number";

    /// <summary>
    /// Название атрибута с количеством объектов.
    /// </summary>
    protected const string ObjectTotalCountAttr = "TotalCount";

    /// <summary>
    /// Название атрибута с идентификатором объекта.
    /// </summary>
    protected const string ObjectIdAttr = "ID";

    /// <summary>
    /// Название атрибута с описанием объекта.
    /// </summary>
    protected const string ObjectDescriptionAttr = "Description";

    /// <summary>
    /// Название корня объектов.
    /// </summary>
    protected const string RootObjectXPath = "/" + RootNodeName + "/" + ObjectNodeName;

    /// <summary>
    /// Название элемента свойства.
    /// </summary>
    protected const string PropertyNodeName = "Property";

    /// <summary>
    /// Название атрибута ID.
    /// </summary>
    protected const string PropertyIdAttr = "ID";

    /// <summary>
    /// Название атрибута с типом свойства.
    /// </summary>
    protected const string PropertyTypeAttr = "DicID";

    /// <summary>
    /// Название атрибута со значением свойства.
    /// </summary>
    protected const string PropertyValueAttr = "Value";

    /// <summary>
    /// Название атрибута со временем последнего изменения значения.
    /// </summary>
    protected const string PropertyTimestampAttr = "TimeStamp";

    /// <summary>
    /// Название атрибута с кодом качества значения.
    /// </summary>
    protected const string PropertyQualityAttr = "Quality";

    /// <summary>
    /// Название атрибута с временем года контроллера (0 - лето, 1 - зима).
    /// </summary>
    protected const string PropertySeasonAttr = "Season";

    /// <summary>
    /// Название XML-атрибута с айтемом OPCServer
    /// </summary>
    protected const string ItemIdAttr = "ItemID";

    /// <summary>
    /// Both accepted import formats; the second admits a one-digit hour, which is what
    /// TimestampToString writes for hours 0 to 9.
    /// </summary>
    private static readonly string[] TimestampFormats;

    /// <summary>
    /// The static constructor runs once per closed generic type, so each OpcXmlBase specialisation
    /// gets its own copy of the array.
    /// </summary>
    static OpcXmlBase()
    {
      TimestampFormats = new[]
                           {
                             "dd.MM.yyyy HH:mm:ss",
                             "dd.MM.yyyy H:mm:ss"
                           };
    }

    /// <summary>
    /// SettingsSave
    /// </summary>
    public class SettingsSave
    {
      /// <summary>
      /// XmlWriterSettings.
      /// </summary>
      public XmlWriterSettings XmlSettings;

      /// <summary>
      /// Имя источника данных.
      /// </summary>
      public string OwnerName;

      /// <summary>
      /// Выгружать описания.
      /// </summary>
      public bool SaveDescription;
    }

    /// <summary>
    /// Owner name to write on the first exported object only; WriteObject clears it after writing
    /// it once.
    /// </summary>
    private string _ownerName;

    /// <summary>
    /// Общее количество объектов. (необходимо для прогрессбара).
    /// </summary>
    private int _totalObjectsCount;

    /// <summary>
    /// Количество обработанных объектов. (необходимо для прогрессбара).
    /// </summary>
    private int _processedObjectsCount;

    /// <summary>
    /// Last status text set by LoadObject or WriteObject, read through Status when Report is
    /// called.
    /// </summary>
    private string _status;

    /// <summary>
    /// Получить объект в который производим импорт. Если null создаем корнвой узел объекта. 
    /// </summary>
    /// <returns></returns>
    protected abstract O GetImportDestination();

    /// <summary>
    /// Создать объект.
    /// </summary>
    /// <param name="parent">Родительский объект.</param>
    /// <param name="properties">Обновляемые свойства. </param>
    /// <param name="type">Тип объекта.</param>
    /// <param name="subType">Подтип объекта.</param>
    /// <param name="name">Имя объкта.</param>
    /// <param name="id">Идентификатор объекта.</param>
    /// <param name="number">Номер объекта.</param>
    /// <param name="description">Описание.</param>
    /// <param name="dictionary">Контейнер метаданных.</param>
    /// <returns>Созданный объект.</returns>
    protected abstract O CreateObject(O parent, IEnumerable<UP> properties, long type, long subType,
                                      string name, long id, int number, string description, 
                                      D dictionary);

    /// <summary>
    /// Установить ссылку на объект(в случае ссылки).
    /// </summary>
    /// <param name="linkObject">Объект ссылка.</param>
    /// <param name="realPath">Путь указанный в ссылке.</param>
    protected abstract void SetLink(O linkObject, string realPath);

    /// <summary>
    /// Создать структуру обновления свойств.
    /// </summary>
    /// <param name="type">Тип.</param>
    /// <param name="id">Идентификатор.</param>
    /// <param name="valueString">Значение в виде строки.</param>
    /// <param name="quality">Качество.</param>
    /// <param name="timestamp">Время актуальности</param>
    /// <param name="dictionary">Контейнер метаданных</param>
    /// <returns> </returns>
    protected abstract UP CreatePropertyUpdate(long type, long id, string valueString,
                                               QualityType quality, DateTime timestamp, D dictionary);

    #region объект - параметры объекта
    /// <summary>
    /// Имя экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Имя.</returns>
    protected abstract string GetNameObject(O obj);

    /// <summary>
    /// Тип экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Тип.</returns>
    protected abstract long GetTypeObject(O obj);

    /// <summary>
    /// Подтип экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Подтип.</returns>
    protected abstract long GetUserIdObject(O obj);

    /// <summary>
    /// Номер экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Номер.</returns>
    protected abstract short GetNumberObject(O obj);

    /// <summary>
    /// ID экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Номер.</returns>
    protected abstract long GetIdObject(O obj);

    /// <summary>
    /// Описание экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Описание.</returns>
    protected abstract string GetDescriptionObject(O obj);
    #endregion // объект - параметры объекта

    #region параметры объекта - значения
    /// <summary>
    /// Id определения свойства.
    /// </summary>
    /// <param name="prop">Свойство.</param>
    /// <returns>Id определения свойства.</returns>
    protected abstract long GetDicIdProperty(P prop);

    /// <summary>
    /// Значение свойства в виде строки.
    /// </summary>
    /// <param name="prop">Свойства.</param>
    /// <returns>Значение.</returns>
    protected abstract string GetValueProperty(P prop);

    /// <summary>
    /// Метка времени значения свойства.
    /// </summary>
    /// <param name="prop">Свойство.</param>
    /// <returns>Время актуальности значения.</returns>
    protected abstract DateTime GetTimestampProperty(P prop);

    /// <summary>
    /// Код качества значения.
    /// </summary>
    /// <param name="prop">Свойство.</param>
    /// <returns>Код качества.</returns>
    protected abstract QualityType GetQualityProperty(P prop);

    /// <summary>
    /// Время года контроллера.
    /// </summary>
    /// <param name="prop">Свойство.</param>
    /// <returns>Время года.</returns>
    abstract protected SeasonType GetSeasonProperty(P prop);
    #endregion // параметры объекта - значения

    /// <summary>
    /// Свойства экспортируемого объекта.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Список свойств.</returns>
    protected abstract IEnumerable<P> GetPropertiesObject(O obj);

    /// <summary>
    /// Дочерние объекты.
    /// </summary>
    /// <param name="obj">Объект.</param>
    /// <returns>Список свойств.</returns>
    protected abstract IEnumerable<O> GetChildren(O obj);

    /// <summary>
    /// Получение Item OPCServer объекта.
    /// </summary>
    /// <param name="object"></param>
    /// <returns></returns>
    protected abstract string GetRealItemId(O @object);

    #region Вызов нотификации в потоке GUI
    /// <summary>
    /// Вызов нотификации в потоке GUI.
    /// </summary>
    protected abstract void Report();

    /// <summary>
    /// Текущее состояние прогресса (для прогрессбара).
    /// </summary>
    protected double CurrentProgress
    {
      // A fraction from 0 to 1, not a percentage. For example, 25 processed out of 100 total gives
      // 0.25.
      get
      {
        // Guards against division by zero before a total is known, for example on import when the
        // file has no TotalCount attribute.
        if (_totalObjectsCount == 0)
        {
          return 0;
        }
        return ((double)_processedObjectsCount) / _totalObjectsCount;
      }
    }

    /// <summary>
    /// Текущий статус операции.
    /// </summary>
    protected string Status
    {
      get
      {
        return _status;
      }
    }
    #endregion // Вызов нотификации в потоке GUI

    #region Общие методы для импорта и экспорта

    /// <summary>
    /// Подсчет количества импортируемых/экспортируемых объектов.
    /// </summary>
    private int CountTotalObjectsCount(O root)
    {
      // Recursive walk that counts the root plus every descendant. For example, a root with two
      // children that each have three children gives 1 + 2*(1+3) = 9.
      int allChildrenCount = GetChildren(root).Sum(o => CountTotalObjectsCount(o));
      // добавим один за счет текущего (root).
      return (1 + allChildrenCount);
    }
    #endregion // Общие методы для импорта и экспорта

    #region Импорт

    /// <summary>
    /// Получить содержимое .LIB файла.
    /// </summary>
    /// <param name="stream">Поток из файла .LIB</param>
    /// <returns></returns>
    public static OpcXmlObjectInfo GetRootTypeInfo(Stream stream)
    {
      // Only the first root Object element is parsed. If there is none, iterator.Current stays on
      // the root and the attribute parse throws.
      var document = new XPathDocument(XmlReader.Create(stream));
      var navigator = document.CreateNavigator();
      XPathNodeIterator iterator = navigator.Select(RootObjectXPath);
      // The MoveNext result is not checked. The file must contain /OPCBranchData/Object.
      iterator.MoveNext();
      return ObjectInfo(iterator.Current);
    }

    /// <summary>
    /// Прочитать из потока.
    /// </summary>
    /// <param name="stream">Поток из файла .LIB</param>
    /// <param name="dictionary">Словарь.</param>
    public O Read(Stream stream, D dictionary)
    {
      // The whole file is loaded into memory as an XPathDocument before any object is created.
      var document = new XPathDocument(XmlReader.Create(stream));
      return LoadRoot(document, dictionary);
    }

    /// <summary>
    /// Загрузка корневого объекта.
    /// </summary>
    /// <returns></returns>
    private O LoadRoot(XPathDocument xmlDoc, D dictionary)
    {
      var navigator = xmlDoc.CreateNavigator();
      XPathNodeIterator iterator = navigator.Select(RootObjectXPath);
      // Only the first top-level Object is imported. Any sibling top-level objects are ignored.
      iterator.MoveNext();

      XPathNavigator objectItem = iterator.Current;

      // Progress counters are reset before each import. The total is filled in later from a
      // TotalCount attribute, if one is present.
      _totalObjectsCount = 0;
      _processedObjectsCount = 0;

      return LoadObject(GetImportDestination(), objectItem, dictionary);
    }

    /// <summary>
    /// Returns the ItemID of the first RealObject child only, or an empty string when there is
    /// none.
    /// </summary>
    private static string GetRealObjectItemId(XPathNavigator objectItem)
    {
      XPathNodeIterator objIterator = objectItem.SelectChildren(RealObjectNodeName, string.Empty);
      while (objIterator.MoveNext())
      {
        XPathNavigator attributes = objIterator.Current;
        return attributes.GetAttribute(ItemIdAttr, string.Empty);
      }
      return string.Empty;
    }

    /// <summary>
    /// Reads one Object element into an info record. A missing type or subtype attribute makes
    /// long.Parse throw, while a missing ID or Number becomes -1.
    /// </summary>
    private static OpcXmlObjectInfo ObjectInfo(XPathNavigator objectItem)
    {
      long type = long.Parse(objectItem.GetAttribute(ObjectTypeAttr, string.Empty));
      long subType = long.Parse(objectItem.GetAttribute(ObjectSubTypeAttr, string.Empty));
      string name = objectItem.GetAttribute(ObjectNameAttr, string.Empty);

      string strId = objectItem.GetAttribute(ObjectIdAttr, string.Empty);
      long id = string.IsNullOrEmpty(strId) ? -1 : long.Parse(strId);

      string strNumber = objectItem.GetAttribute(ObjectNumberAttr, string.Empty);
      // Number is parsed as a short, so a value outside -32768..32767 throws OverflowException
      // even though the field is an int.
      int number = string.IsNullOrEmpty(strNumber) ? -1 : short.Parse(strNumber);

      string description = objectItem.GetAttribute(ObjectDescriptionAttr, string.Empty);

      string totalCountStr = objectItem.GetAttribute(ObjectTotalCountAttr, string.Empty);
      int totalCount = string.IsNullOrEmpty(totalCountStr) ? 0 : int.Parse(totalCountStr);
      // The link target is read only for Link-type objects. For every other type RealObject stays
      // null, so LoadObject does not call SetLink.
      string itemId = (type == (int)ObjectType.Link) ? GetRealObjectItemId(objectItem) : null;

      // When the Description attribute is empty, the value of the first child Property whose DicID
      // equals the Description property type is used instead.
      if (string.IsNullOrEmpty(description))
      {
        XPathNavigator descirptionObj = objectItem.Clone();
        string strDescription = Convert.ToInt32(PropertyType.Description).ToString();
        // Uses a cloned navigator so that objectItem itself stays positioned on the Object
        // element.
        if (descirptionObj.MoveToChild("Property", string.Empty))
        {
          do
          {
            if (descirptionObj.GetAttribute(PropertyTypeAttr, string.Empty).Equals(strDescription))
            {
              description = XmlUnescape(descirptionObj.GetAttribute(PropertyValueAttr, string.Empty));
              break;
            }
          } while (descirptionObj.MoveToNext());
        }
      }

      // Argument order differs from the field order: description comes before id.
      return new OpcXmlObjectInfo(type, subType, name, description, id, number, itemId, totalCount);
    }

    /// <summary>
    /// Загрузка объекта.
    /// </summary>
    /// <param name="parent">Уже загрузившийся родительский объект.</param>
    /// <param name="objectItem">Navigator.</param>
    /// <param name="dictionary">Словарь метаданных.</param>
    /// <returns></returns>
    private O LoadObject(O parent, XPathNavigator objectItem, D dictionary)
    {
      // Only a non-zero TotalCount overwrites the total. In exported files only the root carries
      // it, so child objects do not reset the total.
      OpcXmlObjectInfo info = ObjectInfo(objectItem);
      if (info.TotalObjectCount != 0)
      {
        _totalObjectsCount = info.TotalObjectCount;
      }

      _status = String.Format(Resources.ImportingObject, info.Name);
      Report();

      // Property updates are built before the object exists, because CreateObject needs them as
      // input.
      O obj = CreateObject(parent, GetUpdateProperties(objectItem, dictionary), info.Type, info.SubType,
                           info.Name, info.Id, info.Number, info.Description, dictionary);

      // инкремент количества обработанных свойств и состояния прогрессбара.
      _processedObjectsCount++;

      // When creation fails, the object's whole subtree is skipped, but it still counts as
      // processed.
      if (obj == null)
        return default(O);

      // Если это ссылочный объект ставим ссылку не важно была ли создана ссылка
      if (!string.IsNullOrWhiteSpace(info.RealObject))
        SetLink(obj, info.RealObject);

      Report();
      // Загрузим дочерние объекты

      LoadChildren(obj, objectItem, dictionary);
      
      return obj;
    }

    /// <summary>
    /// Загрузка дочерних объектов.
    /// </summary>
    /// <param name="object">Объект.</param>
    /// <param name="objectItem">Отло дочерних объектов.</param>
    /// <param name="dictionary">Словарь.</param>
    private void LoadChildren(O @object, XPathNavigator objectItem, D dictionary)
    {
      // Пройдемся по дочерним объектам.
      XPathNodeIterator childIterator = objectItem.SelectChildren(ObjectNodeName, string.Empty);
      // Count forces a separate evaluation of the child selection. The early return only avoids an
      // empty loop.
      if (childIterator == null || childIterator.Count == 0)
      {
        // у объекта нет дочерних объектов. 
        return;
      }
      while (childIterator.MoveNext())
      {
        XPathNavigator childNavigator = childIterator.Current;
        // Failed children are dropped silently; LoadObject returns default and nothing is
        // collected.
        LoadObject(@object, childNavigator, dictionary);
      }
    }

    /// <summary>
    /// Загрузка свойств, которые можно записать в объект.
    /// </summary>
    /// <param name="objectItem">Отло дочерних объектов.</param>
    /// <param name="dictionary">Словарь.</param>
    private IEnumerable<UP> GetUpdateProperties(XPathNavigator objectItem, D dictionary)
    {
      List<UP> properties = new List<UP>();
      XPathNodeIterator propIterator = objectItem.SelectChildren(PropertyNodeName, string.Empty);
      while (propIterator.MoveNext())
      {
        XPathNavigator property = propIterator.Current;
        // DicID is mandatory; a missing or non-numeric value makes long.Parse throw and aborts the
        // whole import.
        long type = long.Parse(property.GetAttribute(PropertyTypeAttr, string.Empty));

        string sId = property.GetAttribute(PropertyIdAttr, string.Empty);
        long id = string.IsNullOrEmpty(sId) ? -1 : long.Parse(sId);

        string valueString = XmlUnescape(property.GetAttribute(PropertyValueAttr, string.Empty));

        // A missing or unparsable quality is treated as ConfigError.
        QualityType quality = QualityType.ConfigError;
        short qualityShort;
        if (Int16.TryParse(property.GetAttribute(PropertyQualityAttr, string.Empty), out qualityShort))
        {
          quality = (QualityType)qualityShort;
        }
        DateTime timestamp;
        // Timestamps are parsed with the invariant culture in day-first order, for example
        // "05.03.2020 7:04:09".
        if (!DateTime.TryParseExact(property.GetAttribute(PropertyTimestampAttr, string.Empty), TimestampFormats,
                               CultureInfo.InvariantCulture,
                               DateTimeStyles.None, out timestamp))
        {
          // An unparsable timestamp falls back to the OLE automation zero date (30.12.1899
          // 00:00:00).
          timestamp = DateTime.FromOADate(0);
        }

        UP prop = CreatePropertyUpdate(type, id, valueString, quality, timestamp, dictionary);
        // A null update is discarded. UP must therefore be a reference or nullable type, because a
        // non-nullable value type is never null and nothing would be dropped.
        if (prop != null)
        {
          properties.Add(prop);
        }
      }
      return properties;
    }

    #endregion // Импорт

    #region Экспорт
    /// <summary>
    /// Сохранить объекты в виде Xml (*.lib.xml - формат импортируется прибором конфигурации).
    /// </summary>
    /// <param name="stream">Xml файл.</param>
    /// <param name="root">Экспортируемый объект.</param>
    /// <param name="settings"> </param>
    /// <param name="cancellation"> </param>
    public void Save(Stream stream, O root, SettingsSave settings = null, CancellationToken? cancellation = null)
    {
      // A null settings object, or one whose XmlSettings is null, falls back to Windows-1251 with
      // indentation.
      XmlWriterSettings xmlSetting = settings != null ? settings.XmlSettings : null;
      if (xmlSetting == null)
      {
        xmlSetting = new XmlWriterSettings
          {
            Encoding = Encoding.GetEncoding(1251),
            Indent = true
          };
      }

      // Counting runs a full extra tree traversal before writing, so that the root can carry
      // TotalCount and importers get a progress bar from the start.
      _totalObjectsCount = CountTotalObjectsCount(root);
      _processedObjectsCount = 0;
      _ownerName = settings != null ? settings.OwnerName : null;
      // Disposing the writer flushes it. The stream itself belongs to the caller and is only
      // closed if the caller's XmlSettings has CloseOutput set.
      using (XmlWriter writer = XmlWriter.Create(stream, xmlSetting))
      {
        WriteHeader(writer);
        // Only the root passes writeTotalCount as true, so TotalCount appears once in the file.
        WriteObject(writer, root, settings, cancellation, true);
        WriteFooter(writer);
      }
    }

    /// <summary>
    /// Turns special characters into entity text. For example, "a&lt;b" becomes "a&amp;lt;b".
    /// </summary>
    static private String XmlEscape(String unescaped)
    {
      var doc = new XmlDocument();
      var node = doc.CreateElement("root");
      node.InnerText = unescaped;
      // WriteAttributeString escapes again, so the file stores the value double-escaped;
      // the reader undoes the inner level with XmlUnescape.
      return node.InnerXml;
    }

    /// <summary>
    /// Inverse of XmlEscape. Input that is not well-formed XML makes the InnerXml setter throw.
    /// </summary>
    static public String XmlUnescape(String escaped)
    {
      var doc = new XmlDocument();
      var node = doc.CreateElement("root");
      node.InnerXml = escaped;
      return node.InnerText;
    }


    /// <summary>
    /// Экспорт объекта.
    /// </summary>
    /// <param name="writer">Запись.</param>
    /// <param name="object">Объект.</param>
    /// <param name="settings">Настройки.</param>
    /// <param name="cancellation"> </param>
    /// <param name="writeTotalCount"> Записывать ли количество выгружаемых объектов.</param>
    private void WriteObject(XmlWriter writer, O @object, SettingsSave settings, CancellationToken? cancellation = null, bool writeTotalCount = false)
    {
      // Cancellation is checked per object and per property; an OperationCanceledException leaves
      // the output partially written.
      if (cancellation != null)
      {
        cancellation.Value.ThrowIfCancellationRequested();
      }

      // Object attributes must be written right after WriteStartElement, before any child element,
      // or XmlWriter throws.
      _status = String.Format(Resources.ExportingObject, GetNameObject(@object));
      Report();
      writer.WriteStartElement(ObjectNodeName);

      writer.WriteAttributeString(ObjectNameAttr, GetNameObject(@object));
      writer.WriteAttributeString(ObjectTypeAttr, GetTypeObject(@object).ToString());
      writer.WriteAttributeString(ObjectSubTypeAttr, GetUserIdObject(@object).ToString());
      writer.WriteAttributeString(ObjectNumberAttr, GetNumberObject(@object).ToString());

      // TotalCount comes from the pre-count made in Save and is written only on the root.
      if (writeTotalCount)
        writer.WriteAttributeString(ObjectTotalCountAttr, _totalObjectsCount.ToString());
      if (settings != null)
      {
        if (settings.SaveDescription)
        {
          if (!string.IsNullOrWhiteSpace(GetDescriptionObject(@object)))
            writer.WriteAttributeString(ObjectDescriptionAttr, GetDescriptionObject(@object));
        }

        // Clearing the owner name after the first write makes it appear only on the first exported
        // object, which is the root.
        if (!string.IsNullOrWhiteSpace(_ownerName))
        {
          writer.WriteAttributeString(ObjectOwnerNameAttr, _ownerName);
          _ownerName = null;
        }
      }

      // Экспортируем свойства
      IEnumerable<P> properties = GetPropertiesObject(@object);
      
      foreach (P prop in properties)
      {
        WriteProperty(writer, prop, cancellation);
      }

      // Counted after its properties and before its children, so progress grows in pre-order.
      _processedObjectsCount++;
      Report();

      // Пройдемся по дочерним объектам
      foreach (O ch in GetChildren(@object))
      {
        WriteObject(writer, ch, settings, cancellation);
      }

      // RealObject is written after the child objects. ObjectInfo finds it by name, so its
      // position does not matter on import.
      WriteRealItemId(writer, @object);

      writer.WriteEndElement();
    }

    private void WriteRealItemId(XmlWriter writer, O @object)
    {
      string itemId = GetRealItemId(@object);
      if (string.IsNullOrWhiteSpace(itemId))
        return;

      writer.WriteStartElement(RealObjectNodeName);
      writer.WriteAttributeString(ItemIdAttr, itemId);
      writer.WriteEndElement();
    }

    /// <summary>
    /// Сохранить свойство.
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="property"></param>
    /// <param name="cancellation"> </param>
    private void WriteProperty(XmlWriter writer, P property, CancellationToken? cancellation = null)
    {
      if (cancellation != null)
      {
        cancellation.Value.ThrowIfCancellationRequested();
      }

      writer.WriteStartElement(PropertyNodeName);

      writer.WriteAttributeString(PropertyTypeAttr, GetDicIdProperty(property).ToString());

      try
      {
        // The value is escaped by XmlEscape and then again by the writer; the reader unescapes it. See XmlEscape.
        writer.WriteAttributeString(PropertyValueAttr, XmlEscape(GetValueProperty(property)));
      }
      catch (Exception)
      {
        throw;
      }

      // Written with the current culture, but importing parses with the invariant culture. The
      // separators are quoted literally, so the result is the same.
      writer.WriteAttributeString(PropertyTimestampAttr, TimestampToString(GetTimestampProperty(property)));
      // Quality and season are written as integer codes. Import reads Quality as Int16 and ignores
      // Season.
      writer.WriteAttributeString(PropertyQualityAttr, ((int)GetQualityProperty(property)).ToString());
      writer.WriteAttributeString(PropertySeasonAttr, ((int)GetSeasonProperty(property)).ToString());

      writer.WriteEndElement();
    }

    /// <summary>
    /// Записать конец xml файла.
    /// </summary>
    /// <param name="writer">Writer.</param>
    private void WriteFooter(XmlWriter writer)
    {
      // Closes the root element opened by WriteHeader; disposing the writer closes the document.
      writer.WriteEndElement();
    }

    /// <summary>
    /// Перевод во временй формат приборов - dd'.'MM'.'yyyy H':'mm':'ss.
    /// </summary>
    /// <param name="dateTime">Локальное время.</param>
    /// <returns>Время в формате приборов.</returns>
    protected string TimestampToString(DateTime dateTime)
    {
      // The hour has no leading zero. For example, 5 March 2020 07:04:09 gives "05.03.2020
      // 7:04:09".
      return dateTime.ToString("dd'.'MM'.'yyyy H':'mm':'ss");
    }

    /// <summary>
    /// Преобразование объекта в строку в соответствии с форматом приборов.
    /// </summary>
    /// <param name="Value">Объект.</param>
    /// <param name="Type">Тип преобразования.</param>
    /// <returns>Строковое представление.</returns>
    protected string EncodedValue(object Value, PropertyValueType Type)
    {
      return Utils.EncodedValue(Value, Type);
    }

    /// <summary>
    /// Записать начало xml файла.
    /// </summary>
    /// <param name="writer">Writer.</param>
    private void WriteHeader(XmlWriter writer)
    {
      // The DateTimeSettings element records the format used by TimestampToString. 46 and 58 are
      // the character codes of '.' and ':'.
      writer.WriteStartDocument();
      writer.WriteStartElement(RootNodeName);
      writer.WriteStartElement(DateTimeSettingsNodeName);
      writer.WriteAttributeString("ShortDateFormat", "dd.MM.yyyy");
      writer.WriteAttributeString("DateSeparator", "46");
      writer.WriteAttributeString("LongTimeFormat", "H:mm:ss");
      writer.WriteAttributeString("TimeSeparator", "58");
      writer.WriteEndElement();
    }
    #endregion // Экспорт

  }
}
