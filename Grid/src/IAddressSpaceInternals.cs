/*
 * Holds the address space operations that objects, links and properties call back into. They
 * receive this interface through their own SetAddressSpaceInternals methods. It manages the object
 * and link cache and loads an object's properties, links and incoming links on request. It applies
 * name, value, coefficient and link-time changes through Process methods, and reports property
 * changes with both old and new state. Bulk insertion is bracketed by BeginInsertObjects and
 * EndInsertObjects.
 */
using System;
using System.Collections.Generic;
using Grid.Commands;
using Thread.Utils;

namespace Grid
{
    public interface IAddressSpaceInternals
    {
        IEnumerable<IObjectBase> LoadedObjects { get; }
        /// <summary>
        /// The source defaults to Source.User when it is not given.
        /// </summary>
        ILinkBase AddLink(IObjectBase from, IObjectBase to, Relation relation, Source source = Source.User);
        IObjectBase AddObject(IObjectBase owner, IObjectDefinition definition, int startNumber, bool recursive = false, Source source = Source.User);
        /// <summary>
        /// Adds an object with an id, relation and relation id, coefficient and install time
        /// supplied by the caller.
        /// </summary>
        IObjectBase AddObject(IObjectBase owner, IObjectDefinition definition, int id, string name, Relation relation, int relationId, double coef, DateTime timeInstall);
        void BeginInsertObjects();
        void ClearCache();
        /// <summary>
        /// Returns the synchronization object that callers lock on.
        /// </summary>
        ISynchronizable SyncObject();
        void EndInsertObjects();
        ILinkBase LinkById(int id);
        void LoadObjectIncomingLinks(IObjectBase @object);
        void LoadObjectLinks(IObjectBase @object);
        void LoadObjectProperties(IObjectBase @object);
        /// <summary>
        /// Receives the old and new value, timestamp and quality together, plus a needSave flag, so
        /// a listener can compare both states in one call.
        /// </summary>
        void NotifyPropertyChanged(object sender, IPropertyBase property, object oldValue, object newValue, DateTime oldTimestamp, DateTime newTimestamp, Quality oldQuality, Quality newQuality, bool needSave);
        IObjectBase ObjectById(int id);
        /// <summary>
        /// Each Process method takes the target and its new value (k, install time, optional
        /// uninstall time, name, or value with timestamp and quality).
        /// </summary>
        void ProcessLinkChanges(ILinkBase link, double newK);
        void ProcessLinkInstallChanges(ILinkBase link, DateTime newTimeInstall);
        void ProcessLinkUninstallChanges(ILinkBase link, DateTime? newTimeUninstall);
        void ProcessObjectChanges(IObjectBase @object, string newName);
        void ProcessPropertyChanges(IPropertyBase property, object newValue, DateTime newTimestamp, Quality newQuality);
        IPropertyBase PropertyById(int propertyId);
        void RemoveFromCache(ILinkBase link);
        void RemoveFromCache(IObjectBase @object);
        void MarkLinksForReload(IObjectBase obj);
    }
}
