/*
 * Builds a tree of nodes, where each node holds its owner, a descriptor, child nodes and
 * PropertyHandler entries. Callers fill the tree through AddChild and AddProperty, then look it
 * up: a property by type id, a property by name through an id-to-name dictionary, or a child by
 * descriptor name. GetFullName walks the owner links upward to build a dotted path that leaves out
 * the root.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;

namespace Valnevia.OPC.Plugin.Om.ObroTia
{
	public class ObjectHandler
	{
		public readonly ObjectHandler Owner;
		public readonly ObjectDescriptor Descriptor;
		private readonly List<ObjectHandler> _children;
		private readonly List<PropertyHandler> _properties;

		public IEnumerable<ObjectHandler> Children
		{
			get { return _children; }
		}

		public IEnumerable<PropertyHandler> Properties
		{
			get { return _properties; }
		}

		public ObjectHandler(ObjectHandler owner, ObjectDescriptor descriptor)
		{
			Owner = owner;
			Descriptor = descriptor;
			_children = new List<ObjectHandler>();
			_properties = new List<PropertyHandler>();
		}

		public void AddChild(ObjectHandler child)
		{
			_children.Add(child);
		}

		public void AddProperty(PropertyHandler property)
		{
			_properties.Add(property);
		}

		public PropertyHandler FindProperty(int propId)
		{
			var lst = _properties;
			// Returns the first property whose descriptor TypeId equals propId, or null if none
			// matches; duplicates after the first are never returned.
			return lst?.FirstOrDefault(p => p.desc.TypeId == propId);
		}

		public PropertyHandler FindProperty(string name, Dictionary<int, string> dic)
		{
			if (_properties == null || dic == null)
				return null;
			foreach (PropertyHandler ph in _properties)
			{
				string propName;
				// A property whose TypeId has no entry in dic is skipped, so it cannot be found by
				// name even if its descriptor has one.
				if (dic.TryGetValue(ph.desc.TypeId, out propName) && propName == name)
					return ph;
			}
			return null;
		}

		// получить список свойств имеющих PropertyHandler
		public List<int> GetProperties()
		{
			var ret = new List<int>();
			if (_properties == null)
				return ret;
			return _properties.Select(p => p.desc.TypeId).ToList();
		}

		public ObjectHandler FindChild(string name)
		{
			var lst = _children;
			return lst?.FirstOrDefault(o => o.Descriptor.Name == name);
		}

		/// <summary>
		/// The root node, which has no owner, gets an empty string, and the root's own name is
		/// never part of any path. For root R with child A and grandchild B, calling this on B
		/// pushes B, then A, and stops at R; the stack enumerates A then B, giving "A.B".
		/// </summary>
		public string GetFullName()
		{
			if (Owner == null)
				return "";
			var owner = Owner;
			// szMax only sizes the StringBuilder, as each pushed name's length plus one for its
			// dot.
			var szMax = Descriptor.Name.Length + 1;
			var stack = new Stack<ObjectHandler>();
			stack.Push(this);
			while (owner.Owner != null)
			{
				stack.Push(owner);
				szMax += owner.Descriptor.Name.Length + 1;
				owner = owner.Owner;
			}
			var sb = new StringBuilder(szMax);
			foreach (var oh in stack)
			{
				sb.Append(oh.Descriptor.Name);
				// Stack enumeration is last-in-first-out, so this node comes out last and is the
				// only name without a trailing dot.
				if (oh != this)
					sb.Append('.');
			}
			return sb.ToString();
		}
	}
}
