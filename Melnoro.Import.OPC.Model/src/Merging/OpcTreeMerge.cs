/*
 * Reconciles a template tree of OpcObject nodes with an existing OPC tree of IObject nodes,
 * rewriting the template in place so that each node and property carries an ImportAction. The
 * constructor runs the whole merge, and MergedController then returns the changed template root.
 * MergeObjects walks both trees together. It copies the number and name from the OPC side and
 * reconciles properties. It matches each template child by a key search (number -1) or by type and
 * number, and recurses into matches. Unmatched children are marked new, and OPC children the
 * template lacks are copied in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using OPCBase;
using Melnoro.Import.OPC.Model.Properties;
using IDictionary = Grid.IDictionary;

namespace Melnoro.Import.OPC.Model.Merging
{
    internal class OpcTreeMerge
    {
        /// <summary>
        /// Used only to look up the definition of the PK_IS_TEMPLATE property in
        /// AddFromImportProperty.
        /// </summary>
        private readonly IDictionary _dictionary;
        /// <summary>
        /// Root of the template tree; it is changed in place and is also the result.
        /// </summary>
        private readonly OpcObject _kpTemplate;
        /// <summary>
        /// Root of the OPC tree; the merge only reads it.
        /// </summary>
        private readonly IObject _kpOpc;

        public OpcTreeMerge(IDictionary dictionary, OpcObject kpTemplate, IObject kpOpc)
        {
            _dictionary = dictionary;
            _kpTemplate = kpTemplate;
            _kpOpc = kpOpc;

            // The merge runs inside the constructor, so a type mismatch, a missing key property or
            // an exhausted number range throws from the constructor itself.
            Merge();
        }

        public OpcObject MergedController
        {
            // Returns the template root object itself, not a copy.
            get { return _kpTemplate; }
        }

        private void Merge()
        {
            MergeObjects(_kpTemplate, _kpOpc);
        }

        private void MergeObjects(OpcObject objectTemplate, IObject opcObject)
        {
            // For the two roots this is the only type check; a mismatch aborts the whole merge.
            if (!SameType(objectTemplate, opcObject))
            {
                throw new InvalidOperationException(Resources.ObjectTypesDoNotMatch);
            }

            // A child found by key search arrives with number -1 and takes the real OPC number
            // here. AddOpcOnlyChildren can then recognise it by type and number and does not add
            // its OPC counterpart a second time.
            objectTemplate.Number = opcObject.Number;
            objectTemplate.Name = opcObject.Name;

            // Обработка свойств верхнего объекта
            MergeObjectProperties(objectTemplate, opcObject);

            // Обработка дочерних объектов
            foreach (var child in objectTemplate.Children.ToList())
            {
                /* Поиск объекта для требуемого:
                 * 1) Если номер объекта = -1, то пытаемся найти такой же объект в дереве ОПЦ.
                 * Если не находим - помечаем для добавления
                 * 2) Если номер объекта != -1, то пытаемся найти объект в ОПЦ с таким же типом и номером */
                if (child.Number == -1)
                {
                    // Candidates are the OPC object's children, plus the children of nested
                    // tables.
                    var oppositeControllerObject = FindOpcChildFor(child, opcObject);

                    if (oppositeControllerObject != null)
                    {

                        // Types can differ only when PK_STRONG_TYPING is false, because the search
                        // then ignores type.
                        if (!SameType(child, oppositeControllerObject))
                        {
                            LogManager.GetCurrentClassLogger()
                                .Warn("Желаемые и реальный тип для объекта '{0}' не совпали: {1} != {2}", child.Name,
                                    child.Definition.Name, oppositeControllerObject.Definition.Name);
                            // The template child takes the OPC definition before it is moved and
                            // recursed into.
                            child.ChangeType(oppositeControllerObject.Definition);
                        }

                        // Если объект был вложен в другой объект, то его следует перенести к такому же родителю, как в ОПЦ
                        MoveToSameParent(child, oppositeControllerObject);

                        // Recursion handles the child's properties and its own subtree against the
                        // matched OPC object.
                        MergeObjects(child, oppositeControllerObject);
                    }
                    else
                    {
                        // Для такого объекта ничего не найдено. Значит, он новый.
                        // Процедура ниже его помечает соответствующим образом
                        GenerateNameAndNumber(child, opcObject);
                        // MarkAsNew also marks the child's properties and its whole subtree as
                        // added.
                        MarkAsNew(child);
                    }
                    // Without this continue, a -1 child would also go through the type-and-number
                    // search below.
                    continue;
                }

                // Only direct OPC children are searched here, not nested tables, and the first
                // match wins.
                var oppositeController = opcObject.Children.FirstOrDefault(c => SameTypeAndNumber(child, c));
                if (oppositeController != null)
                {
                    // Обработка самого объекта
                    child.Action = ImportAction.None;

                    // Обработка потомков
                    MergeObjects(child, oppositeController);
                    continue;
                }

                // Для такого объекта ничего не найдено. Значит, он новый.
                // Процедура ниже его помечает соответствующим образом
                MarkAsNew(child);
            }

            /* Процедура ниже из того, что есть в ОПЦ (исходном дереве), извлекает
             * элементы, для которых не найдено соответствия в дереве шаблонов,
             * и добавляет их в дерево шаблонов. */
            AddOpcOnlyChildren(objectTemplate, opcObject);
        }

        /// <summary>
        /// Если объект был вложен в другой объект (например в ТС вложен ТУ, тогда нужно перенести по коду/номеру соседа в ОПЦ)
        /// </summary>
        private void MoveToSameParent(OpcObject child, IObject opcChild)
        {
            // Родитель объекта должен совпадать с родителем в ОПЦ; при необходимости он создаётся
            if (child == null) throw new ArgumentNullException("child");
            if (opcChild == null) throw new ArgumentNullException("opcChild");

            // A root has no parent, so there is nothing to move.
            if (child.Parent == null || opcChild.Parent == null) return;

            // Parents are compared by type and number only. A match found directly under the OPC
            // object normally passes this test, because MergeObjects has already checked the
            // parent types and copied the number.
            if (SameTypeAndNumber(child.Parent, opcChild.Parent))
            {
                return;
            }

            var oldParent = child.Parent;

            // The child is removed first, so the lookup below cannot pick the child itself as its
            // new parent.
            oldParent.Remove(child);

            // The new parent is searched among the old parent's children. The child therefore
            // moves one level down, under a template object matching its OPC parent, such as a
            // nested table.
            var newParent = FindOrCreateSameObject(oldParent, opcChild.Parent);

            newParent.Add(child);
        }

        private OpcObject FindOrCreateSameObject(OpcObject parent, IObject opcObject)
        {
            var parentOnController = parent.Children.FirstOrDefault(c => SameTypeAndNumber(c, opcObject));

            if (parentOnController != null) return parentOnController;

            // The created parent copies only definition, name and number. Its properties and
            // children come from the OPC side later, through AddOpcOnlyChildren and property
            // merging only if matched again.
            parentOnController = new OpcObject(opcObject.Definition, opcObject.Name, opcObject.Number);
            // None rather than Add, because the object already exists in OPC.
            parentOnController.Action = ImportAction.None;

            parent.Add(parentOnController);
            return parentOnController;
        }

        private bool SameType(OpcObject left, IObject right)
        {
            // Definitions must agree on both Type and UserID; names and numbers play no part.
            return left.Definition.Type == right.Definition.Type && left.Definition.UserID == right.Definition.UserID;
        }

        private bool SameType(OpcObject left, OpcObject right)
        {
            return left.Definition.Type == right.Definition.Type && left.Definition.UserID == right.Definition.UserID;
        }

        private bool SameTypeAndNumber(OpcObject left, IObject right)
        {
            return SameType(left, right) && left.Number == right.Number;
        }

        /// <summary>
        /// Checks a candidate number instead of the left object's own, so a number can be tested
        /// before it is assigned.
        /// </summary>
        private bool SameTypeAndNumber(OpcObject left, IObject right, short number)
        {
            return SameType(left, right) && number == right.Number;
        }

        /// <summary>
        /// Template-to-template form, used to check template siblings in IsFreeNumber.
        /// </summary>
        private bool SameTypeAndNumber(OpcObject left, OpcObject right, short number)
        {
            return SameType(left, right) && number == right.Number;
        }

        private void GenerateNameAndNumber(OpcObject obj, IObject opcParent)
        {
            short number;
            string name;
            // The list stays empty, so the generated proposal knows nothing of OPC numbers; the
            // check below covers that.
            var occupieds = new List<short>();
            obj.GenerateNameAndNumber(out number, out name, occupieds);

            // The proposed number is accepted if no OPC sibling of the same type holds it;
            // template siblings are not checked on this path.
            if (!opcParent.Children.Any(c => SameTypeAndNumber(obj, c, number)))
            {
                obj.Number = number;
                obj.Name = name;
                return;
            }

            // The fallback scans the definition's range from MinNum upward and takes the lowest
            // number free in both trees. The int counter is cast to short for storage.
            for (var i = obj.Definition.MinNum; i <= obj.Definition.MaxNum; i++)
            {
                if (!IsFreeNumber(i, obj, opcParent)) continue;

                obj.Number = (short)i;
                // The name is used as a format string: with name "TS {0}" and i = 5 it becomes "TS
                // 5". A name without a placeholder stays unchanged.
                obj.Name = string.Format(obj.Name, i);
                return;
            }

            // Reached when every number in the range is taken, or when MinNum exceeds MaxNum.
            throw new InvalidOperationException(string.Format(Resources.NoPlaceForObject, obj.Name));
        }

        private bool IsFreeNumber(int number, OpcObject obj, IObject opcParent)
        {
            var opcTypeNumberFree = !opcParent.Children.Any(c => SameTypeAndNumber(obj, c, (short)number));

            // The object itself is excluded, so its own current number and name do not block it.
            // This needs obj.Parent to be set.
            var hasTemplateObjects = obj.Parent.Children.Where(c => !ReferenceEquals(c, obj));
            var templateTypeNumberFree = !hasTemplateObjects.Any(c => SameTypeAndNumber(obj, c, (short)number));

            // The candidate name is built the same way as in GenerateNameAndNumber.
            var objectName = string.Format(obj.Name, number);

            // Names must be unused among siblings of any type, not only of the same type.
            var opcNameFree = opcParent.Children.All(c => c.Name != objectName);
            var templateNameFree = obj.Parent.Children.Where(c => !ReferenceEquals(c, obj))
                .All(c => c.Name != objectName);

            // A number is free only if type-and-number and name are free on both the OPC and the
            // template side.
            return opcTypeNumberFree && templateTypeNumberFree && opcNameFree && templateNameFree;
        }

        private IObject FindOpcChildFor(OpcObject obj, IObject opcObject)
        {
            // The property holds the ID of the property to match on; -1 is the default passed when
            // it is absent.
            var key = obj.Get(PropertyType.PK_KEY_SEARCH_PROPERTY, -1);
            if (key < 0)
            {
                throw new InvalidOperationException(string.Format(Resources.KeyPropertyNotSetForObject,
                    obj.Name + " : " + obj.Definition));
            }

            // Alternative names are separated by '|'.
            var altNameParts = obj.Get(PropertyType.PK_ALTERNATIVE_NAMES, string.Empty).Split('|').ToArray();

            // Defaults to true; when false, OPC children of any type are candidates.
            var strongTyping = obj.Get(PropertyType.PK_STRONG_TYPING, true);

            foreach (var opcChild in opcObject.Children.Where(c => !strongTyping || SameType(obj, c)))
            {
                // Two keys have their own rules. Each of those cases either continues or returns,
                // so the generic comparison below only runs for other keys.
                switch ((PropertyType)key)
                {
                    case PropertyType.PK_NAME:
                        // A child matches when its name equals the template name or any
                        // alternative name.
                        if (obj.Name != opcChild.Name && !altNameParts.Any(s => s == opcChild.Name)) continue;
                        return opcChild;
                    case PropertyType.PK_SV_ADRESS_130:
                        var terminalAddress = opcChild.Get(PropertyType.PK_TERMINAL_ADDRESS, 0);
                        // A non-zero terminal address on the OPC child wins over its SV address.
                        // With terminal 0 and SV 12, a template SV address of 12 matches.
                        var svAddress = terminalAddress != 0 ? terminalAddress : opcChild.Get(PropertyType.PK_SV_ADRESS_130, 0);

                        if (obj.Get(PropertyType.PK_SV_ADRESS_130, 0) != svAddress) continue;
                        return opcChild;
                }

                // Generic case: the OPC property with the key's ID is compared with the template's
                // value for the same key.
                var prop = opcChild.PropertyByID(key);
                if (prop != null && ValueEquals(obj[(PropertyType)key], prop))
                {
                    return opcChild;
                }
            }

            // Поиск также выполняется во вложенных таблицах
            if (opcObject.Definition.UserID == 157)
            {
                // Nested tables are searched depth-first, and the first table that yields a match
                // wins.
                foreach (var table in opcObject.Children.Where(c => c.Definition.UserID == 158))
                {
                    var found = FindOpcChildFor(obj, table);
                    if (found != null) return found;
                }
            }

            // Null tells the caller to treat the template child as new.
            return null;
        }

        /// <summary>
        /// Из дерева ОПЦ добавляются элементы, которые не найдены в дереве шаблонов
        /// </summary>
        private void AddOpcOnlyChildren(OpcObject target, IObject opcSource)
        {
            foreach (var opcChild in opcSource.Children)
            {
                // Matching is by type and number, so template children already merged, which carry
                // OPC numbers, are skipped.
                if (target.Children.Any(c => SameTypeAndNumber(c, opcChild))) continue;

                AddFromOpc(target, opcChild);
            }
        }

        private void AddFromOpc(OpcObject target, IObject opcSource, ImportAction? action = null)
        {
            // Deep copy of one OPC object; the copy starts without properties or children.
            var opcObj = new OpcObject(opcSource.Definition, opcSource.Name, opcSource.Number);
            if (action != null)
                opcObj.Action = action.Value;
            else
            {
                // At the top of a copied subtree, an object flagged PK_IS_TEMPLATE in OPC is
                // disabled; otherwise it is left as is.
                opcObj.Action = opcSource.Get(PropertyType.PK_IS_TEMPLATE, false) ? ImportAction.Disable : ImportAction.None;
            }

            target.Add(opcObj);

            foreach (var srcProp in opcSource.Properties)
            {
                // Each copied property takes the object's action.
                opcObj.Add(new OpcProperty(srcProp.Definition, srcProp.Value, opcObj.Action));
            }

            foreach (var opcChild in opcSource.Children)
            {
                // Children inherit the parent's action explicitly. The whole subtree under a
                // disabled object is therefore disabled, whatever its own PK_IS_TEMPLATE says.
                AddFromOpc(opcObj, opcChild, opcObj.Action);
            }
        }

        /// <summary> Помечает указанный объект - и его свойства - как новые
        /// </summary>
        private void MarkAsNew(OpcObject @object)
        {
            // Set before the children are visited, so the whole subtree ends up as Add.
            @object.Action = ImportAction.Add;

            string name;
            short number;

            var occupieds = new List<short>();
            // A number already set, by the template or just before by the GenerateNameAndNumber of
            // this class, is kept with its name; only a number of -1 gets a generated one.
            @object.GenerateNameAndNumber(out number, out name, occupieds);

            @object.Name = name;
            @object.Number = number;

            // Adds the PK_IS_TEMPLATE property marked Replace, which the loop below turns into
            // Add.
            AddFromImportProperty(@object);

            // Свойства для добавления или замены помечаются для добавления
            foreach (var property in @object.Properties)
            {
                // ReSharper disable once InvertIf
                if (property.Action == ImportAction.Add || property.Action == ImportAction.Replace)
                {
                    // Nothing exists in OPC for a new object, so Replace becomes Add; other
                    // actions are kept.
                    property.Action = ImportAction.Add;
                }
            }

            foreach (var child in @object.Children)
            {
                // Children are numbered and named the same way before being marked.
                MarkAsNew(child);
            }
        }

        /// <summary>
        /// Обработка свойств отдельно взятого объекта
        /// </summary>
        private void MergeObjectProperties(OpcObject objectTemplate, IObject opcObject)
        {
            // Added before the loop, so the PK_IS_TEMPLATE property is reconciled like any other
            // template property.
            AddFromImportProperty(objectTemplate);

            // Обработка свойств верхнего объекта
            foreach (var property in objectTemplate.Properties)
            {
                // ReSharper disable once InvertIf
                if (property.Action != ImportAction.None)
                {
                    // Properties are matched by definition ID, and the first match wins.
                    var oppositeProperty = opcObject.Properties.FirstOrDefault(p => p.Definition.ID == property.Definition.ID);
                    if (oppositeProperty == null)
                    {
                        // Если свойство не найдено в ОПЦ, то оно
                        // помечается для добавления
                        if (property.Action == ImportAction.Add || property.Action == ImportAction.Replace)
                        {
                            property.Action = ImportAction.Add;
                        }
                        continue;
                    }

                    // Actions other than Replace and Add are left as they were.
                    switch (property.Action)
                    {
                        case ImportAction.Replace:
                            // Replace is dropped when the OPC already holds an equal value, so
                            // only real changes remain.
                            if (ValueEquals(property, oppositeProperty))
                            {
                                property.Action = ImportAction.None;
                            }
                            break;
                        case ImportAction.Add:
                            // The OPC value takes precedence over the template value for an Add
                            // property that already exists.
                            property.Value = oppositeProperty.Value;
                            property.Action = ImportAction.None;
                            break;
                    }
                }
            }

            // Обработка свойств, которые есть в ОПЦ, но не имеются в файле задания
            foreach (var opcProperty in opcObject.Properties)
            {
                if (objectTemplate.Properties.Any(p => p.Definition.ID == opcProperty.Definition.ID)) continue;

                // OPC-only properties are copied with None, so the template ends up with the full
                // property set.
                objectTemplate.Add(new OpcProperty(opcProperty.Definition, opcProperty.Value, ImportAction.None));
            }

        }

        private bool ValueEquals(OpcProperty property, IProperty opcProperty)
        {
            // The OPC property's definition decides how the two values are compared.
            return ValueEquals(opcProperty.Definition, property.Value, opcProperty.Value);
        }

        private bool ValueEquals(IPropertyDefinition definition, object left, object right)
        {
            // значение в ОПЦ может быть дополнено текстом в скобках
            if (definition.ID == (int)PropertyType.PK_DB_NAME)
            {
                // An OPC value counts as equal to the template value when it is the same text or
                // contains the template value followed by " (". For example, "Pump" matches "Pump
                // (old)".
                var prefix = left + " (";
                string right1 = right.ToString();
                return right1.Contains(prefix) || right1 == left.ToString();
            }

            // Other values are converted to the definition's value type before Equals, so "5" and
            // 5 match for an integer type. A value that cannot be converted makes
            // Convert.ChangeType throw.
            var typeValue = Utils.GetValueType(definition.ValueType);

            var a = Convert.ChangeType(left, typeValue);
            var b = Convert.ChangeType(right, typeValue);
            return a.Equals(b);
        }

        private void AddFromImportProperty(OpcObject objectTemplate)
        {
            var currentRedundantValue = objectTemplate.Get(PropertyType.PK_IMPORT_REDUNDANT_OBJECTS_PROPERTY, 0);
            // An absent or zero PK_IMPORT_REDUNDANT_OBJECTS_PROPERTY gives 1; a value of 2 gives
            // 2.
            var value = currentRedundantValue != 0 ? currentRedundantValue : 1;
            // The value goes into a new PK_IS_TEMPLATE property marked Replace. The caller's logic
            // then decides whether that becomes None or Add.
            objectTemplate.Add(new OpcProperty(_dictionary.PluginsDictionary.GetPropertyByID((int)PropertyType.PK_IS_TEMPLATE), value, ImportAction.Replace));
        }
    }
}
