/*
 * Manages device templates in the address space. Template groups are children of the templates
 * root, and each group's devices are the children tagged File37. UpdateTemplates rebuilds a flat
 * collection of TemplateNode groups from that tree, sorted by the grouping in GroupsOnProperties.
 * One selected node is tracked, and it is either a group or a device. Field setters edit the
 * selected device, call StartChanges on its node and raise HasAnyChanges. UpdateCommand then
 * writes the device and group XML and applies the pending changes. The add and remove commands
 * change the address space, copy or delete template files, rebuild the tree, reselect a node and
 * write an audit record.
 */
using NLog;
using Melnoro.Dictionary;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Melnoro.Model.Services.Audit;
using Melnoro.ViewModel.Properties;
using CommonServiceLocator;
using Grid;
using System.Windows;
using Melnoro.Model.Services;
using Common.Strings;
using GalaSoft.MvvmLight;
using Dialogs;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class TemplateDeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// Name given to a group made by AddGroupCommand. When UpdateGroupName finds this name
        /// taken, it switches to DefaultGroupNameNum, which appends a counter in parentheses.
        /// </summary>
        internal const string DefaultGroupName = "Новая группа";
        internal const string DefaultGroupNameNum = "Новая группа ({0})";

        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IAddressSpace _addressSpace;
        private readonly Workspace _workspace;
        /// <summary>
        /// Bound to the view through TemplateGroups. UpdateTemplates clears and refills this same
        /// instance instead of replacing it.
        /// </summary>
        private readonly ObservableCollection<TemplateNode> _templateNodes;
        private readonly IAudit _audit;
        /// <summary>
        /// Category used by every audit record this view model writes.
        /// </summary>
        private readonly string _auditGroupName;
        /// <summary>
        /// Holds the current grouping key and the grouped template objects. It reads those objects
        /// through _GetAllObjects each time it regroups.
        /// </summary>
        private readonly GroupsOnProperties _groupsOnProperties;

        /// <summary>
        /// The TemplateFileName setter stores this with a leading '*', which its getter strips.
        /// RaiseSelectDevice stores the raw FileName property value instead. Update passes this
        /// field as-is to UpdateDeviceXml.
        /// </summary>
        private string _lastFilename;
        /// <summary>
        /// The SelectedItem setter fills exactly one of _selectedGroup and _selectedDevice and
        /// clears the other. Selecting a group also clears the device, and selecting a device also
        /// clears the group.
        /// </summary>
        private TemplateNode _selectedGroup;
        private TemplateNode _selectedNode;
        private IObjectBase _selectedDevice;
        private IEnumerable<IPropertyBase> _propertyList;

        private ICommand _saveFileAsCommand;
        private ICommand _addDeviceCommand;
        private ICommand _removeNodeCommand;
        private ICommand _updateCommand;
        private ICommand _addGroupCommand;

        public TemplateDeviceViewModel(IAddressSpace addressSpace, Workspace workspace)
        {
            _addressSpace = addressSpace;
            _workspace = workspace;
            _selectedDevice = null;
            _templateNodes = new ObservableCollection<TemplateNode>();
            // The collection was created empty on the line above, so both the selected node and
            // the selected group start as null.
            _selectedNode = _selectedGroup = TemplateGroups.FirstOrDefault();
            _groupsOnProperties = new GroupsOnProperties(_GetAllObjects);
            // This assignment goes through the property setter, which regroups and fills
            // _templateNodes. It therefore has to come after _groupsOnProperties is created.
            GroupedBy = GroupsOnProperties.UserGroupProperty;
            _audit = ServiceLocator.Current.GetInstance<IAudit>();
            _auditGroupName = Resources.TemplatesIU;
        }

        /// <summary>
        /// True once any group node is changed or holds a changed device, and false for a null or
        /// empty collection. Example: with group A unchanged and empty, and group B unchanged but
        /// holding one changed device, the loop skips A and returns true at B.
        /// </summary>
        public bool HasAnyChanges
        {
            get
            {
                if (_templateNodes.IsNullOrEmpty())
                    return false;

                foreach (var node in _templateNodes)
                {
                    if (!node.IsChanged && (node.Devices.IsNullOrEmpty() || !node.Devices.Any(d => d.IsChanged)))
                        continue;

                    return true;
                }
                return false;
            }
        }

        public IEnumerable<Tuple<string, PropertyType, Type, object>> GroupingOptions
        {
            get { return _groupsOnProperties.GroupingOptions; }
        }

        /// <summary>
        /// Changing the key regroups every template object and rebuilds the tree. The selection
        /// fields are left untouched.
        /// </summary>
        public PropertyType GroupedBy
        {
            get { return _groupsOnProperties.GroupedBy; }
            set
            {
                _groupsOnProperties.GroupedBy = value;
                _groupsOnProperties.UpdateGroups();
                UpdateTemplates();
            }
        }

        public IEnumerable<TemplateNode> TemplateGroups
        {
            get
            {
                return _templateNodes;
            }
        }

        /// <summary>
        /// The getter returns the parent of the selected node, which is null for a top-level group.
        /// The setter moves the selected device into the given group. It adds an IsOwner link from
        /// the target, removes the old parent's link, rebuilds the tree, writes the group XML and
        /// reselects the moved device.
        /// </summary>
        public TemplateNode SelectedGroupItem
        {
            get
            {
                return _selectedNode?.Parent;
            }
            set
            {
                // Returns early when the selected node has no parent, when the target is null, or
                // when the target is already the parent.
                if (_selectedNode?.Parent == null || value == null || (_selectedNode.Parent == value))
                    return;
                _addressSpace.AddLink(value.Object, _selectedNode.Object, Relation.IsOwner);
                _addressSpace.RemoveLink(_selectedNode.Parent.Object, _selectedNode.Object);
                
                UpdateTemplates();

                (_addressSpace.Dictionary as DictionaryMelnoro).Templates.UpdateGroupsXml(TemplateGroupsObject());

                // UpdateTemplates created new node objects, so the moved device is found again by
                // its underlying object. It is then selected through SelectedItem so that all
                // dependent properties refresh.
                foreach (var group in _templateNodes)
                {
                    var dNode = group.Devices.FirstOrDefault(d => d.Object == _selectedNode.Object);
                    if (dNode != null)
                    {
                        SelectedItem = dNode;
                        break;
                    }
                }

                RaisePropertyChanged(() => TemplateGroups);
            }
        }

        /// <summary>
        /// The UserConfigs tag on the node's object decides its role. A tagged node becomes the
        /// selected group, and any other node becomes the selected device. Null and the current
        /// node are ignored, so this setter cannot clear the selection.
        /// </summary>
        public TemplateNode SelectedItem
        {
            get
            {
                return _selectedNode;
            }
            set
            {
                if (value == null || _selectedNode == value)
                    return;

                _selectedNode = value;
                if (value.Object.CheckTag(TagID.UserConfigs))
                {
                    _selectedDevice = null;
                    _selectedGroup = value;
                    RaisePropertyChanged(() => GroupName);
                    RaisePropertyChanged(() => NameGroupEditable);
                }
                else
                {
                    _selectedGroup = null;
                    _selectedDevice = value.Object;
                    RaisePropertyChanged(() => DeviceEditable);
                    // Refreshes every device field and reloads _lastFilename from the device's
                    // FileName property.
                    RaiseSelectDevice();
                }
                RaisePropertyChanged(() => SelectedItem);
                RaisePropertyChanged(() => NameGroupVisible);
                RaisePropertyChanged(() => DeviceVisible);
                RaisePropertyChanged(() => SelectedGroupItem);
            }
        }

        public IEnumerable<IPropertyBase> PropertyList
        {
            get { return _propertyList; }
            set 
            {
                _propertyList = value;
                RaisePropertyChanged(() => PropertyList);
            }
        }

        /// <summary>
        /// Renames the group node directly. The group XML is only written later, by Update or by a
        /// move through SelectedGroupItem.
        /// </summary>
        public string GroupName
        {
            get
            {
                return _selectedGroup?.Name ?? string.Empty;
            }
            set
            {
                if (_selectedGroup == null || _selectedGroup.Name == value)
                    return;

                _selectedGroup.Name = value;

                RaisePropertyChanged(() => HasAnyChanges);
                RaisePropertyChanged(() => GroupName);
            }
        }

        /// <summary>
        /// The getter strips all leading '*' characters. The setter adds one, so setting "a.xml"
        /// stores "*a.xml" and reading returns "a.xml". A value equal to the stored one ends the
        /// setter early. Otherwise the selected node is marked through StartChanges.
        /// </summary>
        public string TemplateFileName
        {
            get
            {
                return _lastFilename?.TrimStart('*') ?? string.Empty;
            }
            set
            {
                var temFile = "*" + value;

                if (_lastFilename == temFile)
                    return;

                _lastFilename = temFile;

                SelectedItem?.StartChanges();

                RaisePropertyChanged(() => HasAnyChanges);
                RaisePropertyChanged(() => TemplateFileName);
            }
        }

        /// <summary>
        /// Edits apply only when IsUserDeviceXml allows them. The change notification is raised
        /// either way, so after a refused edit the view reads back the device's unchanged name.
        /// </summary>
        public string TemplateDeviceName
        {
            get
            {
                return _selectedDevice?.Name ?? string.Empty;
            }
            set
            {
                if (TemplateDeviceName == value)
                    return;

                if (_selectedDevice == null)
                    return;

                if (IsUserDeviceXml())
                {
                    _selectedDevice.Name = value;

                    SelectedItem?.StartChanges();

                    RaisePropertyChanged(() => HasAnyChanges);
                }
                RaisePropertyChanged(() => TemplateDeviceName);
            }
        }

        /// <summary>
        /// The getter reads the Description property and extracts the long name with
        /// GetLongNameDevice. Blank or whitespace text is returned without that step.
        /// </summary>
        public string TemplateDeviceLongName
        {
            get
            {
                var text = _selectedDevice?.Get<string>(PropertyType.Description, string.Empty);
                if (!string.IsNullOrWhiteSpace(text))
                    text = text.GetLongNameDevice();

                return text ?? string.Empty;
            }
            set
            {
                if (TemplateDeviceLongName == value)
                    return;

                if (_selectedDevice == null)
                    return;

                if (IsUserDeviceXml())
                {
                    // Stores the full description built from the current device name and the new
                    // long name, not the long name alone.
                    _selectedDevice.Set(PropertyType.Description, TemplateDeviceName.GetFullNameDevice(value));

                    SelectedItem?.StartChanges();

                    RaisePropertyChanged(() => HasAnyChanges);
                }
                RaisePropertyChanged(() => TemplateDeviceLongName);
            }
        }

        /// <summary>
        /// The getter upper-cases the stored text, so the view shows capitals while the setter
        /// stores the value as given.
        /// </summary>
        public string TemplateDeviceCsv
        {
            get
            {
                return _selectedDevice?.Get<string>(PropertyType.TemplateCsv, string.Empty).ToUpper() ?? string.Empty;
            }
            set
            {
                if (TemplateDeviceCsv == value)
                    return;

                if (_selectedDevice == null)
                    return;

                if (IsUserDeviceXml())
                {
                    _selectedDevice.Set(PropertyType.TemplateCsv, value);

                    SelectedItem?.StartChanges();

                    RaisePropertyChanged(() => HasAnyChanges);
                }

                RaisePropertyChanged(() => TemplateDeviceCsv);
            }
        }

        /// <summary>
        /// Backed by the File37_Info property. It follows the same edit rule as the other device
        /// fields.
        /// </summary>
        public string TemplateDeviceInfo
        {
            get
            {
                return _selectedDevice?.Get<string>(PropertyType.File37_Info, string.Empty) ?? string.Empty;
            }
            set
            {
                if (TemplateDeviceInfo == value)
                    return;

                if (_selectedDevice == null)
                    return;

                if (IsUserDeviceXml())
                {
                    _selectedDevice.Set(PropertyType.File37_Info, value);

                    SelectedItem?.StartChanges();

                    RaisePropertyChanged(() => HasAnyChanges);
                }
                RaisePropertyChanged(() => TemplateDeviceInfo);
            }
        }

        public ICommand SaveFileAsCommand
        {
            get
            {
                // Each command is created on first access and cached in its field. Its can-execute
                // delegate reads the current selection.
                return _saveFileAsCommand ?? (_saveFileAsCommand = new MelnoroCommand(SaveTemplateAsFile, CanSaveTemplateAsFile));
            }
        }

        public ICommand AddDeviceCommand
        {
            get { return _addDeviceCommand ?? (_addDeviceCommand = new MelnoroCommand(AddDevice, CanAddDevice)); }
        }

        public ICommand AddGroupCommand
        {
            // Built without a can-execute delegate. The command passes the default group name to
            // AddGroup.
            get { return _addGroupCommand ?? (_addGroupCommand = new MelnoroCommand(() => AddGroup(DefaultGroupName))); }
        }

        public ICommand RemoveNodeCommand
        {
            get { return _removeNodeCommand ?? (_removeNodeCommand = new MelnoroCommand(RemoveNode, CanRemoveNode)); }
        }

        public ICommand UpdateCommand
        {
            get { return _updateCommand ?? (_updateCommand = new MelnoroCommand(Update)); }
        }

        public bool NameGroupVisible
        {
            get { return _selectedGroup != null; }
        }

        public bool DeviceVisible
        {
            get { return _selectedDevice != null; }
        }

        public bool NameGroupEditable
        {
            get
            {
                // Editability is delegated to TemplateNode's rules for the selected group object.
                return TemplateNode.EditableGroup(_selectedGroup?.Object);
            }
        }

        public bool DeviceEditable
        {
            get
            {
                return TemplateNode.IsUserObject(_selectedDevice);
            }
        }

        private bool CanSaveTemplateAsFile()
        {
            return _selectedDevice != null;
        }

        /// <summary>
        /// Exports the selected device by copying its template file to the chosen path. The copy
        /// overwrites an existing file and is done only when the file name passes IsTemplateDevice.
        /// Only UnauthorizedAccessException is handled: it is shown in a message box and logged.
        /// </summary>
        private void SaveTemplateAsFile()
        {
            if (_selectedDevice == null)
                return;

            // TemplateFileName supplies the name the dialog suggests.
            var fileDialog = Service.SaveFileDialogService(Resources.ExportIuFilter, 0, Settings.Default.OPCTemplateExt, TemplateFileName);

            if (!fileDialog.Confirmed)
                return;

            var filepath = _selectedDevice.GetFilename();
            try
            {
                if (filepath.IsTemplateDevice())
                    File.Copy(filepath, fileDialog.FileName, true);
            }
            catch (UnauthorizedAccessException)
            {
                var text = Resources.FailedToSaveTemplateFile + ". " + Resources.NotEnoughRights + ". " + Resources.TryRestartingConfiguratorWithAdministratorRights + ".";
                MessageBox.Show(text, global::Common.Strings.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                _logger.Error(text);
            }
        }

        private bool CanAddDevice()
        {
            return _selectedGroup != null;
        }

        /// <summary>
        /// Imports a template file into the selected group. The file is copied into the user XML
        /// folder under its own name, and a device object is created in the group. The XML and then
        /// its measures are loaded into that object, the tree is rebuilt, and the new device is
        /// selected.
        /// </summary>
        private void AddDevice()
        {
            var fileDialog = Service.OpenFileDialogService(Resources.ExportIuFilter, false, false, Settings.Default.OPCTemplateExt, false, Resources.DialogAddIuXml);
            if (!fileDialog.Confirmed)
                return;

            var src = fileDialog.FileName;
            var folder = ExtensionMain.UserXmlFolder();
            var dst = Path.Combine(folder, Path.GetFileName(src));

            // An existing file with the same name blocks the import only when a user template in
            // the tree already points at that path. Otherwise the old file is replaced further
            // down.
            if (File.Exists(dst))
            {
                var user = GetUserTempateByFileName(dst);
                if (user != null)
                {
                    // The message names the existing template, its file name and the group that
                    // holds it.
                    var text = string.Format(Resources.UserTemplateIUAlreadyExist, user.Name, user.Object.GetFileNameWithoutPath(), user.Parent.Name);
                    MessageBox.Show(text, global::Common.Strings.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    _logger.Warn(text);
                    return;
                }
            }

            // The device object is created before the file is copied. If the copy fails or the
            // file does not load, the created object is removed and the method returns.
            var newDevice = _workspace.AddDeviceIUfromXml(_selectedGroup.Object);

            if (newDevice == null)
                return;

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // File.Copy is called without overwrite and would throw on an existing target, so any
            // old file is deleted first.
            if (File.Exists(dst))
                File.Delete(dst);
            try
            {
                File.Copy(fileDialog.FileName, dst);
            }
            catch (UnauthorizedAccessException)
            {
                var text = Resources.FailedToAddNewTemplate + ". " + Resources.NotEnoughRights + ". " + Resources.TryRestartingConfiguratorWithAdministratorRights + ".";
                MessageBox.Show(text, global::Common.Strings.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                _logger.Error(text);
                _addressSpace.RemoveObject(newDevice);
                return;
            }

            var dictionary = _addressSpace.Dictionary as DictionaryMelnoro;
            // A null result means the copied file did not load as a template. The copy is then
            // deleted so the user folder does not keep a file that no device uses.
            var newTempObject = dictionary.Templates.LoadXmlToObject(dst, newDevice, true);

            if (newTempObject == null)
            {
                var bad = String.Format(Resources.InvalidTemplateFile, fileDialog.FileName);
                var txt = Resources.FailedToAddNewTemplate + ". " + bad;
                MessageBox.Show(txt, global::Common.Strings.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                _logger.Error(txt);
                if (File.Exists(dst))
                    File.Delete(dst);

                _addressSpace.RemoveObject(newDevice);
                return;
            }

            // Measures are created as children through AddObject, which resolves each definition
            // by ID.
            dictionary.Templates.LoadXmlMeasuresToObject(newDevice, newTempObject, AddObject);
            UpdateTemplates();
            RaisePropertyChanged(() => TemplateGroups);

            // The rebuilt nodes are new objects, so the new device is found by its object. Its
            // node is marked through StartChanges, which HasAnyChanges then reports, and it
            // becomes the selection.
            foreach (var group in TemplateGroups)
            {
                var dNode = group.Devices.FirstOrDefault(d => d.Object == newDevice);
                if (dNode != null)
                {
                    dNode.StartChanges();
                    SelectedItem = dNode;
                    break;
                }
            }

            RaisePropertyChanged(() => HasAnyChanges);
            _audit.AddRecord(string.Format(Resources.TemplateNameTemplate, newDevice.Name), _auditGroupName);
        }

        /// <summary>
        /// Applies changes on every group node. Among device nodes it applies changes only to the
        /// node whose object is the selected device, because Update writes only that device's XML.
        /// </summary>
        private void ApplyChangesAllGroupsAndSelectedDevice()
        {
            if (!_templateNodes.IsNullOrEmpty())
            {
                foreach (var group in _templateNodes)
                {
                    group.ApplyChanges();
                    if (!group.Devices.IsNullOrEmpty())
                        foreach (var device in group.Devices)
                        {
                            if (device.Object == _selectedDevice)
                                device.ApplyChanges();
                        }
                }
            }
            RaisePropertyChanged(() => TemplateGroups);
            RaisePropertyChanged(() => HasAnyChanges);
        }

        /// <summary>
        /// Pairs each File37-tagged child of each template group with that group. As an iterator,
        /// it reads the address space when GroupsOnProperties enumerates it, not when it is handed
        /// over.
        /// </summary>
        private IEnumerable<GroupsOnProperties.ObjectTemplate> _GetAllObjects()
        {
            foreach (var group in TemplateGroupsObject())
            {
                foreach (var tDevice in group.ChildrenWithTag(TagID.File37))
                {
                    yield return new GroupsOnProperties.ObjectTemplate()
                    {
                        TemplateGroupObject = group,
                        TemplateObject = tDevice
                    };
                }
            }
        }
        
        /// <summary>
        /// Writes the selected device's XML under _lastFilename, then the group layout, then
        /// applies the pending node changes. Nothing happens when the dictionary is not a
        /// DictionaryMelnoro.
        /// </summary>
        private void Update()
        {
            var dictionary = _addressSpace.Dictionary as DictionaryMelnoro;

            if (dictionary == null)
                return;

            if (_selectedDevice != null)
            {
                // Refreshes the name shown on the node before its device XML is written.
                _selectedNode.RaiseName();
                dictionary.Templates.UpdateDeviceXml(_lastFilename, _selectedDevice);
            }
            
            dictionary.Templates.UpdateGroupsXml(TemplateGroupsObject());

            ApplyChangesAllGroupsAndSelectedDevice();
        }

        /// <summary>
        /// A group can be removed only when its object carries the UserConfigs tag and TemplateNode
        /// marks it editable. A device can be removed only when it is a user object.
        /// </summary>
        private bool CanRemoveNode()
        {
            if (_selectedNode == null)
                return false;
            if (_selectedGroup != null)//delete selected group
                return _selectedGroup.Object.CheckTag(TagID.UserConfigs) && TemplateNode.EditableGroup(_selectedGroup.Object);

            return TemplateNode.IsUserObject(_selectedDevice);
        }

        /// <summary>
        /// Moves the group's devices to a fallback group, then removes the group object, rebuilds
        /// the tree and selects the first group.
        /// </summary>
        private void RemoveSelectedGroup()
        {
            if (_selectedGroup == null)
                return;
            // The fallback owner is the first node with an object whose node name equals that
            // object's name.
            var templateNode = TemplateGroups.Where(g => g.Object != null).FirstOrDefault(g => g.Name == g.Object.Name);
            var devices = _selectedGroup.Devices;
            foreach (var device in devices)
            {
                // When the group being removed is itself the fallback, its devices are deleted
                // with their files. Their tree refresh is deferred to the rebuild below.
                if (!_selectedGroup.Object.Equals(templateNode.Object))
                {
                    _addressSpace.AddLink(templateNode.Object, device.Object, Relation.IsOwner);
                }
                else
                {
                    RemoveDevice(device.Object, false);
                }
            }

            // The name is read before the object is removed, for the audit record.
            var selectedGroupName = _selectedGroup.Name;
            _addressSpace.RemoveObject(_selectedGroup.Object);
            UpdateTemplates();
            RaisePropertyChanged(() => TemplateGroups);
            // Null is ignored by the SelectedItem setter, so an empty tree leaves the old
            // selection fields in place.
            SelectedItem = TemplateGroups.FirstOrDefault();
            _audit.AddRecord(string.Format(Resources.RemovedGroupTemplate, selectedGroupName), _auditGroupName);
        }

        /// <summary>
        /// Deletes the device's template file if it exists, removes the object and writes an audit
        /// record. With raiseChanges false it stops there and leaves the rebuild to the caller.
        /// </summary>
        private void RemoveDevice(IObjectBase device, bool raiseChanges = true)
        {
            if (device == null)
                return;

            var filename = device.GetFilename();
            
            if (File.Exists(filename))
                File.Delete(filename);

            _addressSpace.RemoveObject(device);
            _audit.AddRecord(string.Format(Resources.RemovedTemplateTemplate, device.Name), _auditGroupName);
            if (!raiseChanges)
                return;
            UpdateTemplates();
            RaisePropertyChanged(() => TemplateGroups);
            // Selecting a device clears _selectedGroup, so removing a selected device normally
            // falls back to the first group of the rebuilt tree.
            if (_selectedGroup == null)
                _selectedGroup = TemplateGroups.FirstOrDefault();

            // Selects that group's first device, or the group itself when it has no devices.
            SelectedItem = _selectedGroup.Devices.FirstOrDefault() ?? _selectedGroup;
        }

        private void RemoveSelectedDevice()
        {
            RemoveDevice(_selectedDevice);
        }

        private void RemoveNode()
        {
            // A selected group takes precedence, the same order CanRemoveNode checks.
            if (_selectedGroup != null)
            {
                RemoveSelectedGroup();
            }
            else if (_selectedDevice != null)
            {
                RemoveSelectedDevice();
            }
        }

        /// <summary>
        /// Renames the group until only one group in existGroups carries its name; the count above
        /// one lets the group's own entry through. Example: the groups "default" and "default (1)"
        /// already exist, and the new group is also "default". Pass 1 counts two and renames it
        /// "default (1)". Pass 2 counts two again and renames it "default (2)". Pass 3 counts one
        /// and stops.
        /// </summary>
        private void UpdateGroupName(IObjectBase group, IEnumerable<IObjectBase> existGroups, string defaultName)
        {
            if (group == null || existGroups.IsNullOrEmpty())
                return;

            bool isExist;
            var newIndex = 0;
            
            do
            {
                isExist = existGroups.Where(g => g.Name == group.Name).Count() > 1;
                if (isExist)
                    newIndex++;

                // Numbered names always use the DefaultGroupNameNum pattern, whatever defaultName
                // was passed.
                group.Name = newIndex == 0 ? defaultName : String.Format(DefaultGroupNameNum, newIndex);
            } while (isExist);
        }

        /// <summary>
        /// Creates a group under the templates root with the UserTemplateGosts definition and gives
        /// it a unique name. It then writes an audit record, rebuilds the tree, and marks and
        /// selects the new node.
        /// </summary>
        private void AddGroup(string defaultName)
        {
            var addGroup = _addressSpace.AddObject(_addressSpace.MelnoroTemplates(), ObjectConsts.UserTemplateGosts);

            if (addGroup == null)
                return;
            addGroup.Name = defaultName;

            UpdateGroupName(addGroup, TemplateGroupsObject(), defaultName);

            _audit.AddRecord(string.Format(Resources.AddedGroupTemplate, addGroup.Name), _auditGroupName);

            UpdateTemplates();
            RaisePropertyChanged(() => TemplateGroups);

            if (!_templateNodes.IsNullOrEmpty())
            {
                foreach (var item in _templateNodes)
                    if (item.Object == addGroup)
                    {
                        item.StartChanges();
                        SelectedItem = item;
                    }
            }

            RaisePropertyChanged(() => HasAnyChanges);
        }

        /// <summary>
        /// Callback passed to LoadXmlMeasuresToObject. It resolves the definition ID through the
        /// dictionary and creates the child under the given node.
        /// </summary>
        private IObjectBase AddObject(IObjectBase node, int definitionId)
        {
            var objectDefinition = _addressSpace.Dictionary.GetObjectByID(definitionId);
            return _addressSpace.AddObject(node, objectDefinition);
        }

        private IPropertyBase FilenameProp()
        {
            // Null when no device is selected. Otherwise it is the device's FileName property.
            return _selectedDevice?[PropertyType.FileName];
        }

        private void RaiseSelectDevice()
        {
            RaisePropertyChanged(() => TemplateDeviceInfo);
            RaisePropertyChanged(() => TemplateDeviceName);
            RaisePropertyChanged(() => TemplateDeviceLongName);
            RaisePropertyChanged(() => TemplateDeviceCsv);
            RaisePropertyChanged(() => SelectedGroupItem);
            _lastFilename = FilenameProp()?.Value.ToString();
            RaisePropertyChanged(() => TemplateFileName);
        }

        /// <summary>
        /// Every device field setter checks this. Development mode lifts the restriction to user
        /// objects.
        /// </summary>
        private bool IsUserDeviceXml()
        {
            return TemplateNode.ModeDevelopment || TemplateNode.IsUserObject(_selectedDevice);
        }

        #region Requests

        /// <summary>
        /// Возвращает коллекцию групп IU в дереве
        /// </summary>
        /// <returns></returns>
        private IEnumerable<IObjectBase> TemplateGroupsObject()
        {
            // Groups are the templates root's children whose definition ID is UserTemplateGosts or
            // UserTemplateCustom.
            return _addressSpace.MelnoroTemplates().Children(c => c.Definition.ID == (int)ObjectConsts.UserTemplateGosts || c.Definition.ID == (int)ObjectConsts.UserTemplateCustom);
        }

        /// <summary>
        /// Прочитать все IU в дереве
        /// </summary>
        private void UpdateTemplates()
        {
            // Builds nodes from the grouped template objects. On a NullReferenceException it
            // builds from the current nodes instead. The new items are produced before the
            // collection is cleared and refilled.
            IEnumerable<TemplateNode> items;
            try
            {
                items = TemplateNode.UpdateTemplates(this, null, _groupsOnProperties.Groups.ToDictionary(g => g.Key, g => g.Value.Select(o => o.TemplateObject).ToList()), TemplateGroupsObject());
            }
            catch (NullReferenceException)
            {
                items = TemplateNode.UpdateTemplates(this, null, _templateNodes, TemplateGroupsObject());
            }
            _templateNodes.Clear();
            foreach (var item in items)
            {
                _templateNodes.Add(item);
            }
            RaisePropertyChanged(() => HasAnyChanges);
        }

        /// <summary>
        /// Matches the path with ordinal, case-sensitive string equality, and only user templates
        /// are checked. Returns the first matching device node, or null.
        /// </summary>
        private TemplateNode GetUserTempateByFileName(string fileName)
        {
            foreach (var group in _templateNodes)
            {
                foreach (var item in group.Devices)
                {
                    if(item.Object.IsUserFileName() && fileName == item.Object.GetFilename())
                        return item;
                }
            }

            return null;
        }
        #endregion
    }
}
