/*
 * Gives the address space write access to an object and lets the object be synchronized. Through
 * it, the address space attaches properties and outgoing and incoming links and reads them back.
 * It can also change the object's id and name and trigger reloads of links or properties.
 */
using System;
using System.Collections.Generic;
using Thread.Utils;

namespace Grid
{
    public interface IObjectInternals : ISynchronizable
    {
        IPropertyBase AddProperty(IPropertyBase property);
        /// <summary>
        /// The source tells where the link came from.
        /// </summary>
        ILinkBase AddLink(ILinkBase link, Source source);
        IEnumerable<ILinkBase> GetLinks();
        void MarkLinksForReload();        
        void RemoveLink(ILinkBase link);
        ILinkBase AddIncomingLink(ILinkBase link);
        IEnumerable<ILinkBase> GetIncomingLinks();
        IEnumerable<IPropertyBase> GetProperties();
        void RemoveIncomingLink(ILinkBase link);
        void SetId(int newId);
        void SetName(string newName);
        void SetAddressSpaceInternals(IAddressSpaceInternals addressSpaceInternals);
        /// <summary>
        /// Raised when SetId gives the object a new id.
        /// </summary>
        event EventHandler<ObjectBaseIdChangedEventArg> IdChanged;
        void ReloadProperties();
    }
}
