/*
 * Decides which objects in an address space may be created or deleted, picks free numbers for new
 * children, creates devices together with their agent objects, and filters the visible properties
 * of templates. Init must run first: nearly every member reads AddressSpace or _policy, and
 * Dispose sets both back to null. New objects go through AddObject or AddObject2, then
 * CreatePhisicalDevice and GetPhisicalLocate, then AddObjectWithSubObjects and Numerator, then
 * GetNumberObject, which reads the taken numbers from UsedNumbers and UsedNumbersAndDevices.
 * Number lookups report failure with negative codes: -1 for group -1, -2 when no number is free,
 * -3 for a skipped relation, and -4 from GetUnicalNode when there is no relation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Logic;
using RightLogic.Internal;

namespace RightLogic
{
    /// <summary>
    /// GetTLogic returns this same instance, so one object serves all three interfaces.
    /// </summary>
    public class RightLogic : IRightLogic, IDisposable, ITrickyLogic
    {
        /// <summary>
        /// Set by Init and cleared by Dispose; every object and link change in this class goes
        /// through it.
        /// </summary>
        private IAddressSpace AddressSpace;
        /// <summary>
        /// Init always sets a non-null policy, but InitPolicy stores whatever it is given, null
        /// included.
        /// </summary>
        private ITLCommonPolicy _policy;

        public IAddressSpace Space
        {
            get { return AddressSpace; }
        }

        public ITLCommonPolicy Policy
        {
            get { return _policy; }
        }

        #region Trivia members

        /// <summary>
        /// Only drops the two references. Any later call that dereferences AddressSpace or _policy
        /// throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            AddressSpace = null;
            _policy = null;
        }

        #endregion

        #region Trivia members

        /// <summary>
        /// An object without a parent keeps its own Name. Any other object gets a name from the
        /// policy, built from the parent definition, its own definition and its number.
        /// </summary>
        public string NameObject(IObjectBase @object)
        {
            var parent = @object.Parent();
            if (parent == null) return @object.Name;
            return _policy.NameObject(parent.Definition, @object.Definition, @object.GetNumber());
        }

        #endregion

        #region non-interfaces members

        /// <summary>
        /// A null node or a Server is never deletable. For each incoming link, the relation from
        /// the source definition to this node is looked up. When that relation has a RequiredCount,
        /// the node's NUMBER offset from MinNumber must be at least that count. Example: MinNumber
        /// 1 and RequiredCount 2 block numbers 1 and 2 (offsets 0 and 1), while number 3 (offset 2)
        /// passes. The Obj_NoDelete tag is checked last.
        /// </summary>
        public bool IsAllowDelete(IObjectBase node)
        {
            if (node == null || node.Definition.Type == ObjectType.Server) return false;

            // The loop variable named parent holds the relation looked up for each source, not the
            // source object.
            foreach (
                var parent in
                    node.IncomingLinks.Select(l => l.From)
                        .Select(
                            parent =>
                                AddressSpace.Dictionary.RelationBetweenObjects(parent.Definition.ID, node.Definition.ID)))
            {
                if (parent != null)
                    if (parent.RequiredCount > 0)
                        if (node.Get<int>(PropertyCatalog.NUMBER) - parent.MinNumber < parent.RequiredCount) return false;
            }

            if (node.CheckTag(TagCatalog.Obj_NoDelete)) return false;
            return true;
        }

        /// <summary>
        /// This is an iterator, so the policy is asked only when the caller enumerates. A null
        /// parent yields an empty sequence.
        /// </summary>
        public IEnumerable<IObjectRelation> AllowedRelationsToCreate(IObjectBase parent)
        {
            if (parent == null) yield break;
            foreach (var r in parent.Definition.Relations)
            {
                if (_policy.IsSupportNewNodes(parent, r)) yield return r;
            }
        }

        /// <summary>
        /// Same policy filter as AllowedRelationsToCreate, but it yields each accepted relation's
        /// target definition.
        /// </summary>
        public IEnumerable<IObjectDefinition> AllowedDefinitionsToCreate(IObjectBase parent)
        {
            if (parent == null) yield break;
            foreach (var r in parent.Definition.Relations)
            {
                if (_policy.IsSupportNewNodes(parent, r)) yield return r.Object;
            }
        }

        /// <summary>
        /// Without a policy, MelnoroPolicy is used.
        /// </summary>
        public void Init(IAddressSpace addressSpace, ITLCommonPolicy rightPolicy = null)
        {
            AddressSpace = addressSpace;
            _policy = rightPolicy ?? new MelnoroPolicy();
        }

        /// <summary>
        /// Инициирует политику, определяющую какие объекты могут создаваться.
        /// </summary>
        /// <param name="rightPolicy">Политика создания объектов.</param>
        public void InitPolicy(ITLCommonPolicy rightPolicy)
        {
            // Unlike Init, no default is substituted here when rightPolicy is null.
            _policy = rightPolicy;
        }

        public int GetUnicalNode(IObjectBase owner, IObjectDefinition def, int number)
        {
            //Не использовать метод HasChild(). 
            //Т.к. при сохранении, если существует хотя бы один Setpoint с заданным Id и номером, поиск HasChild(child.Id), даст возможность пропустить добавление объекта.

            var relObject = GetIncludeRule(owner.Definition, def);
            // With permanent set, the number must be free exactly as given, otherwise the result
            // is -2. The Obj_NoCheckNumber tag skips the check and returns the number unchanged.
            return relObject == null || relObject.Object == null
                ? -4
                : GetNumberObject(owner, relObject, number, true, true);
        }

        /// <summary>
        /// An existing link from parent to child is kept only if its relation matches. Otherwise it
        /// is removed and a new link is created with the requested relation. A null parent returns
        /// null and changes nothing.
        /// </summary>
        public ILinkBase AddLink(IObjectBase parent, IObjectBase child, Relation relation)
        {
            if (parent == null) return null;
            var link = child.LinkFrom(parent);
            if (link != null)
                if (link.Relation != relation)
                {
                    AddressSpace.RemoveLink(link);
                    link = null;
                }
            if (link == null) link = AddressSpace.AddLink(parent, child, relation);
            return link;
        }

        /// <summary>
        /// Returns the removed link, or null when there was none, so callers can tell whether
        /// anything changed.
        /// </summary>
        public ILinkBase RemoveLink(IObjectBase parent, IObjectBase child)
        {
            if (parent == null) return null;
            var link = child.LinkFrom(parent);
            if (link != null) AddressSpace.RemoveLink(link);
            return link;
        }

        public IEnumerable<IPropertyBase> VisibleTemplateProperty(IObjectBase parent, IObjectBase template,
            IObjectDefinition subType)
        {
            // The private overload builds a new list with ToList, so the AddRange and
            // RemoveProperty calls below change only this result and not template.Properties.
            var result = VisibleTemplateProperty(template);
            if (subType != null)
            {
                var tmpOfSubtype = template.ChildOfType(subType.ID);
                if (tmpOfSubtype != null)
                {
                    result.AddRange(VisibleTemplateProperty(tmpOfSubtype));
                }
            }

            // Only NPZ parents get the address adjustments; parent must be non-null here.
            if (parent.Definition.Type == ObjectType.NPZ)
            {
                if (parent.Definition.SubType.ID == ObjectSubtype.SERVER)
                {
                    RemoveProperty(result, PropertyType.FrequenceAdress);
                }
                else if (parent.Definition.SubType.ID == ObjectSubtype.ECU850 ||
                    parent.Definition.SubType.ID == ObjectSubtype.ECU860 ||
                    parent.Definition.SubType.ID == ObjectSubtype.ECU880)
                {
                    RemoveProperty(result, PropertyType.RemoteAddress);
                }

                // This runs after the removals. For a SERVER subtype, FrequenceAdress was already
                // removed, so nothing is reset. For other NPZ subtypes, the first FrequenceAdress
                // property left is set back to its definition default.
                var properties = result.Where(p => p.IsType(PropertyType.FrequenceAdress));
                if (properties != null && properties.Count() > 0)
                {
                    var prop = properties.First();
                    prop.Set(prop.Definition.DefaultValue);
                }
            }

            return result;
        }

        /// <summary>
        /// При удалении ПУ, также удаляет и устройства аттачмента.
        /// </summary>
        /// <param name="node">Удаляемый объект прибора.</param>
        /// <param name="deleteAlsoDevice">Если объект аттачмента, то удаляет ПУ. Если удаляемый объект - ПУ, то удаляет также и все устаройства с его аттачмента. По умолчанию true.</param>
        public void RemoveObject(IObjectBase node, bool deleteAlsoDevice = true)
        {
            // Removing an agent with deleteAlsoDevice true switches the target to its device. With
            // false, only the agent goes and its device stays.
            if (node.IsAgent() && deleteAlsoDevice)
            {
                var device = node.DeviceForAgent();
                if (device != null) node = device;
            }

            if (node.IsDevice())
            {
                // ToArray takes a snapshot first, so removing agents does not change the sequence
                // being enumerated. Every agent that links into the device is removed before the
                // device itself.
                foreach (
                    var attList in node.IncomingLinks
                        .Where(l => l.From.IsAgent()).ToArray())
                {
                    AddressSpace.RemoveObject(attList.From);
                }
            }

            AddressSpace.RemoveObject(node);
        }

        /// <summary>
        /// A device goes to the external devices, or to the module set for Module_BinOutEquipment,
        /// falling back to owner. The last line also covers a GetExternalDevices result of null by
        /// falling back to owner.
        /// </summary>
        public IObjectBase GetPhisicalLocate(IObjectBase owner, IObjectDefinition def)
        {
            IObjectBase location = owner;
            if (def.IsDevice())
            {
                // Module_BinOutLocate is checked before Module_BinOutEquipment, so a definition
                // carrying both tags goes to the external devices. Non-device definitions always
                // stay at owner.
                if (def.CheckTag(TagCatalog.Module_BinOutLocate))
                {
                    location = GetExternalDevices(owner);
                }
                else if (def.CheckTag(TagCatalog.Module_BinOutEquipment))
                {
                    var moduleSet = GetExternalModules(owner);
                    return moduleSet != null ? moduleSet : owner;
                }
                else if (PairObjects.IsObjectWaitingAgents(owner))
                {
                    location = GetExternalDevices(owner);
                }
            }
            return location ?? owner;
        }

        /// <summary>
        /// For each relation the policy offers for selectObject, one template child is built or
        /// reused under templates. It is numbered as it would be under selectObject, and its Number
        /// property is seeded from tags. Definitions tagged Obj_AvalabilityMultiple instead return
        /// all existing template children of that definition, creating one numbered 1 if there are
        /// none.
        /// </summary>
        public IEnumerable<IObjectBase> GetAvaibleObjects(IObjectBase templates, IObjectBase selectObject)
        {
            var parent = selectObject;
            var rightPolicy = _policy.AvaibleRelationsDevice(parent);
            var result = new List<IObjectBase>();
            foreach (var r in rightPolicy)
            {
                var newDef = r.Object;
                var tmpParent = parent;
                // A relation limited to one child is skipped once selectObject already has a child
                // of that definition.
                if (r.LimitCount == 1 && tmpParent.Child(o => o.Definition.ID == newDef.ID) != null) continue;
                if (!newDef.CheckTag(TagCatalog.Obj_AvalabilityMultiple))
                {
                    // This is a non-permanent search upward from the relation's MinNumber, past
                    // numbers already used under selectObject. Results -2 and -3 skip the
                    // relation; -1 is not below -1, so it is passed on as the number.
                    var number = GetNumberObject(tmpParent, r, r.MinNumber, false, true);
                    if (number < -1) continue;

                    var child = templates.Child(o => o.Definition.ID == newDef.ID);
                    if (child == null)
                    {
                        child = AddObjectWithSubObjects(templates, newDef, null, number);
                    }
                    else
                    {
                        child.SetNumber(number);
                    }

                    // Overrides the policy-built name given in AddObjectWithSubObjects with the
                    // plain definition name.
                    child.Name = child.Definition.Name;

                    if (newDef.CheckTag(TagCatalog.Obj_InitNumberUsed))
                    {
                        // Collects the Number values of LINK_PD channels under the device
                        // controller and assigns the first value the set yields, if any.
                        HashSet<int> usedNames = new HashSet<int>();
                        foreach (var server in parent.GetDeviceController().Children(o => o.Definition.Type ==
                            ObjectType.Channel && o.Definition.SubType.ID == ObjectSubtype.LINK_PD))
                        {
                            var prop = server.FindProperty(PropertyType.Number);
                            if (prop != null)
                            {
                                usedNames.Add(prop.Get<int>());
                            }
                        }

                        if (usedNames.Any())
                        {
                            child.Set(PropertyType.Number, usedNames.First());
                        }
                    }

                    if (newDef.CheckTag(TagCatalog.Obj_InitIndex))
                    {
                        // Picks the lowest value in the Number property's MinValue..MaxValue range
                        // not already used by this definition under LINK_TELE or LINK_TELE1
                        // channels. Example: range 1..4 with {1,2} used gives 3. If every value is
                        // taken, Number is left as it was.
                        HashSet<int> usedNames = new HashSet<int>();
                        foreach (
                            var server in
                                parent.GetDeviceController()
                                    .Children(o =>
                                        o.Definition.Type == ObjectType.Channel &&
                                        (o.Definition.SubType.ID == ObjectSubtype.LINK_TELE ||
                                        o.Definition.SubType.ID == ObjectSubtype.LINK_TELE1)))
                        {
                            var obj = server.Child(c => c.Definition == newDef);
                            if (obj != null)
                            {
                                usedNames.Add(obj.Get(PropertyType.Number, 0));
                            }
                        }

                        var prop = newDef.GetProperty(PropertyType.Number);
                        if (prop != null)
                        {
                            for (double i = prop.MinValue; i <= prop.MaxValue; i++)
                            {
                                if (!usedNames.Contains((int)i))
                                {
                                    child.Set(PropertyType.Number, i);
                                    break;
                                }
                            }
                        }
                    }

                    // The tag blocks run in order, so when several tags are present,
                    // Obj_InitNumber's value overrides the earlier ones.
                    if (newDef.CheckTag(TagCatalog.Obj_InitNumber))
                    {
                        // Starts at the templates object's own Number plus one, with 0 as the
                        // default, and is capped at MaxValue. Example: Number 7 with MaxValue 5
                        // gives 5.
                        var startNumber = templates.Get(PropertyType.Number, 0) + 1;
                        var prop = newDef.GetProperty(PropertyType.Number);
                        if (prop != null && startNumber > prop.MaxValue) startNumber = (int)prop.MaxValue;
                        child.Set(PropertyType.Number, startNumber);
                    }

                    result.Add(child);
                }
                else
                {
                    var allsubObjs = templates.Children(o => o.Definition.ID == newDef.ID).ToList();
                    if (!allsubObjs.Any())
                    {
                        allsubObjs.Add(AddObjectWithSubObjects(templates, newDef, null, 1));
                    }

                    result.AddRange(allsubObjs);
                }
            }
            return result;
        }
        #endregion

        #region private members

        /// <summary>
        /// A non-device is created directly. A device is first created at its physical location,
        /// then the agent definition for the parent is resolved. Without an agent, the device
        /// itself is returned. Otherwise an agent with the same number is created under parent and
        /// returned.
        /// </summary>
        public IObjectBase AddObject(IObjectBase parent, IObjectDefinition definition, int number)
        {
            if (!definition.IsDevice()) return AddObjectWithSubObjects(parent, definition, null, number);

            var device = CreatePhisicalDevice(parent, definition, number);
            if (device == null) return null;

            definition = definition.DefinitionAgentForDevice(parent.Definition);
            if (definition == null) return device; //нет агента (с-мы МСДИ)

            var newObject = AddObjectWithSubObjects(parent, definition, null, number);
            if (newObject == null) return null;
            // The Attach link runs from the agent to the device, and only when the resolved
            // definition really is an agent.
            if (definition.IsAgent()) AddressSpace.AddLink(newObject, device, Relation.Attach);

            return newObject;
        }

        /// <summary>
        /// Same flow as AddObject. Name, coefficient and link dates go only to the agent; the
        /// device gets a policy name. The default number -1 means the number is allocated
        /// automatically.
        /// </summary>
        public IObjectBase AddObject2(IObjectBase parent, IObjectDefinition definition, string name, double coef,
            DateTime? linkInstall, DateTime? linkUninstall, int number = -1)
        {
            if (!definition.IsDevice()) return AddObjectWithSubObjects(parent, definition, name, number);

            var device = CreatePhisicalDevice(parent, definition, number);
            if (device == null) return null;

            IObjectDefinition newObjectDef;
            newObjectDef = definition.DefinitionAgentForDevice(parent.Definition);
            if (newObjectDef == null) return device; //нет агента (с-мы МСДИ)

            var newObject = AddObjectWithSubObjects2(parent, newObjectDef, name, coef, linkInstall, linkUninstall, number);
            if (newObject == null) return null;
            if (newObjectDef.IsAgent()) AddressSpace.AddLink(newObject, device, Relation.Attach);
            return newObject;
        }

        /// <summary>
        /// Resolves the number, falls back to a policy name, and passes the number as the NUMBER
        /// property value at creation. Returns null when Numerator finds no number.
        /// </summary>
        private IObjectBase AddObjectWithSubObjects(IObjectBase owner, IObjectDefinition objectDefinition, string name,
            int number)
        {
            if (!Numerator(ref number, owner, objectDefinition)) return null;
            name = name ?? _policy.NameObject(owner.Definition, objectDefinition, number);
            return AddressSpace.AddObject(owner, objectDefinition, name, new PropertyValue(PropertyCatalog.NUMBER, number));
        }

        private IObjectBase AddObjectWithSubObjects2(IObjectBase owner, IObjectDefinition objectDefinition, string name,
            double coef, DateTime? linkInstall, DateTime? linkUninstall, int number)
        {
            if (!Numerator(ref number, owner, objectDefinition)) return null;
            string objectName = name ?? _policy.NameObject(owner.Definition, objectDefinition, number);

            // A missing install date becomes DateTime.MinValue. The number is applied after
            // creation through SetNumber rather than as an initial property.
            var result = AddressSpace.AddObject2(owner, objectDefinition, objectName, coef, linkInstall ?? DateTime.MinValue, linkUninstall);
            result.SetNumber(number);
            return result;
        }

        /// <summary>
        /// Only negative numbers are replaced; non-negative ones pass through without any check.
        /// The owner definition must have a relation to objectDefinition, or relObject.MinNumber
        /// dereferences null. A code below -1 means failure, while -1 is kept as the number.
        /// </summary>
        private bool Numerator(ref int number, IObjectBase owner, IObjectDefinition objectDefinition)
        {
            if (number < 0)
            {
                var relObject = GetIncludeRule(owner.Definition, objectDefinition);
                number = GetNumberObject(owner, relObject, relObject.MinNumber, false, true);
                if (number < -1) return false;
            }
            return true;
        }

        /// <summary>
        /// The location comes first, so an automatic number is allocated among the location's
        /// children, not the logical parent's.
        /// </summary>
        private IObjectBase CreatePhisicalDevice(IObjectBase owner, IObjectDefinition defDevice, int number)
        {
            var location = GetPhisicalLocate(owner, defDevice);

            return AddObjectWithSubObjects(location, defDevice, null, number);
        }

        /// <summary>
        /// Если в собственном МЭК нет МСДИ, то поиск в МСДИ верхнего уровня.
        /// Если и там нет, то вернет null.
        /// </summary>
        private IObjectBase GetExternalDevices(IObjectBase parent)
        {
            return parent.GetExternalDevicesForServer();
        }

        /// <summary>
        /// Функция возвращает первый МНМ из ПУ, если он есть
        /// </summary>
        private IObjectBase GetExternalModules(IObjectBase parent)
        {
            // Returns the device's equipment set. Without one it returns the device itself, or
            // null when there is no device.
            IObjectBase device = parent.GetDevice();
            if (device != null)
            {
                var moduleSet = device.GetEquipmentSet();
                if (moduleSet != null)
                {
                    return moduleSet;
                }
            }

            return device;
        }

        /// <summary>
        /// Relations with no allowed count, or of type FindSkipper, never accept children;
        /// GetNumberObject answers -3 for them.
        /// </summary>
        protected static bool IsSkipRelation(IObjectRelation rel)
        {
            return rel.LimitCount <= 0 || rel.Type == RelationType.FindSkipper;
        }

        /// <summary>
        /// Matches by definition ID and returns the first matching relation, or null when there is
        /// none.
        /// </summary>
        protected IObjectRelation GetIncludeRule(IObjectDefinition parentDef, IObjectDefinition childDef)
        {
            return parentDef.Relations.FirstOrDefault(r => r.Object.ID == childDef.ID);
        }

        public RepoCreateArgs UsedNumbers(IObjectBase parent, IObjectDefinition definition)
        {
            RepoCreateArgs result = new RepoCreateArgs();

            // Delta definitions are switched to their agent definition for this parent, when one
            // exists.
            if (definition.Type == ObjectType.Delta)
            {
                var newDef = definition.DefinitionAgentForDevice(parent.Definition);
                if (newDef != null)
                    definition = newDef;
            }

            var trueParent = parent != null ? GetIncludeRule(parent.Definition, definition) : null;
            // Without a relation, the defaults report a single number 1 with none remaining.
            if (trueParent == null || trueParent.Object == null)
            {
                result.MinNumber = 1;
                result.RemainNumbers = 0;
                result.MaxNumber = 1;
                result.UsedNumbers = new List<int>();
                return result;
            }

            // Transmitters count numbers at their physical location. If that location's definition
            // has no relation to the definition, counting falls back to the parent.
            var location = definition.Type == ObjectType.Transmitter ? GetPhisicalLocate(parent, definition) : parent;
            var rel = (parent != location ? GetIncludeRule(location.Definition, definition) : trueParent);
            if (rel == null || rel.Object == null)
            {
                rel = trueParent;
                location = parent;
            }
            result.MinNumber = 0;
            result.MaxNumber = trueParent.MaxNumber;
            result.RemainNumbers = 0;
            result.UsedNumbers = UsedNumbers(location, rel);
            // Free numbers are counted over the logical relation's range. MinNumber becomes the
            // first free one, or stays 0 when all are taken. Example: range 1..4 with {1,3} used
            // gives RemainNumbers 2 and MinNumber 2.
            for (var i = trueParent.MinNumber; i <= trueParent.MaxNumber; i++)
            {
                if (!result.UsedNumbers.Contains(i))
                {
                    result.RemainNumbers++;
                    if (result.MinNumber == 0) result.MinNumber = i;
                }
            }
            return result;
        }

        private HashSet<int> UsedNumbers(IObjectBase parent, IObjectRelation relObject)
        {
            var result = UsedNumbersAndDevices(parent, relObject);
            // Adds the reserved skip range unless either bound is -1. Example: skip 10..12 marks
            // 10, 11 and 12 as used.
            if (relObject.MinSkipNumber != -1 && relObject.MaxSkipNumber != -1)
                for (var i = relObject.MinSkipNumber; i <= relObject.MaxSkipNumber; i++)
                    result.Add(i);
            return result;
        }

        /// <summary>
        /// Scans the parent's outgoing links. For group 0 or 20000, only children whose definition
        /// is the same reference as the relation's target count. For other groups, any child whose
        /// own relation shares the group ID counts, so sibling definitions in one group share a
        /// number pool.
        /// </summary>
        private HashSet<int> UsedNumbersAndDevices(IObjectBase parent, IObjectRelation relObject)
        {
            var result = new HashSet<int>();

            var group = relObject.GroupID;
            var defChild = relObject.Object;
            foreach (var link in parent.Links)
            {
                var child = link.To;
                if (group == 0 || group == 20000)
                {
                    if (child.Definition != defChild) continue;
                }
                else
                {
                    var rel = GetIncludeRule(parent.Definition, child.Definition);
                    if (rel == null || rel.GroupID != group) continue;
                }

                var number = child.GetNumber();

                if (group == 30000)
                {
                    // Group 30000 also marks a mirrored number. 305 marks 5 as well, and 5 marks
                    // 305, so each blocks the other; 412 marks 12.
                    result.Add(number >= 300 ? number % 100 : number + 300);
                }

                result.Add(number);
            }
            return result;
        }

        /// <summary>
        /// Non-permanent calls clamp an out-of-range start to MinNumber and search upward. Past
        /// MaxNumber the search wraps back to MinNumber, but the result may not pass the original
        /// start. Example: range 1..5, used {4,5}, start 4: the search reaches 6, restarts at 1 and
        /// returns 1. With 1..5 all used and start 1, the result is -2.
        /// </summary>
        protected int GetNumberObject(IObjectBase parent, IObjectRelation rel, int beginNumber, bool permanent,
            bool checkLimit)
        {
            var newDef = rel.Object;
            // Permanent requests and fixed OPC numbers always check used numbers.
            if (permanent || newDef.OPCNumber != null) checkLimit = true;
            if (IsSkipRelation(rel)) return -3;
            if (rel.GroupID == -1) return -1;
            var min = rel.MinNumber;
            var max = rel.MaxNumber;
            if (!permanent)
            {
                if (beginNumber < min || beginNumber > max)
                {
                    // An out-of-range start of zero or below forces the check, so automatic
                    // numbering always looks at used numbers.
                    if (beginNumber <= 0) checkLimit = true;
                    beginNumber = min;
                }
            }
            var canUse = beginNumber;

            if (checkLimit && !newDef.CheckTag(TagCatalog.Obj_NoCheckNumber))
            {
                var usedNumber = UsedNumbers(parent, rel);
                if (newDef.OPCNumber != null)
                {
                    // A fixed OPC number ignores beginNumber: it is either returned or reported as
                    // taken with -2.
                    if (usedNumber.Contains(newDef.OPCNumber.Value)) return -2;
                    return newDef.OPCNumber.Value;
                }
                // A permanent negative start only gets a capacity test against MaxNumber, and the
                // negative value itself is returned.
                if (permanent && beginNumber < 0)
                {
                    if (usedNumber.Count >= max) return -2;
                }
                else
                {
                    while (usedNumber.Contains(canUse))
                    {
                        if (permanent) return -2;
                        canUse++;
                    }

                    if (canUse > max)
                    {
                        if (beginNumber <= min) return -2;
                        canUse = min;
                        while (usedNumber.Contains(canUse)) canUse++;
                        if (canUse > beginNumber) return -2;
                    }
                }
            }
            return canUse;
        }

        #endregion

        #region for Debug

        /// <summary>
        /// Builds " (id) " from the subtype ID, for debug text.
        /// </summary>
        private string PrefixSubType(IObjectDefinition def)
        {
            return " (" + def.SubType.ID.ToString() + ") ";
        }

        /// <summary>
        /// Produces text such as "{GetNumber}   object[id] name (subtype) =N", ending in a space
        /// for permanent requests or ".. " otherwise.
        /// </summary>
        private string PrefixGetNumber(IObjectBase parent, IObjectDefinition def, int beginNumber, bool permanent)
        {
            return "{GetNumber}   " + OutToString.Object(parent) + "[" + def.ID.ToString() + "] " + def.Name +
                   PrefixSubType(def) + " =" +
                   beginNumber.ToString() + (permanent ? " " : ".. ");
        }

        /// <summary>
        /// Returns its text unchanged.
        /// </summary>
        internal string OutError(string error)
        {
            return error;
        }

        internal string OutInfo(string error)
        {
            return error;
        }

        /// <summary>
        /// Puts the object's text in front of the message.
        /// </summary>
        internal string OutInfo(string error, IObjectBase obj)
        {
            return OutInfo(OutToString.Object(obj) + error);
        }

        #endregion

        #region private

        //Видимые св-ва, в том числе и все св-ва дочерних объектов на те же свойства.
        private List<IPropertyBase> VisibleTemplateProperty(IObjectBase template)
        {
            // Returns null for a null template. Otherwise it recurses through the template's
            // outgoing links, using the relation found on link.From, and skips children whose
            // relation group is 29999 or 20099.
            if (template == null) return null;

            var result =
                template.Properties.Where(p => p.CheckTag(PropertyTag.Visibileness)).ToList();
            foreach (var link in template.Links)
            {
                var rule = link.From.FirstRelationByObjectDefinition(link.To.Definition);
                if (rule == null) continue;
                if (rule.GroupID != 29999 && rule.GroupID != 20099)
                    result.AddRange(VisibleTemplateProperty(link.To));
            }
            return result;
        }

        //Удаление заданного типа св-ва из списка
        private void RemoveProperty(IList<IPropertyBase> properts, PropertyType forDelete)
        {
            // Copies the list first so Remove does not disturb the enumeration; every matching
            // property is removed.
            foreach (var prop in properts.ToArray())
            {
                if (prop.Definition.Type == forDelete) properts.Remove(prop);
            }
        }

        /// <summary>
        /// Only resolves the relation type and the name; the number is returned unchanged. An owner
        /// without a relation to def throws. Without an owner the name comes from def alone.
        /// </summary>
        public int InsertNewNode(IObject owner, ref IObjectDefinition def, int number, TLTypeInsert typeInsert,
            out string name, out string error, out Relation relType)
        {
            // error is always returned empty. relType is None unless both owner and def are given.
            error = string.Empty;
            if (owner != null && def != null)
            {
                var defId = def.ID;
                var rel = owner.Definition.Relations.FirstOrDefault(r => r.Object.ID == defId);
                if (rel == null) throw new Exception();
                relType = rel.Type;
            }
            else relType = Relation.None;
            name = owner != null ? _policy.NameObject(owner.Definition, def, number) : _policy.NameObject(def, number);
            return number;
        }

        #endregion

        /// <summary>
        /// Returns this same instance.
        /// </summary>
        public ITrickyLogic GetTLogic()
        {
            return this;
        }
    }
}
