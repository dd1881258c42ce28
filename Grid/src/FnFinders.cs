/*
 * Lookup helpers over the object tree that locate a child object or a property by identity, type,
 * definition, tag, number, name or an arbitrary predicate. Most single-result searches go to
 * FinderObject, which tests what an enumerator yields for the current object and, while a depth
 * counter stays positive, recurses into the targets of every link. Multi-result tag searches go
 * through FinderObjects, which collects all matches. The child enumerator used by these searches
 * follows all links regardless of relation, whereas FindAnalog and FindChildByNumber look only at
 * Contains children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grid
{
    public static class FnFinders
    {
        public static IObjectBase FindAnalog(this IObjectBase owner, IObjectBase childSample)
        {
            return FindAnalog(owner, childSample.Definition, childSample.GetNumber(1), childSample.Name);
        }

        /// <summary>
        /// Definition plus number wins first; failing that, the name decides. Among Contains
        /// children with that name, one whose number also matches (or any, when number is negative)
        /// is returned at once; if names match but numbers never do, the last same-named child seen
        /// is returned. A blank nodeName skips the name pass, so the result is null.
        /// </summary>
        public static IObjectBase FindAnalog(this IObjectBase owner, IObjectDefinition definition, int number, string nodeName)
        {
            var result = FindChildByNumber(owner, definition, number);
            if (result != null)
                return result;

            var children = owner.Children(Relation.Contains).ToArray();

            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                foreach (var child in children)
                {
                    if (child.Name != nodeName)
                        continue;
                    // Remembered before the number test so that a name-only match still serves as
                    // the fallback.
                    result = child;
                    if (number >= 0 && child.GetNumber(1) != number)
                        continue;
                    return child;
                }
            }


            return result;
        }

        /// <summary>
        /// Returns the first Contains child whose definition is the same object reference and, when
        /// number is non-negative, whose GetNumber(1) equals number; a negative number accepts any
        /// number.
        /// </summary>
        public static IObjectBase FindChildByNumber(IObjectBase owner, IObjectDefinition definition, int number)
        {
            IObjectBase result = null;
            foreach (var child in owner.Children(Relation.Contains).ToArray())
            {
                if (child.Definition != definition)
                    continue;
                if (number >= 0 && child.GetNumber(1) != number)
                    continue;
                result = child;
                break;
            }
            return result;
        }

        public static IObjectBase FindChild(this IObjectBase Object, IObjectBase child, int depth = 0)
        {
            // The depth passed down is one less than the caller's: depth 0 or 1 arrives as -1 or 0
            // and only direct link targets are tested, while depth 2 arrives as 1 and
            // grandchildren are tested as well.
            return FinderObject<IObjectBase, IObjectBase>.Find(Object, child, ChildrenObject,
                    (o, expect) => o == expect, depth - 1);
        }

        public static IObjectBase FindChild(this IObjectBase Object, ObjectType objectType, int depth = 0)
        {
            return FinderObject<IObjectBase, ObjectType>.Find(Object, objectType, ChildrenObject,
                (o, expect) => o.Definition.Type == expect, depth - 1);
        }

        public static IObjectBase FindChild(this IObjectBase Object, ObjectType objectType, ObjectSubtype objectSubtype, int depth = 0)
        {
            return FinderObject<IObjectBase, Tuple<ObjectType, ObjectSubtype>>.Find(Object, Tuple.Create(objectType, objectSubtype), ChildrenObject,
                IsObjectTypeAndSubtype, depth - 1);
        }

        /// <summary>
        /// The first child that meets the condition: among the direct children for OneLevel, among
        /// all the descendants for Recursive.
        /// </summary>
        public static IObjectBase FindChild(this IObjectBase Object, Predicate<IObjectBase> condition, SearchMode searchMode = SearchMode.OneLevel)
        {
            // OneLevel maps to -1 so no recursion happens; Recursive maps to int.MaxValue so the
            // search continues through every link level until a match is found or the links run
            // out.
            return FinderObject<IObjectBase, Predicate<IObjectBase>>.Find(Object, condition, ChildrenObject,
                (o, expect) => expect(o), searchMode == SearchMode.Recursive ? int.MaxValue : -1);
        }

        public static IObjectBase FindChildByTag(this IObjectBase Object, TagID tagid, int depth = 0)
        {
            return FinderObject<IObjectBase, TagID>.Find(Object, tagid, ChildrenObject,
                (o, tag) => o.CheckTag(tag), depth - 1);
        }

        public static IEnumerable<IObjectBase> FindChildrenByTags(this IObjectBase @object, IEnumerable<TagID> tags,
            int depth = 0, bool strictCondition = true)
        {
            // Depth is passed unchanged because FinderObjects decrements it itself. With
            // strictCondition a child must carry every tag, otherwise any one; an empty tag list
            // therefore matches every child in strict mode and none otherwise.
            return FinderObjects<IObjectBase, IEnumerable<TagID>>.Find(@object, tags, ChildrenObject,
                (o, expect) => strictCondition ? expect.All(o.CheckTag) : expect.Any(o.CheckTag), depth);
        }

        public static IObjectBase FindChildByDefinition(this IObjectBase Object, IObjectDefinition def, int depth = 0)
        {
            return FinderObject<IObjectBase, IObjectDefinition>.Find(Object, def, ChildrenObject,
                (o, expect) => o.Definition == expect, depth - 1);
        }

        public static IObjectBase FindChildByDefinition(this IObjectBase Object, int def, int depth = 0)
        {
            return FinderObject<IObjectBase, int>.Find(Object, def, ChildrenObject,
                (o, expect) => o.Definition.ID == expect, depth - 1);
        }

        public static IPropertyBase FindProperty(this IObjectBase Object, PropertyType val, int depth = 0)
        {
            // Unlike the child searches, depth is not reduced: depth 0 checks only the object's
            // own properties, and depth 1 also checks the properties of each link target.
            return FinderObject<IPropertyBase, PropertyType>.Find(Object, val,
                o => o.Properties,
                (property, expect) => property.Definition.Type == expect, depth);
        }

        public static IPropertyBase FindPropertyByIDorTag(IObjectBase Object, int propertyID,
            TagID Tag = TagID.AnyTag, int depth = 0)
        {
            return FinderObject<IPropertyBase, Tuple<int, TagID>>.Find(Object, Tuple.Create(propertyID, Tag),
                o => o.Properties,
                IsPropertyTagOrID, depth);
        }

        public static IPropertyBase FindPropertyByBaseIDorTag(IObjectBase Object, int propertyID,
            TagID Tag = TagID.AnyTag, int depth = 0)
        {
            return FinderObject<IPropertyBase, Tuple<int, TagID>>.Find(Object, Tuple.Create(propertyID, Tag),
                o => o.Properties,
                IsPropertyTagOrBaseID, depth);
        }

        public static IObjectBase FindChildByDefinitionId(IObjectBase Object, int objectID, int depth = 0)
        {
            return FinderObject<IObjectBase, int>.Find(Object, objectID, ChildrenObject,
                (o, expect) => o.Definition.ID == expect, depth - 1);
        }

        public static IObjectBase FindChildById(IObjectBase Object, int objectID, int depth = 0)
        {
            return FinderObject<IObjectBase, int>.Find(Object, objectID, ChildrenObject,
                (o, expect) => o.Id == expect, depth - 1);
        }

        public static IPropertyBase FindPropertyByTag(IObjectBase Object, TagID tagid, int depth = 0)
        {
            return FinderObject<IPropertyBase, TagID>.Find(Object, tagid,
                o => o.Properties,
                (property, expect) => property.CheckTag(expect), depth);
        }

        private static bool IsObjectTypeAndSubtype(IObjectBase Object, Tuple<ObjectType, ObjectSubtype> expect)
        {
            return Object.Definition.Type == expect.Item1 && Object.Definition.SubType.ID == expect.Item2;
        }

        private static IEnumerable<IObjectBase> ChildrenObject(IObjectBase Object)
        {
            return Object.Links.Select(l => l.To);
        }

        private static bool IsPropertyTagOrBaseID(IPropertyBase property, Tuple<int, TagID> expect)
        {
            // AnyTag and None both turn the tag test off, so only the base ID must match.
            return property.Definition.BaseID == expect.Item1 &&
                   (expect.Item2 == TagID.AnyTag || expect.Item2 == TagID.None || property.CheckTag(expect.Item2));
        }

        private static bool IsPropertyTagOrID(IPropertyBase property, Tuple<int, TagID> expect)
        {
            return property.Definition.ID == expect.Item1 && (expect.Item2 == TagID.AnyTag || expect.Item2 == TagID.None || property.CheckTag(expect.Item2));
        }

        internal class FinderObject<Tres, Tpar> where Tres : class
        {
            /// <summary>
            /// Returns the first match. All candidates of the current object are tested before
            /// descending, and descent is depth first over Object.Links, so a deep match under an
            /// earlier link wins over a shallower one under a later link. A null object yields
            /// null.
            /// </summary>
            public static Tres Find(IObjectBase Object, Tpar param, TEnumerator enumerator, TEqualler equaller, int depth)
            {
                if (Object != null)
                {
                    foreach (var o in enumerator(Object))
                    {
                        if (equaller(o, param))
                            return o;
                    }

                    // Post-decrement: the test uses the current value and the children get one
                    // less, so a depth of n here allows n further levels.
                    if (depth-- > 0)
                    {
                        foreach (var link in Object.Links)
                        {
                            var result = Find(link.To, param, enumerator, equaller, depth);
                            if (result != null)
                                return result;
                        }
                    }
                }
                return null;
            }

            public delegate bool TEqualler(Tres Object, Tpar par);
            public delegate IEnumerable<Tres> TEnumerator(IObjectBase Object);
        }

        internal class FinderObjects<Tres, Tpar> where Tres : class
        {
            public static IEnumerable<Tres> Find(Tres @object, Tpar param, TEnumerator enumerator, TEqualler equaller,
                int depth)
            {
                var list = new List<Tres>();

                // Decremented before anything else, so a depth of 0 or 1 collects only direct
                // matches; each recursion passes the already reduced value on.
                depth--;

                if (@object == null)
                    return list;

                foreach (var o in enumerator(@object))
                {
                    if (equaller(o, param))
                        list.Add(o);
                    // Matches are gathered in pre-order, each matching node before its own
                    // descendants; a node reachable through several links is visited, and may be
                    // added, once per path.
                    if (depth > 0)
                        list.AddRange(Find(o, param, enumerator, equaller, depth));
                }

                return list;
            }

            public delegate bool TEqualler(Tres @object, Tpar par);
            public delegate IEnumerable<Tres> TEnumerator(Tres @object);
        }
    }
}
