/*
 * Provides extension methods for walking and querying a graph of IObjectBase nodes joined by
 * ILinkBase links. Links lead outward to children through To, and IncomingLinks lead in from
 * parents through From. Child and parent lookups filter those collections by relation, definition
 * ID, ObjectType, tag, runtime type or predicate, and most single-result methods take the first
 * item of the matching plural enumerator. Upward walks (GetParentOfType, GetAgent, GetDevice,
 * PathDownFrom) climb through parents until they find a match or meet an object of
 * ObjectType.Root, guided by the classification helpers such as IsDevice and IsAgent. Property
 * access goes through Get and Set, which read static defaults or live values and convert them, and
 * the numbering, phase, balance-group and tariff helpers build on both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Grid
{
    public static class ObjectBaseExtentions
    {
        /// <summary>
        /// Shared zero-length array that GetData returns when the Data property is missing or null,
        /// so callers never receive null; the same instance is handed to every such caller.
        /// </summary>
        static readonly byte[] EmptyData = new byte[0];

        /// <summary>
        /// Definition IDs checked by IsTemplate for objects that are neither devices nor agents: a
        /// direct parent whose definition ID is in this array makes the object a template.
        /// </summary>
        static readonly int[] TemplateGroupsTypes = new[] { 2, 501000 };
        /// <summary>
        /// Definition IDs for which IsRoot returns true; IsPhisicalRoot tests its own narrower pair
        /// of IDs instead of this list.
        /// </summary>
        static readonly IEnumerable<int> RootsIds = new[] { 0, 1, 2, 3, 6, 7, 8, 9, 10 };

        /// <summary>
        /// Lazily yields the targets of outgoing links whose relation equals the given one; a null
        /// object or null Links yields nothing. Because this is an iterator, the null checks run
        /// only when enumeration starts, and Links is read again each time the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<IObjectBase> Children(this IObjectBase @object, Relation relation = Relation.Contains)
        {
            if (@object == null || @object.Links == null)
                yield break;
            foreach (ILinkBase link in @object.Links.Where(l => l.Relation == relation))
                yield return link.To;
        }

        /// <summary>
        /// Same as Children, except that the default Relation.Any switches the relation filter off
        /// so every outgoing link target is yielded; passing a specific relation narrows it exactly
        /// as Children does.
        /// </summary>
        public static IEnumerable<IObjectBase> ChildrenAnyRelations(this IObjectBase @object, Relation relation = Relation.Any)
        {
            if (@object == null || @object.Links == null)
                yield break;
            foreach (ILinkBase link in @object.Links.Where(l => relation == Relation.Any || l.Relation == relation))
                yield return link.To;
        }

        /// <summary>
        /// The predicate receives the child object, not the link, so the link's relation plays no
        /// part in the match.
        /// </summary>
        public static IEnumerable<IObjectBase> Children(this IObjectBase @object, Predicate<IObjectBase> condition)
        {
            if (@object == null || @object.Links == null)
                yield break;
            foreach (ILinkBase link in @object.Links.Where(l => condition(l.To)))
                yield return link.To;
        }

        /// <summary>
        /// Converts the ObjectConsts value to its integer definition ID and delegates to the int
        /// overload.
        /// </summary>
        public static IEnumerable<IObjectBase> ChildrenOfType(this IObjectBase @object, ObjectConsts type)
        {
            return @object.ChildrenOfType((int)type);
        }

        /// <summary>
        /// Matches children by exact definition ID in any relation; l.To is dereferenced with no
        /// check, so each link must carry a target.
        /// </summary>
        public static IEnumerable<IObjectBase> ChildrenOfType(this IObjectBase @object, int type)
        {
            if (@object == null || @object.Links == null)
                yield break;
            foreach (ILinkBase link in (@object.Links.Where(l => l.To.Definition.ID == type)))
            {
                yield return link.To;
            }
        }
        /// <summary>
        /// Yields children whose definition carries the tag; CheckTag returns false for a null
        /// child, so such links are skipped rather than throwing.
        /// </summary>
        public static IEnumerable<IObjectBase> ChildrenWithTag(this IObjectBase @object, TagID tag)
        {
            if (@object == null || @object.Links == null)
                yield break;
            foreach (ILinkBase link in (@object.Links.Where(l => l.To.CheckTag(tag))))
            {
                yield return link.To;
            }
        }

        /// <summary>
        /// Matches on the ObjectType of the child's definition rather than its ID, so children of
        /// several different definitions sharing one type all match.
        /// </summary>
        public static IEnumerable<IObjectBase> ChildrenOfType(this IObjectBase @object, ObjectType type)
        {
            if (@object == null || @object.Links == null)
                yield break;
            foreach (ILinkBase link in (@object.Links.Where(l => l.To.Definition.Type == type)))
            {
                yield return link.To;
            }
        }
        /// <summary>Дочерний объект в указанных отношениях</summary>
        public static IObjectBase Child(this IObjectBase @object, Relation relation = Relation.Contains)
        {
            // Takes the first outgoing link in Links order with that relation; null when there is
            // none or when the object or its Links is null.
            return @object.Children(relation).FirstOrDefault();
        }

        public static IObjectBase Child(this IObjectBase @object, ObjectConsts typeId)
        {            
            // Searches only Contains children, the Children default, for the first whose
            // definition passes Is; a child reached through any other relation is ignored, unlike
            // the ChildOfType overloads.
            return @object.Children().FirstOrDefault(c => c.Is(typeId));
        }

        public static bool Is(this IObjectBase @object, ObjectConsts typeId)
        {
            // Delegates to the definition's own Is check; @object must be non-null.
            return @object.Definition.Is(typeId);
        }

        public static IObjectBase Child(this IObjectBase @object, Predicate<IObjectBase> condition)
        {
            // First child, in Links order, that satisfies the predicate; null when none does.
            return @object.Children(condition).FirstOrDefault();
        }

        public static IObjectBase ChildOfType(this IObjectBase @object, ObjectType type)
        {
            return @object.ChildrenOfType(type).FirstOrDefault();
        }

        /// <summary>
        /// Delegates to the int overload, passing addressSpace through unchanged.
        /// </summary>
        public static IObjectBase ChildOfType(this IObjectBase @object, ObjectConsts type, IAddressSpace addressSpace = null)
        {
            return @object.ChildOfType((int)type, addressSpace);
        }

        public static IObjectBase ChildOfType(this IObjectBase @object, int definitionId, IAddressSpace addressSpace = null)
        {
            // Returns the first child with that definition ID in any relation. When none exists
            // and an address space is supplied, asks addressSpace.AddObject to add one under
            // @object and returns what it gives back; without an address space a missing child
            // gives null.
            if (@object == null || @object.Links == null)
                return null;
            var children = @object.Links.Select(l => l.To).FirstOrDefault(o => o.Definition.ID == definitionId);
            return children ?? (addressSpace == null ? null : addressSpace.AddObject(@object, definitionId));
        }


        /// <summary>
        /// Returns the first child whose runtime type is assignable to T, using OfType, so targets
        /// that are not T are skipped; default(T) when the object or its Links is null.
        /// </summary>
        public static T ChildOfType<T>(this IObjectBase @object)
        {
            if (@object == null || @object.Links == null)
                return default(T);
            var children = @object.Links.Select(l => l.To);
            return children.OfType<T>().FirstOrDefault();
        }

        public static IEnumerable<T> ChildrenOfType<T>(this IObjectBase @object)
        {
            // Unlike the iterator overloads, this null check runs at call time, while the returned
            // sequence stays deferred over Links.
            if (@object == null || @object.Links == null)
                return Enumerable.Empty<T>();
            var children = @object.Links.Select(l => l.To);
            return children.OfType<T>();
        }

        /// <summary>Родительские объекты в указанных отношениях</summary>
        public static IEnumerable<IObjectBase> Parents(this IObjectBase @object, Relation relation = Relation.Contains)
        {
            // Yields the sources of incoming links with the given relation; a null object or null
            // IncomingLinks yields nothing.
            if (@object?.IncomingLinks == null)
                yield break;
            foreach (ILinkBase link in @object.IncomingLinks.Where(l => l.Relation == relation))
                yield return link.From;
        }

        //Родитель в указанных отношениях
        public static IObjectBase Parent(this IObjectBase @object, Relation relation = Relation.Contains)
        {
            // No null checks here: the object and its IncomingLinks must both be non-null. Returns
            // the source of the first incoming link with the relation, or null.
            ILinkBase iLinkBase = @object.IncomingLinks.FirstOrDefault(l => l.Relation == relation);
            return iLinkBase?.From;
        }

        public static IEnumerable<IObjectBase> Parents(this IObjectBase @object, Predicate<IObjectBase> condition)
        {
            // The predicate receives the parent object, so relation is not considered.
            if (@object?.IncomingLinks == null)
                yield break;
            foreach (ILinkBase link in @object.IncomingLinks.Where(l => condition(l.From)))
                yield return link.From;
        }

        //Первый непосредственный прародитель
        public static IObjectBase Parent(this IObjectBase @object)
        {
            ILinkBase link;
            // A device first looks among all its parents, in any relation, for one whose
            // definition is tagged ExternalDevices or ExternalTM; such a parent wins over the
            // Contains parent.
            if (@object.IsDevice())
            {
                var extDevParent = @object.IncomingLinks.Select(l => l.From).FirstOrDefault(o => o.CheckTag(TagID.ExternalDevices) || o.CheckTag(TagID.ExternalTM));
                if (extDevParent != null)
                    return extDevParent;
            }

            // Otherwise prefers the first Contains parent and falls back to the first incoming
            // link of any relation; an object with no incoming links gives null. GetAgent and
            // GetDevice climb the hierarchy one step at a time through this method.
            link = (@object.IncomingLinks.FirstOrDefault(l => l.Relation == Relation.Contains) ?? @object.IncomingLinks.FirstOrDefault());

            return (link == null) ? null : link.From;
        }
        public static IObjectBase ParentOfType(this IObjectBase @object, ObjectConsts type)
        {
            // Checks only direct parents, in any relation, for an exact definition ID; it does not
            // climb further up the hierarchy.
            if (@object == null || @object.IncomingLinks == null)
                return null;
            return @object.IncomingLinks.Where(l => l.From.Definition.ID == (int)type).Select(l => l.From).FirstOrDefault();
        }

        public static IObjectBase Parent(this IObjectBase @object, Predicate<IObjectBase> condition)
        {
            // Delegates to Parents(condition) and takes the first match in IncomingLinks order.
            return @object.Parents(condition).FirstOrDefault();
        }

        public static T ParentOfType<T>(this IObjectBase @object)
        {
            // Picks the first direct parent whose runtime type is assignable to T.
            if (@object == null || @object.IncomingLinks == null)
                return default(T);
            var parents = @object.IncomingLinks.Select(l => l.From);
            return parents.OfType<T>().FirstOrDefault();
        }

        public static IEnumerable<IObjectBase> ParentsOfType(this IObjectBase @object, ObjectConsts type)
        {
            // Yields direct parents whose definition ID equals the ObjectConsts value, tested
            // through IsType.
            if (@object == null || @object.IncomingLinks == null)
                yield break;
            foreach (ILinkBase link in (@object.IncomingLinks.Where(l => l.From.IsType(type))))
            {
                yield return link.From;
            }
        }

        public static IEnumerable<T> ParentsOfType<T>(this IObjectBase @object)
        {
            if (@object == null || @object.Links == null)
                return Enumerable.Empty<T>();
            // Yields direct parents whose runtime type is assignable to T, in IncomingLinks order.
            var parents = @object.IncomingLinks.Select(l => l.From);
            return parents.OfType<T>();
        }
        //Ближайший предок указанного типа
        public static IObjectBase GetParentOfType(this IObjectBase @object, ObjectType type)
        {
            // Depth-first search upward: the object itself counts as a match, then each incoming
            // link's source is tested and, unless it is of type Root, searched recursively before
            // the next link is tried. The result is therefore the first match on the first parent
            // chain that has one, not the nearest by level: with parents P1 and P2 where P2
            // matches, P1's whole ancestry is searched before P2 is checked.
            if (@object != null)
            {
                if (@object.Definition.Type == type)
                    return @object;
                if (@object.IncomingLinks != null)
                    foreach (ILinkBase link in @object.IncomingLinks)
                    {
                        IObjectBase parent = link.From;
                        if (parent.Definition.Type == type)
                            return link.From;
                        // Root parents are not expanded, so the climb ends at roots; a Root can
                        // still be returned by the test above when type is Root, which GetRoot
                        // relies on.
                        if (parent.Definition.Type != ObjectType.Root)
                        {
                            parent = (parent.GetParentOfType(type));
                            if (parent != null)
                                return parent;
                        }
                    }
            }

            return null;
        }
        public static IObjectBase GetParentOfType(this IObjectBase @object, ObjectConsts definition)
        {
            // Same depth-first upward search as the ObjectType overload, but matching the exact
            // definition ID; the Root type test still decides where recursion stops.
            if (@object != null)
            {
                if (@object.Definition.ID == (int)definition)
                    return @object;
                if (@object.IncomingLinks != null)
                    foreach (ILinkBase link in @object.IncomingLinks)
                    {
                        IObjectBase parent = link.From;
                        if (parent.Definition.ID == (int)definition)
                            return link.From;
                        if (parent.Definition.Type != ObjectType.Root)
                        {
                            parent = (parent.GetParentOfType(definition));
                            if (parent != null)
                                return parent;
                        }
                    }
            }

            return null;
        }

        /// <summary>
        /// Поиск связи по предикату
        /// </summary>
        /// <param name="object"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static ILinkBase LinkTo(this IObjectBase @object, Predicate<IObjectBase> condition)
        {
            // Returns the first outgoing link whose target satisfies the predicate, or null when
            // the object or its Links is null.
            return @object == null || @object.Links == null ? null : @object.Links.FirstOrDefault(l => condition(l.To));
        }

        /// <summary>
        /// Поиск связи с целевым объектом
        /// </summary>
        /// <param name="object"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static ILinkBase LinkTo(this IObjectBase @object, IObjectBase target)
        {
            // Compares targets by reference through ==, with no null checks on the object or
            // Links.
            return @object.Links.FirstOrDefault(l => l.To == target);
        }

        /// <summary>
        /// Поиск связи с целевым объектом указанного типа
        /// </summary>
        /// <param name="object"></param>
        /// <param name="targetType"></param>
        /// <returns></returns>
        public static ILinkBase LinkTo(this IObjectBase @object, ObjectConsts targetType)
        {
            // Converts the ObjectConsts value to its definition ID and delegates to the int
            // overload.
            return @object.LinkTo((int)targetType);
        }

        /// <summary>
        /// Поиск связи с целевым объектом указанного типа
        /// </summary>
        /// <param name="object"></param>
        /// <param name="targetDefinitionId"></param>
        /// <returns></returns>
        public static ILinkBase LinkTo(this IObjectBase @object, int targetDefinitionId)
        {
            if (@object == null)
                return null;
            if (@object.Links == null)
                return null;
            // Returns the first outgoing link whose target has the given definition ID, or null
            // when none does.
            return @object.Links.FirstOrDefault(l => l.To.Definition.ID == targetDefinitionId);
        }

        /// <summary>
        /// Поиск связи с объектом, от которого идёт связь
        /// </summary>
        /// <param name="object"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static ILinkBase LinkFrom(this IObjectBase @object, Predicate<IObjectBase> condition)
        {
            // Mirror of LinkTo over IncomingLinks: the predicate sees each link's source.
            return @object == null || @object.IncomingLinks == null ? null : @object.IncomingLinks.FirstOrDefault(l => condition(l.From));
        }

        /// <summary>
        /// Поиск связи с объектом, от которого идёт связь
        /// </summary>
        /// <param name="object"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static ILinkBase LinkFrom(this IObjectBase @object, IObjectBase target)
        {
            // Reference comparison against each incoming link's source, with no null checks on the
            // object or IncomingLinks.
            return @object.IncomingLinks.FirstOrDefault(l => l.From == target);
        }

        /// <summary>
        /// Поиск связи с объектом, от которого идёт связь указанного типа
        /// </summary>
        /// <param name="object"></param>
        /// <param name="targetType"></param>
        /// <returns></returns>
        public static ILinkBase LinkFrom(this IObjectBase @object, ObjectConsts targetType)
        {
            // Converts the ObjectConsts value to its definition ID and delegates to the int
            // overload.
            return @object.LinkFrom((int)targetType);
        }

        /// <summary>
        /// Поиск связи с объектом, от которого идёт связь указанного типа
        /// </summary>
        /// <param name="object"></param>
        /// <param name="targetDefinitionId"></param>
        /// <returns></returns>
        public static ILinkBase LinkFrom(this IObjectBase @object, int targetDefinitionId)
        {
            if (@object == null)
                return null;
            if (@object.Links == null)
                return null;
            // Returns the first incoming link whose source has the given definition ID.
            return @object.IncomingLinks.FirstOrDefault(l => l.From.Definition.ID == targetDefinitionId);
        }

        public static IPropertyDefinition PropertyStaticByType(this IObjectDefinition Object, PropertyType propType)
        {
            // First static property definition of the given property type on the definition; null
            // when none has that type.
            return Object.PropertiesStatic.FirstOrDefault(property => property.Type == propType);
        }

        public static IPropertyDefinition PropertyStaticByType(this IObjectBase Object, PropertyType propType)
        {
            // Looks the property up on the object's definition, so every object of one definition
            // gets the same result.
            return (Object.Definition.PropertyStaticByType(propType));
        }

        /// <summary>
        /// The channel the object's controller is reached on (direct, OPC, IEC): the dictionary types these as Channel.
        /// </summary>
        public static IObjectBase GetLogicalChannel(this IObjectBase @object)
        {
            // Uses the depth-first GetParentOfType, so an object that is itself of type Channel is
            // returned as its own channel.
            return @object.GetParentOfType(ObjectType.Channel);
        }

        public static IObjectBase GetRoot(this IObjectBase @object)
        {
            // Returns the object itself when it is of type Root; otherwise the first Root on the
            // first parent chain that reaches one.
            return @object.GetParentOfType(ObjectType.Root);
        }

        /// <summary>
        /// Получить в аддрессапейсе объект внешнего получателя
        /// </summary>
        /// <param name="Object">1й объект в иерархии</param>
        /// <returns></returns>
        public static IObjectBase GetExternalDevices(this IObjectBase Object)
        {
            if (Object == null)
                return null;
            // Searches below the given object for a child tagged ExternalDevices through
            // FnFinders.
            return FnFinders.FindChildByTag(Object, TagID.ExternalDevices, 0);
        }

        /// <summary>
        /// Получить в аддрессапейсе объект внешнего получателя
        /// принимает корневой объект или сервер
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        public static IObjectBase GetExternalDevicesForServer(this IObjectBase Object)
        {
            // Tries three places in order and returns the first non-null result: under the root,
            // under the server linked from the root, and under the child of the root with
            // definition ID 502000. GetExternalDevices returns null for a null argument, so a
            // missing server passes on to the next candidate.
            IObjectBase root = GetRoot(Object);
            return GetExternalDevices(root) ?? GetExternalDevices(GetServer(root)) ?? GetExternalDevices(FnFinders.FindChildByDefinition(root, 502000, 0));
        }

        public static IObjectBase GetAgent(this IObjectBase Object)
        {
            // Climbs through Parent() until an object of type Root. The starting object is tested
            // first, so an agent returns itself; meeting a device before any agent returns null,
            // so an object under a device gets no agent this way. Reaching a Root or an object
            // with no parent also gives null.
            IObjectBase result = Object;
            while (result != null && result.Definition.Type != ObjectType.Root)
            {
                if (result.Definition.IsDevice())
                    return null;
                if (result.Definition.IsAgent())
                    return result;
                result = result.Parent();
            }
            return null;
        }

        public static IObjectBase GetServer(this IObjectBase Object)
        {
            // Finds the root, then returns the target of its first outgoing link whose definition
            // type is Server; the server has to be a direct child of the root to be found.
            IObjectBase root = GetRoot(Object);
            if (root != null)
            {
                ILinkBase serverLink = root.Links.FirstOrDefault(l => l.To.Definition.Type == ObjectType.Server);
                if (serverLink != null)
                    return serverLink.To;
            }
            return null;
        }

        public static IObjectBase ServerObject(this IObjectBase rootOrDevice)
        {
            // Same lookup as GetServer, under a name for callers holding a root or a device.
            return rootOrDevice.GetServer();
        }

        public static IObjectBase AgentForDevice(this IObjectBase node)
        {
            // An agent maps to itself, and a device maps to the source of its first incoming link
            // that is an agent; any other object, or a device with no agent parent, gives null.
            if (node == null)
                return null;
            if (node.Definition.IsAgent())
                return node;
            if (!node.Definition.IsDevice())
                return null;
            ILinkBase agentLink = node.IncomingLinks.FirstOrDefault(l => l.From.Definition.IsAgent());
            return agentLink == null ? null : agentLink.From;
        }

        public static IObjectBase DeviceForAgent(this IObjectBase node)
        {
            // Inverse direction of AgentForDevice: a device maps to itself, and an agent or
            // ExhibitorDevice maps to its first child, in any relation, that is a device.
            if (node == null)
                return null;
            if (node.Definition.IsDevice())
                return node;
            if (!node.Definition.IsAgent() && node.Definition.Type != ObjectType.ExhibitorDevice)
                return null;
            ILinkBase deviceLink = node.Links.FirstOrDefault(l => l.To.Definition.IsDevice());
            // An ExhibitorDevice with no device child stands for itself, while an agent with none
            // gives null.
            if (deviceLink == null)
                return node.Definition.Type == ObjectType.ExhibitorDevice ? node : (IObjectBase)null;
            return deviceLink.To;
        }

        public static IObjectBase GetDevice(this IObjectBase Object)
        {
            // Climbs through Parent() until an object of type Root: a device is returned as is,
            // and the first agent or ExhibitorDevice met is resolved downward through
            // DeviceForAgent, which can give null. For an object whose parent is agent A, the walk
            // reaches A and returns A's first device child.
            IObjectBase result = Object;
            while (result != null && result.Definition.Type != ObjectType.Root)
            {
                if (result.Definition.IsDevice())
                    return result;
                if (result.Definition.IsAgent() || result.Definition.Type == ObjectType.ExhibitorDevice)
                    return result.DeviceForAgent();
                result = result.Parent();
            }
            return null;
        }

        /// <summary>Связь удалена</summary>
        public static bool IsDeleted(this ILinkBase link)
        {
            // Any non-null TimeUninstall marks the link deleted, whatever the timestamp's value.
            return link.TimeUninstall != null;
        }

        public static bool IsForOpc(this ILinkBase link)
        {
            // Reads ForOPC from the relation description, so it throws the same ArgumentException
            // as GetDefinition when the relation is not described.
            return link.GetDefinition().ForOPC;
        }

        /// <summary>
        /// Для ссылки возвращает описание отношения в справочнике
        /// </summary>
        /// <param name="link"></param>
        /// <returns>Описание отношения в справочнике</returns>
        public static IObjectRelation GetDefinition(this ILinkBase link)
        {
            // Both ends are required because the lookup uses the source's definition and the
            // target's definition ID.
            if (link.From == null || link.To == null)
                throw new ArgumentException(string.Format("Связь без указания родителя или потомка, id = {0}", link.Id));

            // Takes the first relation in the source definition whose target definition ID
            // matches; the link's own Relation value is not compared, so two described relations
            // to the same definition resolve to the first one.
            IObjectRelation result = link.From.Definition.Relations.FirstOrDefault(r => r.Object.ID == link.To.Definition.ID);
            if (result == null)
                throw new ArgumentException(string.Format("Связь между объектами {0} ({1}) -> {2} ({3}) не описана в справочнике.", link.From.Definition.Name, link.From.Definition.ID, link.To.Definition.Name, link.To.Definition.ID));

            return result;
        }

        public static byte[] GetData(this IObjectBase @object)
        {
            // A missing property or null value becomes the shared EmptyData array.
            return (@object.Get<byte[]>(PropertyType.Data, null) ?? EmptyData);
        }

        /// <summary>
        /// Получить значение указанного свойства в виде требуемого типа
        /// </summary>
        /// <typeparam name="T">Требуемый тип</typeparam>
        /// <param name="object"></param>
        /// <param name="propertyType"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T Get<T>(this IObjectBase @object, PropertyType propertyType, T defaultValue = default(T))
        {
            // A null object returns defaultValue; otherwise the indexer's property, which may be
            // null, goes to the property overload, which returns defaultValue for a missing
            // property.
            return @object == null ? defaultValue : @object[propertyType].Get(defaultValue);
        }

        public static T Get<T>(this IPropertyBase property, T defaultValue = default(T))
        {
            if (property == null)
                return defaultValue;
            // Properties whose definition is static read the definition's DefaultValue instead of
            // the stored Value.
            object value = (PropertyExtensions.IsStaticDefinition(property.Definition)) ? property.Definition.DefaultValue : property.Value;
            if (value == null)
                return defaultValue;
            Type type = typeof(T);
            // Enums are built from the value converted to Int64, so a stored 3 becomes the enum
            // value 3 even if no member has it; other types go through Convert.ChangeType, which
            // throws when the value cannot be converted to T.
            return type.IsEnum ? (T)Enum.ToObject(type, Convert.ToInt64(value)) : (T)Convert.ChangeType(value, typeof(T));
        }

        public static void Set(this IPropertyBase property, object value)
        {
            // Writes with no timestamp and Quality.LocalOverride; a null property is silently
            // ignored.
            if (property != null)
                property.Set(value, null, Quality.LocalOverride);
        }

        public static void SetDefault(this IPropertyBase property)
        {
            // A missing property or definition is a no-op; otherwise the DefaultValue is written
            // through Set, hence with LocalOverride quality.
            if (property?.Definition == null)
                return;
            property.Set(property.Definition.DefaultValue);
        }

        /// <summary>
        /// Установить указанное значение свойства
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="object"></param>
        /// <param name="propertyType"></param>
        /// <param name="value"></param>
        /// <param name="timestamp"></param>
        /// <param name="quality"></param>
        /// <returns>true, если свойство найдено</returns>
        public static bool Set<T>(this IObjectBase @object, PropertyType propertyType, T value, DateTime? timestamp = null, Quality quality = Quality.LocalOverride)
        {
            // The indexer result is checked for null so a property absent from this object reports
            // false instead of throwing; the object itself must be non-null.
            IPropertyBase property = @object[propertyType];
            if (property != null)
            {
                property.Set(value, timestamp, quality);
                return true;
            }
            return false;
        }

        public static int GetNumber(this IObjectBase @object, int defNumber = 1)
        {
            // Objects of the two listed definitions take their number from GetNearbyNumber, which
            // may borrow it from a child; every other object reads ObjectNumber directly, and a
            // null object gives defNumber.
            if (@object != null)
                if (@object.Is(ObjectConsts.MelnoroCenterMP_CP_USPD) || @object.Is(ObjectConsts.MelnoroCenterKPR))
                    return @object.GetNearbyNumber(defNumber);
                else
                    return @object.Get<int>(PropertyType.ObjectNumber, defNumber);
            return defNumber;
        }

        public static int GetNearbyNumber(this IObjectBase @object, int defNumber = 1)
        {
            if (@object == null)
                return defNumber;
            // Uses the object's own ObjectNumber when it has one. Otherwise takes ObjectNumber
            // from the first child that has it; failing that, takes NumberSectionLinkIni from the
            // first child that has it and adds one.
            IPropertyBase propertyNumber = @object[PropertyType.ObjectNumber];
            IPropertyBase propertyFirstNumber = null;
            if (propertyNumber == null)
            {
                var links = @object.Links;
                if (!links.IsNullOrEmpty())
                    foreach (ILinkBase link in links)
                        if (link.To != null && link.To[PropertyType.ObjectNumber] != null)
                        {
                            propertyNumber = link.To[PropertyType.ObjectNumber];
                            break;
                        }

                if (propertyNumber == null && !links.IsNullOrEmpty())
                    foreach (ILinkBase link in links)
                        if (link.To != null && link.To[PropertyType.NumberSectionLinkIni] != null)
                        {
                            propertyFirstNumber = link.To[PropertyType.NumberSectionLinkIni];
                            break;
                        }
            }

            // The default for NumberSectionLinkIni is lowered by one before the addition, so a
            // missing value still yields defNumber: with defNumber 1 an empty value gives 0 + 1 =
            // 1, and a stored 4 gives 5. When neither search finds anything, propertyNumber is
            // null and the null-tolerant Get returns defNumber.
            return propertyFirstNumber == null
                ? propertyNumber.Get(defNumber) 
                : propertyFirstNumber.Get(defNumber - 1) + 1;
        }

        public static void SetNumber(this IObjectBase thisObject, int number)
        {
            // Stores through Set<T> with LocalOverride quality; the bool result is dropped, so an
            // object without ObjectNumber is left unchanged silently.
            thisObject.Set(PropertyType.ObjectNumber, number);
        }
    
        public static Guid GetGuidProperty(this IObjectBase obj)
        {
            if (obj == null)
                return Guid.Empty;
            var property = obj[PropertyType.GUID];
            Guid result;
            // Parses the property's value through its string form; a missing property or a value
            // that does not parse gives Guid.Empty.
            return (property != null && Guid.TryParse(property.Value.ToString(), out result)) ? result : Guid.Empty;
        }
        public static bool CheckTag(this IObjectBase Object, TagID tagid)
        {
            // A null object has no tags; otherwise the test is made on its definition, so tags
            // belong to the definition rather than the instance.
            if (Object == null)
                return false;
            return Object.Definition.CheckTag(tagid);
        }

        public static bool CheckTagOrAny(this IObjectBase Object, TagID tagId)
        {
            return Object != null && tagId == TagID.AnyTag || Object.CheckTag(tagId);
        }

        public static bool CheckTags(this IObjectBase Object, IEnumerable<TagID> tags)
        {
            // Requires every tag; an empty tag sequence passes for any non-null object.
            return Object != null && tags.All(tag => Object.Definition.CheckTag(tag));
        }
        public static bool CheckAnyTags(this IObjectBase Object, params TagID[] tags)
        {
            // Passes the whole array to the definition's CheckAnyTags; a null object gives false.
            return Object != null && Object.Definition.CheckAnyTags(tags);
        }

        public static bool HasPhase(this IObjectBase obj, PropertyType phase)
        {
            if (obj == null) return false;
            IPropertyBase propertyBase = obj[phase];
            // True only when the property exists and its value is a boxed bool true; any other
            // value type, even a nonzero number, counts as no phase.
            return propertyBase != null && propertyBase.Value is bool && ((bool)propertyBase.Value);
        }

        public static PropertyType GetPhase(this IObjectBase obj)
        {
            // Checks phase flags in a fixed priority of A, B, C, then their Interpretation
            // variants, returning the first that is set; an object flagged both B and C reports B.
            // With none set the generic PropertyType.Phase is returned.
            if (obj.HasPhase(PropertyType.PhaseA))
                return PropertyType.PhaseA;
            if (obj.HasPhase(PropertyType.PhaseB))
                return PropertyType.PhaseB;
            if (obj.HasPhase(PropertyType.PhaseC))
                return PropertyType.PhaseC;
            if (obj.HasPhase(PropertyType.PhaseAInterpretation))
                return PropertyType.PhaseAInterpretation;
            if (obj.HasPhase(PropertyType.PhaseBInterpretation))
                return PropertyType.PhaseBInterpretation;
            if (obj.HasPhase(PropertyType.PhaseCInterpretation))
                return PropertyType.PhaseCInterpretation;
            return PropertyType.Phase;
        }

        public static bool IsTemplate(this IObjectBase obj)
        {
            // Devices and agents are templates when their agent's logical channel has a
            // DeviceTemplatesGroup parent; a missing agent or channel means not a template.
            if (obj.IsDevice() || obj.IsAgent()) {
                IObjectBase agent = obj.AgentForDevice();
                if (agent == null)
                    return false;
                IObjectBase logicalChannel = agent.GetLogicalChannel();
                if (logicalChannel == null)
                    return false;
                return logicalChannel.ParentsOfType(ObjectConsts.DeviceTemplatesGroup).Any();
            }
            // Other objects are templates when any direct Contains parent has a definition ID in
            // TemplateGroupsTypes.
            return obj.Parents().Any(p => p.IsType(TemplateGroupsTypes));
        }

        public static bool IsRoot(this IObjectDefinition def)
        {
            // Membership test against RootsIds; a null definition is not a root.
            return def != null && RootsIds.Contains(def.ID);
        }
	
        public static bool IsPhisicalRoot(this IObjectDefinition def)
        {
            // Only definition IDs 0 and 9 count here; a null definition does not.
            return def != null && (def.ID == 0 || def.ID == 9);
        }

        public static bool IsType(this IObjectBase obj, ObjectConsts type)
        {
            // Exact definition ID comparisons in these three overloads; a null object never
            // matches.
            return obj != null && obj.Definition.ID == (int)type;
        }

        public static bool IsType(this IObjectBase obj, int type)
        {
            return obj != null && obj.Definition.ID == type;
        }

        public static bool IsType(this IObjectBase obj, IEnumerable<int> types)
        {
            return obj != null && types.Contains(obj.Definition.ID);
        }

        public static bool IsDevice(this IObjectDefinition def)
        {
            // Controllers, plain devices and servers all count as devices here; a null definition
            // does not.
            return def != null && (def.Type == ObjectType.Controller || def.Type == ObjectType.Device || def.Type == ObjectType.Server);
        }

        public static bool IsDevice(this IObjectBase @object)
        {
            // Definition is dereferenced with no null check, so @object must be non-null.
            return @object.Definition.IsDevice();
        }
        public static bool IsAgent(this IObjectDefinition def)
        {
            // The three agent types parallel the three device types of IsDevice; unlike IsDevice,
            // def must be non-null.
            return (def.Type == ObjectType.AgentController || def.Type == ObjectType.AgentDevice || def.Type == ObjectType.AgentServer);
        }

        public static bool IsMeterAgent(this IObjectDefinition def)
        {
            // A meter agent is an AgentDevice whose definition carries the MinerPknew tag, the
            // same tag IsMeter requires of a Device.
            return (def.Type == ObjectType.AgentDevice && def.CheckTag(TagID.MinerPknew));
        }

        public static IEnumerable<IObjectDefinition> AllMeterTypes(this IDictionary dictionary)
        {
            // Filters every definition in the dictionary through IsMeter.
            return dictionary.Objects.Where(IsMeter);
        }
        
        public static IEnumerable<IObjectDefinition> AllMeterAgentTypes(this IDictionary dictionary)
        {
            // Filters every definition in the dictionary through IsMeterAgent.
            return dictionary.Objects.Where(IsMeterAgent);
        }

        public static bool IsAgent(this IObjectBase @object)
        {
            return @object.Definition.IsAgent();
        }

        public static bool IsController(this IObjectBase Object)
        {
            return Object.Definition.IsController();
        }
        public static bool IsController(this IObjectDefinition def)
        {
            // Controllers and controller agents both count.
            return (def.Type == ObjectType.AgentController || def.Type == ObjectType.Controller);
        }

        public static bool IsLogicalChannel(this IObjectBase Object)
        {
            return Object.Definition.IsLogicalChannel();
        }
        public static bool IsLogicalChannel(this IObjectDefinition def)
        {
            // Both logic channel types count; this check is separate from GetLogicalChannel, which
            // searches for ObjectType.Channel.
            return (def.Type == ObjectType.LogicChannel || def.Type == ObjectType.ControllerLogicChannel);
        }

        public static bool IsMeter(this IObjectBase obj)
        {
            return obj.Definition.IsMeter();
        }

        public static bool IsConnectionPoint(this IObjectBase obj)
        {
            // Identified by a single definition ID rather than by type or tag.
            return obj.Definition.ID==600035;
        }

        public static bool IsMeter(this IObjectDefinition definition)
        {
            // Device type plus the MinerPknew tag; agents of such devices are matched by
            // IsMeterAgent instead.
            return definition.Type == ObjectType.Device && definition.CheckTag(TagID.MinerPknew);
        }

        public static bool IsMeterAgent(this IObjectBase obj)
        {
            return obj.Definition.IsMeterAgent();
        }

        public static bool IsThreePhaseMeter(this IObjectBase obj)
        {
            // Capability read from a tag on the definition, not from a property of the instance.
            return obj.Definition.CheckTag(TagID.FunctionPhaseAccount);
        }

        public static bool IsMeterWithRelay(this IObjectBase obj)
        {
            // Capability read from a tag on the definition, not from a property of the instance.
            return obj.Definition.CheckTag(TagID.FunctionTU);
        }

        public static bool IsServerOm5(this IObjectBase obj)
        {
            // Identified by a single definition ID.
            return (obj.Definition.ID == 200472);
        }

        public static bool IsHotReserveConfig(this IObjectBase obj)
        {
            // Null-safe unlike the neighbouring tag checks: a null object gives false.
            return obj != null && obj.Definition.CheckTag(TagID.FunctionHotReserve);
        }

        public static IEnumerable<IObjectBase> AllObjects(this IObjectBase @object)
        {
            // Pre-order, depth-first: yields the object, then recursively every object reachable
            // through outgoing links of any relation. An object reachable by two paths is yielded
            // once per path, and Links must be non-null at every level.
            yield return @object;
            foreach (var link in @object.Links)
                foreach (var child in link.To.AllObjects())
                    yield return child;
        }
        
        public static bool IsMeterDataDownloaded(this IObjectBase @object)
        {
            // Compares against midnight of the current local day.
            return @object.IsMeterDataDownloaded(DateTime.Today);
        }

        public static bool IsMeterDataDownloaded(this IObjectBase @object, DateTime time)
        {
            // Both the monthly energy profile timestamp and the daily profile timestamp must be
            // strictly later than time; a missing property reads as DateTime.MinValue and so
            // fails.
            return @object.Get<DateTime>(PropertyType.ProfileMonthEnergyLP, DateTime.MinValue) > time && @object.Get<DateTime>(PropertyType.ProfileDailyTimestamp, DateTime.MinValue) > time;
        }

        public static bool IsMeterEventDownloaded(this IObjectBase @object)
        {
            // Only the daily profile timestamp matters here, compared with midnight today.
            return @object.Get<DateTime>(PropertyType.ProfileDailyTimestamp, DateTime.MinValue) > DateTime.Today;
        }

        public static IEnumerable<IObjectBase> GetAgentsOrCPFromBalanceGroup(this IObjectBase group)
        {
            // Plus side first, then minus; each agent is replaced by its connection point parent
            // when it has one.
            return group.GetPlusBalanceConnectionPointsOrAgents().Concat(group.GetMinusBalanceConnectionPointsOrAgents());
        }

        public static IEnumerable<IObjectBase> GetAgentsFromBalanceGroup(this IObjectBase group)
        {
            // Agents only, plus side first, then minus.
            return group.GetPlusBalanceAgents().Concat(group.GetMinusBalanceAgents());
        }

        public static bool CheckTarifForExist(this IObjectBase pointConnection, Measures.Type typeEnergy)
        {
            // Looks for a direct parent of definition TariffCalendar; with none, every measure
            // type is allowed.
            var groud = pointConnection.Parent(parent => parent.IsType(ObjectConsts.TariffCalendar));
            if (groud == null)
                return true;
            // TarifCount defaults to 4 when the property is missing, which CheckEnergy treats as
            // allowing every type.
            var count = groud.Get(PropertyType.TarifCount, 4);
            return CheckEnergy(count, typeEnergy);
        }

        private static bool CheckEnergy(int count, Measures.Type typeEnergy)
        {
            // Group one holds the energy types without a numeric suffix together with power and
            // other measured values; groups two to five hold the energy types suffixed 1 to 4.
            var groupCountOne = new List<Measures.Type>
                                {
                                    Measures.Type.PEEnergy, Measures.Type.PIEnergy, Measures.Type.QEEnergy, Measures.Type.QIEnergy, Measures.Type.PEnergy, Measures.Type.SEnergy,                                    
                                    Measures.Type.PEaEnergy, Measures.Type.PIaEnergy, Measures.Type.QEaEnergy, Measures.Type.QIaEnergy, Measures.Type.PEbEnergy, Measures.Type.PIbEnergy, 
                                    Measures.Type.QEbEnergy, Measures.Type.QIbEnergy, Measures.Type.PEcEnergy, Measures.Type.PIcEnergy, Measures.Type.QEcEnergy, Measures.Type.QIcEnergy,
                                    
                                    Measures.Type.PEPower, Measures.Type.PIPower, Measures.Type.QEPower, Measures.Type.QIPower, Measures.Type.SPower, Measures.Type.CosF,    
                                    Measures.Type.PEaPower, Measures.Type.PIaPower, Measures.Type.QEaPower, Measures.Type.QIaPower, Measures.Type.SaPower, Measures.Type.CosFa, 
                                    Measures.Type.PEbPower, Measures.Type.PIbPower, Measures.Type.QEbPower, Measures.Type.QIbPower, Measures.Type.SbPower, Measures.Type.CosFb,
                                    Measures.Type.PEcPower, Measures.Type.PIcPower, Measures.Type.QEcPower, Measures.Type.QIcPower, Measures.Type.ScPower, Measures.Type.CosFc,

                                    Measures.Type.F, Measures.Type.Ia, Measures.Type.Ua, Measures.Type.Ib, Measures.Type.Ub, Measures.Type.Ic, Measures.Type.Uc, Measures.Type.In, Measures.Type.Idiff, Measures.Type.T, 
                                                        
                                    Measures.Type.TimeDiff, Measures.Type.PEnergy, Measures.Type.QEnergy, Measures.Type.SEnergy
                                };

            var groupCountTwo = new List<Measures.Type>
                                {
                                    Measures.Type.PEEnergy1, Measures.Type.PIEnergy1, Measures.Type.QEEnergy1, Measures.Type.QIEnergy1, Measures.Type.PEnergy1, Measures.Type.SEnergy1,                                    
                                    Measures.Type.PEaEnergy1, Measures.Type.PIaEnergy1, Measures.Type.QEaEnergy1, Measures.Type.QIaEnergy1, Measures.Type.PEbEnergy1, Measures.Type.PIbEnergy1, 
                                    Measures.Type.QEbEnergy1, Measures.Type.QIbEnergy1, Measures.Type.PEcEnergy1, Measures.Type.PIcEnergy1, Measures.Type.QEcEnergy1, Measures.Type.QIcEnergy1,
                                };

            var groupCountThree = new List<Measures.Type>
                                {
                                    Measures.Type.PEEnergy2, Measures.Type.PIEnergy2, Measures.Type.QEEnergy2, Measures.Type.QIEnergy2, Measures.Type.PEnergy2, Measures.Type.SEnergy2,                                    
                                    Measures.Type.PEaEnergy2, Measures.Type.PIaEnergy2, Measures.Type.QEaEnergy2, Measures.Type.QIaEnergy2, Measures.Type.PEbEnergy2, Measures.Type.PIbEnergy2, 
                                    Measures.Type.QEbEnergy2, Measures.Type.QIbEnergy2, Measures.Type.PEcEnergy2, Measures.Type.PIcEnergy2, Measures.Type.QEcEnergy2, Measures.Type.QIcEnergy2,
                                };
            
            var groupCountFour = new List<Measures.Type>
                                {
                                    Measures.Type.PEEnergy3, Measures.Type.PIEnergy3, Measures.Type.QEEnergy3, Measures.Type.QIEnergy3, Measures.Type.PEnergy3, Measures.Type.SEnergy3,                                    
                                    Measures.Type.PEaEnergy3, Measures.Type.PIaEnergy3, Measures.Type.QEaEnergy3, Measures.Type.QIaEnergy3, Measures.Type.PEbEnergy3, Measures.Type.PIbEnergy3, 
                                    Measures.Type.QEbEnergy3, Measures.Type.QIbEnergy3, Measures.Type.PEcEnergy3, Measures.Type.PIcEnergy3, Measures.Type.QEcEnergy3, Measures.Type.QIcEnergy3,
                                };

            var groupCountFive = new List<Measures.Type>
                                {
                                    Measures.Type.PEEnergy4, Measures.Type.PIEnergy4, Measures.Type.QEEnergy4, Measures.Type.QIEnergy4, Measures.Type.PEnergy4, Measures.Type.SEnergy4,                                    
                                    Measures.Type.PEaEnergy4, Measures.Type.PIaEnergy4, Measures.Type.QEaEnergy4, Measures.Type.QIaEnergy4, Measures.Type.PEbEnergy4, Measures.Type.PIbEnergy4, 
                                    Measures.Type.QEbEnergy4, Measures.Type.QIbEnergy4, Measures.Type.PEcEnergy4, Measures.Type.PIcEnergy4, Measures.Type.QEcEnergy4, Measures.Type.QIcEnergy4,
                                };

            // Count 0 allows group one only; count 1 adds group two, and count 2 adds group three.
            // Count 3 allows any type outside group five, count 4 allows every type, and any other
            // count, negative or above 4, allows nothing.
            switch (count)
            {
                case 0: 
                    return groupCountOne.Contains(typeEnergy);
                case 1:
                    return groupCountOne.Contains(typeEnergy) || groupCountTwo.Contains(typeEnergy);
                case 2:
                    return groupCountOne.Contains(typeEnergy) || groupCountTwo.Contains(typeEnergy) || groupCountThree.Contains(typeEnergy);
                case 3:
                    return !groupCountFive.Contains(typeEnergy);
                case 4: 
                    return true;
                default: 
                    return false;
            }
        }

        public static IEnumerable<IObjectBase> GetPlusBalanceConnectionPointsOrAgents(this IObjectBase group)
        {
            // Takes the ESBalancePlus child of the group and, for each agent child of it,
            // substitutes the agent's DmPointConnection parent when one exists; the list is built
            // eagerly and keeps the agents' order.
            var plus = group.ChildOfType(ObjectConsts.ESBalancePlus);
            if (plus == null)
                return Enumerable.Empty<IObjectBase>();

            var agents = plus.Children(child => child.IsAgent());
            var result = new List<IObjectBase>();
            foreach (var agent in agents)
            {
                var connectionPoint = agent.ParentOfType(ObjectConsts.DmPointConnection);
                result.Add(connectionPoint ?? agent);
            }
            return result;
        }

        public static IEnumerable<IObjectBase> GetPlusBalanceAgents(this IObjectBase group)
        {
            // Eager list of agent children of the ESBalancePlus child; an empty sequence when the
            // group has no such child.
            var plus = group.ChildOfType(ObjectConsts.ESBalancePlus);
            return plus == null ? Enumerable.Empty<IObjectBase>() : plus.Children(child => child.IsAgent()).ToList();
        }

        public static IEnumerable<IObjectBase> GetMinusBalanceConnectionPointsOrAgents(this IObjectBase group)
        {
            // Same as the plus side but starting from the ESBalanceMinus child.
            var minus = group.ChildOfType(ObjectConsts.ESBalanceMinus);
            if (minus == null)
                return Enumerable.Empty<IObjectBase>();

            var agents = minus.Children(child => child.IsAgent());
            var result = new List<IObjectBase>();
            foreach (var agent in agents)
            {
                var connectionPoint = agent.ParentOfType(ObjectConsts.DmPointConnection);
                result.Add(connectionPoint ?? agent);
            }
            return result;
        }

        public static IEnumerable<IObjectBase> GetMinusBalanceAgents(this IObjectBase group)
        {
            // Eager list of agent children of the ESBalanceMinus child; an empty sequence when the
            // group has no such child.
            var minus = group.ChildOfType(ObjectConsts.ESBalanceMinus);
            return minus == null ? Enumerable.Empty<IObjectBase>() : minus.Children(child => child.IsAgent()).ToList();
        }
        
        public static IEnumerable<IObjectBase> PathDownFrom(this IObjectBase bottom, IObjectBase top)
        {
            // Breadth-first search upward from bottom through incoming links, one level at a time,
            // until top appears; each level is saved so BuildPathDownTo can walk back down and
            // produce the path from top to bottom.
            if (bottom == null)
                throw new ArgumentNullException("bottom");
            if (top == null)
                throw new ArgumentNullException("top");

            IObjectBase[] prevLevel = new[] { bottom };
            List<IObjectBase[]> prevParents = new List<IObjectBase[]>();
            // Ids of objects already visited, so shared ancestors and cycles are not expanded
            // twice.
            var processedObject = new HashSet<int>();
            while (prevLevel.Any())
            {
                foreach (var prev in prevLevel)
                {
                    processedObject.Add(prev.Id);
                    // Reference comparison: top must be the same instance that is reached through
                    // the links.
                    if (prev == top)
                        return BuildPathDownTo(bottom, prev, prevParents);
                }
                prevParents.Add(prevLevel); // Сохраняем каждый уровень для обратного подъема
                // The next level holds every not-yet-visited source of the current level's
                // incoming links; an object reachable from two members of one level can appear
                // twice in it.
                prevLevel = prevLevel.SelectMany(p => p.IncomingLinks.Select(l => l.From).Where(o=>!processedObject.Contains(o.Id))).ToArray();
            }
            // Reached only when the ancestry runs out without meeting top.
            return new IObjectBase[0];
        }
        
        /// <summary>
        /// Yields parent (top) first, then for each saved level from the highest down, the first
        /// object in that level that has an incoming link from the object just yielded. The last item
        /// yielded comes from level 0, which holds only bottom.
        /// </summary>
        static IEnumerable<IObjectBase> BuildPathDownTo(IObjectBase bottom, IObjectBase parent, List<IObjectBase[]> prevParents)
        {
            // Example: bottom B has parent M, and M has parent T, which is top. The saved levels
            // are [B] and [M], so the walk yields T, then from [M] the object linked from T, which
            // is M, then from [B] the object linked from M, which is B.
            yield return parent;
            for (int i = prevParents.Count - 1; i >= 0; i--)
            {
                // First finds a match on each step because every object in a higher level was
                // added as the source of an incoming link of some object in the level below; this
                // runs lazily, when the path is enumerated.
                parent = prevParents[i].First(p => p.IncomingLinks.Any(l => l.From == parent));
                yield return parent;
            }
        }
    }
}
