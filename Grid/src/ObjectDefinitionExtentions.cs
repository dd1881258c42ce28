/*
 * Query helpers over object definitions: tag tests, walks along Contains relations, reading a
 * typed default property value, resolving a template type and classifying logical types. They only
 * read the definition's Tags, Relations, IncomingRelations and property lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grid
{
    public static class ObjectDefinitionExtentions
    {
        public static bool CheckTag(this IObjectDefinition objectDefinition, TagID tagid)
        {
            return objectDefinition.Tags.Any(tag => tag.ID == tagid);
        }

        public static IEnumerable<IObjectRelation> AllRelations(this IObjectDefinition obj)
        {
            return obj.Relations.Concat(obj.OriginalRelations);
        }

        /// <summary>
        /// An empty tag list yields true here, while CheckAnyTags with no tags yields false.
        /// </summary>
        public static bool CheckTags(this IObjectDefinition objectDefinition, IEnumerable<TagID> tags)
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            return tags.All(objectDefinition.CheckTag);
        }

        public static IObjectDefinition Child(this IObjectDefinition definition, ObjectConsts type)
        {
            return definition.Relations
                    .FirstOrDefault(r => r.Type == Relation.Contains && r.Object.Is(type))?.Object;
        }

        public static bool CheckAnyTags(this IObjectDefinition objectDefinition, params TagID[] tags)
        {
            return tags.Any(objectDefinition.CheckTag);
        }

        /// <summary>
        /// Lazy iterator: nothing is walked until it is enumerated. Each Contains target is yielded
        /// if it carries all the tags, then, in Recursive mode, its own matches follow before the
        /// next sibling; OneLevel stops at direct targets.
        /// </summary>
        public static IEnumerable<IObjectDefinition> FindChildren(this IObjectDefinition objectDefinition, IEnumerable<TagID> tags,
            SearchMode searchMode = SearchMode.Recursive)
        {
            foreach (var o in objectDefinition.Relations
                .Where(r => r.Type == Relation.Contains))
            {
                if (o.Object.CheckTags(tags))
                    yield return o.Object;
                if (searchMode == SearchMode.Recursive)
                {
                    foreach (var child in FindChildren(o.Object, tags, searchMode))
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// Looks in Properties first and falls back to PropertiesStatic. A missing property or a
        /// null default gives defaultValue. Enums are built from the default's Int64 value, so a
        /// stored 3 becomes the member with value 3; other types go through Convert.ChangeType,
        /// which throws if the value cannot convert.
        /// </summary>
        public static T Get<T>(this IObjectDefinition @object, PropertyType propertyType, T defaultValue = default(T))
        {
            var property = @object.GetProperty(propertyType);
            if (property == null) return defaultValue;
            if (property.DefaultValue == null) return defaultValue;

            var type = typeof(T);
            if (type.IsEnum)
                return (T)Enum.ToObject(type, Convert.ToInt64(property.DefaultValue));
            return (T)Convert.ChangeType(property.DefaultValue, typeof(T));
        }

        public static IPropertyDefinition GetProperty(this IObjectDefinition objectDefinition, PropertyType propertyType)
        {
            return objectDefinition.Properties.FirstOrDefault(p => p.Type == propertyType)
                   ??
                   objectDefinition.PropertiesStatic.FirstOrDefault(p => p.Type == propertyType);
        }

        /// <summary>
        /// Non-device types are returned as they are. For a device, the agents with a relation into
        /// it are tried in order, and the first one that addPoint relates to, compared by ID, is
        /// returned; null when none qualifies.
        /// </summary>
        public static IObjectDefinition GetTemplateType(this IObjectDefinition dstType, IObjectDefinition addPoint)
        {
            if (!dstType.IsDevice())
                return dstType;

            var agents = dstType.IncomingRelations
                .Where(r => r.FirstObject.IsAgent())
                .Select(r => r.FirstObject);

            foreach (var agent in agents)
            {
                if (agent.IncomingRelations.Any(r => r.FirstObject.ID == addPoint.ID))
                    return agent;
            }

            return null;
        }
    
        /// <summary>
        /// Logical objects are the types between BeginLogicalObjects and EndLogicalObjects.
        /// </summary>
        public static bool IsLogicalType(this IObjectDefinition def)
        {
            // Both bounds are excluded, so the marker values themselves are not logical types.
            return def.Type > ObjectType.BeginLogicalObjects && def.Type < ObjectType.EndLogicalObjects;
        }
    }
}
