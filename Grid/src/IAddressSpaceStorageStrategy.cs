/*
 * Generic sink that an address space pushes its object, property and link events to: additions,
 * value and name changes, link coefficient and install times, and removals, with each
 * implementation choosing its own types.
 */
using System;

namespace Grid
{
    public interface IAddressSpaceStorageStrategy<ObjectType, PropertyType, LinkType>
    {
        void PushAddObject(ObjectType @object);

        void PushLinkObject(LinkType link);

        void PushPropertyChanges(PropertyType property,object newValue,DateTime newTimestamp,Quality newQuality);

        void PushObjectChanges(ObjectType @object, string newName);

        void PushLinkChanges(LinkType link, double newK);

        void PushLinkInstallChanges(LinkType link, DateTime newTimeInstall);
        /// <summary>
        /// The uninstall time is nullable, unlike the install time, so callers may pass null here.
        /// </summary>
        void PushLinkUninstallChanges(LinkType link, DateTime? newTimeUninstall);

        void PushRemoveObject(ObjectType @object);

        void PushRemoveLink(LinkType link);

        void PushRemoveLink2(LinkType link, DateTime deleteTime);

    }
}
