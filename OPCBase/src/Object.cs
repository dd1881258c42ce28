using System;
using System.Collections.Generic;
using System.Linq;

namespace OPCBase
{
    /// <summary>
    /// Node of the OPC address space: a channel, controller, module, input and so on. A node made
    /// with a parent adds itself to the parent's children; its full name is the parent's full name
    /// and its own name joined by a dot, as OPC item ids are.
    /// </summary>
    public class Object : IObject
    {
        private readonly IList<IProperty> _properties;
        private readonly List<IObject> _children = new List<IObject>();
        private IObject _parent;
        private string _name;
        private string _description;
        private IAddressSpaceInternals _internals;

        public Object(int id, short number, string name, string description, byte[] data,
            IList<IProperty> properties, IObjectDefinition definition, IObject parent)
        {
            ID = id;
            Number = number;
            _name = name;
            _description = description;
            Data = data;
            _properties = properties ?? new List<IProperty>();
            Definition = definition;
            if (parent != null)
                parent.AddChild(this);
        }

        public int ID { get; private set; }

        /// <summary>
        /// The id of the node this one stands for: its own id here, the target's for a link.
        /// </summary>
        public virtual int RealID
        {
            get { return ID; }
        }

        public short Number { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                    return;
                string old = _name;
                _name = value;
                _internals?.SaveChanges(this);
                NameChanged?.Invoke(this, new ObjectNameChangedArg(this, old));
            }
        }

        public string FullName
        {
            get { return _parent == null ? Name : _parent.FullName + "." + Name; }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description == value)
                    return;
                string old = _description;
                _description = value;
                _internals?.SaveChanges(this);
                DescriptionChanged?.Invoke(this, new ObjectDescriptionChangedArg(this, old));
            }
        }

        public byte[] Data { get; set; }

        public bool Updated { get; set; }

        public IList<IProperty> Properties
        {
            get { return _properties; }
        }

        public IObjectDefinition Definition { get; private set; }

        public IObject Parent
        {
            get { return _parent; }
        }

        public IList<IObject> Children
        {
            get { return _children; }
        }

        public object SandboxObject { get; set; }

        public object Tag { get; set; }

        public event EventHandler<ObjectNameChangedArg> NameChanged;

        public event EventHandler<ObjectDescriptionChangedArg> DescriptionChanged;

        /// <summary>
        /// Drops the whole subtree and the properties of this node.
        /// </summary>
        public void Clear()
        {
            foreach (var child in _children)
                child.Clear();
            _children.Clear();
            _properties.Clear();
        }

        public void AddChild(IObject child)
        {
            if (child == null || _children.Contains(child))
                return;
            var node = child as Object;
            if (node != null)
            {
                (node._parent as Object)?.DeleteChild(node);
                node._parent = this;
            }
            _children.Add(child);
        }

        public void AddProperty(IProperty property)
        {
            if (property != null && !_properties.Contains(property))
                _properties.Add(property);
        }

        public IProperty PropertyByID(int PropID)
        {
            return _properties.FirstOrDefault(p => p.Definition != null && p.Definition.ID == PropID);
        }

        /// <summary>
        /// True when this node lies below obj, judged by the full names.
        /// </summary>
        public bool IsChildFor(IObject obj)
        {
            return obj != null && FullName.StartsWith(obj.FullName + ".", StringComparison.Ordinal);
        }

        public void SetInternals(IAddressSpaceInternals internals)
        {
            _internals = internals;
        }

        public void DeleteChild(IObject child)
        {
            if (_children.Remove(child))
            {
                var node = child as Object;
                if (node != null && node._parent == this)
                    node._parent = null;
            }
        }

        public void DeleteProperty(IProperty property)
        {
            _properties.Remove(property);
        }

        /// <summary>
        /// Moves the node under parent with a new number and name, without saving (the address
        /// space has written the move to its database already).
        /// </summary>
        public void MoveTo(IObject parent, short number, string name)
        {
            parent.AddChild(this);
            Number = number;
            _name = name;
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
