/*
 * Builds the tree shown in the template dialog. A node either wraps a template object or is a
 * named group holding an explicit list of template objects. Its children are rebuilt from the
 * object model each time Devices is read, reusing existing nodes matched by object reference so
 * their change state survives. The change flag drives the name prefix and the font style. It is
 * copied from the parent when a node is created, set by a rename or StartChanges, and cleared by
 * ApplyChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.Logic.KP.ControllerData;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;

namespace Melnoro.ViewModel.DialogViewModels
{

	public sealed class TemplateNode : INotifyPropertyChanged
	{
		/// <summary>
		/// Evaluated once, when the type is first used, from whether a fixed marker file exists on
		/// the local disk.
		/// </summary>
		internal static readonly bool ModeDevelopment = File.Exists(@"C:\Work\kia_mode.melnoro");

		private const string PrefixChanged = "[*] ";

		internal TemplateNode Parent;

		internal readonly IObjectBase Object;

		private List<TemplateNode> _devices;

		private readonly TemplateDeviceViewModel _templatesViewModel;

		private readonly bool isGroupByProperty;

		private string _name;

		private bool _changed;

		private readonly IEnumerable<IObjectBase> _childrenObjects;

		private TemplateNode(TemplateDeviceViewModel templates, TemplateNode parent, IObjectBase node)
		{
			_templatesViewModel = templates;
			Parent = parent;
			isGroupByProperty = false;
			Object = node;
			_name = string.Empty;
			// A new child starts out changed when its parent is marked changed.
			_changed = parent?._changed ?? false;
			_childrenObjects = new List<IObjectBase>();
		}

		private TemplateNode(TemplateDeviceViewModel templates, TemplateNode parent, string name, IEnumerable<IObjectBase> children)
		{
			_templatesViewModel = templates;
			Parent = parent;
			isGroupByProperty = true;
			Object = null;
			_name = name;
			_changed = parent?._changed ?? false;
			// Group nodes have no Object, so their children come from this list instead of the
			// object model.
			_childrenObjects = children;
		}

		#region Добавление удаление устройства
		public ICommand AddDeviceCommand => _templatesViewModel?.AddDeviceCommand;

		public ICommand RemoveNodeCommand => _templatesViewModel?.RemoveNodeCommand;

		public ICommand UpdateCommand => _templatesViewModel?.UpdateCommand;

		#endregion

		#region Подсветка Измененных элементов
		public bool IsChanged => _changed;

		public string Prefix
		{
			get
			{
				if (!_changed)
				{
					return string.Empty;
				}
				return PrefixChanged;
			}
		}
		#endregion

		#region Имя, название, переименование группы и устройства
		/// <summary>
		/// Имя шаблона или группы
		/// </summary>
		public string Name
		{
			get
			{
				if (Object != null)
				{
					return Object.Name;
				}
				return _name;
			}
			set
			{
				// Renaming a group node only changes its local name and touches no object.
				if (isGroupByProperty)
				{
					if (_name == value)
					{
						return;
					}
					_name = value;
				}
				else
				{
					if (Object == null || Object.Name == value)
					{
						return;
					}

					// For an editable group the new name must be unique among its siblings. A
					// clash leaves the name unchanged and sends no notification.
					if (EditableGroup(Object))
					{
						var groups = Object.Parent().Children();
						if (groups != null)
						{
							if (groups.Where(o => o != Object).Where(o => o.Name == value).Count() > 0)
							{
								return;
							}
							Object.Name = value;
							_changed = true;
						}
					}
					else
					{
						Object.Name = value;
						_changed = true;
					}
				}

				// Also reached when the sibling list is null; nothing is renamed then, but the
				// bindings are still refreshed.
				RaiseName();
				RaiseNodeStyle();
			}
		}

		public override string ToString() => Name;
		#endregion

		#region Дочерняя иерархия
		public IEnumerable<TemplateNode> Devices
		{
			get
			{
				if (isGroupByProperty)
				{
					// Rebuilt on every read so that nodes added to or removed from the model
					// appear, while existing nodes are kept rather than recreated.
					_devices = UpdateTemplates(_templatesViewModel, this, _devices, _childrenObjects);
				}
				else
				{
					_devices = UpdateTemplates(_templatesViewModel, this, _devices, Object.ChildrenWithTag(TagID.MelnoroTemplateIuXml));
				}
				RaisePropertyChanged("TemplateNode");
					return _devices;
			}
		}

		#endregion

		#region Свойства иерархии/шаблона для привязок в UI
		/// <summary>
		/// Является ли группой нода
		/// </summary>
		public bool IsGroup => Object.CheckTag(TagID.MelnoroGroupTemplatesIu);

		/// <summary>
		/// Необходимо определить какие ноды можно переименовывать
		/// </summary>
		public bool IsEditableNode => IsGroup && EditableGroup(Object) || !IsGroup && IsUserObject(Object);

		/// <summary>
		/// Стиль нода
		/// </summary>
		public FontStyle FontStyleNode
		{
			get
			{
				// курсив при изменении
				if (IsEditableNode && _changed)
				{
					return FontStyles.Italic;
				}

				return FontStyles.Normal;
			}
		}

		/// <summary>
		/// Толщина нода
		/// </summary>
		public FontWeight FontWeightNode
		{
			get
			{

				if (IsEditableNode)
				{
					return _changed ? FontWeights.Normal : FontWeights.Normal;
				}
				return FontWeights.Bold;
			}
		}


		#endregion

		#region Изменения UI
		/// <summary>
		/// Уведомление через привязки обновить имя
		/// </summary>
		public void RaiseName()
		{
			RaisePropertyChanged("Name");
			RaisePropertyChanged("Prefix");
		}

		/// <summary>
		/// Обновление стиля нода
		/// </summary>
		public void RaiseNodeStyle()
		{
			RaisePropertyChanged("FontStyleNode");
			RaisePropertyChanged("FontWeightNode");
		}

		#endregion

		#region Внутренние методы 

		/// <summary>
		/// Свойство по которому определяем шаблон пользователя
		/// </summary>
		public bool IsUserObject() => IsUserObject(Object);

		internal void ApplyChanges()
		{
			_changed = false;
			RaiseNodeStyle();
			RaiseName();
		}

		internal void StartChanges()
		{
			_changed = true;
			RaiseNodeStyle();
			RaiseName();
		}

		/// <summary>
		/// Шаблон пользователя: примечание начинается с «*»
		/// </summary>
		internal static bool IsUserObject(IObjectBase device) => device != null && device.Get(PropertyType.FileName, string.Empty).StartsWith("*");

		/// <summary>
		/// Работа с шаблонами группы
		/// </summary>
		internal static bool EditableGroup(IObjectBase groupBase)
		{
			// Здесь нужно посчитать содержимое группы, и если есть шаблоны, которые не указывают на *.json файлы, то переименовывать их(группу) нельзя чтобы не создавать проблем
			var result = false;
			if (groupBase != null)
			{
				// Flags any template child that is not a user template, judged by its FileName
				// property starting with an asterisk. A missing FileName counts as not a user
				// template.
				result =  groupBase.ChildrenWithTag(TagID.MelnoroTemplateIuXml).Any(o => !IsUserObject(o));
			}

			// This reduces to: the group is non-null and contains no template that is not a user
			// template. A group with no templates therefore counts as editable.
			return groupBase != null && ((groupBase.Name != groupBase.Definition.Name && !result) || !result);
		}

		internal static List<TemplateNode> UpdateTemplates(TemplateDeviceViewModel templatesVM, TemplateNode parent, IEnumerable<TemplateNode> templateNodes, IEnumerable<IObjectBase> templates)
		{
			var result = new List<TemplateNode>();

			foreach (var template in templates)
			{
				// Matching is by object reference. For example, with existing nodes for A and B
				// and templates B and C, the result is the old B node re-parented plus a new C
				// node, and A's node is dropped.
				var node = templateNodes?.FirstOrDefault(t => t.Object == template);
				if (node != null)
				{
					node.Parent = parent;
				}

				result.Add(node ?? new TemplateNode(templatesVM, parent, template));
			}

			return result;
		}

		internal static List<TemplateNode> UpdateTemplates(TemplateDeviceViewModel templatesVM, TemplateNode parent, IDictionary<string, List<IObjectBase>> groups, IEnumerable<IObjectBase> templates)
		{
			var result = new List<TemplateNode>();

			// одиночные шаблоны должны идти в начале списка
			foreach (var template in templates?.Where(o => !groups.Any(t => t.Key == o.Name)))
			{
				result.Add(new TemplateNode(templatesVM, parent, template));
			}

			foreach (var item in groups)
			{
				// A group key that also names a template becomes that template's node when the
				// group is editable. Otherwise, or when no template has that name, a named group
				// node is made with the key's list as its children.
				var name = templates?.Where(o => item.Key == o.Name);
				if (name != null && name.Count() > 0)
				{
					var group = name.First();

					if (EditableGroup(group))
					{
						result.Add(new TemplateNode(templatesVM, parent, group));
						continue;
					}
				}

				result.Add(new TemplateNode(templatesVM, parent, item.Key, item.Value));
			}

			// обновление свойства чтобы обновились шрифты
			parent?.RaisePropertyChanged("this");

			return result;
		}

		#endregion Внутренние методы 

		#region Изменение свойств на шаблоне

		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
