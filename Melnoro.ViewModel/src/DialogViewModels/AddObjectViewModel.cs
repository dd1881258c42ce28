/*
 * Backs a dialog for choosing what kind of object to add under a target node. The constructor
 * resolves the target, asks the rights service which templates are available there, filters them
 * by the requested device kind, and hands a lazy template enumerator to GroupsOnProperties, which
 * builds named groups. Selection then runs from group name to template group object and subtype,
 * and on to the visible property list; each setter updates the next stage and raises notifications
 * for the flags that depend on it. A small bit mask records which of the fixed device groups is
 * marked selected. The visible list is reshaped whenever the protocol-type property changes, so a
 * subscription is kept on whichever protocol property is in the list and must be released through
 * Cleanup.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Grid;
using Object = System.Object;
using CommonServiceLocator;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Features;
using Melnoro.Model.Iec870;
using Melnoro.Common.Maths;
using Melnoro.IKPBasis.Converter;
using Melnoro.Model.KP.Interfaces;

namespace Melnoro.ViewModel.DialogViewModels
{
	public class AddObjectViewModel : ViewModelBase, INotifyPropertyChanged
	{
		#region Fields

		/// <summary>
		/// Builds and holds the named groups of template entries; its Groups dictionary is the
		/// source for ObjectsNames, SubTypes and the group visibility flags.
		/// </summary>
		private readonly GroupsOnProperties _groupsOnProperties;
		/// <summary>
		/// The node the new object will be added under; after construction it is non-null because
		/// the getter falls back to the root server object.
		/// </summary>
		private IObjectBase _selectedForAddObject;
		/// <summary>
		/// The template group object currently chosen; several setters write this field directly to
		/// avoid re-running the SelectedObject setter.
		/// </summary>
		private IObjectBase _selectedObject;
		/// <summary>
		/// Explicitly chosen subtype; null means the getter falls back to the first entry of
		/// SubTypes.
		/// </summary>
		private IObjectBase _selectedSubType;
		/// <summary>
		/// Properties shown for editing; rebuilt from the workspace or narrowed by the two Refresh
		/// methods, and searched by the Get helpers for TypeProtocol, TypeServer and
		/// LogicTypeChannel.
		/// </summary>
		private IEnumerable<IPropertyBase> _visiblePropertyList; 
		/// <summary>
		/// Доступные для текущего пользователя объекты (с учётом грид-прав).
		/// </summary>
		private readonly IEnumerable<IObjectBase> _userGrpAvaibleObjects;
		/// <summary>
		/// Templates of the current group, filled by RefreshSubTypes; null until a group has been
		/// selected.
		/// </summary>
		private List<IObjectBase> _subtypes;
		/// <summary>
		/// Current group key; null makes the getter return the first group name.
		/// </summary>
		private string _selectedObjectName;
		/// <summary>
		/// Selection flags for the four device groups, one bit each, read by the *GrpSelected
		/// getters and updated through SetMaskTypes.
		/// </summary>
		private ushort _maskOfTypes;
		/// <summary>
		/// Kind of device being added; decides which templates ObjectAvailabilityExceptions lets
		/// through.
		/// </summary>
		private readonly TypeDevicesToBeAdded _type;
		#endregion

		#region Constructor

		/// <summary>
		/// The order of steps matters: the groups must be built before UpdateObjectsNames reads
		/// their keys, and the property list must exist before InitPropertyType looks for the
		/// protocol property in it.
		/// </summary>
		public AddObjectViewModel(TypeDevicesToBeAdded type, IObjectBase parent)
		{
			_type = type;
			_selectedForAddObject = parent;

			// Assigning through the getter replaces a null parent with the root server object, so
			// every later use of SelectedForAddObject sees a non-null target.
			_selectedForAddObject = SelectedForAddObject;
			
			// Taken once here so that useOldTemplates below is fixed for the life of the dialog.
			Controller controller = Workspace.ControllerByObject(SelectedForAddObject);
			var template = AddressSpace.MelnoroTemplates();
			// When the target is an agent, availability is checked against its device instead; the
			// result is sorted by name and materialized so that later enumerations do not repeat
			// the rights query.
			_userGrpAvaibleObjects = RightLogic.GetAvaibleObjects(template, 
					(SelectedForAddObject.IsAgent())
						? SelectedForAddObject.GetDevice()
						: SelectedForAddObject)
				.OrderBy(o => o.Name)
				.Where(ObjectAvailabilityExceptions)
				.ToList();
			// Defaults to the first available template; the next block skips the NamingPCBase
			// template whenever any other template is available.
			_selectedObject = _userGrpAvaibleObjects.FirstOrDefault();

			if (_selectedObject != null && _selectedObject.Definition.ID == (int)ObjectConsts.NamingPCBase)
			{
				var subObjects = _userGrpAvaibleObjects.Where(o => o.Definition.ID != (int)ObjectConsts.NamingPCBase);
				if (subObjects != null && subObjects.Count() > 0)
					_selectedObject = subObjects.First();
			}

		    // Under a ControllerUSPD, templates whose definitions count as old KP types are kept;
		    // otherwise they are dropped in GetAllTemplateObjects.
		    bool useOldTemplates = controller is ControllerUSPD;
			// The lambda is stored rather than run, so GetAllTemplateObjects is enumerated each
			// time the groups are rebuilt, for example after GroupedBy changes.
			_groupsOnProperties = new GroupsOnProperties(() => GetAllTemplateObjects(useOldTemplates), SelectedForAddObject, GroupsOnProperties.FilteredGroupProperty);
			_groupsOnProperties.UpdateGroups();
			// Through SelectedObjectName this also overwrites _selectedObject and _selectedSubType
			// with the chosen group's entry, replacing the default picked above.
			UpdateObjectsNames();

			if (SelectedObject != null)
			{
				// Built after the group selection so that it reflects the final template and
				// subtype; ToList fixes the set, because the Refresh methods compare it by count
				// and by type.
				_visiblePropertyList = Workspace.VisibleTemplateProperty(SelectedForAddObject, SelectedObject, SelectedSubType?.Definition)
					.ToList();
			}
			else
			{
				_visiblePropertyList = null;
			}
			
			// Subscribes to the protocol property and immediately trims the list for the current
			// controller and channel context.
			InitPropertyType();
			// Starts the chosen template's subtype-name property at its default value.
			SetDefNameSubType();
		}

		#endregion

		#region Public methods

		public IEnumerable<GroupsOnProperties.ObjectTemplate> AllTypes
		{
			get
			{
				// Flattens every group into one sequence; Distinct drops repeated entries, so a
				// template listed in two groups appears once.
				return _groupsOnProperties.Groups.Values.SelectMany(x => x).Distinct();
			}
		}
		public bool IsEmpty
		{
			get
			{
				// True when no group holds any template, that is, when nothing can be added under
				// the target.
				return AllTypes.IsNullOrEmpty();
			}
		}
		/// <summary>
		/// Must be paired with CleanTypeProtocol on the same list; the VisiblePropertyList setter
		/// calls the two around each replacement.
		/// </summary>
		public void InitPropertyType()
		{
			var typeProtocol = GetTypeProtocol();
			if (typeProtocol != null)
			{
				typeProtocol.Changed += TypeProtocol_Changed;
			}

			UpdateProperties();
		}
		/// <summary>
		/// Reads the protocol property from the current list, so it has to run before
		/// _visiblePropertyList is replaced, or the old handler stays attached.
		/// </summary>
		public void CleanTypeProtocol()
		{
			var typeProtocol = GetTypeProtocol();
			if (typeProtocol != null)
			{
				typeProtocol.Changed -= TypeProtocol_Changed;
			}
		}
		/// <summary>
		/// Detaches the protocol handler so that the property no longer keeps this view model
		/// alive.
		/// </summary>
		public override void Cleanup()
        {
			CleanTypeProtocol();
            base.Cleanup();
        }
		#endregion

		#region Public props

		public IObjectBase SelectedForAddObject
		{
			get
			{
				// Lazily falls back to the server object under the root and caches it in the
				// field.
				return _selectedForAddObject ?? (_selectedForAddObject = AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject());
			}
		}
		public IObjectBase SelectedObject
		{
			get 
			{ 
				return _selectedObject;
			}

			set
			{
				// Reference equality, so reselecting the same template does nothing.
				if (_selectedObject == value)
					return;

				_selectedSubType = null;
				// A null value picks the parent of the current subtype instead; the subtype field
				// was cleared first, so SelectedSubType here falls back to the first entry of
				// SubTypes.
				_selectedObject = value ?? SelectedSubType.Parent();

				// Необходимо выбрать какую-нибудь группу при выборе первоначальной группы.
				SelectedObjectName = ObjectsNames.FirstOrDefault(o => o == _selectedObject.Name) ??
									 ObjectsNames.FirstOrDefault();

                // If the list is already null the setter returns early, so nothing is recomputed
                // in that case.
                VisiblePropertyList = null; // обнулить видимые свойтсва (чтобы в дальнейшем они обновились).
				RaisePropertyChanged("SelectedSubType");
			    RaisePropertyChanged("VisiblePropertyList");
			}
		}
		/// <summary>
		/// Assigning null asks the setter to rebuild the list from the workspace for the current
		/// target, template and subtype.
		/// </summary>
		public IEnumerable<IPropertyBase> VisiblePropertyList
		{
			get
			{
				return _visiblePropertyList;
			}
			set
			{
				if (_visiblePropertyList == value)
					return;

				CleanTypeProtocol();
				// With the subtype's definition passed, the workspace returns the property set for
				// that exact variant; without one, it returns the set for the template alone.
				_visiblePropertyList = value ?? Workspace.VisibleTemplateProperty(SelectedForAddObject, SelectedObject, SelectedSubType?.Definition).ToList();

				// Re-subscribes on the new list's protocol property and applies the controller and
				// channel trimming at once.
				InitPropertyType();
				RaisePropertyChanged("VisiblePropertyList");
			}
		}
		/// <summary>
		/// Возвращает варианты группирования групп свойств.
		/// </summary>
		public IEnumerable<Tuple<string, PropertyType, Type, Object>> GroupingOptions
		{
			// Each tuple is passed through from the grouping helper; the dialog only displays the
			// options and sends the chosen PropertyType back through GroupedBy.
			get { return _groupsOnProperties.GroupingOptions; }
		}
		/// <summary>
		/// По какому свойству группируются группы свойств.
		/// </summary>
		public PropertyType GroupedBy
		{
			get { return _groupsOnProperties.GroupedBy; }
			set
			{
				// Regrouping is skipped when the value is unchanged, because rebuilding
				// re-enumerates all templates.
				if (_groupsOnProperties.GroupedBy == value) return;
				_groupsOnProperties.GroupedBy = value;
				_groupsOnProperties.UpdateGroups();
				// Cleared because the old subtype may not belong to any of the new groups;
				// UpdateObjectsNames then picks a group and its first entry again.
				_selectedSubType = null;
				UpdateObjectsNames();

				RaisePropertyChanged("GroupedBy");
				RaisePropertyChanged("ObjectsNames");
			}
		}

		public bool GroupBoxVisible
		{
			get
			{
				// Hidden only when the target's definition is NamingCrate; reads the field, which
				// the constructor has already made non-null.
				return !(_selectedForAddObject.Definition.ID == (int)ObjectConsts.NamingCrate);
			}
		}
		#region Имена групп объектов для добавления

		/// <summary>
		/// Обновляет имена групп.
		/// </summary>
		private void UpdateObjectsNames()
		{
			// Read once, because each access to ObjectsNames copies the dictionary keys into a new
			// array.
			var objsNames = ObjectsNames;
			string valneviaGrpName = objsNames.FirstOrDefault(s => GroupsOnProperties.CompareName(s, "ООО НПО МИР"));
			if (valneviaGrpName == null)
				valneviaGrpName = objsNames.FirstOrDefault(s => GroupsOnProperties.CompareName(s, "МИР"));
			if (valneviaGrpName == null)
				valneviaGrpName = objsNames.FirstOrDefault(s => GroupsOnProperties.CompareName(s, "Устройства НПО МИР"));
			// Three preferred names are tried in a fixed order through CompareName; otherwise the
			// first name that does not start with "КПР" is used, and if none qualifies null is
			// assigned.
			SelectedObjectName = valneviaGrpName ?? objsNames.Where(n => !n.StartsWith("КПР")).FirstOrDefault();

			// All four selected flags are raised because the group change may have moved the mask
			// bits.
			RaisePropertyChanged("SmartDevicesGrpSelected");
			RaisePropertyChanged("ElectMetersGrpSelected");
			RaisePropertyChanged("CentersGrpSelected");
			RaisePropertyChanged("DevicesNPOMIRGrpSelected");
		}

		public string[] ObjectsNames
		{
			// A fresh array on each call, in the order the dictionary enumerates its keys; the
			// first entry serves as the fallback in several places.
			get { return _groupsOnProperties.Groups.Keys.ToArray(); }
		}

		/// <summary>
		/// Выбранное в данный момент имя группы.
		/// </summary>
		public string SelectedObjectName
		{
			// When no group has been chosen, the first group name is reported.
			get { return _selectedObjectName ?? ObjectsNames.FirstOrDefault(); }
			set
			{
				// Null is accepted only as a no-op while no name is set; any other value must be a
				// key of Groups, because it is looked up with the indexer.
				if (_selectedObjectName == value)
					return;
				_selectedObjectName = value;
				// Если название самой группы не задано как объект в группе (это исключения для группы "Счётчики"),
				//	то выбирается этот объект, в противном случае первый объект группы.
				var templateObj = _groupsOnProperties.Groups[value].FirstOrDefault(o =>
					o.TemplateGroupObject.Name == value) ?? _groupsOnProperties.Groups[value].First();

				// Written to the fields directly, so the SelectedSubType and SelectedObject
				// setters do not run and no property list is rebuilt here.
				_selectedSubType = templateObj.TemplateObject;
				_selectedObject = templateObj.TemplateGroupObject;
				// Sets the group's mask bit and refreshes SubTypes, which may then restore the
				// last subtype used for this template.
				RefreshActivityGroups();
				RaisePropertyChanged("SelectedObjectName");
				RaisePropertyChanged("SelectedSubType");
				RaisePropertyChanged("SubTypeVisible");
				RaisePropertyChanged("SubTypes");
			}
		}

		#endregion
		#region Подтипы

		/// <summary>
		/// Подтипы у объекта _objectForAdd (если они есть).
		/// </summary>
		public IEnumerable<IObjectBase> SubTypes
		{
			get { return _subtypes; }
		}

		/// <summary>
		/// Возвращает заголовок для лейбла комбобокса подтипов.
		/// </summary>
		public string SubTypeLabel
		{
			get
			{
				if (SelectedObject == null)
					return string.Empty;
				return Workspace.DefinitionForTemplateLabel(SelectedObject.Definition);
			}
		}
		public bool SubTypeVisible { get; private set; }
		/// <summary>
		/// Выбранный в данный момент подтип объекта.
		/// </summary>
		public IObjectBase SelectedSubType
		{
			// Falls back to the first subtype; null when SubTypes has not been filled or is empty.
			get { return _selectedSubType ?? SubTypes?.FirstOrDefault(); }
			set
			{
				if (_selectedSubType == value)
					return;

				// A null value selects the first subtype.
				_selectedSubType = value ?? SubTypes.FirstOrDefault();
				// Finds the group object that owns this subtype; becomes null if no entry
				// references it.
				_selectedObject = AllTypes.FirstOrDefault(x => x.TemplateObject == _selectedSubType)?.TemplateGroupObject;
                VisiblePropertyList = null; // обнулить видимые свойства (чтобы в дальнейшем они обновились).
				RaisePropertyChanged("SelectedSubType");
				RaisePropertyChanged("SelectedObject");

				// Resets the subtype name property of the new template to its default.
				SetDefNameSubType();

				// If the current group does not contain the new subtype, the first group that does
				// becomes current; the field is written directly so the SelectedObjectName setter
				// does not reset the subtype just chosen.
				if (_groupsOnProperties.Groups.TryGetValue(SelectedObjectName, out var groups)
					&& !groups.Any(x => x.TemplateObject == _selectedSubType))
				{
					foreach (var grp in _groupsOnProperties.Groups)
					{
						if (grp.Value.Any(x => x.TemplateObject == _selectedSubType))
						{
							_selectedObjectName = grp.Key;
							RaisePropertyChanged("SelectedObjectName");
							RefreshActivityGroups();
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Any name other than the three explicit cases, including an empty one, sets the
		/// Devices_VALNEVIA bit.
		/// </summary>
		private void RefreshActivityGroups()
		{
			switch (_selectedObjectName)
			{
				case "ИУ":
					// Only sets the bit for this group; bits set earlier by other groups are not
					// cleared here.
					SetMaskTypes(true, TypeOfDevices.SmartDevices);
					RaisePropertyChanged("SmartDevicesGrpSelected");
					break;
				case "СЭЭ":
					SetMaskTypes(true, TypeOfDevices.ElectMeters);
					RaisePropertyChanged("ElectMetersGrpSelected");
					break;
				case "Сервер":
					SetMaskTypes(true, TypeOfDevices.Centers);
					RaisePropertyChanged("CentersGrpSelected");
					break;
				case "Устройства НПО МИР":
				default:
					SetMaskTypes(true, TypeOfDevices.Devices_VALNEVIA);
					RaisePropertyChanged("DevicesNPOMIRGrpSelected");
					break;
			}

			// Runs after the mask update so that the subtype list matches the newly selected
			// group.
			UpdateSubTypes();
		}

		#endregion

		#endregion

		#region Private methods

		/// <summary>
		/// Fired when the protocol property changes, so the list can be reshaped, for example
		/// showing the COM port fields for a serial connection.
		/// </summary>
		private void TypeProtocol_Changed(object sender, PropertyBaseChangedEventArg e)
		{
			UpdateProperties();
		}
		/// <summary>
		/// The controller pass runs first; the channel pass then narrows its result further when a
		/// server type is shown.
		/// </summary>
		private void UpdateProperties()
		{
			if (_selectedObject == null)
				return;

			// Обновить типы данных устройств, в зависимости от выбранного типа контроллера.
			RefreshControllerVisibilityProperties();

			// Обновить типы данных полей вариантов подключения ПУ, в зависимости от выбранного типа логического канала.
			RefreshChannelPuVisibilityProperties();
		}
		/// <summary>
		/// Обновить типы данных устройств, в зависимости от выбранного типа логического канала.
		/// </summary>
		private void RefreshChannelPuVisibilityProperties()
		{
			// Не сервер.
			var typeServer = GetTypeServer();
			// The channel rules apply only when the list contains a TypeServer property and the
			// target lies under a controller and a logical-channel interface.
			if (typeServer == null)
				return;

			// Контроллер.
			var workspace = ExtensionsModel.Workspace();
			var controller = workspace.ControllerByObject(SelectedForAddObject);
			// Если у выбранного объекта контроллер не задан, то выйти.
			if (controller == null)
				return;

			// Если объект не ЛК (например порт), то выйти.
			var interfaceKp = workspace.InterfaceByObject(SelectedForAddObject);
			if (interfaceKp == null)
				return;


		    // On a controller that is not on Linux only the range of the channel type is narrowed,
		    // and the list itself is left unchanged.
		    if (!controller.OnLinux())
		    {
		        var entity = _visiblePropertyList.FirstOrDefault(p => p.Definition.Type == PropertyType.LogicTypeChannel);
		        if (entity != null)
		        {
		            // Replaces the allowed values with a single range built from 0 and 4.
		            entity.Ranges = new List<IValueRange>()
		                            {
		                                new ValueRange("IEC101", 0d, 4d, 1)
                                    };
                }
                return;
            }

            //Если контроллер УСПД на Linux Interfaces Kp-USPD
		    var allVisibleProperiesList = new List<IPropertyBase>();
		    // A copy is filtered so that the current list stays intact until the comparison at the
		    // end.
		    allVisibleProperiesList.AddRange(_visiblePropertyList);

            // ЛК TCPClient, ЛК UDPChannel, ЛК SMS.
            if (interfaceKp is InterfaceLAN)
		    {

				// Только свойства "Адрес IP" и "Имя подтипа".
				allVisibleProperiesList = allVisibleProperiesList.Where(p =>
						p.Definition.Type == PropertyType.AddressIP
						|| p.Definition.Type == PropertyType.NameSubType
					).ToList();
			}
		    // Другие ЛК.
		    else
		    {
				// Только свойства "Тип логического канала" и "Имя подтипа".
				allVisibleProperiesList = allVisibleProperiesList.Where(p =>
							p.Definition.Type == PropertyType.LogicTypeChannel
						|| p.Definition.Type == PropertyType.NameSubType
						).ToList();

		        var logicTypeChannel = allVisibleProperiesList.FirstOrDefault(p => p.Definition.Type == PropertyType.LogicTypeChannel);
		        if (logicTypeChannel != null)
		        {
		            // Narrows the choice to the single value 4 and sets it, so the stored value
		            // stays within the new range.
		            logicTypeChannel.Ranges = new List<IValueRange>()
										{                  
												new ValueRange("IEC101", 4d, 4d, 1),
										};
		            logicTypeChannel.Set(4); // сбросить значение на Modem Line
		        }
		    }

            // Filtering only removes items, so a changed count is enough to detect a change; for
            // example, 7 visible properties reduced to 2 differ and trigger the update.
            if (_visiblePropertyList.Count() != allVisibleProperiesList.Count())
            {
                _visiblePropertyList = allVisibleProperiesList;
                RaisePropertyChanged("VisiblePropertyList");
		    }
		}
		/// <summary>
		/// Обновить типы данных устройств, в зависимости от выбранного типа контроллера.
		/// </summary>
		private void RefreshControllerVisibilityProperties()
		{
			var typeProtocol = GetTypeProtocol();
			if (typeProtocol == null)
				return;

			// For a server template, PortVLS and ComPorts are never re-added.
			bool isServer = _selectedObject.Definition.ID == (int)ObjectConsts.NamingServer;


			// Контроллер.
			var connect = typeProtocol.Get(KP_Connect.IP);

			// Все свойства, кроме portVLS, serialPort, AddressIP, LogicTypeChannelPU, VariantConnectPU104.
			var allVisibleProperiesList = new List<IPropertyBase>();
			var visibleProperiesList = new List<IPropertyBase>();
			allVisibleProperiesList.AddRange(_visiblePropertyList);
			// These five types are removed first and then re-added below from the template's own
			// properties, depending on the connection kind.
			allVisibleProperiesList = allVisibleProperiesList.Where(p =>
			  p.Definition.Type != PropertyType.PortVLS
			  && p.Definition.Type != PropertyType.ComPorts
			  // На платформе ЛК:СУ контроллер может быть только IP.
			  && p.Definition.Type != PropertyType.AddressIP
			  && p.Definition.Type != PropertyType.LogicTypeChannelPU
			  && p.Definition.Type != PropertyType.VariantConnectPU104
			).ToList();

			// Определить, какие из свойств необходимо добавить в видимые свойства.
			if (connect != KP_Connect.IPNoLink)
			{
				// For CommonPortVLS: PortVLS, AddressIP and ComPorts for a device, only AddressIP
				// for a server; any connection kind other than CommonPortVLS and IPNoLink adds
				// none of the five.
				if (connect == KP_Connect.CommonPortVLS)
				{
					if(!isServer)
					visibleProperiesList.AddRange(_selectedObject.Properties.Where(p => p.Definition.Type == PropertyType.PortVLS).Distinct());
					visibleProperiesList.AddRange(_selectedObject.Properties.Where(p => p.Definition.Type == PropertyType.AddressIP).Distinct());
					if (!isServer)
					visibleProperiesList.AddRange(_selectedObject.Properties.Where(p => p.Definition.Type == PropertyType.ComPorts).Distinct());
				}
			}
			else
			{
				// For IPNoLink: PortVLS plus the two PU connection fields, whether or not the
				// template is a server.
				visibleProperiesList.AddRange(_selectedObject.Properties.Where(p =>
											p.Definition.Type == PropertyType.PortVLS).Distinct());
				visibleProperiesList.AddRange(_selectedObject.Properties.Where(p => p.Definition.Type == PropertyType.LogicTypeChannelPU).Distinct());
				visibleProperiesList.AddRange(_selectedObject.Properties.Where(p => p.Definition.Type == PropertyType.VariantConnectPU104).Distinct());
			}

			allVisibleProperiesList.AddRange(visibleProperiesList);

			// Если итоговый набор свойств не сопадает с текущим набором, то обновить видимые свойства.
			if (_visiblePropertyList.Any(p => !allVisibleProperiesList.Any(p2 => p2.Definition.Type == p.Definition.Type))
					| allVisibleProperiesList.Any(p => !_visiblePropertyList.Any(p2 => p2.Definition.Type == p.Definition.Type)))
			{
				_visiblePropertyList = allVisibleProperiesList;
				RaisePropertyChanged("VisiblePropertyList");
			}
		}
		/// <summary>
		/// Returns the first TypeServer property in the visible list, or null when there is no list
		/// or no such property.
		/// </summary>
		private IPropertyBase GetTypeServer()
		{
			if (_visiblePropertyList == null)
				return null;
			var entities = _visiblePropertyList.Where(p => p.Definition.Type == PropertyType.TypeServer);
			return entities != null && entities.Count() > 0
				? entities.FirstOrDefault()
				: null;
		}

		/// <summary>
		/// Same lookup pattern, for the logical channel type property.
		/// </summary>
		private IPropertyBase GetLogicTypeChannel()
		{
			if (_visiblePropertyList == null)
				return null;
			var entities = _visiblePropertyList.Where(p => p.Definition.Type == PropertyType.LogicTypeChannel);
			return entities != null && entities.Count() > 0
				? entities.FirstOrDefault()
				: null;
		}
		/// <summary>
		/// Same lookup pattern; the protocol property it finds is the one whose Changed event
		/// drives UpdateProperties.
		/// </summary>
		private IPropertyBase GetTypeProtocol()
		{
			if (_visiblePropertyList == null)
				return null;
			var entities = _visiblePropertyList.Where(p => p.Definition.Type == PropertyType.TypeProtocol);
			return entities != null && entities.Count() > 0
				? entities.FirstOrDefault()
				: null;
		}
		/// <summary>
		/// Each access goes back to ServiceLocator.Current, and nothing is cached.
		/// </summary>
		private CommonServiceLocator.IServiceLocator Locator
		{
			get
			{
				return ServiceLocator.Current;
			}
		}
		private IAddressSpace AddressSpace
		{
			get
			{
				// Resolved again on every access through the locator.
				return Locator.GetInstance<IAddressSpace>();
			}
		}
		private Melnoro.Model.KP.Workspace Workspace
		{
			get
			{
				// Resolved again on every access through the locator.
				return Locator.GetInstance<Melnoro.Model.KP.Workspace>();
			}
		}
		private IRightLogic RightLogic
		{
			get
			{
				// Resolved again on every access through the locator.
				return Locator.GetInstance<IRightLogic>();
			}
		}
		private void SetDefNameSubType()
		{
			if (_selectedObject == null)
				return;
			// Only the template's first NameSubType property matters; templates without one are
			// left untouched.
			var propertiesNameSubType = _selectedObject.Properties.Where(p => p.Definition.Type == PropertyType.NameSubType);
			if (propertiesNameSubType == null || propertiesNameSubType.Count() == 0)
				return;

			var propertyNameSubType = propertiesNameSubType.First();
			// Writes the definition's default value back, so each newly chosen template or subtype
			// starts from its default subtype name.
			_selectedObject.Set(PropertyType.NameSubType, propertyNameSubType.Definition.DefaultValue);

			//Обновление видимых свойств
			RaisePropertyChanged("VisiblePropertyList");
		}
		/// <summary>
		/// Выбирает по умолчанию последний добавляемый тип устройства.
		/// </summary>
		private void SelectLastType()
		{
			// Looks up the last type added under a target with this definition and selects it
			// through the SelectedObject setter, then the group name is set to the first group.
			if (SelectedForAddObject == null)
				return;
			var lastTypeId = LastType.LastTypeFor(SelectedForAddObject.Definition.ID);
			var type = _userGrpAvaibleObjects.FirstOrDefault(o => o.Definition.ID == lastTypeId);
			if (type != null)
			{
				SelectedObject = type;
			}
			SelectedObjectName = ObjectsNames.FirstOrDefault();
		}
		/// <summary>
		/// Выбирает по умолчанию последний добавляемый тип устройства.
		/// </summary>
		private void SelectLastSubType()
		{
			if (SelectedObject == null)
				return;
			// Keyed by the selected template's definition, so each template remembers its own last
			// subtype.
			var lastTypeId = LastType.LastTypeFor(SelectedObject.Definition.ID);
			var subType = SubTypes?.FirstOrDefault(o => o.Id == lastTypeId);
			// Falls back in this order: the remembered subtype, the current one, then the first in
			// the list.
			SelectedSubType = subType ?? SelectedSubType ?? SubTypes.FirstOrDefault(); // вызов SelectedSubType у свойства при сете только fire изменения этого свойства, но не основного SelectedObject.
			RaisePropertyChanged("SelectedObject"); // Вызвать селект у основого объекта.
		}

		/// <summary>
		/// Requires SelectedObjectName to be an existing key, because the group is read with the
		/// indexer.
		/// </summary>
		private void RefreshSubTypes()
		{
			var tempObjects = _groupsOnProperties.Groups;
			var templateObjects = _groupsOnProperties.Groups[SelectedObjectName];
			_subtypes = templateObjects.Select(g => g.TemplateObject).ToList();
			// Example: with only one group the combo box is hidden; with two groups it is hidden
			// when the current group holds a single simple template, and shown when it holds three
			// subtypes.
			SubTypeVisible = tempObjects.Count != 1 && !(templateObjects.Count == 1 && templateObjects.First().IsObjectSimple)
							 && _subtypes.Count > 0;
			// True when the group's first subtype is itself a group of devices.
			SimpleGroupType = templateObjects.Count > 0
							  && templateObjects.First().TemplateObject.Definition.Type == ObjectType.GroupOfDevices;
			// Example: one group whose first entry is simple and not a GroupOfDevices gives false,
			// so TypeVisible becomes true instead.
			GroupByTypeVisible = SimpleGroupType || !(tempObjects.Count == 1 && templateObjects.Count > 0 && templateObjects.First().IsObjectSimple);

			// The derived flags TypeVisible and SearchWithoutSubTypeVisible have no setters, so
			// they are raised here along with the flags just set.
			RaisePropertyChanged("SubTypeVisible");
			RaisePropertyChanged("SimpleGroupType");
			RaisePropertyChanged("GroupByTypeVisible");
			RaisePropertyChanged("SearchWithoutSubTypeVisible");
			RaisePropertyChanged("TypeVisible");
			RaisePropertyChanged("SubTypes");
		}

		/// <summary>
		/// Returns early when no template is selected, which leaves SubTypes as it was.
		/// </summary>
		private void UpdateSubTypes()
		{
			if (SelectedObject == null)
				return;
			RefreshSubTypes();
			SelectLastSubType();
			// Ensures a subtype is set even when SelectLastSubType found none.
			SelectedSubType = SelectedSubType ?? _subtypes.FirstOrDefault();
			RaisePropertyChanged("SelectedSubType");
		}

		#region Свойства называния полей ввода.

		public string NameOfSelectedType { get; set; }
		public bool TypeVisible
		{
			// Exactly one of TypeVisible and GroupByTypeVisible is true at any time.
			get { return !GroupByTypeVisible; }
		}
		public bool GroupByTypeVisible { get; private set; }
		public bool SimpleGroupType { get; private set; }
		public bool SearchWithoutSubTypeVisible
		{
			// True when there is no subtype selector, grouping is shown, and the group is not a
			// group of devices.
			get { return !SubTypeVisible && GroupByTypeVisible && !SimpleGroupType; }
		}

		#endregion

		#region Видимость групп объектов

		/// <summary>
		/// True only when the group key exists and its list is non-null and non-empty.
		/// </summary>
		public bool SmartDevicesGrpVisible
		{
			get
			{
				List<GroupsOnProperties.ObjectTemplate> templateList;
				if (!_groupsOnProperties.Groups.TryGetValue("ИУ", out templateList))
					return false;
				return !templateList.IsNullOrEmpty();
			}
		}

		/// <summary>
		/// Выбранное устройство "ИУ".
		/// </summary>
		public bool SmartDevicesGrpSelected
		{
			// The getters read fixed bits 0 to 3, so TypeOfDevices values used as bit positions
			// must be 0 for SmartDevices, 1 for ElectMeters, 2 for Centers and 3 for
			// Devices_VALNEVIA. For example, a mask of 5 means the first and third flags are set.
			get { return (_maskOfTypes & 1) != 0; }
			// True selects the group by name, and that path sets its mask bit; false only clears
			// the bit and leaves the current group unchanged.
			set
			{
				if (value)
					SelectedObjectName = "ИУ";
				else
					SetMaskTypes(value, TypeOfDevices.SmartDevices);
				
			}
		}

		public bool ElectMetersGrpVisible
		{
			get
			{
				List<GroupsOnProperties.ObjectTemplate> templateList;
				if (!_groupsOnProperties.Groups.TryGetValue("СЭЭ", out templateList))
					return false;
				return !templateList.IsNullOrEmpty();
			}
		}

		/// <summary>
		/// Выбранное устройство "СЭЭ".
		/// </summary>
		public bool ElectMetersGrpSelected
		{
			// Reads the second group's bit.
			get { return (_maskOfTypes >> 1 & 1) != 0; }
			set
			{
				// Same pattern: select the group on true, clear its bit on false.
				if (value)
					SelectedObjectName = "СЭЭ";
				else
					SetMaskTypes(value, TypeOfDevices.ElectMeters);			
			}
		}

		public bool CentersGrpVisible
		{
			get
			{
				List<GroupsOnProperties.ObjectTemplate> templateList;
				if (!_groupsOnProperties.Groups.TryGetValue("Сервер", out templateList))
					return false;
				return !templateList.IsNullOrEmpty();
			}
		}

		/// <summary>
		/// Выбранное устройство "Сервер".
		/// </summary>
		public bool CentersGrpSelected
		{
			// Reads the third group's bit.
			get { return (_maskOfTypes >> 2 & 1) != 0; }
			set
			{
				if (value)
					SelectedObjectName = "Сервер";
				else
					SetMaskTypes(value, TypeOfDevices.Centers);
				
			}
		}

		public bool DevicesNPOMIRGrpVisible
		{
			get
			{
				List<GroupsOnProperties.ObjectTemplate> templateList;
				if (!_groupsOnProperties.Groups.TryGetValue("Устройства НПО МИР", out templateList))
					return false;
				return !templateList.IsNullOrEmpty();
			}
		}

		/// <summary>
		/// Выбранное устройство "Устройства НПО МИР".
		/// </summary>
		public bool DevicesNPOMIRGrpSelected
		{
			// Reads the fourth group's bit.
			get { return (_maskOfTypes >> 3 & 1) != 0; }
			set
			{
				if (value)
					SelectedObjectName = "Устройства НПО МИР";
				else
					SetMaskTypes(value, TypeOfDevices.Devices_VALNEVIA);
				
			}
		}

		#endregion

		/// <summary>
		/// Declared here, so because the class re-lists INotifyPropertyChanged, interface
		/// subscribers attach to this event rather than the one inherited from ViewModelBase.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the event declared above without checking the name, so every string passed in
		/// this class reaches listeners as given.
		/// </summary>
		public override void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Определяет, доступен ли объект к добавлению в дереве при данном контексте.
		/// </summary>
		/// <param name="obj">Объект, доступность которого определяется.</param>
		/// <returns>true - доступен, false - нет.</returns>
		private bool ObjectAvailabilityExceptions(IObjectBase obj)
		{
			// Device kinds other than Controller and Module fall through to false, which leaves no
			// templates available.
			switch (_type)
		    {
		        case TypeDevicesToBeAdded.Controller:
		            var unsupportedControllers = new List<int>
		                                         {
														// ЛК:СУ базируется на 10 контроллере.
														(int)ObjectConsts.Naming_KP_USPD_LINUX, 
														// ЛК:СУ не поддерживает ЛК:КП.
		                                                (int)ObjectConsts.Naming_KP_Kp
		                                             };
            
					// The NamingPCBase template is offered only when the IskraM2M feature is in
					// use.
					var m2mFeature = ConfiguratorFeatures.IsFeatureUsed(ConfiguratorFeature.IskraM2M);
					if (!m2mFeature) unsupportedControllers.Add((int)ObjectConsts.NamingPCBase);

					return !unsupportedControllers.Contains(obj.Definition.ID);

				case TypeDevicesToBeAdded.Module:
		            // On a Linux-based controller the NamingGSM module is excluded, and every
		            // other module passes; on other controllers every module passes.
		            bool checkGsmFor10Controller = Workspace.ControllerByObject(SelectedForAddObject).OnLinux();
		            return !checkGsmFor10Controller || (checkGsmFor10Controller && obj.Definition.ID != (int)ObjectConsts.NamingGSM);
		    }
		    return false;
		}

		/// <summary>
		/// An iterator, so it runs each time GroupsOnProperties enumerates it, and workspace
		/// results are read afresh on each regrouping.
		/// </summary>
		private IEnumerable<GroupsOnProperties.ObjectTemplate> GetAllTemplateObjects(bool useOldObject = false)
		{
			foreach (var templateObj in _userGrpAvaibleObjects)
			{
				var objs = Workspace.ObjectsForTemplate(SelectedForAddObject, templateObj);
				// Without useOldObject, subtypes whose definition IDs count as old KP types are
				// dropped; with it, all are kept. The rest are sorted by name.
				var sortedSubTypes = objs?.Where(o => (!useOldObject && !OldDefinitionIDInfo.IsOldKPByDefinitionID(o.Definition.ID)) || useOldObject)
							.OrderBy(o => o.Name).ToList();

				if (sortedSubTypes != null && sortedSubTypes.Any())
				{
					foreach (var subType in sortedSubTypes)
					{
						// Example: a template with three matching subtypes yields three entries
						// that share the same group object.
						yield return new GroupsOnProperties.ObjectTemplate { TemplateGroupObject = templateObj, TemplateObject = subType };
					}

					continue;
				}

				// A template with no subtypes yields one simple entry that stands for itself, and
				// RefreshSubTypes uses that to hide the subtype selector.
				yield return new GroupsOnProperties.ObjectTemplate
				{
					TemplateGroupObject = templateObj,
					TemplateObject = templateObj,
					IsObjectSimple = true
				};
			}
		}
		/// <summary>
		/// Обновляет маску выбранных пользователем типов устройств, установкой значения в позицию value.
		/// </summary>
		/// <param name="value">Сбрасывается или выставляется бит.</param>
		/// <param name="typeDevice">Позиция бита (соответствует позиции TypeOfDevices).</param>
		private void SetMaskTypes(bool value, TypeOfDevices typeDevice)
		{
			// Passes the field by reference, so the update applies to the shared mask read by the
			// *GrpSelected getters.
			BitOperations.UpdateMaskByValue(ref _maskOfTypes, (int)typeDevice, value);
		}

		#endregion
	}
}
