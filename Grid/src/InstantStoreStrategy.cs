/*
 * Sends each object-model change straight to an IAddressSpaceStorage as a one-element batch call,
 * with no queuing. When an object is added, the ids the storage returns are copied back onto the
 * object, its parent link and its properties through their internals interfaces, along with the
 * link's install time. Object, property and coefficient updates are skipped for entities with a
 * negative id. Link add and removal pushes ignore DefensiveLink relations.
 */
using System;
using System.Linq;

namespace Grid
{
    public class InstantStoreStrategy : IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase>
    {
        /// <summary>
        /// The storage that receives every push. The constructor sets it, and it is protected so
        /// subclasses can use it, for example when they override PushPropertyChanges.
        /// </summary>
        protected IAddressSpaceStorage _storage;

        public InstantStoreStrategy(IAddressSpaceStorage storage)
        {
            _storage = storage;
        }

        #region IAddressSpaceStorageStrategy Members

        /// <summary>
        /// Only the first incoming link is used as the parent link. With no incoming link, ParentId
        /// is -1 and the link arguments fall back to Relation 0, TimeInstall DateTime.MinValue and
        /// coefficient 1.
        /// </summary>
        public void PushAddObject(IObjectBase @object)
        {
            var link = @object.IncomingLinks.FirstOrDefault();
            var parent = link?.From;

            // Virtual properties are left out, so they get no storage id in the loop below. Each
            // property's definition type is sent as an int id.
            var propArgs = @object.Properties
                .Where(p => !p.IsVirtual())
                .Select(property => new AddressSpaceStorage.PropertyArgs
                {
                    PropertyDefinitionId = (int)property.Definition.Type,
                    Value = property.Value,
                    Quality = property.Quality,
                    Timestamp = property.Timestamp
                }).ToList();

            var addObjectArgs = new AddressSpaceStorage.AddObjectArgs
            {
                DefinitionId = @object.Definition.ID,
                Name = @object.Name,
                ParentId =  parent?.Id ?? -1,
                Properties = propArgs,
                LinkArgs = new AddressSpaceStorage.LinkObjectInfo
                {
                    Relation = link?.Relation ?? 0,
                    TimeInstall = link?.TimeInstall ?? DateTime.MinValue,
                    TimeUninstall = link?.TimeUninstall,
                    Coef = link?.K ?? 1
                }
            };

            // The storage results are read back after AddObjects: OutId, OutLinkId, each
            // property's OutId and LinkArgs.TimeInstall are copied into the in-memory objects, so
            // these steps must come after the call.
            _storage.AddObjects(new[] {addObjectArgs});
            if (link is ILinkInternals)
            {
                ((ILinkInternals) link).SetId(addObjectArgs.OutLinkId);
                ((ILinkInternals) link).SetTimeInstall(addObjectArgs.LinkArgs.TimeInstall);
            }
            if (@object is IObjectInternals) ((IObjectInternals)@object).SetId(addObjectArgs.OutId);
            // Each result is matched back to a property by definition type id, and the first
            // property with that type receives it.
            foreach (var prop in propArgs)
            {
                IPropertyBase objectProperty = @object?.Properties.FirstOrDefault(p => (int)p.Definition.Type == prop.PropertyDefinitionId);
                if (objectProperty != null) {
                    if (objectProperty is IPropertyInternals)
                        ((IPropertyInternals)objectProperty).SetId(prop.OutId);
                }
            }
        }

        public void PushLinkObject(ILinkBase link)
        {
            // Defensive links are not written, and both removal methods below apply the same
            // check.
            if (link.Relation == Relation.DefensiveLink )
                return;

            var args =
                new AddressSpaceStorage.LinkObjectAddArgs()
                {
                    FromId = link.From.Id,
                    ToId = link.To.Id,
                    Relation = link.Relation,
                    Coef = link.K,
                    TimeInstall = link.TimeInstall
                };

            // After the call, the id and install time held in the storage arguments are copied
            // back onto the link.
            _storage.LinkObjects(new[] {args});
            (link as ILinkInternals).SetId(args.OutId);
            (link as ILinkInternals).SetTimeInstall(args.TimeInstall);
        }

        public void PushObjectChanges(IObjectBase @object, string newName)
        {
            // Objects with a negative id are skipped; only ids of zero or more reach
            // UpdateObjects.
            if (@object.Id < 0)
                return;
            
            var args = new AddressSpaceStorage.UpdateObjectArgs
                       {
                           Id = @object.Id,
                           NewDefinitionId = @object.Definition.ID,
                           NewName = newName
                       };
            _storage.UpdateObjects(new[] {args});
        }

        public virtual void PushPropertyChanges(IPropertyBase property, object newValue, DateTime newTimestamp,
                                                Quality newQuality)
        {
            if (property.Id < 0)
                return;
            // The property is addressed by its owner's id and its definition type id; its own id
            // is only checked for being non-negative.
            var args = new AddressSpaceStorage.UpdatePropertyArgs()
                       {
                           ObjectId = property.Owner.Id,
                           PropertyTypeId = (int)property.Definition.Type,
                           Quality = newQuality,
                           Timestamp = newTimestamp,
                           Value = newValue
                       };
            _storage.UpdateProperties(new[] {args});
        }

        public void PushLinkChanges(ILinkBase link, double newK)
        {
            if (link.Id < 0)
                return;
            // The link's current TimeInstall is sent together with its id and the new coefficient.
            var args = new AddressSpaceStorage.LinkObjectUpdateArgs()
                       {
                           LinkId = link.Id,
                           TimeInstall = link.TimeInstall,
                           NewCoef = newK
                       };
            _storage.UpdateLinksHistory(new[] {args});
        }

        public void PushLinkInstallChanges(ILinkBase link, DateTime newTimeInstall)
        {
            // Both the link's current TimeInstall and the requested one are sent, so the call
            // carries the old and the new install times.
            var args = new AddressSpaceStorage.LinkObjectUpdateArgs()
                       {
                           TimeInstall = link.TimeInstall,
                           NewTimeInstall = newTimeInstall,
                           LinkId = link.Id
                       };
            _storage.UpdateLinksHistory(new[] {args});
        }

        public void PushLinkUninstallChanges(ILinkBase link, DateTime? newTimeUninstall)
        {
            // ChangeTimeUninstall is set on every call, including when newTimeUninstall is null.
            var args = new AddressSpaceStorage.LinkObjectUpdateArgs()
                       {
                           LinkId = link.Id,
                           TimeInstall = link.TimeInstall,
                           NewTimeUninstall = newTimeUninstall,
                           ChangeTimeUninstall = true,
                       };
            _storage.UpdateLinksHistory(new[] {args});
        }

        public void PushRemoveObject(IObjectBase @object)
        {
            if (@object == null)
                return;
            // The removal is stamped with the current UTC time. A null object is ignored.
            var args = new AddressSpaceStorage.RemoveObjectArgs()
                       {
                           Id = @object.Id,
                           TimeUninstall = DateTime.UtcNow
                       };
            _storage.RemoveObjects(new[] {args});
        }

        public void PushRemoveLink(ILinkBase link)
        {
            if (link.Relation == Relation.DefensiveLink)
                return;

            // The uninstall time is the current UTC time. PushRemoveLink2 does the same but uses a
            // time supplied by the caller.
            var args =
                new AddressSpaceStorage.LinkObjectRemoveArgs()
                {
                    LinkId = link.Id,
                    TimeUninstall = DateTime.UtcNow,
                };

            _storage.UninstallLinks(new[] { args});
        }

        public void PushRemoveLink2(ILinkBase link, DateTime deleteTime)
        {
            if (link.Relation == Relation.DefensiveLink)
                return;

            var args =
                  new AddressSpaceStorage.LinkObjectRemoveArgs()
                  {
                      LinkId = link.Id,
                      TimeUninstall = deleteTime,
                  };

            _storage.UninstallLinks(new[] {args});
        }
        #endregion
    }
}
