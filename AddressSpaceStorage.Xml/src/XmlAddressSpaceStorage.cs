/*
 * Keeps an address space of objects, their properties and directed weighted links between objects
 * in in-memory dictionaries keyed by integer id, loaded from an XML file at construction and
 * written back on Close. Loading parses the object, property and link lists, then BuildGraph
 * attaches properties and links to their objects, skips records that point at unknown objects, and
 * recomputes the roots as objects with no incoming links. Public methods take a recursive
 * reader-writer lock and call private helpers that enter it again, and read methods copy their
 * results into lists before releasing it. Three counters supply new ids and are raised to the
 * largest loaded id, so new ids continue after it. Removing a link that leaves its target with no
 * incoming links removes that target as well.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Grid;

namespace AddressSpaceStorage.Xml
{
	internal class XmlAddressSpaceStorage : IAddressSpaceStorage
	{
		#region $ Xml Constanst $ //
		private const string elXmlRoot = "Root";

		private const string elObjects = "Objects";
		private const string elObject = "Object";
		private const string elProperties = "Properties";
		private const string elProperty = "Property";
		private const string elRelations = "Links";
		private const string elRelation = "Link";

		/// <summary>
		/// These paths must match the element constants above, because SaveToXml writes with the
		/// constants and LoadFromXml reads with the paths; changing one side alone makes a load
		/// find no records.
		/// </summary>
		private const string ObjectNodeXPath = "/Root/Objects/Object";
		private const string PropertyNodeXPath = "/Root/Properties/Property";
		private const string LinkNodeXPath = "/Root/Links/Link";

		private const string attrId = "id";
		private const string attrDefinitionId = "definitionId";
		private const string attrName = "name";
		private const string attrOwnerId = "ownerId";
		private const string attrValue = "value";
		private const string attrTimespamp = "timestamp";
		private const string attrQuality = "quality";
		private const string attrValueType = "valuetype";
		private const string attrFromId = "fromId";
		private const string attrToId = "toId";
		private const string attrRelation = "relation";
		private const string attrK = "k";
		private const string attrTimeInstall = "timeinstall";
		#endregion

		/// <summary>
		/// Every object by id. Properties and links are also held on their objects; _properties and
		/// _links index the same instances by their own ids for lookup and saving.
		/// </summary>
		private readonly Dictionary<int, ObjectStub> _objects;
		private readonly Dictionary<int, PropertyStub> _properties;
		private readonly Dictionary<int, LinkStub> _links;
		/// <summary>
		/// Objects with no incoming links. AddObject adds new roots directly, BuildRoots recomputes
		/// the whole set after a load, and RemoveObject takes objects out.
		/// </summary>
		private readonly HashSet<ObjectStub> _roots;
		private readonly string _xmlPath;
		/// <summary>
		/// Created with recursion support because public methods hold the write lock while calling
		/// helpers such as AddObject, AddProperty and LinkObjects, which enter it again on the same
		/// thread.
		/// </summary>
		private readonly ReaderWriterLockSlim _sync;

		/// <summary>
		/// Last id handed out for each kind. They start at 0, so the first id is 1, and BuildGraph
		/// raises them to the highest id read from the file.
		/// </summary>
		private int _lastObjectId;
		private int _lastLinkId;
		private int _lastPropertyId;

		/// <summary>
		/// Добавление объекта в систему и установка выходных параметров.
		/// </summary>
		private void AddObject(AddObjectArgs objectInfo)
		{
			// Outputs are written back into objectInfo. OutId gets the new id, or -1 when a
			// non-root object names a parent that does not exist; in that case nothing is created,
			// no id is drawn and no properties are added.
			try
			{
				_sync.EnterWriteLock();

				ObjectStub parent = null;
				// Root objects skip the parent lookup and get no link, so parent stays null for
				// them.
				if (!objectInfo.IsRootObject && !_objects.TryGetValue(objectInfo.ParentId, out parent))
				{
					// Не найден родитель
					objectInfo.OutId = -1;
					return;
				}

				// Создаем объект.
				ObjectStub newObject = new ObjectStub(GenerateObjectId(), objectInfo.DefinitionId, objectInfo.Name);

				// Добавляем свойства сразу.
				foreach (PropertyArgs propertyInfo in objectInfo.Properties)
				{
					// AddProperty needs only the object instance, not the map, so properties get
					// their ids and OutId values before the object is added to _objects.
					AddProperty(newObject, propertyInfo);
				}

				if (!objectInfo.IsRootObject)
				{
					// Связываем объекты
					LinkStub link = LinkObjects(parent, newObject, objectInfo.LinkArgs.Relation, objectInfo.LinkArgs.Coef);
					// The link id and its install time are copied back so the caller can refer to
					// the link created on its behalf.
					objectInfo.OutLinkId = link.Id;
					objectInfo.LinkArgs.TimeInstall = link.TimeInstall;
				}

				// Версия для того, чтобы было возможно связать объекты до того, как они будут сохранены в БД
				objectInfo.OutId = newObject.Id;

				_objects.Add(newObject.Id, newObject);

				if (objectInfo.IsRootObject)
				{
					_roots.Add(newObject);
				}
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		/// <summary>
		/// Добавление свойства объекту.
		/// </summary>
		private void AddProperty(ObjectStub @object, PropertyArgs propertyInfo)
		{
			// Writes the new property id into propertyInfo.OutId. The property is kept both on the
			// object's list and in _properties; saving reads _properties while GetProperties reads
			// the object's list, so both must be updated together.
			try
			{
				_sync.EnterWriteLock();

				// Создаем свойство
				PropertyStub newProperty = new PropertyStub(GeneratePropertyId(), @object.Id, propertyInfo.PropertyDefinitionId, propertyInfo.Value, propertyInfo.Timestamp, propertyInfo.Quality);

				// Добавляем для объекта
				@object.AddProperty(newProperty);

				// Добавляем в свойства
				_properties.Add(newProperty.Id, newProperty);
				propertyInfo.OutId = newProperty.Id;
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		/// <summary>
		/// Interlocked.Increment returns the new value, so with the counter at 7 the next id is 8.
		/// It stays atomic even when called outside the lock, as LinkObjects does.
		/// </summary>
		private int GenerateObjectId()
		{
			return Interlocked.Increment(ref _lastObjectId);
		}

		private int GenerateLinkId()
		{
			return Interlocked.Increment(ref _lastLinkId);
		}

		private int GeneratePropertyId()
		{
			return Interlocked.Increment(ref _lastPropertyId);
		}

		/// <summary>
		/// Создает связь с указанным коэффициентом
		/// </summary>
		private LinkStub LinkObjects(ObjectStub from, ObjectStub to, Relation relation, double k)
		{
			// The id is drawn before the lock is taken; only the map and the two object lists are
			// changed under it. The link goes into _links, onto the source's outgoing list and
			// onto the target's incoming list.
			LinkStub link = new LinkStub(GenerateLinkId(), relation, from.Id, to.Id) { K = k };
			try
			{
				_sync.EnterWriteLock();

				// Добавляем в глобальный словарь
				_links.Add(link.Id, link);

				from.AddLink(link);
				to.AddIncomingLink(link);
			}
			finally
			{
				_sync.ExitWriteLock();
			}
			return link;
		}

		/// <summary>
		/// Загрузка системы из файла.
		/// </summary>
		private void LoadFromXml()
		{
			// A missing file is not an error: the storage stays empty and the counters stay at 0.
			if (!File.Exists(_xmlPath))
				return;

			// Any parse or format error abandons the load and is thrown on, so the storage is not
			// left empty for Close to write over the file. The graph is built only after all three
			// lists are fully materialized, so a bad record leaves no partial graph behind.
			try
			{
				// Обертывание в файловый поток приводит к ошибке чтения
				// The reader closes the file once the document is read, so Close can write it back.
				XPathDocument xmlDoc;
				// DTD processing is prohibited and no resolver is set, so the document cannot pull
				// in DTDs or external resources while being read.
				using (var reader = XmlReader.Create(new FileStream(_xmlPath, FileMode.Open, FileAccess.Read, FileShare.Read), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, CloseInput = true }))
					xmlDoc = new XPathDocument(reader);

				// Загружаем объекты
				var objects = LoadObjects(xmlDoc).ToList();
				// Загружаем свойства
				var properties = LoadProperties(xmlDoc).ToList();
				// Загружаем связи
				var links = LoadLinks(xmlDoc).ToList();

				// Строим граф
				BuildGraph(objects, properties, links);
			}
			catch (Exception ex)
			{
				// Only the inner message is kept; the original exception is not attached. Because
				// the constructor calls this method, a bad file makes construction throw.
				throw new InvalidOperationException(String.Format("Ошибка загрузки адресного пространства:\n{0}", ex.Message));
			}
		}

		/// <summary>
		/// Построение графа на основании загруженных объектов.
		/// </summary>
		private void BuildGraph(List<ObjectStub> objects, List<PropertyStub> properties, List<LinkStub> links)
		{
			// Ids are taken from the file as they are. Properties whose owner is not loaded, and
			// links with either end not loaded, are skipped, but their ids still raise the
			// counters and are not reissued: a dropped property with id 12, the highest in the
			// file, still makes the next new property 13.
			try
			{
				_sync.EnterWriteLock();

				// Очищаем текущее состояние.
				_objects.Clear();
				_properties.Clear();
				_links.Clear();

				// Достраиваем связи.
				foreach (ObjectStub @object in objects)
				{
					_lastObjectId = Math.Max(_lastObjectId, @object.Id);
					// Indexer assignment instead of Add lets a later record with a repeated id
					// replace the earlier one instead of throwing.
					_objects[@object.Id] = @object;
				}

				// Построение свойств
				foreach (PropertyStub property in properties)
				{
					_lastPropertyId = Math.Max(_lastPropertyId, property.Id);
					ObjectStub propertyOwner;
					if (_objects.TryGetValue(property.OwnerId, out propertyOwner))
					{
						propertyOwner.AddProperty(property);
						_properties[property.Id] = property;
					}
				}

				foreach (LinkStub link in links)
				{
					_lastLinkId = Math.Max(_lastLinkId, link.Id);
					ObjectStub fromObject, toObject;
					if (_objects.TryGetValue(link.FromId, out fromObject) && _objects.TryGetValue(link.ToId, out toObject))
					{
						fromObject.AddLink(link);
						toObject.AddIncomingLink(link);
						_links[link.Id] = link;
					}
				}

				// Roots come from incoming links only, so any loaded object that no kept link
				// reaches becomes a root, whether or not it was created as one.
				BuildRoots();
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		/// <summary>
		/// Обновляет набор корневых объектов графа.
		/// </summary>
		private void BuildRoots()
		{
			// Called from BuildGraph while the write lock is already held; the recursive lock lets
			// it enter again.
			try
			{
				_sync.EnterWriteLock();

				_roots.Clear();

				foreach (ObjectStub @object in _objects.Values)
				{
					// An object whose only incoming links came from objects that were not loaded
					// has no incoming links here, because BuildGraph skipped those links.
					if (!@object.IncomingLinks.Any())
					{
						_roots.Add(@object);
					}
				}
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		/// <summary>
		/// Загружает связи из xml.
		/// </summary>
		private IEnumerable<LinkStub> LoadLinks(XPathDocument xmlDoc)
		{
			XPathNavigator navigator = xmlDoc.CreateNavigator();
			XPathNodeIterator links = navigator.Select(LinkNodeXPath);
			while (links.MoveNext())
			{
				XPathNavigator currentNode = links.Current;
				LinkStub link = new LinkStub(Convert.ToInt32(currentNode.GetAttribute(attrId, String.Empty)), (Relation)Convert.ToInt32(currentNode.GetAttribute(attrRelation, String.Empty)), Convert.ToInt32(currentNode.GetAttribute(attrFromId, String.Empty)), Convert.ToInt32(currentNode.GetAttribute(attrToId, String.Empty)))
				{
					// K and TimeInstall are parsed with the invariant culture, matching SaveLink,
					// so the file reads the same under any process culture. The invariant general
					// date format holds whole seconds, so fractions of a second do not survive a
					// save and load.
					K = Convert.ToDouble(currentNode.GetAttribute(attrK, String.Empty), System.Globalization.CultureInfo.InvariantCulture),
					TimeInstall = Convert.ToDateTime(currentNode.GetAttribute(attrTimeInstall, String.Empty), System.Globalization.CultureInfo.InvariantCulture)
				};
				yield return link;
			}
		}

		/// <summary>
		/// Загружает объекты из xml.
		/// </summary>
		private IEnumerable<ObjectStub> LoadObjects(XPathDocument xmlDoc)
		{
			// Id and definition id are required integers; a missing name gives an empty string
			// instead of an error.
			XPathNavigator navigator = xmlDoc.CreateNavigator();
			XPathNodeIterator objects = navigator.Select(ObjectNodeXPath);
			while (objects.MoveNext())
			{
				XPathNavigator currentNode = objects.Current;
				ObjectStub @object = new ObjectStub(Convert.ToInt32(currentNode.GetAttribute(attrId, String.Empty)), Convert.ToInt32(currentNode.GetAttribute(attrDefinitionId, String.Empty)), currentNode.GetAttribute(attrName, String.Empty));
				yield return @object;
			}
		}

		/// <summary>
		/// Загружает свойства из xml.
		/// </summary>
		private IEnumerable<PropertyStub> LoadProperties(XPathDocument xmlDoc)
		{
			XPathNavigator navigator = xmlDoc.CreateNavigator();
			XPathNodeIterator properties = navigator.Select(PropertyNodeXPath);
			while (properties.MoveNext())
			{
				XPathNavigator currentNode = properties.Current;

				// The type is resolved from the full name SaveProperty writes; when no type is
				// found, the value loads as null.
				Type propType = Type.GetType(currentNode.GetAttribute(attrValueType, String.Empty));
				string val = currentNode.GetAttribute(attrValue, String.Empty);

				object resultValue;
				// Any array type goes through DecodeValue with PropertyValueType.Array, and an
				// empty value becomes an empty byte array. Other types go through
				// Convert.ChangeType with the invariant culture, so "1.5" reads back as 1.5 for
				// Double.
				if (propType == null) resultValue = null;
				else if (propType.IsArray)
				{
					if (String.IsNullOrEmpty(val)) resultValue = new byte[0];
					else resultValue = val.DecodeValue(PropertyValueType.Array);
				}
				else resultValue = Convert.ChangeType(val, propType, System.Globalization.CultureInfo.InvariantCulture);

				// A missing or blank timestamp falls back to the local time of loading, not to any
				// stored time.
				DateTime timestamp = DateTime.Now;
				string stamp = currentNode.GetAttribute(attrTimespamp, String.Empty);
				if (!String.IsNullOrWhiteSpace(stamp)) timestamp = Convert.ToDateTime(stamp, System.Globalization.CultureInfo.InvariantCulture);

				// A missing or non-numeric quality gives Good; any integer is cast to Quality as
				// it stands.
				Quality propQuality = Quality.Good;
				int propQualityInt;
				if (int.TryParse(currentNode.GetAttribute(attrQuality, String.Empty), out propQualityInt)) propQuality = (Quality)propQualityInt;

				PropertyStub property = new PropertyStub(Convert.ToInt32(currentNode.GetAttribute(attrId, String.Empty)), Convert.ToInt32(currentNode.GetAttribute(attrOwnerId, String.Empty)), Convert.ToInt32(currentNode.GetAttribute(attrDefinitionId, String.Empty)), resultValue, timestamp, propQuality);
				yield return property;
			}
		}

		/// <summary>
		/// enterSync lets a caller that already holds the write lock skip entering it. After the
		/// link is taken off both ends and out of _links, a target left with no incoming links goes
		/// through RemoveObject, which removes that object's own links in turn, so removal can
		/// spread down the graph.
		/// </summary>
		private void RemoveLink(LinkStub link, bool enterSync = true)
		{
			try
			{
				if (enterSync) _sync.EnterWriteLock();

				_objects[link.FromId].RemoveLink(link);
				var to = _objects[link.ToId];
				to.RemoveIncomingLink(link);
				_links.Remove(link.Id);

				// Если входящих связей не осталось - это объект без входящей ссылки - корень.
				// Корни необходимо уничтожать.
				if (!to.IncomingLinks.Any())
				{
					RemoveObject(to);
				}
			}
			finally
			{
				if (enterSync) _sync.ExitWriteLock();
			}
		}

		private void RemoveObject(ObjectStub @object)
		{
			try
			{
				_sync.EnterWriteLock();

				// Так как корни удаляются из графа, а дети остаются - то каждый раз нужно
				// разрывать все связи, чтобы не осиротить дочерние объекты

				foreach (var link in @object.IncomingLinks.ToList())
				{
					RemoveLink(link);
				}

				// RemoveLink edits these same link lists while the loops run, so each list is
				// copied with ToList before it is walked.
				foreach (var link in @object.Links.ToList())
				{
					RemoveLink(link);
				}

				// _roots is updated too, so a removed root no longer shows in RootObjects.
				_objects.Remove(@object.Id);
				_roots.Remove(@object);
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		/// <summary>
		/// The whole document is written to a side file named by appending tmp to the path, so
		/// data.xml gives data.xmltmp, and copied over the real file only after writing has
		/// finished; an error while writing leaves the previous file in place. Any error is
		/// rethrown as InvalidOperationException with only its message.
		/// </summary>
		private void SaveToXml()
		{
			try
			{
				string tmpFileName = _xmlPath + "tmp";

				// Создаем каталог

				string dir = Path.GetDirectoryName(_xmlPath);
				// A bare file name has an empty directory part, meaning the current directory,
				// which needs no creation.
				if (!String.IsNullOrEmpty(dir)) //DirectoryInfo.Create has no effect if the directory already exists.
					Directory.CreateDirectory(dir);

				// Пишем фаил
				if (File.Exists(tmpFileName))
				{
					File.Delete(tmpFileName);
				}

				// Настройки
				XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
				using (XmlWriter writer = XmlWriter.Create(tmpFileName, settings))
				{
					writer.WriteStartDocument();
					writer.WriteStartElement(elXmlRoot);

					// The three lists are written as siblings under the root. LoadFromXml reads
					// each by its own path, so their order does not matter, but they must sit
					// directly under Root.
					SaveObjects(writer);
					SaveProperties(writer);
					SaveLinks(writer);

					writer.WriteEndElement();
					writer.WriteEndDocument();
					writer.Flush();
					writer.Close();
				}

				// Copy with overwrite followed by delete replaces an existing target file.
				File.Copy(tmpFileName, _xmlPath, true);
				File.Delete(tmpFileName);
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException(String.Format("Ошибка сохранения адресного пространства:\n{0}", ex.Message));
			}
		}

		/// <summary>
		/// Each section wraps its own failure with a section-specific message, which SaveToXml
		/// wraps once more.
		/// </summary>
		private void SaveLinks(XmlWriter writer)
		{
			try
			{
				writer.WriteStartElement(elRelations);

				foreach (LinkStub link in _links.Values)
				{
					SaveLink(writer, link);
				}

				writer.WriteEndElement();
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException(String.Format("Ошибка записи отношений:\n{0}", ex.Message));
			}
		}

		/// <summary>
		/// Relation is written as its integer and K and TimeInstall with the invariant culture, the
		/// forms LoadLinks parses.
		/// </summary>
		private void SaveLink(XmlWriter writer, LinkStub link)
		{
			writer.WriteStartElement(elRelation);
			writer.WriteAttributeString(attrId, link.Id.ToString());
			writer.WriteAttributeString(attrFromId, link.FromId.ToString());
			writer.WriteAttributeString(attrToId, link.ToId.ToString());
			writer.WriteAttributeString(attrRelation, ((int)link.Relation).ToString());
			writer.WriteAttributeString(attrK, link.K.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteAttributeString(attrTimeInstall, link.TimeInstall.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}

		private void SaveProperties(XmlWriter writer)
		{
			try
			{
				writer.WriteStartElement(elProperties);

				foreach (PropertyStub property in _properties.Values)
				{
					SaveProperty(writer, property);
				}

				writer.WriteEndElement();
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException(String.Format("Ошибка записи свойств:\n{0}", ex.Message));
			}
		}

		/// <summary>
		/// The owner id ties the property back to its object on load; the definition id is written
		/// from TypeId.
		/// </summary>
		private void SaveProperty(XmlWriter writer, PropertyStub property)
		{
			writer.WriteStartElement(elProperty);
			writer.WriteAttributeString(attrOwnerId, property.OwnerId.ToString());
			writer.WriteAttributeString(attrId, property.Id.ToString());
			writer.WriteAttributeString(attrDefinitionId, property.TypeId.ToString());
			writer.WriteAttributeString(attrTimespamp, property.Timestamp.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteAttributeString(attrQuality, ((int)property.Quality).ToString());

			// A null or empty encoding, or one holding characters XML cannot carry (VerifyXmlChars
			// throws on them), is written as an empty value, so that value is not kept across a
			// save.
			string value = property.Value.EncodedValue();
			if (!String.IsNullOrEmpty(value))
			{
				try
				{
					value = XmlConvert.VerifyXmlChars(value);
				}
				catch (Exception)
				{
					value = String.Empty;
				}
			}
			else
			{
				value = String.Empty;
			}

			// The value type is written only for a non-null value, as the full type name without
			// an assembly name, which LoadProperties passes to Type.GetType. Errors from writing
			// these two attributes are swallowed, so one property does not stop the save.
			try
			{
				writer.WriteAttributeString(attrValue, value);
				if (property.Value != null)
				{
					writer.WriteAttributeString(attrValueType, property.Value.GetType().FullName);
				}					
			}
			catch (Exception)
			{}

			writer.WriteEndElement();
		}

		private void SaveObjects(XmlWriter writer)
		{
			try
			{
				writer.WriteStartElement(elObjects);

				foreach (var @object in _objects.Values)
				{
					SaveObject(writer, @object);
				}

				writer.WriteEndElement();
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException(String.Format("Ошибка записи объектов:\n{0}", ex.Message));
			}
		}

		private void SaveObject(XmlWriter writer, ObjectStub @object)
		{
			// The definition id is written from TypeId, the field UpdateObjects changes.
			writer.WriteStartElement(elObject);
			writer.WriteAttributeString(attrId, @object.Id.ToString());
			writer.WriteAttributeString(attrDefinitionId, @object.TypeId.ToString());
			writer.WriteAttributeString(attrName, @object.Name);
			writer.WriteEndElement();
		}

		/// <summary>
		/// The containers must exist before LoadFromXml runs, because BuildGraph fills them.
		/// </summary>
		public XmlAddressSpaceStorage(string xmlPath)
		{
			_xmlPath = xmlPath;
			_objects = new Dictionary<int, ObjectStub>();
			_properties = new Dictionary<int, PropertyStub>();
			_links = new Dictionary<int, LinkStub>();
			_roots = new HashSet<ObjectStub>();
			_sync = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

			LoadFromXml();
		}

		public void Open()
		{
			// не требуется
		}

		/// <summary>
		/// Saving happens only here, so changes made since construction reach the file only when
		/// Close is called.
		/// </summary>
		public void Close()
		{
			SaveToXml();
		}

		public void CreateAddressSpace(bool fast = false)
		{
			// уже создали при загрузке
		}

		/// <summary>
		/// Empties all maps and the roots but keeps the id counters, so ids created after a clear
		/// keep rising from where they were.
		/// </summary>
		public void Clear()
		{
			_objects.Clear();
			_properties.Clear();
			_links.Clear();
			_roots.Clear();
		}

		public IEnumerable<ObjectInfo> RootObjects()
		{
			try
			{
				_sync.EnterReadLock();
				// ToList runs the projection while the read lock is held; returning the lazy query
				// would run it after the lock is released.
				return _roots.Select(os => os.ToObjetInfo()).ToList();
			}
			finally
			{
				_sync.ExitReadLock();
			}
		}

		/// <summary>
		/// ID связанных наследников
		/// </summary>
		public IEnumerable<LinkObjectInfo> GetLinks(int fromObjectId)
		{
			// Outgoing links of one object; ObjectId in each result is the link's target. An
			// unknown object id gives an empty result, not an error.
			try
			{
				_sync.EnterReadLock();

				ObjectStub fromObject;
				if (!_objects.TryGetValue(fromObjectId, out fromObject))
				{
					// В случае, если объект не найден - возвращаем пустой набор
					return Enumerable.Empty<LinkObjectInfo>();
				}

				return fromObject.Links.Select(ls => new LinkObjectInfo { LinkId = ls.Id, Coef = ls.K, ObjectId = ls.ToId, Relation = ls.Relation, TimeInstall = ls.TimeInstall }).ToList();
			}
			finally
			{
				_sync.ExitReadLock();
			}
		}

		public IEnumerable<LinkObjectInfo> GetLinksTo(int toObjectId)
		{
			// Incoming links of one object; here ObjectId is the link's source, the mirror of
			// GetLinks.
			try
			{
				_sync.EnterReadLock();

				ObjectStub toObject;
				if (!_objects.TryGetValue(toObjectId, out toObject))
				{
					// В случае, если объект не найден - возвращаем пустой набор
					return Enumerable.Empty<LinkObjectInfo>();
				}

				return toObject.IncomingLinks.Select(ils => new LinkObjectInfo { Coef = ils.K, LinkId = ils.Id, ObjectId = ils.FromId, Relation = ils.Relation, TimeInstall = ils.TimeInstall }).ToList();
			}
			finally
			{
				_sync.ExitReadLock();
			}
		}

		/// <summary>
		/// Загружаем информацию об объектах.
		/// </summary>
		public IEnumerable<ObjectInfo> GetObjects(IEnumerable<int> ids)
		{
			// Unknown ids are skipped, and a repeated id appears once per request, in request
			// order.
			try
			{
				_sync.EnterReadLock();

				var result = new List<ObjectInfo>();
				foreach (var id in ids)
				{
					ObjectStub objInfo;
					if (_objects.TryGetValue(id, out objInfo))
					{
						result.Add(objInfo.ToObjetInfo());
					}
				}

				return result;
			}
			finally
			{
				_sync.ExitReadLock();
			}
		}

		public IEnumerable<ObjectInfo> GetObjectsByTypes(IEnumerable<int> ids)
		{
			// Each value in ids is compared with TypeId. Every value scans all objects, results
			// come grouped in request order, and a repeated value repeats its objects.
			try
			{
				_sync.EnterReadLock();

				var result = new List<ObjectInfo>();
				foreach (var typeId in ids)
				{
					result.AddRange(_objects.Values.Where(o => o.TypeId == typeId).Select(os => os.ToObjetInfo()));
				}

				return result;
			}
			finally
			{
				_sync.ExitReadLock();
			}
		}

		/// <summary>
		/// Загружаем информацию о свойствах.
		/// </summary>
		public IEnumerable<PropertyBase> GetProperties(int objectId)
		{
			// Reads the object's own property list; an unknown object id gives an empty result.
			try
			{
				_sync.EnterReadLock();

				ObjectStub objInfo;
				if (!_objects.TryGetValue(objectId, out objInfo))
				{
					// В случае, если объект не найден - возвращаем пустой набор
					return Enumerable.Empty<PropertyBase>();
				}
				return objInfo.Properties.Select(ps => ps.ToPropertyBase()).ToList();
			}
			finally
			{
				_sync.ExitReadLock();
			}
		}

		public IEnumerable<PropertyBase> GetPropertiesValues(IEnumerable<int> propsIds, bool getHistory)
		{
			// Эта функции используется только для системы истории
			throw new NotImplementedException();
		}

		public void AddObjects(IEnumerable<AddObjectArgs> objects)
		{
			// The whole batch runs under one write lock, so no reader sees it half added. Items
			// are handled in order, each reports through its own output fields, and a failed item
			// does not stop the rest.
			try
			{
				_sync.EnterWriteLock();

				foreach (AddObjectArgs objectInfo in objects)
				{
					AddObject(objectInfo);
				}
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		public void LinkObjects(IEnumerable<LinkObjectAddArgs> links)
		{
			// An item with either end unknown gets OutId -1 and is skipped; the remaining items
			// continue.
			try
			{
				_sync.EnterWriteLock();

				foreach (LinkObjectAddArgs linkInfo in links)
				{
					ObjectStub fromObject, toObject;
					if (!_objects.TryGetValue(linkInfo.FromId, out fromObject) ||
						!_objects.TryGetValue(linkInfo.ToId, out toObject))
					{
						// Объект не найден.
						linkInfo.OutId = -1;
						continue;
					}
					var link = LinkObjects(fromObject, toObject, linkInfo.Relation, linkInfo.Coef);
					linkInfo.OutId = link.Id;
					linkInfo.TimeInstall = link.TimeInstall;
				}
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		public void UninstallLinks(IEnumerable<LinkObjectRemoveArgs> links)
		{
			// Unknown link ids are ignored and keep their TimeUninstall unchanged; found ones get
			// the current UTC time.
			try
			{
				_sync.EnterWriteLock();

				foreach (var link in links)
				{
					LinkStub linkObj;
					if (_links.TryGetValue(link.LinkId, out linkObj))
					{
						RemoveLink(linkObj, false);
						// installTimeUninstall в event-е не обрабатывается. Время не дополняется.
						link.TimeUninstall = DateTime.UtcNow;
					}
				}
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		public void RemoveLinksForever(IEnumerable<int> links)
		{
			throw new NotImplementedException();
		}

		public void UpdateLinksHistory(IEnumerable<LinkObjectUpdateArgs> links)
		{
			// Only the coefficient can change here; a missing NewCoef or an unknown link id leaves
			// the link as it is.
			try
			{
				_sync.EnterWriteLock();

				foreach (var link in links)
				{
					LinkStub linkObj;
					if (_links.TryGetValue(link.LinkId, out linkObj))
					{
						if (link.NewCoef.HasValue)
						{
							linkObj.K = link.NewCoef.Value;
						}
					}
				}
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		public void RemoveObjects(IEnumerable<RemoveObjectArgs> ids)
		{
			// An id already removed by an earlier item's cascade is not found and is skipped.
			try
			{
				_sync.EnterWriteLock();

				foreach (var id in ids)
				{
					ObjectStub objInfo;
					if (_objects.TryGetValue(id.Id, out objInfo))
					{
						RemoveObject(objInfo);
					}
				}
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		public void UpdateObjects(IEnumerable<UpdateObjectArgs> objects)
		{
			// Name and definition are both overwritten for every found object; unknown ids are
			// ignored.
			try
			{
				_sync.EnterWriteLock();

				foreach (var id in objects)
				{
					ObjectStub objInfo;
					if (_objects.TryGetValue(id.Id, out objInfo))
					{
						objInfo.Name = id.NewName;
						objInfo.TypeId = id.NewDefinitionId;
					}
				}
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		public void UpdateProperties(IEnumerable<UpdatePropertyArgs> properties)
		{
			// A property is found by its definition (TypeId) on the object, not by property id; if
			// the object holds several with the same definition, only the first is updated.
			// Unmatched items are ignored.
			try
			{
				_sync.EnterWriteLock();

				foreach (UpdatePropertyArgs propertyInfo in properties)
				{
					ObjectStub objInfo;
					if (_objects.TryGetValue(propertyInfo.ObjectId, out objInfo))
					{
						PropertyStub propInfo = objInfo.Properties.FirstOrDefault(ps => ps.TypeId == propertyInfo.PropertyTypeId);
						if (propInfo != null)
						{
							propInfo.Quality = propertyInfo.Quality;
							propInfo.Timestamp = propertyInfo.Timestamp;
							propInfo.Value = propertyInfo.Value;
						}
					}
				}
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		public void AddProperties(IEnumerable<AddPropertyArgs> properties)
		{
			// Items whose ParentId is not a known object are skipped, and their OutId is left as
			// the caller set it.
			try
			{
				_sync.EnterWriteLock();

				foreach (AddPropertyArgs propertyInfo in properties)
				{
					ObjectStub objInfo;
					if (_objects.TryGetValue(propertyInfo.ParentId, out objInfo))
					{
						AddProperty(objInfo, propertyInfo);
					}
				}
			}
			finally
			{
				_sync.ExitWriteLock();
			}
		}

		//ОБРАТНО СОВМЕСТИМЫЕ МЕТОДЫ (которых на самом деле будет уже меньше)

		public void RemoveProperties(IEnumerable<int> ids)
		{
			// Работаем только в расчетном ключе.
			throw new NotImplementedException();
		}

		public void RemoveObjectsForever(IEnumerable<int> ids)
		{
			// Работаем только в расчетном ключе.
			throw new NotImplementedException();
		}

		public IEnumerable<PropertyHistory> GetObjectPropertiesHistory(int objectId)
		{
			// Работаем только в расчетном ключе.
			throw new NotImplementedException();
		}

		public IEnumerable<LinkObjectFullInfo> GetLinks(IEnumerable<int> fromObjectIds, IEnumerable<Relation> relations)
		{
			// A null relations list means every relation; otherwise Contains runs on it for each
			// link. FromId in each result is the queried object and ObjectId the target.
			try
			{
				_sync.EnterReadLock();

				var result = new List<LinkObjectFullInfo>();
				foreach (var fromObjectId in fromObjectIds)
				{
					ObjectStub fromObject;
					if (!_objects.TryGetValue(fromObjectId, out fromObject))
						continue;
					result.AddRange(fromObject.Links.Where(ls => relations == null || relations.Contains(ls.Relation))
						.Select(ls => new LinkObjectFullInfo { LinkId = ls.Id, Coef = ls.K, FromId = fromObjectId, ObjectId = ls.ToId, Relation = ls.Relation, TimeInstall = ls.TimeInstall }));
				}
				return result;
			}
			finally
			{
				_sync.ExitReadLock();
			}
		}

		public IEnumerable<ObjectProperty> GetProperties(IEnumerable<int> objectsIds)
		{
			// Each property goes through ToPropertyBase and is then copied into ObjectProperty
			// with the queried id as its owner; unknown object ids are skipped.
			try
			{
				_sync.EnterReadLock();

				var result = new List<ObjectProperty>();
				foreach (var objectId in objectsIds)
				{
					ObjectStub objInfo;
					if (!_objects.TryGetValue(objectId, out objInfo))
						continue;
					result.AddRange(objInfo.Properties.Select(ps => ps.ToPropertyBase()).Select(pb => new ObjectProperty { Id = pb.Id, OwnerId = objectId, DefinitionId = pb.DefinitionId, Value = pb.Value, Quality = pb.Quality, Timestamp = pb.Timestamp }));
				}
				return result;
			}
			finally
			{
				_sync.ExitReadLock();
			}
		}

		public IEnumerable<LinkObjectFullInfo> GetLinksTo(IEnumerable<int> toObjectIds, IEnumerable<Relation> relations)
		{
			// A null relations list means every relation, as in the outgoing variant.
			try
			{
				_sync.EnterReadLock();

				var result = new List<LinkObjectFullInfo>();
				foreach (var toObjectId in toObjectIds)
				{
					ObjectStub toObject;
					if (!_objects.TryGetValue(toObjectId, out toObject))
						continue;
					// FromId - объект, по которому получена связь, ObjectId - другой её конец (как в GetLinksTo(int)).
					result.AddRange(toObject.IncomingLinks.Where(ils => relations == null || relations.Contains(ils.Relation))
						.Select(ils => new LinkObjectFullInfo { LinkId = ils.Id, Coef = ils.K, FromId = toObjectId, ObjectId = ils.FromId, Relation = ils.Relation, TimeInstall = ils.TimeInstall }));
				}
				return result;
			}
			finally
			{
				_sync.ExitReadLock();
			}
		}
	}
}
