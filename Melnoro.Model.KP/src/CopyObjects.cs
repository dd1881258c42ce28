/*
 * Copies property values and child subtrees from one Grid object into another through an address
 * space. CopyFullObject matches existing children by name and creates the missing ones. CopyObject
 * matches children with FindAnalog and skips missing agents at level zero. Both walks skip device
 * children and recurse through FnCreateAgent callbacks. A callback returning null ends that
 * branch, because each recursive step returns at once on a null destination.
 */
using System.Linq;
using Grid;
using System;
using System.Collections.Generic;

namespace Melnoro.Model.KP
{
    public static class CopyObjects
    {
        /// <summary>
        /// Callback shape shared by the agent creator, the child adder and the owner hook. Both
        /// public entry points pass null for the owner hook.
        /// </summary>
        delegate IObjectBase FnCreateAgent(IAddressSpace addressSpace, IObjectBase destNode, ILinkBase srcLink);
        public static void CopyPropertsObjects(IObjectBase dest, IEnumerable<Grid.IPropertyBase> properties)
        {
            // Only properties whose definition allows set-and-copy are transferred. The
            // destination property is matched by type, and destination properties tagged with
            // OPCAccessRightsMask keep their value.
            foreach (var prop in properties.Where(prop => prop.Definition.AllowSetAndCopyPropertyValue()))
            {
                TrySetPropertyAndDefinition(dest, prop);
            }
        }

        public static void CopyPropertsObjects(IObjectBase dest, IObjectBase source)
        {
            CopyPropertsObjects(dest, source.Properties);
        }

        public static IObjectBase CopyFullObject(IAddressSpace addressSpace, IObjectBase dest, IObjectBase source)
        {
            // Copying an object onto itself is a no-op, and in that case the name is not
            // reassigned either.
            if (dest != source)
            {
                ILinkBase link = source.LinkFrom(source.Parent());
                CopyFullFromObject(addressSpace, dest, link, AddChild, null);
                dest.Name = source.Name;
            }

            return dest;
        }

        public static IObjectBase CopyObject(IAddressSpace addressSpace, IObjectBase dest, IObjectBase source)
        {
            ILinkBase link = source.LinkFrom(source.Parent());
            // Both levels start at 0, so any agent child that FindAnalog cannot match is skipped
            // rather than created.
            CopyContentFromObject(addressSpace, dest, link, 0, 0, CreateAgent, AddChild, null);
            dest.Name = source.Name;

            return dest;
        }

        static void CopyContentFromObject(IAddressSpace space, IObjectBase dest, ILinkBase srcLink, int levelInstance, int levelInclude, FnCreateAgent createAgent, FnCreateAgent addChild, FnCreateAgent addOwners)
        {
            IObjectBase src = srcLink.To;
            if (dest == null || src == null || dest == src)
                return;

            CopyPropertsObjects(dest, src);

            if (addOwners != null)
                addOwners(space, dest, srcLink);

            foreach (ILinkBase link in src.Links)
            {
                var def = link.To.Definition;

                if (def.IsDevice())
                    continue;

                IObjectBase obj = dest.FindAnalog(link.To);
                if (obj == null)
                {
                    if (def.IsAgent())
                    {
                        // levelInstance and levelInclude limit how many agent layers are
                        // instantiated or added. Each is decremented per agent layer, while
                        // non-agent children keep the current levels.
                        if (levelInstance <= 0 && levelInclude <= 0)
                            continue;

                        if (levelInstance > 0)
                            obj = createAgent(space, dest, link);
                        else
                            obj = addChild(space, dest, link);

                        CopyContentFromObject(space, obj, link, levelInstance - 1, levelInclude - 1, createAgent, addChild, addOwners);
                        continue;
                    }

                    obj = addChild(space, dest, link);
                }
                CopyContentFromObject(space, obj, link, levelInstance, levelInclude, createAgent, addChild, addOwners);
            }
        }

        static void CopyFullFromObject(IAddressSpace space, IObjectBase dest, ILinkBase srcLink, FnCreateAgent addChild, FnCreateAgent addOwners)
        {
            IObjectBase src = srcLink.To;
            if (dest == null || src == null || dest == src)
                return;

            CopyPropertsObjects(dest, src);

            if (addOwners != null)
                addOwners(space, dest, srcLink);

            foreach (ILinkBase link in src.Links)
            {
                if (link.To.Definition.IsDevice())
                    continue;

                // Destination children are matched by name, and the first one with a matching name
                // is reused. Unmatched children are created through addChild.
                ILinkBase linkDest = dest.Links.FirstOrDefault(l => l.To.Name == link.To.Name);
                IObjectBase obj = linkDest != null ? linkDest.To : addChild(space, dest, link);
                CopyFullFromObject(space, obj, link, addChild, addOwners);
            }
        }

        static IObjectBase CreateAgent(IAddressSpace addressSpace, IObjectBase dest, ILinkBase srcLink)
        {
            IObjectBase src = srcLink.To;
            // An agent is created only when the source has a device. The copy gets the source's
            // definition, number and name, plus a Reference link to that same device.
            IObjectBase device = src.GetDevice();
            if (device == null)
                return null;

            IObjectBase obj = addressSpace.AddObject(dest, src.Definition);
            if (obj != null)
            {
                obj.SetNumber(src.GetNumber(1));
                obj.Name = src.Name;
                addressSpace.AddLink(obj, device, Relation.Reference);
            }

            return obj;
        }

        static IObjectBase AddChild(IAddressSpace addressSpace, IObjectBase dest, ILinkBase srcLink)
        {
            IObjectBase src = srcLink.To;
            // Under a logical channel, a source agent is linked in by aggregation instead of being
            // copied. Returning null stops further copying into that branch.
            if (dest.IsLogicalChannel() && src.Definition.IsAgent())
            {
                addressSpace.AddLink(dest, src, Relation.Aggregation);
                return null;
            }

            return CreateNode(addressSpace, dest, srcLink);
        }

        static IObjectBase CreateNode(IAddressSpace addressSpace, IObjectBase dest, ILinkBase srcLink)
        {

            IObjectBase src = srcLink.To;
            IObjectDefinition def = src.Definition;
            // A child is created only if the parent's definition aggregates this definition and
            // the source number lies in the allowed range. For example, with MinNumber 1 and
            // MaxNumber 4, a source numbered 5 yields null and its subtree is skipped.
            if (AllowedChildDefinition(dest, def, src.GetNumber(1)))
            {
                IObjectBase obj = addressSpace.AddObject(dest, def);
                obj.SetNumber(src.GetNumber(1));
                obj.Name = src.Name;
                return obj;
            }
            return null;
        }

        static Grid.IPropertyBase TrySetPropertyAndDefinition(IObjectBase node, Grid.IPropertyBase propSource)
        {
            Grid.IPropertyBase createdProp = node[propSource.Definition.Type];
            if (createdProp != null && !createdProp.CheckTag(Grid.TagID.OPCAccessRightsMask))
                createdProp.Value = propSource.Value;

            return createdProp;
        }

        static bool AllowedChildDefinition(IObjectBase parent, IObjectDefinition def, int number)
        {
            return parent.Definition.Relations.FirstOrDefault(r => r.Object == def && r.Type == Grid.Relation.Aggregation && r.MaxNumber > 0 && number >= r.MinNumber && number <= r.MaxNumber) != null;
        }
    }
}
