/*
 * Decides whether a definition may be created under a parent by checking its required-parent
 * relations, and replaces a child of a node with one allowed there. It also searches definition
 * relation lists. The Def* helpers find a definition linking two objects, either as a bridge (a
 * relation of one side that itself relates to the other) or as a relation both sides share. In
 * every search the first match in Relations order wins.
 */
using System.Collections.Generic;
using System.Linq;

namespace Grid.Logic
{
    public static class FnDictionary
    {
        /// <summary>
        /// Filter applied to the candidate relation object in the Def* searches; passing null
        /// accepts every candidate.
        /// </summary>
        public delegate bool TFindDelegate(IObjectDefinition leftChild);

        #region Доступные добавления

        public static bool IsAllowedSelectObject(
            IObjectBase parent,
            IObjectDefinition definition)
        {
            // Only relations of kind NeededParentObject constrain placement; other relation kinds
            // are ignored here.
            var requiredParentObjects =
                definition.Relations.Where(r => r.Type == Relation.NeededParentObject).ToList();

            // A definition with no required parents is always allowed; otherwise finding any one
            // of the listed parents is enough.
            return !requiredParentObjects.Any() || FindRequiredParent(parent, requiredParentObjects) != null;
        }

        /// <summary>
        /// Returns the first object that satisfies one entry of requiredParents, tried in list
        /// order, or null if none does.
        /// </summary>
        public static IObjectBase FindRequiredParent(
            IObjectBase parent,
            IEnumerable<IObjectRelation> requiredParents)
        {
            foreach (var pi in requiredParents)
            {
                // The ancestor is looked up by type only, so the definition check further down is
                // still needed.
                var result = parent.GetParentOfType(pi.Object.Type);

                // When a required device is not an ancestor, the device attached to the parent's
                // agent is tried instead. If that agent or device is missing, the search goes on
                // with the next entry in the list.
                if (result == null && pi.Object.IsDevice())
                {
                    var tmp = parent.GetAgent();
                    if (tmp == null) continue;

                    result = tmp.DeviceForAgent();
                    if (result == null) continue;
                }

                // A same-typed ancestor is rejected unless its Definition is exactly the required
                // one, so two definitions of one type are not confused.
                if (result != null && result.Definition == pi.Object)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Keeps at most one child of node from the relations matching condition in line with what
        /// parent allows, and returns that child. Example: rels [A, B], node already holds a B
        /// child, and parent allows only A: the B child is removed and a new A child is added and
        /// returned. If parent allows none of them, the existing child (possibly null) is returned
        /// unchanged.
        /// </summary>
        public static IObjectBase AddAllowSelectObjectToParent(
            IObjectBase parent,
            IObjectBase node,
            System.Predicate<IObjectDefinition> condition,
            IAddressSpace addressSpace)
        {
            IObjectBase instance = null;
            var rels = node.Definition.Relations.Where(rel => condition(rel.Object)).ToList();

            // Takes the existing child for the first relation, in order, that already has an
            // instance under node.
            foreach (var pi in rels)
            {
                instance = node.FindChildByDefinition(pi.Object, 0);
                if (instance != null)
                    break;
            }

            // The first relation allowed under parent decides the result; later allowed relations
            // are not considered.
            foreach (var pi in rels)
            {
                if (IsAllowedSelectObject(parent, pi.Object))
                {
                    if (instance != null)
                    {
                        // The existing child already has the wanted definition, so it is kept and
                        // nothing is added or removed.
                        if (instance.Definition == pi.Object) return instance;
                        // The old child is removed before the new one is added, so node never
                        // holds both.
                        addressSpace.RemoveObject(instance);
                    }
                    return addressSpace.AddObject(node, pi.Object);
                }
            }

            return instance;
        }

        #endregion

        #region Фильтр объектов

        public static IObjectRelation FirstRelationByTag(this IObjectBase Object, TagID tagid)
        {
            return Object.Definition.FirstRelationByTag(tagid);
        }

        public static bool HasRelationByTag(this IObjectBase Object, TagID tagid)
        {
            // Checks the instance's actual links, not the definition's relations. A null object or
            // null Links yields false.
            return Object?.Links != null && Object.Links.Any(l => l.To.CheckTag(tagid));
        }

        public static IObjectRelation FirstRelationByTag(this IObjectDefinition definition, TagID tagid)
        {
            return definition.Relations.FirstOrDefault(rel => rel.Object.CheckTag(tagid));
        }

        public static bool HasRelationByTag(this IObjectDefinition definition, TagID tagid)
        {
            return definition.FirstRelationByTag(tagid) != null;
        }

        public static IObjectRelation FirstRelationByObjectDefinition(this IObjectBase Object, IObjectDefinition expected)
        {
            return Object.Definition.FirstRelationByObjectDefinition(expected);
        }

        public static IObjectRelation FirstRelationByObjectDefinition(this IObjectDefinition definition, IObjectDefinition expected)
        {
            return definition.Relations.FirstOrDefault(rel => rel.Object == expected);
        }

        public static IObjectRelation FirstRelation(this IObjectBase Object, System.Predicate<IObjectDefinition> condition)
        {
            return Object.Definition.FirstRelation(condition);
        }

        public static IObjectRelation FirstRelation(this IObjectDefinition definition, System.Predicate<IObjectDefinition> condition)
        {
            return definition.Relations.FirstOrDefault(rel => condition(rel.Object));
        }

        public static IObjectRelation FirstRelationByTypeSubType(
            this IObjectBase Object,
            ObjectType type,
            ObjectSubtype subtype)
        {
            // A relation matches when its object has the given type and subtype is AnySubtype, or
            // when its object's subtype ID equals subtype; the second branch does not compare the
            // type.
            return Object.Definition.Relations.FirstOrDefault(
                rel =>
                    (rel.Object.Type == type && subtype == ObjectSubtype.AnySubtype) ||
                    rel.Object.EqualSubType(subtype));
        }
        #endregion

        #region Определение линков для взаимодействия объектов

        /// <summary>
        /// Определяет линк, соединяющий Агент и Устройство, с учетом протокола.
        /// Возвращает дефенишн линка относительно Агента.
        /// </summary>
        public static IObjectDefinition DefinitionAgentForDevice(
            this IObjectBase device, IObjectBase channel)
        {
            // The channel is passed as left and the device as right, so the result is the first
            // agent among the channel's relations that itself relates to the device.
            return DefBeetwenObjectsRight(channel, device, left => left.IsAgent());
            // Относительный путь.
        }

        /// <summary>
        /// Определяет линк, соединяющий Агент и Устройство, с учетом протокола.
        /// Возвращает дефенишн линка относительно Агента.
        /// </summary>
        public static IObjectDefinition DefinitionAgentForDevice(
            this IObjectDefinition device, IObjectDefinition channel)
        {
            return DefBeetwenObjectDefinitionsRight(channel, device, left => left.IsAgent());
            // Относительный путь.
        }


        /// <summary>
        /// Определяет линк, соединяющий Устройство и Агент, с учетом протокола.
        /// </summary>
        public static IObjectDefinition DefinitionDeviceForAgent(
            this IObjectDefinition agent,
            IObjectDefinition channel)
        {
            // Device definitions tagged OPCMainObjectImport take priority. Only if the channel and
            // agent share none of them is any shared device definition accepted.
            var de = DefCommonObjectDefinitionsRight(channel, agent,
                left => left.IsDevice() && left.CheckTag(TagID.OPCMainObjectImport));

            if (de == null)
                de = DefCommonObjectDefinitionsRight(channel, agent, left => left.IsDevice());

            return de;
        } // Относительный путь.

        /// <summary>
        /// Определяет линк, соединяющий Устройство и Канал.
        /// </summary>
        public static IObjectDefinition DefBeetwenObjectsRight(IObjectBase left, IObjectBase right, TFindDelegate filter = null)
        {
            return DefBeetwenObjectDefinitionsRight(left.Definition, right.Definition, filter);
        }

        /// <summary>
        /// Определяет линк, соединяющий Устройство и Канал.
        /// </summary>
        public static IObjectDefinition DefBeetwenObjectDefinitionsRight(
            IObjectDefinition left,
            IObjectDefinition right,
            TFindDelegate filter = null)
        {
            // Bridge search from the left side. Example: left relates to [X, Y], and only Y lists
            // right among its relations, so Y is returned. A candidate rejected by filter is
            // skipped even if it would bridge.
            foreach (var linkLeft in left.Relations)
            {
                if ((filter == null) || filter(linkLeft.Object))
                {
                    if (linkLeft.Object.Relations.Any(linkLeftChild => linkLeftChild.Object == right))
                        return linkLeft.Object;
                }
            }

            return null;
        }

        public static IObjectDefinition DefBeetwenObjectsLeft(IObjectBase left, IObjectBase right, TFindDelegate filter = null)
        {
            return DefBeetwenObjectDefinitionsLeft(left.Definition, right.Definition, filter);
        }

        public static IObjectDefinition DefBeetwenObjectDefinitionsLeft(
            IObjectDefinition left,
            IObjectDefinition right,
            TFindDelegate filter = null)
        {
            // Mirror of the right-hand search: scans right's relations for one that lists left
            // among its own relations.
            foreach (var linkRight in right.Relations)
            {
                if ((filter == null) || filter(linkRight.Object))
                {
                    if (linkRight.Object.Relations.Any(linkRightChild => linkRightChild.Object == left))
                        return linkRight.Object;
                }
            }

            return null;
        }

        public static IObjectDefinition DefCommonObjectsLeft(IObjectBase left, IObjectBase right, TFindDelegate filter = null)
        {
            return DefCommonObjectDefinitionsLeft(left.Definition, right.Definition, filter);
        }

        public static IObjectDefinition DefCommonObjectDefinitionsLeft(
            IObjectDefinition left,
            IObjectDefinition right,
            TFindDelegate filter = null)
        {
            // Shared-relation search: returns the first relation object of right, in right's
            // order, that also appears among left's relations.
            foreach (var linkRight in right.Relations)
            {
                if ((filter == null) || filter(linkRight.Object))
                {
                    if (left.Relations.Any(linkLeft => linkLeft.Object == linkRight.Object))
                        return linkRight.Object;
                }
            }
            return null;
        }

        public static IObjectDefinition DefCommonObjectsRight(IObjectBase left, IObjectBase right, TFindDelegate filter = null)
        {
            return DefCommonObjectDefinitionsRight(left.Definition, right.Definition, filter);
        }

        public static IObjectDefinition DefCommonObjectDefinitionsRight(
            IObjectDefinition left,
            IObjectDefinition right,
            TFindDelegate filter = null)
        {
            // Same as the left variant, but scans left's relations, so when several are shared the
            // result follows left's order.
            foreach (var linkLeft in left.Relations)
            {
                if ((filter == null) || filter(linkLeft.Object))
                {
                    if (right.Relations.Any(linkRight => linkLeft.Object == linkRight.Object))
                        return linkLeft.Object;
                }
            }
            return null;
        }

        #endregion
    }
}
