/*
 * Decides which child objects may be created under a parent, and how new objects are named.
 * IsSupportNewNodes acts as the filter: AvaibleRelationsDevice passes it to the static enumerator,
 * which walks the parent definition's relations and yields only the ones it accepts. Naming checks
 * the relation for NoNumberInName, then falls back to a numbered name built from the subtype's
 * mask and minimum width.
 */
using System;
using System.Collections.Generic;
using Grid;
using Grid.Logic;

namespace RightLogic
{
    static class MelnoroExtentions
    {
        /// <summary>
        /// Yields nothing for a null parent; as an iterator, it runs the filter only while the
        /// caller enumerates.
        /// </summary>
        internal static IEnumerable<IObjectRelation> AllowedRelationsToCreate(IObjectBase parent, FnIsSupportNewNodes fnCheckSupport)
        {
            // Проверяем все дочерние объекты, которые можно создать
            if (parent != null)
                foreach (IObjectRelation rel in parent.Definition.Relations)
                    if (fnCheckSupport(parent, rel))
                        yield return rel;
        }

        internal static IEnumerable<IObjectDefinition> AllowedDefinitionsToCreate(IObjectBase parent, FnIsSupportNewNodes fnCheckSupport)
        {
            // Проверяем все дочерние объекты, которые можно создать
            if (parent != null)
                foreach (IObjectRelation rel in parent.Definition.Relations)
                    if (fnCheckSupport(parent, rel))
                        yield return rel.Object;
        }
    }

    public class MelnoroPolicy : ITLCommonPolicy
    {
        /// <summary>
        /// Uses the first relation from parent to def; if there is none, the numbered form is used.
        /// </summary>
        public string NameObject(IObjectDefinition parent, IObjectDefinition def, Int32 number)
        {
            var rel = FnDictionary.FirstRelationByObjectDefinition(parent, def);

            if(rel != null && rel.NoNumberInName)
                return NamePrefix(def);
            else
                return NameObject(def, number);
        }

        public virtual string NamePrefix(IObjectDefinition def)
        {
            if (def == null)
                return String.Empty;

            return def.Name;
        }

        public virtual string NameObject(IObjectDefinition def, Int32 number)
        {
            string str;
            // A negative number, a null definition or a zero width gives the bare prefix, and no
            // mask is applied.
            if (number < 0 || def == null || def.SubType.OPCMinNumberWidth == 0)
            {
                str = NamePrefix(def);
            }
            else
            {
                str = def.SubType.NameMask;
                str = str.Replace("$(PrintName)", NamePrefix(def));
                // The width becomes a D format: width 3 and number 7 give 007, so the mask
                // $(PrintName)-$(Num) with the name Pump yields Pump-007.
                str = str.Replace("$(Num)",
                                  String.Format("{0:D" + def.SubType.OPCMinNumberWidth + "}", number));
            }
            return str;
        }

        public virtual Boolean IgnoreAdding(IObject parent, IObjectDefinition child, Relation relation)
        {
            return false;
        }

        public virtual string FormatNumber(IObjectDefinition child, int indexNum)
        {
            return null;
        }

        public IEnumerable<IObjectRelation> AvaibleRelationsDevice(IObjectBase owner)
        {
            return MelnoroExtentions.AllowedRelationsToCreate(owner, IsSupportNewNodes);
        }

        public Boolean IsSupportNewNodes(IObjectBase parent, IObjectRelation rel)
        {
            // Checks run in order and the first match decides; a relation with a limit of zero or
            // less, or of Log type, is never offered.
            if (rel.LimitCount <= 0 || rel.Type == Relation.Log)
                return false;

            IObjectDefinition def = rel.Object;

            // This tag accepts the relation before the agent and device checks below, so it
            // overrides them.
            if (def.CheckTag(TagID.DisableCreateInSchema))
                return true;

            if (def.IsAgent() || def.CheckTag(TagID.AgentAsNewInDevice))
                return false;

            if (rel.Type == Relation.IECTS) // Исключительная СТС
                return FnDictionary.IsAllowedSelectObject(parent, rel.Object);

            // Log objects are offered only under parents whose definition is not a logical type.
            if (def.Type == ObjectType.Log)
                return !parent.Definition.IsLogicalType();

            // Объекты-устройства
            bool isDevice = def.IsDevice();
            if (isDevice)
            {
                if (parent.Definition.IsAgent())
                    return false;
                if (def.Type == ObjectType.Channel & !def.CheckTag(TagID.DisableCreateInSchema))
                    return false;
                // A parent waiting for agents accepts a device only if an agent definition exists
                // for that device under the parent's definition.
                if (PairObjects.IsObjectWaitingAgents(parent) && FnDictionary.DefinitionAgentForDevice(def, parent.Definition) == null)
                    return false;
            }

            // Устройство, пакет, модуль, ФОЛМ
            return def.CheckTag(TagID.Address) || isDevice || def.IsLogicalChannel() ;
        }

        public virtual bool CopyOPCIDforChangeType()
        {
            return false;
        }
    }
}
