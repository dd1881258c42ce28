/*
 * Holds one node kind's attributes, all set once in the constructor, plus parent and child kind
 * lists that grow only through AddParent and AddChild. Each add skips a kind already listed, and
 * neither call touches the other list.
 */
using System.Collections.Generic;

namespace OPCBase
{
    /// <summary>
    /// Dictionary entry for a kind of node: its type and UserID (subtype), the number range of its
    /// instances, its properties and the kinds it may hold and be held by (RelObjects).
    /// </summary>
    public class ObjectDefinition : IObjectDefinition
    {
        private readonly List<IObjectDefinition> _parents = new List<IObjectDefinition>();
        private readonly List<IObjectDefinition> _children = new List<IObjectDefinition>();

        public ObjectDefinition(int id, ObjectType type, int userID, string name, string printName, int minNum,
            int maxNum, IList<IPropertyDefinition> properties)
        {
            ID = id;
            Type = type;
            UserID = userID;
            Name = name;
            PrintName = printName;
            MinNum = minNum;
            MaxNum = maxNum;
            // A null properties argument becomes an empty list, so Properties is never null; a
            // non-null list is stored as passed, not copied.
            Properties = properties ?? new List<IPropertyDefinition>();
        }

        public int ID { get; private set; }

        public ObjectType Type { get; private set; }

        public string Name { get; private set; }

        public string PrintName { get; private set; }

        public int UserID { get; private set; }

        public int MaxNum { get; private set; }

        public int MinNum { get; private set; }

        public IList<IPropertyDefinition> Properties { get; private set; }

        /// <summary>
        /// Both getters return the backing list itself, so later adds show up in sequences already
        /// handed out.
        /// </summary>
        public IEnumerable<IObjectDefinition> Parents
        {
            get { return _parents; }
        }

        public IEnumerable<IObjectDefinition> Children
        {
            get { return _children; }
        }

        public void AddChild(IObjectDefinition child)
        {
            // List.Contains uses the element's Equals; ObjectDefinition does not override it here.
            if (!_children.Contains(child))
                _children.Add(child);
        }

        public void AddParent(IObjectDefinition parent)
        {
            if (!_parents.Contains(parent))
                _parents.Add(parent);
        }

        public override string ToString()
        {
            // Returns null when the constructor was given a null name.
            return Name;
        }
    }
}
