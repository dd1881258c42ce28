/*
 * Projects domain objects, or a bare list of properties, into an ExpandoObject whose keys are
 * display names and whose values are property values, and keeps both sides in step. Properties are
 * grouped by definition, so one key can stand for the same property on several objects. Edits to
 * expando keys go through OnViewItemChanged and SaveProps into every matching property. Property
 * Changed events refresh the expando only while exactly one object is shown. OnViewItemChanged is
 * detached during those refreshes, and _skipASPropertyChanged is set during saves, so neither
 * direction echoes back into the other.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using Grid;
using System.Windows;

namespace TemplateSelectorControl
{
	internal class ObjectToExpandoConverter
	{
		/// <summary>
		/// Maps each expando key to its definition; OnASPropertyChanged uses it to find the key for
		/// a changed property, and SaveProps uses it to find which properties to write.
		/// </summary>
		private readonly Dictionary<string, IPropertyDefinition> _namesToDefs = new Dictionary<string, IPropertyDefinition>();
		public Dictionary<string, IPropertyDefinition> NamesToDefs { get { return _namesToDefs; } }

		private readonly Dictionary<string, IPropertyBase> _namesToProp = new Dictionary<string, IPropertyBase>();
		public Dictionary<string, IPropertyBase> NamesToProp { get { return _namesToProp; } }

		/// <summary>
		/// Chosen per GetExpando call: DeveloperPropsNamer in developer mode, otherwise
		/// BasePropsNamer.
		/// </summary>
		private Func<IPropertyDefinition, string> _propertyNamer;

		private TagID _propertiesTag;
		private bool _recursive;
		private bool _showMainProps;
		private bool _isDeveloper;

		/// <summary>
		/// These keys are written by SetMainProps before any property key, so a property whose name
		/// collides with one of them is skipped by the ContainsKey check.
		/// </summary>
		private const string NameProp = "Имя";
		private const string IdObjProp = "Id";
		private const string DefProp = "Тип объекта";

		private ExpandoObject Expando { get; set; }

		/// <summary>
		/// A null _objects marks property-list mode, and the change handlers then work on _propes
		/// instead.
		/// </summary>
		private IEnumerable<IObjectBase> _objects;
		private IObjectBase _object;

		private IEnumerable<IPropertyBase> _propes;

		private string DeveloperPropsNamer(IPropertyDefinition propDef)
		{
			// Appends the definition's Type in parentheses to the base name.
			return string.Format("{0} ({1})", BasePropsNamer(propDef), propDef.Type);
		}

		private string BasePropsNamer(IPropertyDefinition propDef)
		{
			// Replaces commas and slashes with look-alike characters and dots with underscores, so
			// "a.b/c,d" becomes "a_b⁄c‚d" and no key holds any of these three characters.
			return propDef.Name
				.Replace(",", "‚")
				.Replace(".", "_")
				.Replace("/", "⁄");
		}

		private string GetPropPathTitle(IPropertyBase property)
		{
			IObjectBase currentParent = property.Owner;
			var sb = new StringBuilder();

			// Walks from the owner up through Parent() until it reaches the shown object or null,
			// prefixing each ancestor. For a property on C, where C is a child of B and B a child
			// of the shown A, the result is "B_C_"; a property owned by A itself gives "".
			for (; currentParent != _object && currentParent != null; currentParent = currentParent.Parent())
            {
				sb = sb.Insert(0, "_").Insert(0, currentParent.Name);
			}
			return sb.ToString();
		}

		public void ClearExpando(ICollection<string> readOnlyProps)
		{
			// In property-list mode _objects is null, so this returns without clearing the maps or
			// detaching handlers.
			if (_objects == null || Expando == null) return;

			_namesToDefs.Clear();
			_namesToProp.Clear();

			try
			{
				foreach (var item in _objects.OfType<INotifyPropertyChanged>())
				{
					item.PropertyChanged -= OnGridObjectChanged;
				}

				((INotifyPropertyChanged)Expando).PropertyChanged -= OnViewItemChanged;
				// The property list is recomputed from the current _objects, _recursive and
				// _propertyNamer rather than stored, so it matches what was attached only while
				// those fields are unchanged.
				foreach (IPropertyBase asProp in ActualProperties())
                {
					asProp.Changed -= OnASPropertyChanged;
					var propName = _propertyNamer(asProp.Definition);
					if (readOnlyProps.Contains(propName))
						readOnlyProps.Remove(propName);
                }
			}
			catch { }
		}

		public ExpandoObject GetExpando(IEnumerable<IObjectBase> objects, TagID propertiesTag, bool isDeveloper, bool recursive, bool showMainProps, ICollection<string> readOnlyProps)
		{
			if (objects == null)
			{
				ClearExpando(readOnlyProps);
				return null;
			}

            _objects = objects.Where(o => o != null).ToList();

            _object = objects.FirstOrDefault();

            _propertiesTag = propertiesTag;
			_isDeveloper = isDeveloper;
			_propertyNamer = isDeveloper ? (Func<IPropertyDefinition, string>)DeveloperPropsNamer : BasePropsNamer;

			// Recursion into children and the three main keys apply only when exactly one non-null
			// object remains.
			bool isSingle = _objects.Count() == 1;

			_recursive = recursive & isSingle;
			_showMainProps = showMainProps & isSingle;

			return GetExpando(readOnlyProps);
		}

		private ExpandoObject GetExpando(ICollection<string> readOnlyProps)
		{
			// Expando is reset first, so a failed build leaves it null and the handlers find no
			// expando.
			Expando = null;
			if (_objects == null) return null;

			try
			{
				var expando = new ExpandoObject();
				IDictionary<string, object> d = expando;

				if (_showMainProps) SetMainProps(_objects, d);

				// Grouping by definition folds several objects into one key; for example, two
				// selected objects that each have a Width property yield one Width key whose value
				// comes from AggregatePropValue.
				foreach (var pair in ActualProperties().GroupBy(p => p.Definition).ToList())
				{
					// Definitions with no access right get no key.
					if (pair.Key.AccessRight == AccessRight.None) continue;

					var prop = _propertyNamer(pair.Key);
					// Developer keys embed the first property's value at build time, as in "Width
					// (T) = 10".
					if (_isDeveloper)
						prop = string.Format("{0} = {1}", prop, pair.FirstOrDefault().Value);
					if (_recursive)
						prop = GetPropPathTitle(pair.First()) + prop;

					// Read-only names are added even when the key is then skipped as a duplicate.
					if (pair.Key.AccessRight == AccessRight.Read)
						readOnlyProps.Add(prop);
					
					if (!d.ContainsKey(prop))
					{
						_namesToDefs[prop] = pair.Key;
						_namesToProp[prop] = pair.First();

						d[prop] = AggregatePropValue(pair);

						// Every property in the group is subscribed, not only the first.
						foreach (var p in pair) p.Changed += OnASPropertyChanged;
					}
				}

				((INotifyPropertyChanged)expando).PropertyChanged += OnViewItemChanged;

				Expando = expando;
				return expando;
			}
			catch
			{
				return null;
			}
		}


		/// <summary>
		/// Builds the expando from a bare property list; _objects is cleared, so edits are saved
		/// to these properties.
		/// </summary>
		public ExpandoObject GetExpando(IEnumerable<IPropertyBase> properties)
		{
			if (properties == null)
			{
				ClearExpando(new List<string>());
				return null;
			}

			try
			{
				var expando = new ExpandoObject();
				IDictionary<string, object> d = expando;

				List<IGrouping<IPropertyDefinition, IPropertyBase>> gr = properties.GroupBy(p => p.Definition).ToList();
				_propes = properties.ToList();
				// Clearing _objects switches OnViewItemChanged to save into _propes.
				_objects = null;

				foreach (var pair in gr)
				{
					if (pair.Key.AccessRight == AccessRight.None) continue;

					// This path always uses plain names, with no developer suffix, no path prefix
					// and no read-only tracking. There is no ContainsKey check, so a later group
					// with the same name overwrites the value and both maps.
					_propertyNamer = BasePropsNamer;
                    var prop = _propertyNamer(pair.Key);

                    _namesToDefs[prop] = pair.Key;
					_namesToProp[prop] = pair.First();

					d[prop] = AggregatePropValue(pair);

					foreach (var p in pair) p.Changed += OnASPropertyChanged;
				}

				((INotifyPropertyChanged)expando).PropertyChanged += OnViewItemChanged;

				Expando = expando;
				return expando;
			}
			catch
			{
				return null;
			}
		}

		private void SetMainProps(IEnumerable<IObjectBase> newItemsActual, IDictionary<string, object> dictionary)
		{
			// Uses only the first object, since this runs only when exactly one is shown; the
			// object is also subscribed so its renames reach NameProp.
			IObjectBase obj = newItemsActual.First();
			dictionary[NameProp] = obj.Name;
			dictionary[IdObjProp] = obj.Id;
			dictionary[DefProp] = obj.Definition.Name;
			if (_isDeveloper)
				dictionary[DefProp] += string.Format(" ({0})", obj.Definition.ID);
			var notify = obj as INotifyPropertyChanged;
			if (notify != null)
				notify.PropertyChanged += OnGridObjectChanged;
		}

		private IEnumerable<IPropertyBase> ActualProperties()
		{
			// ToList evaluates the lazy recursive chain once.
			return ActualProperties(_objects, _recursive).ToList();
		}

		private IEnumerable<IPropertyBase> ActualProperties(IEnumerable<IObjectBase> items, bool recursive)
		{
			if (items == null || !items.Any()) return Enumerable.Empty<IPropertyBase>();

			var newInItems = items.SelectMany(o => o.Properties).Where(p => p.CheckTagOrAny(_propertiesTag));
			if (!recursive) return newInItems;

			var children = items.SelectMany(i => i.Children().ToList());
			// The walk proceeds level by level: properties of these items, then of all their
			// children, then grandchildren, and it stops at a level with no items.
			return newInItems.Concat(ActualProperties(children, true));
		}

		private IEnumerable<IPropertyBase> ActualProperties(IPropertyDefinition propDef)
		{
			// The same walk, filtered to one definition; SaveProps uses it.
			return ActualProperties(_objects, _recursive, propDef).ToList();
		}

		private IEnumerable<IPropertyBase> ActualProperties(IEnumerable<IObjectBase> items, bool recursive, IPropertyDefinition propDef)
		{
			if (items == null || !items.Any()) return Enumerable.Empty<IPropertyBase>();

			var newInItems = items.SelectMany(o => o.Properties).Where(p => p.Definition == propDef && p.CheckTagOrAny(_propertiesTag));
			if (!recursive) return newInItems;

			var children = items.SelectMany(i => i.Children().ToList());
			return newInItems.Concat(ActualProperties(children, true, propDef));
		}

		private object AggregatePropValue(IEnumerable<IPropertyBase> properties)
		{
			if (properties == null || !properties.Any()) return null;
			var list = properties.GroupBy(p => p.Value);
			// Values 5 and 5 give 5, while 5 and 7 give the definition's DefaultValue.
			return list.Count() == 1 ? list.First().Key : properties.First().Definition.DefaultValue;
		}

		private void OnGridObjectChanged(object sender, PropertyChangedEventArgs eventArgs)
		{
			// The handler detaches itself once nothing is shown.
			if (_objects == null || !_objects.Any())
			{
				(sender as INotifyPropertyChanged).PropertyChanged -= OnGridObjectChanged;
				return;
			}

			// Only Name is mirrored. The expando assignment raises OnViewItemChanged, which writes
			// the same name back to the single object.
			if (eventArgs.PropertyName == "Name")
			{
				((IDictionary<string, object>)Expando)[NameProp] = _objects.First().Name;
			}
		}

		/// <summary>
		/// Set while SaveProps writes, so Changed events raised by those writes are ignored.
		/// </summary>
		private bool _skipASPropertyChanged = false;
		private void OnASPropertyChanged(object sender, PropertyBaseChangedEventArg e)
		{
			if (_skipASPropertyChanged == true) return;

			IPropertyBase prop = sender as IPropertyBase;
			if (prop == null) return;

			// A property whose owner is no longer shown has every handler on that owner removed.
			if (_objects == null || !IsShownOwner(prop.Owner))
			{
				Unsubscribe(prop.Owner);
				return;
			}

			IDictionary<string, object> d = Expando;
			// If the definition no longer backs a key, only this property's handler is removed.
			if (d == null || !NamesToDefs.ContainsValue(prop.Definition))
			{
				prop.Changed -= OnASPropertyChanged;
				return;
			}

			// With several objects the aggregated value is not recomputed.
			if (_objects.Count() != 1) return;

			try
			{
				// OnViewItemChanged is detached around the assignment, so refreshing the key does
				// not save it back.
				var key = NamesToDefs.First(pair => pair.Value == prop.Definition).Key;
                ((INotifyPropertyChanged)Expando).PropertyChanged -= OnViewItemChanged;
				d[key] = prop.Value;
                ((INotifyPropertyChanged)Expando).PropertyChanged += OnViewItemChanged;
			}
			catch { }
		}

		private bool IsShownOwner(IObjectBase owner)
		{
			// In recursive mode the check climbs through Parent(), so descendants of a shown
			// object count; otherwise only the owner itself is checked.
			for (var o = owner; o != null; o = _recursive ? o.Parent() : null)
				if (_objects.Contains(o)) return true;
			return false;
		}

		private void Unsubscribe(IObjectBase obj)
		{
			// Only owners implementing INotifyPropertyChanged are processed, and that covers their
			// property handlers too.
			INotifyPropertyChanged notify = obj as INotifyPropertyChanged;
			if (notify == null) return;

			try
			{
				notify.PropertyChanged -= OnGridObjectChanged;
				foreach (var prop in obj.Properties)
				{
					prop.Changed -= OnASPropertyChanged;
				}
			}
			catch { }
		}

		private void OnViewItemChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_objects != null)
			{
				// The NameProp key renames the single object directly instead of going through
				// SaveProps.
				if (_objects.Count() == 1 && e.PropertyName == NameProp)
				{
					_objects.First().Name = ((IDictionary<string, object>)Expando)[NameProp] as string;
					return;
				}
				SaveProps(e.PropertyName);
			}
			else
			{
				SaveProps(e.PropertyName, _propes);
			}
		}

		/// <summary>
		/// Property-list variant: it writes only to the items of the given list that share the
		/// key's definition.
		/// </summary>
		private void SaveProps(string propertyName, IEnumerable<IPropertyBase> propes)
		{
			IDictionary<string, object> dictionary = Expando;
			if (dictionary == null) return;

			var val = dictionary[propertyName];
			IPropertyDefinition propDef;

			_namesToDefs.TryGetValue(propertyName, out propDef);
			if (propDef == null) return;

			// Only ReadWrite and OverrideOnly definitions are written back; edits to other keys
			// stay in the expando.
			if (propDef.AccessRight != AccessRight.ReadWrite && propDef.AccessRight != AccessRight.OverrideOnly)
				return;

			try
			{
				foreach (var prop in propes.Where(prop => prop.Definition == propDef))
				{
					prop.Changed -= OnASPropertyChanged;

					_skipASPropertyChanged = true;
					try
					{
						prop.Value = val;
					}
					finally
					{
						_skipASPropertyChanged = false;
						prop.Changed += OnASPropertyChanged;
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Ошибка");
			}
		}

		private void SaveProps(string propertyName)
		{
			IDictionary<string, object> dictionary = Expando;
			if (dictionary == null) return;

			var val = dictionary[propertyName];
			IPropertyDefinition propDef;

			_namesToDefs.TryGetValue(propertyName, out propDef);
			if (propDef == null) return;

			if (propDef.AccessRight != AccessRight.ReadWrite && propDef.AccessRight != AccessRight.OverrideOnly)
				return;

			try
			{
				// Writes every property with this definition across the shown objects, so editing
				// a shared key with three objects selected sets all three.
				foreach (var prop in ActualProperties(propDef))
				{
					prop.Changed -= OnASPropertyChanged;

					_skipASPropertyChanged = true;
					try
					{
						prop.Value = val;
					}
					finally
					{
						_skipASPropertyChanged = false;
						prop.Changed += OnASPropertyChanged;
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Ошибка");
			}
		}
	}
}
