/*
 * Defines the address space over IObjectBase objects. It gives access to the definition dictionary
 * and the root objects. It creates, adds and removes objects and links, and looks up objects and
 * properties by id. Through IAddressSpaceEvents, it raises the matching events.
 */
using System;
using System.Collections.Generic;

namespace Grid
{
    public interface IAddressSpace : IAddressSpaceEvents
    {
        IDictionary Dictionary { get; }

        IEnumerable<IObjectBase> Roots { get; }

        IObjectBase AddObject(IObjectBase owner, IObjectDefinition objectDefinition);

        IObjectBase AddObject(IObjectBase owner, IObjectDefinition objectDefinition, string name, params PropertyValue[] values);

        /// <summary>
        /// Besides a name, this takes a coefficient and the install and optional uninstall times
        /// that the new link is given. These match ILinkBase's K, TimeInstall and TimeUninstall.
        /// </summary>
        IObjectBase AddObject2(IObjectBase owner, IObjectDefinition objectDefinition, string nameObj, double coef, DateTime linkInstallTime, DateTime? linkUninstall);

        IObjectBase CreateObjectInstance(IObjectDefinition definition);

        /// <summary>
        /// This is the dated variant of AddLink: the link starts at installDate.
        /// </summary>
        ILinkBase AddLink2(IObjectBase from, IObjectBase to, Relation type, DateTime installDate);

        void RemoveObject(IObjectBase @object);

        ILinkBase AddLink(IObjectBase from, IObjectBase to, Relation relation);
        void RemoveLink(ILinkBase link);
        /// <summary>
        /// Ends a link at deleteTime, instead of removing it the way RemoveLink does.
        /// </summary>
        void RemoveLink2(ILinkBase link, DateTime deleteTime);
        IObjectBase ObjectById(int id);
        IPropertyBase PropertyById(int propertyId);

        IEnumerable<IObjectBase> ObjectsByIds(IEnumerable<int> ids);
        /// <summary>
        /// The id here is an object definition ID, not an object ID.
        /// </summary>
        IEnumerable<IObjectBase> ObjectsByDefinitionId(int id);
    }
}
