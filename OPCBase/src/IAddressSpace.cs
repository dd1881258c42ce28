/*
 * Contract for a store of objects and properties built from an IDictionary of definitions and
 * reached through ConnectionString. Callers load it with a dictionary, then create, find, change
 * and delete objects and properties, persisting edits through the SaveChanges overloads. Events
 * report object creation, object deletion and connection failure.
 */
using System;
using System.Collections.Generic;

namespace OPCBase
{
    public interface IAddressSpace
    {
        string ConnectionString { get; set; }

        IObject Root { get; }

        IDictionary Dictionary { get; }
        IEnumerable<IProperty> Properties { get; }
        IEnumerable<IObject> Objects { get; }

        void Load(IDictionary Dictionary);

        /// <summary>
        /// The two AddObject overloads differ in how properties are supplied: a flag plus a
        /// description here, or an explicit ObjectPropertyArg list in the next one.
        /// </summary>
        IObject AddObject(IObject Owner, IObjectDefinition Definition, string Name, string description, bool allProperties, int Number);

        IObject AddObject(IObject Owner, IObjectDefinition Definition, string Name, int Number, IEnumerable<ObjectPropertyArg> Properties);

        IProperty AddProperty(IObject Owner, IPropertyDefinition Definition, object Value);

        IObject ObjectByID(int ID);
        IProperty PropertyByID(int ID);

        bool DeleteProperties(IEnumerable<int> propertyIds);
        bool DeleteObjects(IEnumerable<IObject> objects);

        void SaveChanges(IProperty Property);
        void SaveChanges(IObject Object);

        int GetFreeObjectNumber(IObject Owner, IObjectDefinition ObjDef);

        event EventHandler<ObjectCreatedArgs> ObjectCreated;
        event EventHandler<ObjectEventArgs> ObjectDeleted;
        event EventHandler<ConnectionFailArg> ConnectionFailed;
    }
}
