/*
 * Helpers that move device configuration between three forms: the platform's template tree, OPC
 * object graphs built from the plugin dictionary, and device XML elements read through
 * DeviceInfoXmlReader. Template names gathered from the template tree or from meters are used to
 * pair small objects and meters with copies of controller XML fragments taken from template files.
 * The XML helpers scan a device element's direct children, find groups by their DicUserID
 * attribute, compute the highest Number used under a group, and remove or insert child objects.
 * The file-based variants load the device element, edit it, splice it back into the freshly loaded
 * document and save it. A set of predicates decides which small objects count as accounting or
 * ASUTP devices. All members are static and share no mutable state, and each method that reads XML
 * creates its own DeviceInfoXmlReader.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Grid;
using Melnoro.Dictionary;
using Melnoro.ImportExport;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task;
using PhxSmallObject = Melnoro.ImportExport.SmallObject;
using PhxMeter = Melnoro.Model.KP.Task.Meter;

#endregion

namespace Melnoro.Import.OPC.Model.Converters
{
    public static class ConverterUtils
    {
        /// <summary>
        /// Name prefix a child's Name attribute must start with before
        /// LoadLastNumberIUFromControllerElem counts its Number; _ceeName plays the same role for
        /// LoadLastNumberCEEFromControllerElem.
        /// </summary>
        private const string _iuName = "ИУ_";
        private const string _ceeName = "Счетчик_";
        private const string _templateIUName = "ИУ_{0:d3}";
        private const string _nodeNameObject = "Object";
        private const string _nodeNameProperty = "Property";
        private const string _attributeName = "Name";
        private const string _attributeNumber = "Number";
        private const string _attributeDicID = "DicID";
        private const string _attributeDicUserID = "DicUserID";
        private const string _attributeValue = "Value";
        private const short AutoDetectObjectNumber = -1;
        /// <summary>
        /// Formatted with the KP number in ToOpcObjectKP, so number 7 gives "КП_07"; for a negative
        /// number the template text itself, unformatted, becomes the name.
        /// </summary>
        private const string KpNameTemplate = "КП_{0:D2}";
        /// <summary>
        /// Message for the InvalidOperationException that CreateObject throws when the plugin
        /// dictionary has no definition; the object type and user ID fill the two placeholders.
        /// </summary>
        private const string NotFoundedOpcDefinitionMsg = "Не найден требуемый тип объекта в справочнике OPC: {0} - {1}";
        private const string ServerObjectIsNotFoundedMsg = "Не найден объект сервера с номером {0}";


        /// <summary>
        /// Возвращает список имен файлов шаблонов и drv файлов
        /// </summary>
        /// <param name="addressSpace"></param>
        /// <returns></returns>
        public static IList<string> GetListTemplateCsv(IAddressSpace addressSpace)
        {
            List<string> res = new List<string>();

            // Only sections whose definition ID equals one of the two listed values are searched,
            // and inside them only children that carry the MelnoroTemplateIuXml tag.
            foreach (Grid.IObjectBase templateGroup in addressSpace.MelnoroTemplates().Children(section => 
              section.Definition.ID == 200172 
              || section.Definition.ID == 200248))
            {
                foreach (Grid.IObjectBase outDevice in templateGroup.ChildrenWithTag(Grid.TagID.MelnoroTemplateIuXml))
                {
                    // Objects for which IsUserFileName returns true are skipped entirely, whatever
                    // their TemplateCsv holds.
                    if (!outDevice.IsUserFileName())
                    {
                        var templateCsv = outDevice.Get(Grid.PropertyType.TemplateCsv, string.Empty);
                        // Empty or whitespace-only template names are dropped here, so the result
                        // never contains blanks.
                        if (!string.IsNullOrWhiteSpace(templateCsv))
                        {
                            res.Add(templateCsv);
                        }
                    }
                }
            }

            // Distinct uses the default ordinal, case-sensitive string equality, so "a.csv" found
            // in two sections appears once, while "A.csv" and "a.csv" both stay.
            res = res.Distinct().ToList();
            return res;
        }

        /// <summary>
        /// Возвращает дочерний объект по dicID
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="dicID"></param>
        /// <returns></returns>
        public static OpcObject GetChildByDicID(OpcObject controller, int dicID)
        {
            // Returns null both for a missing controller and for one without children; matching is
            // on the child's Definition.UserID, not on its own Number.
            if (controller == null || controller.Children.IsNullOrEmpty()) return null;

            IEnumerable<OpcObject> children = controller.Children.Where(o => o.Definition.UserID == dicID);

            if (children.IsNullOrEmpty()) return null;

            // When several children share the user ID, the first in Children order is returned.
            return children.First();
        }

        /// <summary>
        /// Возвращает Имя файла шаблна
        /// </summary>
        /// <param name="sObj"></param>
        /// <returns></returns>
        public static string GetTemplateCsv(this Melnoro.ImportExport.SmallObject sObj)
        {
            // A null object yields an empty string rather than null; LoadXMLObjectForSmallObjects
            // calls ToUpper directly on this result.
            if (sObj == null) return string.Empty;

            // The object's own TemplateCsv member takes priority, and the TemplateCsv property
            // value is read only when that member is blank.
            if (!string.IsNullOrWhiteSpace(sObj.TemplateCsv)) return sObj.TemplateCsv;

            return sObj.Get(Grid.PropertyType.TemplateCsv, string.Empty);
        }

        /// <summary>
        /// Получение xml элемента из объекта
        /// </summary>
        /// <param name="sObj"></param>
        /// <returns></returns>
        public static XElement ToXElem(this OpcObject sObj, IDictionary dictionary, string asutpFileName)
        {
            XElement xElement = null;
            // A null object or dictionary returns null without touching any stream.
            if (sObj == null || dictionary == null) return xElement;

            // The object graph is first converted to the plugin library's object form, which
            // OpcXml can serialize.
            OPCBase.IObject opcObject = sObj.ToOpcObjects(dictionary.PluginsDictionary);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                OPCBase.OpcXml opcXml = new OPCBase.OpcXml();
                opcXml.Save(memoryStream, opcObject);
                // Save leaves the stream positioned at its end; rewinding lets DeviceInfoXmlReader
                // read the XML just written from the start.
                memoryStream.Seek(0, SeekOrigin.Begin);

				// The reader extracts the device element from the serialized stream, using the
				// same five delegate arguments as every other reader created in this class.
				xElement = new DeviceInfoXmlReader(asutpFileName, OuterFunctions._GetModification_ForGetDeviceInfo, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModificationForTest).GetDeviceXelement(memoryStream);
			}
            return xElement;
        }

        /// <summary>
        /// Получение объекта из xml элемента фрагмента КП
        /// </summary>
        /// <param name="xElement"></param>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public static OpcObject ToOpcObjectKP(XElement xElement, IDictionary dictionary)
        {
			OPCBase.IObject opcObject = null;

            using (MemoryStream memoryStream = new MemoryStream())
            using (StreamWriter sourceWriter = new StreamWriter(memoryStream))
            {
                // The fragment is wrapped in an OPCBranchData root so that OpcXml.Read receives a
                // complete branch document rather than a bare object element.
                sourceWriter.Write("<OPCBranchData>");
                sourceWriter.Write(xElement.ToString());
                sourceWriter.Write("</OPCBranchData>");
                // StreamWriter buffers its output, so without Flush the memory stream could lack
                // the tail of the text; the position is then reset so Read starts at the opening
                // tag.
                sourceWriter.Flush();
                memoryStream.Position = 0;
                OPCBase.OpcXml opcXml = new OPCBase.OpcXml();
                opcObject = opcXml.Read(memoryStream, dictionary.PluginsDictionary);
            }

            // When Read yields nothing, null is returned and no object is created.
            if (opcObject == null) return null;

            short objectNumber = opcObject.Number;

            //в опреативном КП nubmer не имеет значения и он проставится при расчете конфигурации
            string name = objectNumber >= 0 ? string.Format(KpNameTemplate, objectNumber) : KpNameTemplate;

            // The root is built from the parsed definition's type and user ID (narrowed to short)
            // with the name chosen above, which also gives it the definition's required default
            // properties; the parsed children and properties are then copied into it.
            OpcObject result = CreateObject(opcObject.Definition.Type, (short)opcObject.Definition.UserID, objectNumber, name, dictionary);
            CopyObjectRecurcive(result, opcObject, dictionary);

            return result;
        }

        /// <summary>
        /// Depth-first copy: each child of the parsed object is created through CreateObject,
        /// filled recursively, and only then attached to its parent, so every child is added
        /// already complete. Properties go in with ImportAction.Add and AddProperty's default safe
        /// mode, so a property ID missing from the plugin dictionary is skipped silently, while an
        /// unknown object definition throws from CreateObject.
        /// </summary>
        private static void CopyObjectRecurcive(OpcObject @object, OPCBase.IObject xmlObj, IDictionary dictionary)
        {
            foreach (var child in xmlObj.Children)
            {
                OpcObject childObj = CreateObject(child.Definition.Type, (short)child.Definition.UserID, child.Number, child.Name, dictionary);

                CopyObjectRecurcive(childObj, child, dictionary);

                @object.Add(childObj);
            }

            foreach (var prop in xmlObj.Properties)
            {
                // The definition ID is cast to the property-type enum so that AddProperty can look
                // the definition up again in the plugin dictionary.
                AddProperty(@object, dictionary, prop.Value, (OPCBase.PropertyType)prop.Definition.ID, ImportAction.Add);
            }
        }



        /// <summary>
        /// Looks the property definition up by ID, checks it, and adds it as an OpcProperty with
        /// the given action. With safely true (the default) a failed check just returns; with false
        /// it throws InvalidOperationException. The check that the object's definition lists the
        /// property applies to every action except Add, so Add can attach properties the definition
        /// does not declare.
        /// </summary>
        private static void AddProperty(OpcObject @object, IDictionary dictionary, object value,
            OPCBase.PropertyType propertyType, ImportAction action = ImportAction.Replace, bool safely = true)
        {
            OPCBase.IPropertyDefinition definition = dictionary.PluginsDictionary.GetPropertyByID((int)propertyType);
            if (definition == null)
            {
                if (safely) return;
                throw new InvalidOperationException(string.Format("Не найдено определение свойства {0}", propertyType));
            }

            if (action != ImportAction.Add && !@object.Definition.Properties.Contains(definition))
            {
                if (safely) return;
                throw new InvalidOperationException(string.Format("Объект {0} ({1}) не содержит свойства {2}", @object.Definition.Name,
                    @object.Definition.UserID, definition.Name));
            }

            @object.Add(new OpcProperty(definition, value, action));
        }

        /// <summary>
        /// Adds every property marked Required in the object's definition with its DefaultValue,
        /// using Add so that AddProperty's membership check is skipped.
        /// </summary>
        private static void AddRequiredProperties(IDictionary dictionary, OpcObject instance)
        {
            foreach (OPCBase.IPropertyDefinition p in instance.Definition.Properties.Where(p => p.Required))
            {
                AddProperty(instance, dictionary, p.DefaultValue, (OPCBase.PropertyType)p.ID, ImportAction.Add);
            }
        }

        /// <summary>
        /// Создание объекта по типу, dicID, номеру, и имени
        /// </summary>
        /// <param name="type"></param>
        /// <param name="userId"></param>
        /// <param name="number"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static OpcObject CreateObject(OPCBase.ObjectType type, short userId, short number, string name, IDictionary dictionary)
        {
            OPCBase.IObjectDefinition definition = dictionary.PluginsDictionary.GetObjectByType(type, userId);

            // Unlike AddProperty, a missing object definition is never tolerated: it always
            // throws, with the type and user ID in the message.
            if (definition == null) throw new InvalidOperationException(string.Format(NotFoundedOpcDefinitionMsg, type, userId));

            var result = new OpcObject(definition, name, number);

            // Required defaults are attached right after construction, so values copied later by
            // CopyObjectRecurcive are added after them.
            AddRequiredProperties(dictionary, result);

            return result;
        }

        /// <summary>
        /// Возвращает дочерний XML-элемент по DicUserID
        /// </summary>
        /// <param name="xelRoot"></param>
        /// <param name="dicID"></param>
        /// <returns></returns>
        public static XElement GetChildByDicID(XElement xelRoot, int dicID)
        {
            // The null-conditional access lets a null root fall through to the null return instead
            // of throwing.
            XNode xelObject = xelRoot?.FirstNode;
            if (xelObject == null) return null;

            // Only direct children are searched, and the walk ends at the first sibling that is
            // not an element, such as a comment or text node.
            while (xelObject is XElement)
            {
                XElement xelCurObject = xelObject as XElement;
                // DicUserID is compared as text, so an attribute value of "0157" would not match
                // 157.
                if (xelCurObject.Name == _nodeNameObject &&
                    xelCurObject.Attribute(_attributeDicUserID).Value == dicID.ToString())
                {
                    return xelCurObject;
                }
                XNode nextNode = xelObject.NextNode;
                if (nextNode == null) break;
                xelObject = nextNode;
            }

            return null;
        }

        /// <summary>
        /// Возвращает дочерний XML-элемент по DicUserID из файла устройства
        /// </summary>
        /// <param name="opcFileName"></param>
        /// <param name="asutpFileName"></param>
        /// <param name="dicID"></param>
        /// <returns></returns>
        public static XElement GetChildByDicID(string opcFileName, string asutpFileName, int dicID)
		{
			// Reads the device element from the OPC file and searches its direct children; if the
			// reader returns null, the overload above returns null as well.
			return GetChildByDicID(new DeviceInfoXmlReader(asutpFileName, OuterFunctions._GetModification_ForGetDeviceInfo, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModificationForTest).GetDeviceXelement(opcFileName), dicID);
		}

        /// <summary>
        /// Загружает из элемента максимальный номер дочернего элемента, для которого задан атрибут attrName с значением attrValue
        /// </summary>
        /// <param name="parentElement"></param>
        /// <param name="attrName"></param>
        /// <param name="attrValue"></param>
        /// <returns></returns>
        public static int LoadLastNumberFromElementByAttribute(XElement parentElement, XName attrName, object attrValue)
        {
            // Starting at 0 means 0 signals no match, and zero or negative numbers never raise the
            // result.
            int lastNumber = 0;
            if (parentElement == null) return lastNumber;

            XNode xelObject = parentElement.FirstNode;
            if (xelObject == null) return lastNumber;

            // Unlike GetChildByDicID, the element name is not checked here, so any child element
            // carrying the attribute takes part.
            while (xelObject is XElement)
            {
                XElement xelCurObject = xelObject as XElement;

                XAttribute xAttrName = xelCurObject.Attribute(attrName);
                // Both sides are compared as strings, so an attrValue of 157 matches an attribute
                // "157" but not "157.0".
                if (xAttrName != null && xAttrName.Value.ToString() == attrValue.ToString())
                {
                    XAttribute xAttrNumber = xelCurObject.Attribute(_attributeNumber);
                    if (xAttrNumber != null)
                    {
                        int intNumber = 0;
                        // Numbers that do not parse as int are ignored; for example, children
                        // numbered "3", "x" and "12" give 12.
                        if (int.TryParse(xAttrNumber.Value, out intNumber))
                        {
                            if (lastNumber < intNumber) lastNumber = intNumber;
                        }
                    }
                }

                XNode nextNode = xelObject.NextNode;
                if (nextNode == null) break;
                xelObject = nextNode;
            }
            return lastNumber;
        }

        /// <summary>
        /// Загружает последний номер ИУ для элемента КП
        /// </summary>
        /// <param name="xelKP"></param>
        /// <returns></returns>
        public static int LoadLastNumberIUFromControllerElem(XElement xelKP)
        {
            // The group searched is the KP element's direct Object child with this DicUserID;
            // without it the result is 0.
            XElement xelObject = GetChildByDicID(xelKP, 157);
            int lastNumber = 0;
            if (xelObject == null) return lastNumber;

            XNode objectNode = xelObject.FirstNode;
            if (objectNode == null) return lastNumber;

            while (objectNode is XElement)
            {
                XElement xelCurObject = objectNode as XElement;

                XAttribute xAttrName = xelCurObject.Attribute(_attributeName);
                // A child counts only if its Name starts with the _iuName prefix, and the value
                // taken is its Number attribute rather than the digits in its name, so a child
                // named with suffix 001 but Number 5 contributes 5.
                if (xAttrName != null && xAttrName.Value.StartsWith(_iuName))
                {
                    XAttribute xAttrNumber = xelCurObject.Attribute(_attributeNumber);
                    if (xAttrNumber != null)
                    {
                        int intNumber = 0;
                        if (int.TryParse(xAttrNumber.Value, out intNumber))
                        {
                            if (lastNumber < intNumber) lastNumber = intNumber;
                        }
                    }
                }

                XNode nextNode = objectNode.NextNode;
                if (nextNode == null) break;
                objectNode = nextNode;
            }

            return lastNumber;
        }

        /// <summary>
        /// Загружает последний номер ИУ, для файла КП
        /// </summary>
        /// <param name="opcFileName"></param>
        /// <returns></returns>
        public static int LoadLastNumberIUFromOPCFile(string opcFileName, string asutpFileName)
        {
            // Reads the device element from the OPC file with a new reader and passes it on; a
            // file without the group gives 0.
            return LoadLastNumberIUFromControllerElem(new DeviceInfoXmlReader(asutpFileName, OuterFunctions._GetModification_ForGetDeviceInfo, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModificationForTest).GetDeviceXelement(opcFileName));
        }


        #region TEMPLATES

        /// <summary>
        /// Загружает последний номер Счетчика 
        /// </summary>
        /// <param name="xelKP"></param>
        /// <returns></returns>
        public static int LoadLastNumberCEEFromControllerElem(XElement xelKP)
        {
            // Same scan as LoadLastNumberIUFromControllerElem, but on the group with this
            // DicUserID and counting only children whose Name starts with _ceeName.
            XElement xelObject = GetChildByDicID(xelKP, 392);
            int lastNumber = 0;
            if (xelObject == null) return lastNumber;

            XNode objectNode = xelObject.FirstNode;
            if (objectNode == null) return lastNumber;

            while (objectNode is XElement)
            {
                XElement xelCurObject = objectNode as XElement;

                XAttribute xAttrName = xelCurObject.Attribute(_attributeName);
                if (xAttrName != null && xAttrName.Value.StartsWith(_ceeName))
                {
                    XAttribute xAttrNumber = xelCurObject.Attribute(_attributeNumber);
                    if (xAttrNumber != null)
                    {
                        int intNumber = 0;
                        if (int.TryParse(xAttrNumber.Value, out intNumber))
                        {
                            if (lastNumber < intNumber) lastNumber = intNumber;
                        }
                    }
                }

                XNode nextNode = objectNode.NextNode;
                if (nextNode == null) break;
                objectNode = nextNode;
            }

            return lastNumber;
        }

        /// <summary>
        /// Загружает последний номер номер Счетчика 
        /// </summary>
        /// <param name="opcFileName"></param>
        /// <returns></returns>
        public static int LoadLastNumberCEEFromOPCFile(string opcFileName, string asutpFileName)
        {
            // File variant of the counter scan: reads the device element from the OPC file and
            // passes it to LoadLastNumberCEEFromControllerElem.
            return LoadLastNumberCEEFromControllerElem(new DeviceInfoXmlReader(asutpFileName, OuterFunctions._GetModification_ForGetDeviceInfo, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModificationForTest).GetDeviceXelement(opcFileName));
        }

        /// <summary>
        /// Загружает контроллеры из файлов шаблонов, для последующей "привязки" к малым объектам
        /// </summary>
        /// <param name="templateFileNames"></param>
        /// <returns></returns>
        public static IDictionary<PhxSmallObject, XElement> LoadXMLObjectForSmallObjects(string[] templateFileNames,
            string asutpFileName, IList<PhxSmallObject> smallObjectsFromTemplates)
        {
            Dictionary<PhxSmallObject, XElement> dictTemplatesObjectXExElement = new Dictionary<PhxSmallObject, XElement>();

            // A null list gives an empty dictionary; inside the loop, each file name that does not
            // exist is skipped individually.
            if (templateFileNames == null)
            {
                return dictTemplatesObjectXExElement;
            }

            foreach (string fileName in templateFileNames)
            {
                if (File.Exists(fileName))
                {
                    // Two levels are walked: the device element's Object children, and within each
                    // of them their own Object children, which are the candidates matched against
                    // the small objects.
                    XNode xelObject = new DeviceInfoXmlReader(asutpFileName, OuterFunctions._GetModification_ForGetDeviceInfo, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModificationForTest).GetDeviceXelement(fileName).FirstNode;
                    if (xelObject == null)
                    {
                        // A template file whose device element is empty is skipped, and the
                        // remaining files in the list are still read.
                        continue;
                    }

                    while (xelObject is XElement)
                    {
                        if ((xelObject as XElement).Name == _nodeNameObject)
                        {
                            XNode childObjectNode = (xelObject as XElement).FirstNode;

                            if (childObjectNode != null)
                            {
                                while (childObjectNode is XElement)
                                {
                                    XElement childObjectElement = (childObjectNode as XElement);

                                    if (childObjectElement.Name == _nodeNameObject)
                                    {
                                        // Property 6010 is read as a string with an empty default
                                        // and reduced through TemplateName before matching, so an
                                        // element without it is never matched.
                                        string csvTemplate =
                                            DeviceInfoXmlReader.GetPropertyValueByID<string>(childObjectElement, 6010 /* TEMPLATE */,
                                                string.Empty);
                                        csvTemplate = csvTemplate.TemplateName();
                                        if (!string.IsNullOrWhiteSpace(csvTemplate))
                                        {
                                            // Matching ignores case by upper-casing both sides, so
                                            // a small object with "Meter.csv" matches a template
                                            // read as "METER.CSV".
                                            var coincidences = from o in smallObjectsFromTemplates
                                                               where o.GetTemplateCsv().ToUpper() == csvTemplate.ToUpper()
                                                               select o;
                                            if (coincidences != null && coincidences.Count() > 0)
                                            {
                                                foreach (var coincidence in coincidences)
                                                {
                                                    // Each matching small object gets its own deep copy
                                                    // of the element, so editing one does not change
                                                    // another; because the indexer overwrites, when
                                                    // several files or elements carry the same template,
                                                    // the last one read wins.
                                                    dictTemplatesObjectXExElement[coincidence] = 
                                                        new XElement(childObjectElement);
                                                }
                                            }
                                        }
                                    }

                                    XNode nextNode = childObjectNode.NextNode;
                                    if (nextNode == null) break;
                                    childObjectNode = nextNode;
                                }
                            }

                        }

                        XNode nextObjectNode = xelObject.NextNode;
                        if (nextObjectNode == null) break;
                        xelObject = nextObjectNode;
                    }
                }
            }
            // A full garbage collection is forced after all template files have been read.
            GC.Collect();
            return dictTemplatesObjectXExElement;
        }

        #endregion

        #region Работа с XML

        /// <summary>
        /// Удаляет дочерние элементы по DicUserID
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="dicUserID"></param>
        public static void RemoveChildsByDicID(XElement elem, int dicUserID)
        {
            XNode objectNode = elem.FirstNode;
            if (objectNode == null) return;

            while (objectNode is XElement)
            {
                XElement xelCurObject = objectNode as XElement;
                // The next sibling is captured before a possible Remove, because a removed element
                // no longer has siblings and the walk would otherwise stop there.
                XNode nextNode = objectNode.NextNode;

                if (xelCurObject.Name == _nodeNameObject)
                {
                    int value = 0;
                    // DicUserID is parsed as an int here, so "0157" does match 157, unlike the
                    // text comparison in GetChildByDicID; every matching child is removed, not
                    // just the first.
                    if (int.TryParse(xelCurObject.Attribute(_attributeDicUserID).Value, out value) && value == dicUserID)
                    {
                        xelCurObject.Remove();
                    }
                }

                if (nextNode == null) break;
                objectNode = nextNode;
            }
        }

        /// <summary>
        /// Удаляет дочерние элементы по DicUserID
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="asutpFileName"></param>
        /// <param name="dicUserID"></param>
        public static void RemoveChildsByDicIDInXMLFile(string fileName, string asutpFileName, int dicUserID)
        {
            // One reader is used both to read the device element from the file and to locate it
            // again inside the reloaded document.
            var reader = new DeviceInfoXmlReader(asutpFileName, OuterFunctions._GetModification_ForGetDeviceInfo, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModificationForTest);
            XElement deviceElement = reader.GetDeviceXelement(fileName);
            // The edit is made on a separately loaded device element; the file is then loaded
            // again as a whole document so the edited element can replace the original in place.
            RemoveChildsByDicID(deviceElement, dicUserID);

            var xmlDoc = default(XDocument);
            // Passing true lets StreamReader pick the encoding from a byte order mark when one is
            // present.
            using (var stream = new StreamReader(fileName, true))
                xmlDoc = XDocument.Load(stream);
            var deviceRoot = xmlDoc.Root;

            reader.GetDeviceXelement(deviceRoot).ReplaceWith(deviceElement);
            // RemoveNodes detaches the root from the document; the detached root, now holding the
            // edited device element, is passed to DeviceInfoSerializer.SaveToXml together with the
            // empty document and the original file name.
            xmlDoc.RemoveNodes();

            DeviceInfoSerializer.SaveToXml(xmlDoc, deviceRoot, fileName);

            GC.Collect();
        }

        /// <summary>
        /// Вставляет список XML-объектов в объект с DicUserID
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="xmlObjects"></param>
        /// <param name="dicUserIDGroup"></param>
        public static void AddListXMLObjectsToObjectByDicIDInXMLFile(XElement elem, IList<XElement> xmlObjects, int dicUserIDGroup)
        {
            XNode objectNode = elem.FirstNode;
            if (objectNode == null) return;

            while (objectNode is XElement)
            {
                XElement xelCurObject = objectNode as XElement;

                if (xelCurObject.Name == _nodeNameObject)
                {
                    XAttribute xAttrDicUserId = xelCurObject.Attribute(_attributeDicUserID);
                    int value = 0;
                    // Objects missing DicUserID or holding a non-numeric value are skipped rather
                    // than failing. If several groups match, all of them receive the list; LINQ to
                    // XML adds the elements themselves to the first group and clones them for
                    // later ones, because by then they already have a parent.
                    if (xAttrDicUserId != null && int.TryParse(xAttrDicUserId.Value, out value) && value == dicUserIDGroup)
                    {
                        // New objects go after the group's last child node, or become its only
                        // children when the group is empty.
                        xelCurObject.Add(xmlObjects);
                    }
                }

                XNode nextNode = objectNode.NextNode;
                if (nextNode == null) break;
                objectNode = nextNode;
            }
        }

        /// <summary>
        /// Вставляет список XML-объектов в объект с DicUserID
        /// </summary>
        /// <param name="xmlObjects"></param>
        /// <param name="fileName"></param>
        /// <param name="asutpFileName"></param>
        /// <param name="dicUserID"></param>
        public static void AddListXMLObjectsToObjectByDicIDInXMLFile(IList<XElement> xmlObjects, string fileName, string asutpFileName, int dicUserID)
        {
            // Same load, edit, splice and save sequence as RemoveChildsByDicIDInXMLFile, with
            // insertion in place of removal.
            var reader = new DeviceInfoXmlReader(asutpFileName, OuterFunctions._GetModification_ForGetDeviceInfo, OuterFunctions._FilterNameFunction, ExtensionMain._GetNameFunction, OuterFunctions._GetExcludedModificationForTest);
            XElement device = reader.GetDeviceXelement(fileName);
            AddListXMLObjectsToObjectByDicIDInXMLFile(device, xmlObjects, dicUserID);
            var xmlDoc = default(XDocument);
            using (var stream = new StreamReader(fileName, true))
                xmlDoc = XDocument.Load(stream);
            var deviceRoot = xmlDoc.Root;

            reader.GetDeviceXelement(deviceRoot).ReplaceWith(device);
            xmlDoc.RemoveNodes();

            DeviceInfoSerializer.SaveToXml(xmlDoc, deviceRoot, fileName);

            GC.Collect();
        }
		
        #endregion

        /// <summary>
        /// Получение счетчиков с контроллера по файлам шаблонов
        /// </summary>
        /// <param name="templatesName"></param>
        /// <param name="agentController"></param>
        /// <returns></returns>
        public static IList<PhxMeter> GetMetersFromControllerByTemplates(IList<string> templatesName, AgentController agentController)
        {
            List<PhxMeter> devices = new List<PhxMeter>();

            Melnoro.Model.KP.Controller controller = agentController.Physical;
            // A controller without a physical part yields an empty list rather than an exception.
            if (controller == null) return devices;

            foreach (Device device in controller.Devices())
            {
                if (device is PhxMeter)
                {
                    PhxMeter meter = device as PhxMeter;

                    // Only meters that use telemechanics or any task are considered before their
                    // template is checked.
                    if (meter.UseTelemechanicsCEE() || meter.UseAnyTask())
                    {
                        Parameter par = meter.GetParameter(Grid.PropertyType.TemplateCsv);
                        if (par != null)
                        {
                            string value = par.Value.ToString();

                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                // Template names are compared exactly and case-sensitively, unlike
                                // the upper-cased matching in LoadXMLObjectForSmallObjects.
                                if (templatesName.Any(tmp => tmp == value))
                                {
                                    devices.Add(meter);
                                }
                            }
                        }
                    }
                }
            }

            return devices;
        }

        /// <summary>Возвращает признак, что переданный счетчик является счетчиком для учета</summary>
        public static bool IsAccountingDevice(PhxSmallObject @object)
        {
            TypeStation type = @object.Get<TypeStation>(Grid.PropertyType.TypeStation, TypeStation.Unknown);
            // Accounting devices must be of type Device or MTU and carry the Accounting
            // capability flag; a missing type reads as Undefined and fails.
            return (type == TypeStation.ASCUE || type == TypeStation.ASDU)
                    && @object.Get<IU_Capabilities>(Grid.PropertyType.Capabilities, IU_Capabilities.None).HasFlag(IU_Capabilities.Accounting);
        }

        /// <summary>Возвращает признак, что переданный счетчик является активным счетчиком для учета</summary>
        public static bool IsActiveAccountingDevice(PhxSmallObject @object) => IsAccountingDevice(@object) && @object.Get(Grid.PropertyType.UseAccounting, false);

        /// <summary>Возвращает признак, что переданный счетчик является счетчиком для АСУТП</summary>
        public static bool IsAsutpDevice(PhxSmallObject @object)
        {
            // Here a missing TypeStation defaults to ASDU and so passes the type test, unlike
            // IsAccountingDevice, where the default fails; the Asutp capability flag then decides
            // the result.
            return @object.Get<TypeStation>(Grid.PropertyType.TypeStation, TypeStation.ASDU) == TypeStation.ASDU
                    && @object.Get<IU_Capabilities>(Grid.PropertyType.Capabilities, IU_Capabilities.None).HasFlag(IU_Capabilities.Asutp);
        }

        /// <summary>Возвращает признак, что переданный счетчик является активным счетчиком для АСУТП</summary>
        public static bool IsActiveAsutpDevice(PhxSmallObject @object) => IsAsutpDevice(@object) && @object.Get(Grid.PropertyType.UseTelemechanics, false);

        /// <summary>Возвращает перечень счетчиков для АСУТП</summary>
        public static IEnumerable<PhxSmallObject> GetObjectsForAsutp(IEnumerable<PhxSmallObject> devices) => devices.Where(IsActiveAsutpDevice).ToList();

        /// <summary>Загружает контроллеры из файла шаблонов для малых объектов</summary>
        public static IDictionary<PhxSmallObject, XElement> LoadXMLObjectForAccountingSmallObjects( string templateFileName,
                                                                                                    IDictionary dictionary,
                                                                                                    string asutpFileName,
                                                                                                    IList<PhxSmallObject> meters,
                                                                                                    bool notInBase = true)
        {
            var dictTemplatesObjectXExElement = new Dictionary<PhxSmallObject, XElement>();

            if (templateFileName == null)
                return dictTemplatesObjectXExElement;

            // The fragment copied for each meter is the device element's direct child with this
            // DicUserID; if it is not found, the result is empty.
            XElement element = GetChildByDicID(templateFileName, asutpFileName, 393);

            if (element == null)
                return dictTemplatesObjectXExElement;

            foreach (PhxSmallObject meter in meters)
            {
                // Only meters that pass IsActiveAccountingDevice get an entry.
                if (!IsActiveAccountingDevice(meter))
                    continue;
                // Serializing and reparsing gives each meter an independent copy; Dictionary.Add
                // throws ArgumentException if the same meter appears twice in the list.
                XElement newElem = XElement.Parse(element.ToString());
                dictTemplatesObjectXExElement.Add(meter, newElem);
            }
            return dictTemplatesObjectXExElement;
        }

        /// <summary>Загружает контроллеры из файла шаблонов для счетчиков</summary>
        public static IDictionary<PhxMeter, XElement> LoadXMLObjectForAccountingSmallObjects( string templateFileName,
                                                                                                IDictionary dictionary,
                                                                                                string asutpFileName,
                                                                                                IList<PhxMeter> meters,
                                                                                                bool notInBase = true)
        {
            var dictTemplatesObjectXExElement = new Dictionary<PhxMeter, XElement>();

            if (templateFileName == null)
                return dictTemplatesObjectXExElement;

            XElement element = GetChildByDicID(templateFileName, asutpFileName, 393);

            if (element == null)
                return dictTemplatesObjectXExElement;

            foreach (var meter in meters)
            {
                // Only meters whose object definition exists and is of type Device are considered.
                IObjectDefinition def = meter.Object.Definition;
                if (def == null || def.Type != ObjectType.Device)
                    continue;

                // Because && binds tighter than ||, this skips tagged definitions when notInBase
                // is true and untagged ones when it is false; for example, with notInBase true, a
                // definition carrying SoftwareAccounting is skipped.
                if (notInBase && def.CheckTag(Grid.TagID.SoftwareAccounting)
                    || !notInBase && !def.CheckTag(Grid.TagID.SoftwareAccounting))
                    continue;

                if (!UsedAccountingDevice(meter))
                    continue;

                XElement newElem = XElement.Parse(element.ToString());
                dictTemplatesObjectXExElement.Add(meter, newElem);
            }
            return dictTemplatesObjectXExElement;
        }

        /// <summary>Проверяет, что задание на опрос счетчика представлено в драйвере</summary>
        private static bool UsedAccountingDevice(Device device)
        {
            // Returns true only for a PhxMeter that uses the accounting task or any task; any
            // other device gives false.
            if (!(device is PhxMeter))
                return false;

            PhxMeter meter = (PhxMeter)device;
            return meter.UseTaskAccounting() || meter.UseAnyTask();
        }
    }
}
