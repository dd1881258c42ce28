/*
 * Tree of import objects, each bound to an object definition, holding properties keyed by
 * PropertyType and an ordered child list with parent back-links. Adds are checked against the
 * definition's allowed properties and children. ChangeType swaps the definition and drops
 * properties the new one no longer allows. ItemId derives a dotted path from the parent chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OPCBase;

namespace Melnoro.Import.OPC.Model
{
	public class OpcObject
	{
		private readonly Dictionary<PropertyType, OpcProperty> _properties;
		private readonly List<OpcObject> _children;

		private OpcObject _parent;

		/// <summary>
		/// A null name becomes empty, and number -1 marks the number as not yet assigned, which
		/// GenerateNameAndNumber checks before choosing one.
		/// </summary>
		public OpcObject(IObjectDefinition definition, string name = null, short number = -1)
		{
			if (definition == null)
				throw new ArgumentNullException("definition");

			// название, номер доступны для объекта до явного указания их (указываются из контроллера)

			Definition = definition;
			_properties = new Dictionary<PropertyType, OpcProperty>();
			_children = new List<OpcObject>();

			if (name == null)
				Name = string.Empty;
			else
				Name = name;

			Number = number;
		}

		public OpcObject Add(OpcProperty property)
		{
			if (property == null)
				throw new ArgumentNullException("property");

			// Properties whose Action is None skip the definition check, so they can be stored
			// even if the definition does not list them.
			if (property.Action != ImportAction.None && !Definition.Properties.Contains(property.Definition))
				throw new InvalidOperationException(string.Format("Объект '{0}' не содержит свойства '{1}'", Definition.Name, property.Definition.Name));

			// Keyed by the definition ID, so a second property with the same ID replaces the
			// first.
			_properties[(PropertyType) property.Definition.ID] = property;
			return this;
		}

		public OpcObject Add(OpcObject child)
		{
			if (!Definition.Children.Contains(child.Definition))
				throw new InvalidOperationException(string.Format("Объект '{0}' не может являться потомком объекта '{1}'", child.Definition.Name, Definition.Name));

			_children.Add(child);
			child.SetParent(this);
			return this;
		}

		public void Remove(OpcObject child)
		{
			if (!_children.Contains(child))
				throw new InvalidOperationException();

			_children.Remove(child);
			child.SetParent(null);
		}

		/// <summary>
		/// Returns defaultValue when the property is absent. Enum targets go through Int64, so a
		/// stored 2 becomes the enum value 2. Other types use Convert.ChangeType, which throws when
		/// the value cannot be converted.
		/// </summary>
		public T Get<T>(PropertyType propertyType, T defaultValue)
		{
			var opcProperty = this[propertyType];
			if (opcProperty == null)
				return defaultValue;

			var t = typeof(T);
			if (t.IsEnum)
				return (T) Enum.ToObject(t, Convert.ToInt64(opcProperty.Value));

			return (T) Convert.ChangeType(opcProperty.Value, typeof(T));
		}

		public OpcProperty this[PropertyType type]
		{
			get
			{
				OpcProperty property;
				return !_properties.TryGetValue(type, out property) ? null : property;
			}
		}

		public short Number { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// Names are joined from the root down with dots; for example, root "A", child "B",
		/// grandchild "C" gives "A.B.C".
		/// </summary>
		public string ItemId
		{
			get
			{
				if (Parent == null)
					return Name;

				var opcObject = this;
				var itemId = new StringBuilder();
				itemId.Append(opcObject.Name);

				for (opcObject = Parent; opcObject != null; opcObject = opcObject.Parent)
				{
					itemId.Insert(0, opcObject.Name + ".");
				}

				return itemId.ToString();
			}
		}

		public OpcObject Parent { get { return _parent; } }
		public IEnumerable<OpcObject> Children { get { return _children; } }
		public IObjectDefinition Definition { get; private set; }
		public IEnumerable<OpcProperty> Properties { get { return _properties.Values; } }
		public ImportAction Action { get; internal set; }

		public override string ToString()
		{
			return string.Format("{0} ({1}), {2}", Name, Definition.Name, Number);
		}

		private void SetParent(OpcObject parent)
		{
			_parent = parent;
		}

		internal void ChangeType(IObjectDefinition objectDefinition)
		{
			Definition = objectDefinition;

			// Iterates over a copy because removing from the dictionary while enumerating its
			// Values would throw.
			foreach (var property in _properties.Values.ToList())
			{
				if (property.Action != ImportAction.None && !Definition.Properties.Contains(property.Definition))
					_properties.Remove((PropertyType)property.Definition.ID);
			}
		}
	}
}
