/*
 * Keeps a tree of view models that mirrors an address space of objects: channel servers, agent
 * controllers, controllers, devices, agents, logic channels, inputs, outputs and configurations.
 * Each Children collection created here is hooked to ModelOnCollectionChanged. Adding a model
 * therefore caches it by object and runs RefreshTyped, which loads its children through
 * RefreshBase and fills the tree level by level. The cache is guarded by _guard, and controller
 * refreshes are serialized by _guardRefreshController. Editing operations create objects first and
 * models second, and per-controller-type steps align internal measurements and defaults with the
 * dictionary. A diagnostic method logs a controller's models and can save them as XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Grid;
using Grid.Logic;
using NLog;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.IKPBasis.TM;
using Melnoro.Model.Iec870;
using Melnoro.Model.Iec870.Uchet;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.Model.KP.Controllers.ProtocolsConfig;
using Melnoro.Model.KP.Dictionary;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.Strings.Properties;
using Thread.Utils;
using TypeValue = Melnoro.IKPBasis.CommonExtensions.TypeValue;

namespace Melnoro.Model.KP
{
    public partial class Workspace : Base
    {
        /// <summary>
        /// Maps each address-space object to the one model that stands for it. SubscribeModel
        /// writes entries, UnsubscribeModel removes them, and ModelByObject and ModelsOfType read
        /// them; every access is inside lock(_guard). Setup clears it when the workspace is bound
        /// to another address space.
        /// </summary>
        private readonly Dictionary<IObjectBase, Base> _objectToModelCache;
        /// <summary>
        /// Lock for _objectToModelCache only. It is held briefly per lookup or update, including
        /// from inside a controller refresh, which holds _guardRefreshController at the same time.
        /// </summary>
        private readonly object _guard;
        /// <summary>
        /// Held for the body of RefreshController, so refreshes of two controllers cannot
        /// interleave their model building. The ControllerRefreshed event is raised after it is
        /// released.
        /// </summary>
        private readonly object _guardRefreshController;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Becomes true the first time Refresh(true) asks the address space for meter templates, so
        /// later refreshes skip that step. Setup resets it, so a newly bound space also gets its
        /// templates once.
        /// </summary>
        private bool _createdTemplates;

        /// <summary>
        /// The base gets no parent model and the server object. The Children handler is attached
        /// before SetAddressSpace, so any channel model added from then on is cached and loads its
        /// own controllers.
        /// </summary>
        public Workspace(IAddressSpace addressSpace, IObjectBase server, IRightLogic logic, string folderDocs = null)
            : base(null, server)
        {
            _guard = new object();
            _guardRefreshController = new object();
            _objectToModelCache = new Dictionary<IObjectBase, Base>();

            // Without this subscription, channel models would be added to Children without
            // entering the cache or loading their children, because both steps happen in
            // ModelOnCollectionChanged.
            Children.CollectionChanged += ModelOnCollectionChanged;
            SetAddressSpace(addressSpace, logic, folderDocs);
        }

        /// <summary>
        /// Rebinds an existing workspace to another address space and server. The cache and the
        /// template flag are cleared first, so no model of the old space can be found by
        /// ModelByObject once the new server object is set.
        /// </summary>
        public void Setup(IAddressSpace addressSpace, IObjectBase server, IRightLogic logic, string folderDocs = null)
        {
            _objectToModelCache.Clear();
            _createdTemplates = false;
            SetAddressSpace(addressSpace, logic, folderDocs);
            SetObject(server);
        }

        /// <summary>
        /// Picks the first child channel whose object's definition ID is the direct-connect
        /// constant. The result is null when there is none or when that child is not a
        /// ChannelServer.
        /// </summary>
        public ChannelServer DirectChannel()
        {
            return Children.FirstOrDefault(ch => ch.Object.Definition.ID == (int)ObjectConsts.MelnoroDirectConnect) as ChannelServer;
        }

        /// <summary>
        /// Works in two steps: it finds the controller that claims the object, then asks that
        /// controller for the interface. The result is null when no controller claims the object.
        /// </summary>
        public Interfaces.InterfaceKP InterfaceByObject(IObjectBase @object)
        {
            var con = ControllerByObject(@object);
            return con?.InterfaceByObject(@object);
        }

        /// <summary>
        /// Only children that are ChannelServer models are returned, and the sequence is evaluated
        /// lazily against Children.
        /// </summary>
        public IEnumerable<ChannelServer> Channels()
        {
            return Children.OfType<ChannelServer>();
        }

        /// <summary>
        /// Flattens the agent controllers of all channels and maps each one to its Physical model.
        /// An empty list is returned when no channel has an agent controller.
        /// </summary>
        public IEnumerable<Controller> Controllers()
        {
            var agents = Channels().SelectMany(c => c.ChildrenOfType<AgentController>());
            return agents.IsNullOrEmpty() ? new List<Controller>() : agents.Select(ag => ag.Physical);
        }

        /// <summary>
        /// Channels are asked in Children order, and the first channel whose agent claims the
        /// object wins. The result is that agent's Physical controller.
        /// </summary>
        public Controller ControllerByObject(IObjectBase @object)
        {
            foreach (var c in Channels())
            {
                var ag = c.ControllerByObject(@object);
                if (ag != null)
                    return ag.Physical;
            }
            return null;
        }

        /// <summary>
        /// A null object returns null at once, before the lock is taken. Otherwise the result is
        /// the cached model, or null when the object has no model.
        /// </summary>
        public Base ModelByObject(IObjectBase @object)
        {
            if (@object == null)
                return null;
            lock (_guard)
            {
                Base result;
                return _objectToModelCache.TryGetValue(@object, out result) ? result : null;
            }
        }

        /// <summary>
        /// Filters the cached models by type T, for example all Controller models regardless of
        /// which channel they sit under.
        /// </summary>
        public IEnumerable<T> ModelsOfType<T>()
        {
            lock (_guard)
            {
                return _objectToModelCache.Values.OfType<T>();
            }
        }

        /// <summary>
        /// Распределяет адреса модулей от существущих()
        /// </summary>
        public void CheckModuleParametersAfterAdd(Controller controller, Base addedModule, bool isCopy = false)
        {
            // With isCopy set, a meter is handled by its own rule and the method returns. Every
            // other case reaches the module check below, which acts only for AgentModule or
            // ModuleBase nodes and leaves other nodes unchanged.
            byte freeAddress;
            if (isCopy)
            {
                if (addedModule is AgentMeter meter)
                {
                    var address = meter.DeviceAddress.Get(0);
                    // A copied meter with address 0 keeps 0; any other address is moved up by one,
                    // with no check against other meters.
                    if (address != 0)
                        meter.DeviceAddress.Set(address + 1);
                    return;
                }
            }

            if (addedModule is AgentModule || addedModule is ModuleBase)
            {
                // Without a controller there is no list of sibling modules to compare against, so
                // nothing is changed.
                if (controller == null) return;
                // For an AgentModule the address is read from the module it wraps; a null result
                // throws on the next line.
                var device = addedModule is AgentModule ? (addedModule as AgentModule)?.Device as ModuleBase : addedModule as ModuleBase;
                freeAddress = device.DeviceAddress;

                // The list includes the added module itself, but the comparison below skips it by
                // reference, so its own current address does not count as taken. For example, with
                // other modules at 2 and 3 and the new one at 2, the search tries 2, then 3, and
                // settles on 4.
                var modules = controller.Devices<ModuleBase>();
                bool check;
                var tryes = 0;
                var tryCount = byte.MaxValue;
                do
                {
                    // Wraps at 255 because freeAddress is a byte: a module at 254 tried on 255
                    // goes on to 0, and the loop stops after byte.MaxValue (255) misses, keeping
                    // the last address tried even if it is still taken.
                    check = modules.Any(m => m != addedModule && m.DeviceAddress == freeAddress);

                    if (check)
                    {
                        tryes++;
                        freeAddress++;
                    }
                } while (check && tryes != tryCount);

                // Writing only on change avoids a property write when the module's own address was
                // already free.
                if (freeAddress != device.DeviceAddress)
                    device.DeviceAddress = freeAddress;
            }
        }

        /// <summary>
        /// Decides whether one more object of the definition fits under the controller. A
        /// controller without a parent model is not checked and passes.
        /// </summary>
        public bool CheckedFreeNumberFor(Controller controller, IObjectDefinition definition)
        {
            if (controller?.Parent == null)
                return true;

            // parent is only a starting value. GetRelationInfoFromParent overwrites it through ref
            // with the object whose definition holds the relation.
            var parent = controller.Parent.Object; //для каналов и интерфейсов
            // First looks for the relation on the controller's parent (channel or interface), then
            // on the controller itself; parent is updated to whichever object owns the relation.
            IObjectRelation relIObject = GetRelationInfoFromParent(controller.Parent.Object, definition, ref parent);
            if (relIObject == null)
                relIObject = GetRelationInfoFromParent(controller.Object, definition, ref parent); //для объектов (каналов, устройств, агентов, вх/вых, групп конфигураций)

            // Starts false. A missing relation leaves it false, and a missing owner leaves it
            // false unless the module branch below replaces it.
            var pass = false;
            if (relIObject != null && parent != null)
            {
                pass = CheckFreeNumberForObject(parent, relIObject);
            }

            var branch = relIObject?.Object;
            // Module branches are decided only by the per-controller module limits, which replace
            // the free-number result.
            if (branch != null && FnController.IsModulesMP(relIObject.Object))
            {
                pass = AvailableForCreateModule(controller, definition);
            }
            else if (branch != null)
            {
                if (branch.CheckTag(TagID.ChannelOnlyActive) || branch.CheckTag(TagID.ChannelAccounting))
                {
                    var isAccounting = branch.CheckTag(TagID.ChannelAccounting);
                    // The accounting message is formatted with the fixed value 1000 as its limit,
                    // while the other message shows the relation's MaxNumber.
                    var message = isAccounting
                                ? string.Format(Resources.LimitMaxNumberAccountingBeforeAdd, 1000)
                                : string.Format(Resources.LimitMaxNumberIUBeforeAdd, relIObject.MaxNumber);
                    // Resource texts may be empty. In that case no problem is added or cleared,
                    // and only the return value reports the result.
                    if (!message.IsNullOrEmpty())
                    {
                        // The same message text is added as a problem when no number is free and
                        // cleared once one is, so the controller's problem list tracks the latest
                        // check.
                        if (!pass)
                            controller.AddCustomProblem(message);
                        else
                            controller.FixCustomProblem(message);
                    }
                }
            }
            // true means a new object can be added. Callers such as Copy stop before creating any
            // object when it is false.
            return pass;
        }

        /// <summary>
        /// Duplicates a device agent onto the destination interface. It checks for a free number,
        /// creates the object at the controller's physical location, and copies the template's
        /// properties or subtree. It then builds the agent model, copies the source channel's
        /// properties and moves the copy's address. A node that is not an AgentDevice, or has no
        /// device object, gives null.
        /// </summary>
        public AgentDevice Copy(Base node, Base destination)
        {
            var agent = node as AgentDevice;

            var template = agent?.Device?.Object;
            // Returns null before creating any object when the controller has no free number for
            // the template's definition.
            if (template == null || !CheckedFreeNumberFor(agent.Controller, template.Definition))
                return null;

            // The new object has to live where the dictionary places objects of this definition
            // for the source controller, which can differ from the controller object itself.
            var kp = RightLogicObject.GetPhisicalLocate(agent.Controller.Object, template.Definition);
            var newObj = RightLogicObject.AddObject(kp, template.Definition);

            // Objects tagged as devices are copied with their whole subtree; others get a plain
            // copy.
            if (template.CheckTag(TagID.Device))
                CopyObjects.CopyFullObject(AddressSpace, newObj, template);
            else
                CopyObjects.CopyObject(AddressSpace, newObj, template);

            // The destination is expected to be an interface model; any other node gives null
            // here.
            var ifk = destination as Interfaces.InterfaceKP;
            // newObj is passed as both device and template, so CreateModelAgentOnAdd sees no clone
            // and copies no template properties onto the agent or channel. The copy's properties
            // come from the CopyObjects calls above, and its channel's properties from the source
            // channel on the next line.
            var resultAgent = CreateModelAgentOnAdd(ifk, newObj, newObj, template.Properties);
            if (resultAgent != null && agent.Channel != null)
                CopyObjects.CopyPropertsObjects(resultAgent.Channel.Object, agent.Channel.Object);
            // Runs even when resultAgent is null, so a failed agent creation throws here.
            resultAgent.Interface = ifk;

            // isCopy is true, so a copied meter takes the source address plus one.
            CheckModuleParametersAfterAdd(agent.Controller, resultAgent, true);
            return resultAgent;
        }

        /// <summary>
        /// Only re-points the agent's Interface; no objects or channels are created or moved.
        /// Nothing happens when the node is not an agent or the destination is not an interface.
        /// </summary>
        public void Move(Base node, Base destination)
        {
            var agent = node as AgentDevice;
            if (agent != null && destination.IsInterfaceKP(out var ifk))
                agent.Interface = ifk;
        }

        /// <summary>
        /// Adds a second agent for an existing meter's device on another interface. This means a
        /// new agent object linked to the same device, a new channel whose properties are synced
        /// with the source channel, and the channel and range updates on the controller. Returns
        /// null for a non-meter node or a non-interface destination.
        /// </summary>
        public AgentDevice CreateAgent(Base node, Base destination)
        {
            var agentData = node as AgentMeter;
            if (agentData == null || !destination.IsInterfaceKP(out var ifk))
                return null;

            // On a LAN interface the agent is created without a device, and the device is set
            // afterwards through the Device property so its connected-device handling runs.
            var needToSetDeviceConnectSign = ifk is Interfaces.InterfaceLAN;  //Признак того, что agent-у нужно выставить признак подключенного устройства (KpMeter)

            var device = agentData.Device;
            var controller = agentData.Controller;

            // Creates a server-site object under the controller and links it to the same device
            // object the source meter uses, so both agents share one device.
            var agentObj = CreateAgentByParams(controller.Object, device.Object);
            var newAgent = CreateModelAgent(ifk, agentObj, needToSetDeviceConnectSign ? null : device);
            if (newAgent != null)
            {
                if (needToSetDeviceConnectSign)
                    newAgent.Device = device;

                var channel = agentData.Channel.Object;
                // The channel definition is chosen from the device type and the interface subtype,
                // with the source channel object passed as the template.
                var newChannel = CreateChannelByParams(agentObj, ifk.Object, device.Object, channel);
                // Properties are synced between the source channel and the new one before the
                // reserve setting below, so that setting is the value that remains.
                ExtensionsInternal.SyncProperties(channel, newChannel);
                // The new channel always starts with no reserve device, even when the source
                // channel had one.
                newChannel.Set(PropertyType.RezervIED, TypeReserveIED.Absent);
                CreateModelChannel(controller, newChannel, newAgent);
                // Interface ranges are set only after the new channel model exists and is attached
                // to the agent.
                controller.SetInterfacesRanges(newAgent);
            }
            return newAgent;
        }

        /// <summary>
        /// Hides the base method so that the object's model is removed together with the object. A
        /// null node does nothing.
        /// </summary>
        public new void RemoveObject(IObjectBase node)
        {
            if (node == null)
                return;
            // The model is removed before the object so unsubscribe handlers can still reach the
            // object.
            ModelByObject(node)?.Remove();
            base.RemoveObject(node);
        }

        /// <summary>
        /// Properties come back ordered by their definition's SortGroup, which is the order
        /// AddObjectAsTemplate copies them in.
        /// </summary>
        public IEnumerable<IPropertyBase> VisibleTemplateProperty(IObjectBase parent, IObjectBase template, IObjectDefinition subType)
        {
            return RightLogicObject.VisibleTemplateProperty(parent, template, subType).OrderBy(p => p.Definition.SortGroup);
        }

        /// <summary>
        /// Only template-tagged definitions have a label; any other definition gives an empty
        /// string.
        /// </summary>
        public string DefinitionForTemplateLabel(IObjectDefinition template)
        {
            if (!template.CheckTag(TagID.Template))
                return string.Empty;
            return template.PrintName;
        }

        /// <summary>
        /// Reconciles a template's children with its definition, then lists those children that the
        /// parent's definition accepts. A null parent, or a template without the Template tag,
        /// gives an empty sequence and nothing is changed.
        /// </summary>
        public IEnumerable<IObjectBase> ObjectsForTemplate(IObjectBase parent, IObjectBase template)
        {
            if (parent == null || !template.CheckTag(TagID.Template))
                return Enumerable.Empty<IObjectBase>();

            // The relations are copied to an array because the loop adds objects to the template
            // while they are being read.
            var tempRel = template.Definition.Relations.ToArray();
            foreach (var rel in tempRel)
            {
                // Adds a missing child of definition 200231 only to a template whose name still
                // equals its definition name and that has no such child yet.
                if (rel.Object.ID == 200231 && template.Definition.Name == template.Name && template.Links.All(l => l.To.Definition != rel.Object))
                    AddressSpace.AddObject(template, rel.Object).Name = rel.Object.Name;
            }

            // The links are copied to an array because the loop removes objects while iterating.
            var tempLinks = template.Links.ToArray();
            foreach (var link in tempLinks)
            {
                // Drops template children whose definition is no longer in the template's
                // relations, so later property copies match the dictionary.
                if (tempRel.All(r => r.Object != link.To.Definition))
                    AddressSpace.RemoveObject(link.To);
            }

            // The result is a deferred query over the template's links, so it reflects the
            // template as it is when the result is enumerated.
            return template.Links.Where(l => parent.Definition.Relations.Any(pr => pr.Object == l.To.Definition)).Select(l => l.To);
        }

        /// <summary>
        /// Adds one DeviceIU-definition object under the given group and returns it. A null group
        /// gives null and adds nothing.
        /// </summary>
        public IObjectBase AddDeviceIUfromXml(IObjectBase group)
        {
            var addressSpace = AddressSpace;
            if (group == null) return null;
            var definition = addressSpace.Dictionary.GetObjectByID((int)ObjectConsts.DeviceIU);
            return addressSpace.AddObject(group, definition);
        }

        /// <summary>
        /// Получение информации об отношении между объектом родителем и дочерним объектом (Для unit-а и канала)
        /// </summary>
        private IObjectRelation GetRelationInfoFromParent(IObjectBase parent, IObjectDefinition definition, ref IObjectBase outParent)
        {
            if (definition.CheckTag(TagID.Agent))
            {
                // First throws when there is no Out relation, so the null check below never skips
                // anything; agents are counted by the object they point to.
                var act = definition.Relations.First(r => r.Type == Relation.Attach);
                if (act != null)
                    definition = act.Object;
            }
            // outParent first holds the given parent. It is replaced by the physical location
            // below unless the definition is a controller.
            outParent = parent;
            // The physical location is where the dictionary places objects of this definition
            // relative to the given parent.
            var plo = RightLogicObject.GetPhisicalLocate(parent, definition);

            // Controllers are counted on the given parent; every other definition is counted on
            // its physical location.
            if (!definition.IsController())
                outParent = plo;

            // Looks up the relation for this definition in the owner's own definition. A
            // non-controller definition is checked against the relations of its physical location,
            // and a controller definition against those of the given parent. The result is null
            // when there is no owner or no such relation.
            return outParent?.Definition.Relations.FirstOrDefault(r => r.Object.ID == definition.ID);
        }

        /// <summary>
        /// Проверка на свободный номер
        /// </summary>
        private bool CheckFreeNumberForObject(IObjectBase parent, IObjectRelation rel)
        {
            var definition = rel.Object; //дочерняя ветка
            var min = rel.MinNumber; //min номер дочерней ветки
            var max = rel.MaxNumber; //max номер дочерней ветки

            // The search starts at the relation's lowest allowed number.
            var freeNumber = min;
            // Branches tagged as non-unique always pass, with no number check.
            if (!definition.CheckTag(TagID.NotUniqueBranch))
            {
                // Includes both the numbers of existing siblings and any reserved skip range.
                var usedNumbers = UsedNumbers(parent, rel);
                // Takes the lowest number at or above min that is unused. For example, min 1, max
                // 3 and used {1,2,3} gives 4, which is above max, so the result is false.
                while (usedNumbers.Contains(freeNumber))
                {
                    freeNumber++;
                }

                // Only the upper limit decides. With min 1, max 3 and used {1, 3}, freeNumber
                // stops at 2 and the check passes.
                if (freeNumber > max)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Номера, которые уже используются объектами в дочерних веток, или свободные
        /// </summary>
        private HashSet<int> UsedNumbers(IObjectBase parent, IObjectRelation relObject)
        {
            // Starts from the numbers taken by existing siblings and adds the skip range on top.
            // For example, MinSkipNumber 10 and MaxSkipNumber 12 add 10, 11 and 12 to the used
            // set.
            var usedNumbers = UsedNumbersAndDevices(parent, relObject);
            // The skip range counts only when both ends are set; -1 marks an unset bound. Both
            // ends are included.
            if (relObject.MinSkipNumber != -1 && relObject.MaxSkipNumber != -1)
            {
                for (int skippedNumber = relObject.MinSkipNumber; skippedNumber <= relObject.MaxSkipNumber; skippedNumber++)
                {
                    usedNumbers.Add(skippedNumber);
                }
            }
            return usedNumbers;
        }

        /// <summary>
        /// Номера, которые уже используются объектами в дочерних веток
        /// </summary>
        private HashSet<int> UsedNumbersAndDevices(IObjectBase parent, IObjectRelation relObject)
        {
            // A set, so a number that is used twice or reserved twice counts once.
            var numbers = new HashSet<int>();
            var groupId = relObject.GroupID;
            var objDefinition = relObject.Object;
            // Only the parent's direct links are looked at; grandchildren do not take numbers.
            foreach (var link in parent.Links)
            {
                var child = link.To;
                // Group 0 and group 20000 match children by exact definition; other groups match
                // any child whose relation has the same group ID.
                if (groupId == 0 || groupId == 20000)
                {
                    if (child.Definition != objDefinition)
                        continue;
                }
                else
                {
                    // Looks up how the parent's definition relates to this child's definition; a
                    // child without such a relation is skipped.
                    var relationInfo = parent.Definition.Relations.FirstOrDefault(r => r.Object.ID == child.Definition.ID);
                    if (relationInfo == null || relationInfo.GroupID != groupId)
                        continue;
                }

                // The child's own number, as stored on its object.
                int childNumber = child.GetNumber();

                // Group 30000 also reserves a paired number. Number 5 also reserves 305, and 305
                // also reserves 5 (305 % 100). Numbers at or above 400 reduce by % 100 as well, so
                // 412 reserves 12.
                if (groupId == 30000)
                    numbers.Add(childNumber >= 300 ? childNumber % 100 : childNumber + 300);

                // The child's own number is always added, in addition to any paired number above.
                numbers.Add(childNumber);
            }
            return numbers;
        }

        /// <summary>
        /// Creates an object for the definition where the dictionary wants it, replacing an agent
        /// definition with the definition of the object it attaches. outParent always receives the
        /// physical location. The object is created there only for non-controller definitions; a
        /// controller is created under the given parent.
        /// </summary>
        private IObjectBase AddObjectAsTemplate(IObjectBase parent, IObjectDefinition definition, ref IObjectBase outParent)
        {
            if (definition.CheckTag(TagID.Agent))
            {
                var act = definition.Relations.First(r => r.Type == Relation.Attach);
                if (act != null)
                    definition = act.Object;
            }
            outParent = RightLogicObject.GetPhisicalLocate(parent, definition);
            if (!definition.IsController())
                parent = outParent;
            return RightLogicObject.AddObject(parent, definition);
        }

        /// <summary>
        /// Обновление объекта контроллера
        /// </summary>
        public void RefreshControllerObject(IObjectBase controllerObj)
        {
            // Delegates to the object's DHCP-name refresh. AddObjectAsTemplate calls this after a
            // controller is created from a template.
            controllerObj.RefreshDHCPName();
        }

        /// <summary>
        /// Adds children of one definition up to each matching relation's LimitCount. Only Attach
        /// relations whose LimitCount is above RequiredCount count, so a relation whose required
        /// count equals its limit adds nothing.
        /// </summary>
        public void AddIfNotExistAvailableObjectsByDefinitionID(IObjectBase objectBase, int definitionID)
        {
            // The existing children are counted once, before any additions, and that count is the
            // starting point for every matching relation.
            var existObjs = objectBase.Links.Where(l => l.To.Definition.ID == definitionID).ToList();

            foreach (var relation in objectBase.Definition.Relations.Where(r => r.Object.ID == definitionID && r.RequiredCount < r.LimitCount && r.Type == Relation.Attach))
            {
                // Tops the count up to LimitCount, numbering new objects from MinNumber plus the
                // existing count; existing objects are counted across all matching relations
                // together.
                for (var i = existObjs.Count; i < relation.LimitCount; i++)
                {
                    // For example, with MinNumber 1, one existing child and LimitCount 3, objects
                    // numbered 2 and 3 are added.
                    RightLogicObject.AddObject(objectBase, relation.Object, relation.MinNumber + i);
                }
            }
        }

        /// <summary>
        /// Fills optional children for controllers, modules, inputs and meter agents of the listed
        /// subtypes. It then walks down the Attach tree for up to maxDepth further levels.
        /// </summary>
        public void RefreshObjectDataIfNeed(IObjectBase objectBase, ushort maxDepth = 1)
        {
            #region Обновление ГОСТ104, Обновление групп вых/вх для КПМ04, ССПД, КПCP2, Канала ССПД

            // Any subtype not listed skips the fill but still takes part in the recursion below.
            switch (objectBase.Definition.SubType.ID)
            {
                case ObjectSubtype.ControllerUSPD:
                case ObjectSubtype.ControllerCP2:
                case ObjectSubtype.ControllerCP2P:
                case ObjectSubtype.ControllerCP2ZU:
                case ObjectSubtype.Controller_KPR_01M:
                case ObjectSubtype.Controller_MP_04:
                case ObjectSubtype.ControllerKP:
                case ObjectSubtype.Module_USO:
                case ObjectSubtype.Module_TS:
                case ObjectSubtype.Module_TIT:
                case ObjectSubtype.TII_SUBTYPE:
                case ObjectSubtype.Module_TU:
                case ObjectSubtype.VI_SUBTYPE:
                case ObjectSubtype.DIS:
                case ObjectSubtype.ControlToReference:
                case ObjectSubtype.MeterAgent:
                    // Only Available children whose limit is above the required count are filled;
                    // required children are left to the dictionary.
                    IEnumerable<IObjectRelation> tempRel = objectBase.Definition.Relations.Where(r => r.Object.CheckTag(TagID.Available) && r.RequiredCount < r.LimitCount && r.Type == Relation.Attach).ToList();
                    // Links are read once, before any additions, and each relation counts only
                    // children of its own definition.
                    List<ILinkBase> existLinks = objectBase.Links.ToList();

                    foreach (var newLink in tempRel)
                    {
                        // For example, two existing children of the definition, LimitCount 4 and
                        // MinNumber 1 add objects numbered 3 and 4.
                        for (var i = existLinks.Count(l => l.To.Definition.ID == newLink.Object.ID); i < newLink.LimitCount; i++)
                        {
                            RightLogicObject.AddObject(objectBase, newLink.Object, newLink.MinNumber + i);
                        }
                    }
                    break;
            }

            #endregion Обновление ГОСТ104, Обновление групп вых/вх для КПМ04, ССПД, КПCP2

            // The depth check comes after this object's own fill, so depth 0 still refreshes the
            // object itself but not its children.
            if (maxDepth == 0)
                return;
            // Children get one level less, so the default depth 1 refreshes the object and its
            // children but not theirs.
            maxDepth--;

            // Each Attach child gets the reduced depth, so a child called with depth 0 fills
            // itself and stops.
            foreach (var child in objectBase.Children(Relation.Attach))
            {
                RefreshObjectDataIfNeed(child, maxDepth);
            }

            // An agent's kits are linked rather than Out children, so they and their children are
            // refreshed separately here.
            if (objectBase.Definition.Type == ObjectType.AgentController)
            {
                // Controller objects linked from an agent controller are refreshed with the same
                // reduced depth as Attach children.
                foreach (var link in objectBase.Links)
                {
                    if (link.To.Definition.Type == ObjectType.Controller)
                    {
                        RefreshObjectDataIfNeed(link.To, maxDepth);
                        foreach (var child in link.To.Children(Relation.Attach))
                        {
                            // The linked controller's own Attach children are refreshed at that
                            // same depth too, which reaches one level further down than the depth
                            // would otherwise allow.
                            RefreshObjectDataIfNeed(child, maxDepth);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates an object from a template group, with an optional template type, and then the
        /// models that belong to it. After the object exists, it fills optional children and
        /// applies the device template, description and name. It then copies template properties
        /// and finally branches on what was created: controller, device on an interface, logic
        /// channel, or plain channel.
        /// </summary>
        public IObjectBase AddObjectAsTemplate(IObjectBase parent, IObjectBase templateGroup, IObjectBase templateType, Base selectNode = null)
        {
            var defChild = templateType?.Definition;
            // Keeps the parent the caller chose, because parent itself is changed below and later
            // steps need the original.
            var starterParent = parent;
            // An agent group is created relative to the parent's device controller, falling back
            // to the original parent when there is none.
            if (templateGroup.CheckTag(TagID.Agent))
                parent = FnController.GetDeviceController(parent) ?? starterParent;

            // The type's definition wins only when it differs from the group's; otherwise the
            // group's own definition is used.
            var definition = defChild != null && templateGroup.Definition != defChild ? defChild : templateGroup.Definition;
            // parent is passed by ref and comes back as the physical location, which the branches
            // below test.
            IObjectBase newObj = AddObjectAsTemplate(parent, definition, ref parent);
            if (newObj == null)
                return null;
            // Uses the default depth 1, so the new object and its direct children get their
            // optional children.
            RefreshObjectDataIfNeed(newObj);

            #region Если задан шаблон группа и шаблон тип, то заполняется информация о названии шаблона, описании из шаблона типа, и свойствах

            // Throws when templateType is null because the tag is checked on it directly.
            if (templateType.CheckTag(TagID.Device))
                ExtensionsModel.DeviceAsTemplate(AddressSpace, newObj, templateType);

            var descrObj = newObj.GetDescriptionFrom();
            if (descrObj.IsLocationInfoName())
                newObj.SetDescriptionFor(null);

            // For templates that allow several controller instances, the group's object number is
            // written onto the templates root when that root exists.
            if (templateGroup.CheckTag(TagID.ControllerHasMultiplyExemplars))
            {
                var number = templateGroup.Get(PropertyType.NUMBER_OBJECT, 0);
                var templates = Templates();
                if (templates != null)
                    templates.Set(PropertyType.NUMBER_OBJECT, number);
            }
            // The name comes from the template group and may still be a placeholder prompt.
            var nameTemplate = templateGroup.GetNameFromTemplate();
            // A name still holding the "<Введите" input prompt is replaced by the type's name or
            // the group's name and written back to the template.
            if (nameTemplate.StartsWith("<Введите"))
            {
                nameTemplate = templateType != null && templateGroup.CheckTag(TagID.OnlyPrimaryHide) ? templateType.Name : templateGroup.Name;
                templateGroup.Set(PropertyType.NameFromTemplate, nameTemplate);
            }

            // Collects the visible template properties in SortGroup order, plus the group's
            // properties whose definition is tagged as an entire name, so the full name is copied
            // as well.
            var properies = VisibleTemplateProperty(parent, templateGroup, defChild).ToList();
            properies.AddRange(templateGroup.Properties.Where(p => p.Definition.CheckTag(TagID.IS_NAME_ENTIRE)));
            if (templateGroup.IsController())
            {
                // The physical controller for the new object. Properties and the name go onto it
                // as well as onto the new object.
                var controller = FnController.GetDeviceController(newObj);
                CopyObjects.CopyPropertsObjects(newObj, properies);
                CopyObjects.CopyPropertsObjects(controller, properies);
                // Agents not placed on the direct channel are marked for automatic configuration.
                if (newObj.IsAgent() && starterParent.Definition.ID != (int)ObjectConsts.MelnoroDirectConnect)
                {
                    newObj.Set(PropertyType.TIP_SIGN, true);
                    newObj.Set(PropertyType.AUTO_CONFIG_KP, true);
                }

                // A blank template name leaves the controller's existing name.
                if (!string.IsNullOrWhiteSpace(nameTemplate))
                    controller.Name = nameTemplate;

                // Uses the original parent, because parent was moved to the physical location
                // above.
                ChannelServer channel = CreateModelChannelServer(starterParent);

                // Refreshing the channel builds the model for the new agent controller and,
                // through the Add event, its controller and lower levels.
                RefreshChannel(channel);
                RefreshControllerObject(controller); //Проверяем wlan и ethernet и обновляем аналоги для агента
            }
            else if (parent.Definition.Type == ObjectType.Controller && templateGroup.IsDevice() || PairObjects.IsLinkedConnectableDevices(parent, definition))
            {
                // This branch runs when the physical location is a controller and the group is a
                // device, or when the pair are linked connectable devices; && binds before ||. A
                // model agent is built only when selectNode is an interface.
                Interfaces.InterfaceKP ifaceKP;
                if (selectNode.IsInterfaceKP(out ifaceKP))
                {
                    CopyObjects.CopyPropertsObjects(newObj, properies);
                    // newObj is the device and templateGroup the template, so
                    // CreateModelAgentOnAdd treats this as a clone and copies the template
                    // properties onto the agent and its channel.
                    AgentDevice agent = CreateModelAgentOnAdd(ifaceKP, newObj, templateGroup, properies);
                    if (agent != null)
                        AfterAddModule(agent, ifaceKP);
                }
            }
            else if (PairObjects.IsLinkedLogicChannelAndAgent(parent, templateGroup) || PairObjects.IsLinkedLogicChannelAndDevice(parent, templateGroup))
            {
                // For a logic channel added under an agent or device, the owner's channel server
                // model is made or found and refreshed, so its controllers appear.
                RefreshChannel(CreateModelChannelServer(parent));
            }
            else if (newObj.Definition.Type == ObjectType.Channel)
            {
                // A new channel object gets its ChannelServer model, and the Add event then loads
                // the channel's children.
                CreateModelChannelServer(newObj);
            }
            #endregion Если задан шаблон группа и шаблон тип, то заполняется информация о названии шаблона, описании из шаблона типа, и свойствах

            // The object is returned whichever branch ran, including when no model was made.
            return newObj;
        }

        /// <summary>
        /// Registers a controller found on the network. It looks for an existing model on the
        /// direct channel that matches by MAC, GUID or UID, and creates one from the reported type
        /// when none matches. It then writes name, LAN interface MACs and IP lists, UID, MAC, host,
        /// GUID and software structure onto it. Returns null only when no model could be found or
        /// created.
        /// </summary>
        public Controller AddDetectedController(IObjectBase channel, InfoKP info, SectParamIP ipSection)
        {
            // A null channel means the server's direct-connect channel object.
            channel = channel ?? Object.ChildOfType(ObjectConsts.MelnoroDirectConnect);

            Controller firstController = null;
            // Selects the controller objects among the server's external devices; the loop maps
            // each one to its model.
            var devices = Object.GetExternalDevicesForServer().Links.Where(o => o.To.Definition.Type == ObjectType.Controller);
            // Throws when info.ParamIP is empty; the first entry's MAC identifies the controller.
            var mac = info.ParamIP[0].MAC.Trim().ToUpper();

            foreach (var link in devices)
            {
                // firstController is reset to null on each mismatch, so after the loop it holds
                // either a match or null.
                firstController = ControllerByObject(link.To);
                var chan = firstController?.Agent?.Channel;
                // Only controllers on the direct channel can match a detected one.
                if (chan == null || !chan.IsDirect())
                {
                    firstController = null;
                    continue;
                }
                // Matches on MAC, on a non-empty GUID, or on UID, in that order of checks.
                if ((firstController.Config.MACAddress.ToUpper().IsEqualMac(mac)) || (info.Guid != Guid.Empty && firstController.GUID == info.Guid))
                    break;

                // UID is compared after MAC and GUID, and without any zero check.
                if (firstController.UID == info.UID)
                    break;

                firstController = null;
            }

            if (firstController == null)
            {
                // An unknown reported type falls back to a fixed default type name, so a
                // definition can still be found for an unrecognised controller.
                var definition = ExtensionsDicController.NewTypeController(AddressSpace, info.TypeController, out var typeValue, out var modification)
                                 ?? ExtensionsDicController.NewTypeController(AddressSpace, "MP-04", out typeValue, out modification);
                if (definition != null)
                {
                    // Finds or creates the channel server model for the channel object, which the
                    // new controller object is added under.
                    var channelServer = CreateModelChannelServer(channel);
                    // CreateModelByDefinition adds the object, refreshes the channel and returns
                    // the controller model found for it. The result is null when the cast fails or
                    // no model appears.
                    var model = CreateModelByDefinition(channelServer, definition) as Controller;
                    if (model != null)
                    {
                        firstController = model;
                        firstController.Modification.Set(modification);
                    }
                }
            }

            if (firstController != null)
            {
                // With no reported name, the controller gets its definition name followed by the
                // MAC in parentheses.
                if (string.IsNullOrWhiteSpace(info.Name))
                    firstController.Name = $"{firstController.Object.Definition.Name} ({mac})";
                else
                    firstController.Name = info.Name;

                // Each LAN interface reads the reported entry at its own index.
                foreach (var inter in firstController.InterfacesLan())
                {
                    var ifaceNumb = inter.Number();
                    // Interface numbers start at 1 and index ParamIP from 0; a controller with
                    // more LAN interfaces than reported entries throws here.
                    var item = info.ParamIP[ifaceNumb - 1];
                    inter.MACAddress = item.MAC.Trim().ToUpper();
                    var ipAddresses = item.NetIPs.ToList();
                    // Besides the reported addresses, the hot-reserve address for this interface
                    // index and the current address are added, and the whole list is ordered
                    // before the addresses are added to the interface.
                    ipAddresses.Add(FunctionNetwork.GetHotReserveIp(ifaceNumb - 1));
                    ipAddresses.Add(item.CurrentIP.Trim());
                    foreach (var ip in FunctionNetwork.OrderedIp(ipAddresses).ToList())
                    {
                        // Addresses starting with "10." get a /16 prefix, and every other address
                        // gets /24.
                        var mask = ip.StartsWith("10.") ? "/16" : "/24";
                        inter.AddIP(KitNumber.FirstDevice, FunctionNetwork.CreateFullIpAddress(ip, mask));
                    }
                }

                // A reported UID of zero or less leaves the stored UID unchanged.
                if (info.UID > 0)
                    firstController.UID = info.UID;

                // The same normalised MAC goes onto both the agent and the controller
                // configuration.
                firstController.Agent.MACAddress = mac;
                firstController.Config.MACAddress = mac;
                // The host comes from ipSection, not from info. A blank current address leaves the
                // host as it was.
                var ipAddress = ipSection.CurrentIP.Trim();
                if (!string.IsNullOrWhiteSpace(ipAddress))
                    firstController.Agent.Host = ipAddress;

                // A controller reported without a GUID gets a new one, so each registration stores
                // a non-empty GUID_KP.
                var guid = info.Guid != Guid.Empty ? info.Guid : Guid.NewGuid();
                firstController.Object.Set(PropertyType.GUID_KP, guid.ToString());

                // Only software structure values 1 and 2 are applied; others leave the current
                // value.
                if (info.StructPO >= 1 && info.StructPO <= 2)
                    firstController.Software.Set(info.StructPO);
            }

            return firstController;
        }

        /// <summary>
        /// Applies per-meter defaults after a meter is added: an exchange delay for RS channels,
        /// removal of temporary IED data, delivery profiles chosen by template name, and the
        /// command repeat and time-out of IU channels. Returns at once when the meter or its agent
        /// is missing.
        /// </summary>
        private void AfterAddDevice(Meter device)
        {
            if (device == null || device.Agent == null)
                return;

            if (device.Agent.Channel is ChannelIU_RS channelIU_RS)
            {
                if (device?.IED != null && device.IED.DelayExchangeTX != -1 && device.IED.DelayExchangeRX != -1)
                {
                    // Uses the larger of the transmit and receive delays, and only when neither is
                    // -1 (unset); for TX 50 and RX 80 the channel delay becomes 80.
                    var delay = Math.Max(device.IED.DelayExchangeTX, device.IED.DelayExchangeRX);
                    channelIU_RS.DelayTxRx = delay;
                }
            }
            // Temporary IED data is removed after the delay has been read from it.
            device?.IED?.RemoveTemporaryData();

            var ifaceKp = device.Agent.Interface;
            // Templates are compared in upper case, so the case labels must stay upper case.
            var template = device.TemplateCsv != null ? device.TemplateCsv.ToUpper() : string.Empty;
            if (device.CEE != null)
            {
                // The first group of seven template names enables power profile 1 together with
                // day and month profiles. The second group of three keeps power profiles off and
                // enables only day and month. Any other template leaves the delivery settings as
                // they were.
                switch (template)
                {
                    case "МИР_С01":
                    case "МИР_С03":
                    case "МИР_С07":
                    case "МЕРКУРИЙ_230":
                    case "АИИС_МЕРКУРИЙ_230_ART":
                    case "АИИС_МЕРКУРИЙ_233_ART":
                    case "АИИС_МЕРКУРИЙ_230_AR":
                        device.CEE.DeliveryPowerProfile1 = CEE_Delivery.BothAndAll;
                        device.CEE.DeliveryPowerProfile2 = CEE_Delivery.None;
                        device.CEE.DeliveryYearProfile = CEE_Delivery.None;
                        device.CEE.DeliveryDayProfile = CEE_Delivery.Day;
                        device.CEE.DeliveryMonthProfile = CEE_Delivery.Month;
                        break;

                    case "МИР_С04":
                    case "МИР_С05":
                    case "DLMS_МИР_С07":
                        device.CEE.DeliveryPowerProfile1 = CEE_Delivery.None;
                        device.CEE.DeliveryPowerProfile2 = CEE_Delivery.None;
                        device.CEE.DeliveryYearProfile = CEE_Delivery.None;
                        device.CEE.DeliveryDayProfile = CEE_Delivery.Day;
                        device.CEE.DeliveryMonthProfile = CEE_Delivery.Month;
                        break;
                }

                // These channel settings are applied only when the meter has CEE data. Every such
                // meter on an IU channel gets 5 command repeats.
                if (device.Agent.Channel is ChannelIU chIU)
                {
                    chIU.CommandRepeat = 5;
                    if (ifaceKp is Interfaces.InterfaceRS485)
                    {
                        // On RS-485 these three templates get a 15000 timeout and every other
                        // meter 300.
                        if (template == "МИР_С04" || template == "МИР_С05" || template == "DLMS_МИР_С07")
                            chIU.TimeOut = 15000;
                        else
                            chIU.TimeOut = 300;
                    }
                }
            }
        }

        /// <summary>
        /// Applies module defaults after an agent is added through a template: IOA filtering for
        /// server channels, a sensor range for one TIT subblock modification, default center
        /// activity, and meter defaults through AfterAddDevice.
        /// </summary>
        private void AfterAddModule(AgentDevice agent, Interfaces.InterfaceKP interfaceKp)
        {
            if (agent is AgentServer server)
            {
                // Only a server agent with a ChannelPU channel is changed; other channel types are
                // left alone.
                ChannelPU channel = server.Channel as ChannelPU;
                if (channel != null)
                {
                    // Filtering by IOA is on for every server type except Slave.
                    channel.FilteredIoaIntoChannel.Set(channel.TypeServer != TypeServer.Slave);
                }
            }

            // Only TIT subblocks of modification TIT2_5 are changed, and each of their analog
            // inputs is set to the ZeroFive sensor range.
            SubblocTIT subblocTIT = (agent as AgentModule)?.Device as SubblocTIT;
            if (subblocTIT?.Modification == TITModification.TIT2_5)
            {
                foreach (var anInput in subblocTIT.AnalogInputs())
                {
                    anInput.OutputRangeOfSensor = ESensor.ZeroFive;
                }
            }

            // Default activity for the center is set from every input and output the controller
            // has at this point, so it runs after the module's own inputs exist.
            interfaceKp.Controller.SetDefActiveForCenter(agent.Channel as ChannelPU, interfaceKp.Controller.TotalInputOutputs());

            // Meter devices also get the defaults from AfterAddDevice.
            var meter = agent.Device as Meter;
            if (meter != null)
            {
                AfterAddDevice(meter);
            }
        }

        /// <summary>
        /// Synchronises a model collection with a list of objects. addObject is called for every
        /// object and is expected to return an existing model or create and add one. Models that
        /// pass delModel and whose object is not in the list are then removed from nodes. Any
        /// exception is logged and ends the rest of this pass, so a refresh can stop part way.
        /// </summary>
        private void RefreshBase<TP, TC>(TP parent, ICollection<TC> nodes, Func<IEnumerable<IObjectBase>> getObjects, Func<TP, IObjectBase, TC> addObject, Predicate<TC> delModel) where TC : Base
        {
            try
            {
                // The objects are copied to an array because addObject can change the object tree
                // being enumerated.
                var objects = getObjects().ToArray();
                foreach (var obj in objects)
                {
                    addObject(parent, obj);
                }
                // IuIODefCommon and AgentModuleController models have no matching child object, so
                // they are never removed by the refresh.
                var del = nodes.Where(node => !(node is IuIODefCommon) && !(node is AgentModuleController) && delModel(node) && !objects.Contains(node.Object)).ToArray();
                // Candidates are collected into an array first, since removing from nodes while
                // enumerating it would fail.
                foreach (var node in del)
                {
                    // Removing a model from a Children collection raises a Remove event, which
                    // takes the model out of the cache.
                    nodes.Remove(node);
                }
            }
            catch (Exception err)
            {
                _log.Error("RefreshBase: {0}", err.Message);
            }
        }

        /// <summary>
        /// Обновление модели: каналы сервера и всё, что под ними (контроллеры, устройства, входы/выходы)
        /// </summary>
        /// <param name="createTemplates">Создать недостающие шаблоны устройств (один раз на адресное пространство)</param>
        public void Refresh(bool createTemplates)
        {
            // Meter templates are requested at most once per bound address space.
            if (createTemplates && !_createdTemplates)
            {
                // The result is enumerated to an array and discarded; only the call's effect on
                // the address space is kept.
                AddressSpace.TemplatesMeters(true).ToArray();
                _createdTemplates = true;
            }

            // New channel models load their own children through the Add event of Children.
            RefreshBase(this, Children, () => Object.ChildrenOfType(ObjectType.Channel), CreateModelChannelServer, m => m.Object.Definition.Type == ObjectType.Channel);
            // Channels are copied first because RefreshChannel can change Children.
            foreach (var channel in Channels().ToArray())
            {
                RefreshChannel(channel);
            }
            RaisePropertyChanged("Channels");
        }

        /// <summary>
        /// Применить к модулю ИУ актуальный шаблон: свойства устройства берутся из шаблона с тем же именем шаблона CSV
        /// </summary>
        public void ReloadTemplateIu(Base module)
        {
            // Only an AgentMeter whose device is a Meter is reloaded; anything else is ignored.
            var meter = (module as AgentMeter)?.Device as Meter;
            if (meter == null)
                return;

            // The template is found by the meter's CSV template name among the IU device
            // templates. A missing templates root or template logs a warning and changes nothing.
            var template = Templates()?.TemplatesDeviceIU().TemplateIUByTemplateCsv(meter.TemplateCsv);
            if (template == null)
            {
                _log.Warn("Шаблон {0} для {1} не найден", meter.TemplateCsv, meter.NameView);
                return;
            }

            // Order matters here. Properties are copied first, then optional children are filled
            // from the new properties, and then the meter's models are reloaded.
            CopyObjects.CopyPropertsObjects(meter.Object, template);
            RefreshObjectDataIfNeed(meter.Object);
            RefreshTyped(meter);
        }

        /// <summary>
        /// Обновление контроллеров
        /// </summary>
        private void RefreshChannel(ChannelServer channel)
        {
            // Syncs the agent-controller models with the channel object's agent-controller
            // children, then notifies that Controllers changed.
            RefreshBase(channel, channel.Children, () => channel.Object.ChildrenOfType(ObjectType.AgentController), CreateModelAgentController, m => m.Object.Definition.Type == ObjectType.AgentController);
            RaisePropertyChanged("Controllers");
        }

        /// <summary>
        /// Syncs the controller models under an agent controller. It then prunes devices of its
        /// physical controller that are no longer reached from an agent, and reinitialises its
        /// agents.
        /// </summary>
        public void RefreshAgentController(AgentController controller)
        {
            RefreshBase(controller, controller.Children, () => controller.Object.ChildrenOfType(ObjectType.Controller), CreateModelController, m => m.Object.Definition.Type == ObjectType.Controller);
            if (controller.Physical != null)
            {
                // Devices are copied to an array because device.Remove changes the collection.
                var devices = controller.Physical.devices.ToArray();
                foreach (var device in devices)
                {
                    // The objects that link to this device decide whether it is still in use.
                    var objLinks = device.Object.IncomingLinks.ToArray();
                    // A device with no incoming link from an IU device or subblock is removed; one
                    // that has such links but none from a server site is removed too.
                    if (objLinks.All(l => !l.From.CheckTag(TagID.DEVICE_IU) && !l.From.CheckTag(TagID.SubblocId)))
                    {
                        _log.Warn("Удаление устройства без агента: {0}", device.NameView);
                        device.Remove();
                    }
                    else if (objLinks.All(l => l.From.Definition.Type != ObjectType.ExhibitorDevice))
                    {
                        _log.Warn("Удаление устройства без агента: {0}", device.NameView);
                        device.Remove();
                    }
                }

                // Agents are reinitialised after pruning, so they see only the devices that
                // remain.
                controller.Physical.ReinitAgents();
            }
        }

        /// <summary>
        /// Clears out objects under a controller that must not get models: logic channels directly
        /// under it, and children that ObsoleteItems marks as obsolete. A null controller or object
        /// does nothing.
        /// </summary>
        private void PrepareToLoadController(Controller controller)
        {
            if (controller?.Object == null)
                return;

            // Copied to an array because RemoveObject changes the children.
            var contAgent = controller.Object.ChildrenOfType(ObjectType.LogicChannel).ToArray();
            if (!contAgent.IsNullOrEmpty())
            {
                foreach (var remove in contAgent)
                {
                    // Removes logic channels and obsolete children before the model is rebuilt, so
                    // no models are created for them.
                    RemoveObject(remove);
                }
            }

            var obsoleteChilds = controller.Object.Children(ObsoleteItems.IsObsoleteControllerObject).ToArray();
            if (!obsoleteChilds.IsNullOrEmpty())
            {
                foreach (var remove in obsoleteChilds)
                {
                    RemoveObject(remove);
                }
            }
        }

        /// <summary>
        /// Rebuilds the models under one controller in a fixed order: cleanup, devices, agents,
        /// controller inputs and outputs, configurations, then channel sorting and input names.
        /// ControllerRefreshed is raised when it is done.
        /// </summary>
        public void RefreshController(Controller controller, bool updateChannelsKp = true)
        {
            // Serializes controller refreshes; the ControllerRefreshed event is raised outside the
            // lock.
            lock (_guardRefreshController)
            {
                PrepareToLoadController(controller);

                // Devices come first so the agents created next can find their device models.
                RefreshBase(controller, controller.Children, () => controller.EquipmentSetObject().Children(Relation.Attach), CreateModelDevice, m => m.Object.IsDevice());
                // ModelByObject finds the models cached for these device objects; RefreshTyped
                // given a null model does nothing.
                foreach (var deviceObj in controller.EquipmentSetObject().Children(Relation.Attach))
                {
                    // Each device model is refreshed explicitly, because models that already
                    // existed raised no Add event.
                    RefreshTyped(ModelByObject(deviceObj));
                }

                // Agents come after devices, and inputs/outputs and configurations come after
                // agents.
                RefreshBase(controller, controller.Children, () => controller.Object.ChildrenOfType(ObjectType.ExhibitorDevice), CreateModelAgentOnLoad, m => m.Object.Definition.Type == ObjectType.ExhibitorDevice);
                RefreshBase(controller, controller.Children, () => GetAllParameters(controller), CreateModelInOutController, m => m.Object.Definition.Type == ObjectType.INOUT);
                RefreshBase(controller, controller.Children, () => GetAllConfigurations(controller), CreateModelConfigurationController, m => m.Object.Definition.Type == ObjectType.CONFIG);
                // Callers pass false to skip sorting the controller's channels.
                if (updateChannelsKp)
                    controller.SortChannelsKP();

                // Names are recomputed from the object for every controller-level input or output,
                // except device objects and those tagged OptimizeParam.
                foreach (var inputOutput in controller.TotalInputOutputs())
                {
                    if (inputOutput.Object != null && !inputOutput.Object.IsDevice() && !inputOutput.Object.CheckTag(TagID.OptimizeParam))
                    {
                        inputOutput.Object.Name = RightLogicObject.NameObject(inputOutput.Object);
                    }
                }
            }

            // The handler check and the raise are outside the lock, so handlers may start another
            // refresh without waiting on this one.
            if (ControllerRefreshed != null)
            {
                new ControllerRefreshedEventArgs(controller).Raise(this, ref ControllerRefreshed);
            }
        }

        /// <summary>
        /// Collects configuration objects two levels deep: the controller's CONFIG children and the
        /// CONFIG children of each of them. Deeper levels are not included.
        /// </summary>
        private IEnumerable<IObjectBase> GetAllConfigurations(Controller controller)
        {
            var configurations = new List<IObjectBase>();
            IEnumerable<IObjectBase> configObjects = controller.Object.ChildrenOfType(ObjectType.CONFIG);
            configurations.AddRange(configObjects);
            if (configObjects.IsNullOrEmpty())
                return configurations;
            foreach (var configObject in configObjects)
            {
                configurations.AddRange(configObject.ChildrenOfType(ObjectType.CONFIG));
            }
            return configurations;
        }

        /// <summary>
        /// Collects the input/output objects directly under the device plus those inside each IO
        /// group child. Groups inside groups are not searched.
        /// </summary>
        private IEnumerable<IObjectBase> GetAllParameters(Device device)
        {
            var parameters = new List<IObjectBase>();
            parameters.AddRange(device.Object.ChildrenOfType(ObjectType.INOUT));
            IEnumerable<IObjectBase> paramObjects = device.Object.ChildrenOfType(ObjectType.IOGROUP);
            if (paramObjects.IsNullOrEmpty())
                return parameters;
            foreach (var paramObject in paramObjects)
            {
                parameters.AddRange(paramObject.ChildrenOfType(ObjectType.INOUT));
            }
            return parameters;
        }

        /// <summary>
        /// Syncs a module's input/output models with the module object's INOUT children.
        /// </summary>
        private void RefreshModule(ModuleBase device)
        {
            RefreshBase(device, device.Children, () => device.Object.ChildrenOfType(ObjectType.INOUT), CreateModelInOutModule, m => m.Object.Definition.Type == ObjectType.INOUT);
        }

        /// <summary>
        /// Does the same as for modules, but for CP2 subblocks with their own model classes.
        /// </summary>
        private void RefreshSubbloc(SubblocBase device)
        {
            RefreshBase(device, device.Children, () => device.Object.ChildrenOfType(ObjectType.INOUT), CreateInOutSubbloc, m => m.Object.Definition.Type == ObjectType.INOUT);
        }

        /// <summary>
        /// Syncs the logic channel model of a device agent with the agent object's logic channel
        /// children.
        /// </summary>
        private void RefreshAgentDevice(AgentDevice agent)
        {
            RefreshBase(agent, agent.Children, () => agent.Object.ChildrenOfType(ObjectType.LogicChannel), CreateModelChannel, m => m.Object.Definition.Type == ObjectType.LogicChannel);
        }

        /// <summary>
        /// Syncs the IU input/output models with the device's inputs and outputs, including those
        /// in IO groups.
        /// </summary>
        public void RefreshDevice(Device device)
        {
            RefreshBase(device, device.Children, () => GetAllParameters(device), AddInOutToDevice, m => m.Object.Definition.Type == ObjectType.INOUT);
        }

        /// <summary>
        /// Returns the device's existing model for an input/output, or builds a new one chosen
        /// first by subtype, then by definition ID and finally by the TypeIU property. Any
        /// non-INOUT object gives null.
        /// </summary>
        public Base AddInOutToDevice(Device device, IObjectBase inputOutput)
        {
            if (inputOutput.Definition.Type != ObjectType.INOUT)
                return null;

            var model = device.InputOutputByObject(inputOutput);
            if (model == null)
            {
                var definitionId = inputOutput.Definition.ID;
                switch (inputOutput.Definition.SubType.ID)
                {
                    case ObjectSubtype.OutputTU:
                        model = new IuOutputTU(device, inputOutput);
                        break;

                    case ObjectSubtype.ControlToReference:
                        model = new IuOutputDTU(device, inputOutput);
                        break;

                    case ObjectSubtype.StatusOfAutomation:
                        model = new IuState(device, inputOutput);
                        break;

                    default:
                        // The default branch tests in this order: energy default IO, common
                        // default IO, analog input definition, discrete input definition, and only
                        // then the TypeIU property.
                        if (definitionId.IsIUDefaultIOEnergy())
                            model = new IuIODefEnergy(device, inputOutput);
                        else if (definitionId.IsIUDefaultIO())
                            model = new IuIODefCommon(device, inputOutput);
                        else if (inputOutput.Definition.Is(ObjectConsts.DeviceIUAnalogInput))
                            model = new IuAnalogInput(device, inputOutput);
                        else if (inputOutput.Definition.Is(ObjectConsts.DeviceIUDiscreteInput))
                            model = new IuDiscreteInput(device, inputOutput);
                        else
                        {
                            // A missing TypeIU property counts as none and goes to the final
                            // branch.
                            var sensorType = inputOutput.Get(PropertyType.TypeIU, IU_TData.IU_TData_none);
                            if (sensorType == IU_TData.IU_TData_A || sensorType == IU_TData.IU_TData_V)
                                model = new IuState(device, inputOutput);
                            else if (sensorType == IU_TData.IU_TData_I || sensorType == IU_TData.IU_TData_F)
                            {
                                if (inputOutput.Definition.SubType.ID == ObjectSubtype.DIS)
                                    model = new IuInputDTS(device, inputOutput);
                                else if (inputOutput.Name.StartsWith("Телекоманды."))
                                    model = new IuOutputTU(device, inputOutput);
                                else
                                    model = new IuDiscreteInput(device, inputOutput);
                            }
                            else if (sensorType >= IU_TData.IU_TData_MA)
                                model = new IuState(device, inputOutput);
                            else
                            {
                                // For the remaining values, DS objects are discrete inputs,
                                // Energy-tagged ones are energy outputs, and the rest are analog
                                // inputs.
                                model = inputOutput.Definition.SubType.ID == ObjectSubtype.DS_SUBTYPE
                                            ? new IuDiscreteInput(device, inputOutput)
                                            : (inputOutput.Definition.CheckTag(TagID.Energy)
                                                    ? new IuEnergyOutput(device, inputOutput) as IuIOBase
                                                    : new IuAnalogInput(device, inputOutput));
                            }
                        }
                        break;
                }

                // Adding to Children raises the Add event, which caches the new model and
                // refreshes it.
                device.Children.Add(model);
            }

            return model;
        }

        /// <summary>
        /// Removes every model under a channel together with its object, then clears the
        /// collection. A null channel does nothing.
        /// </summary>
        public void ClearChannelServer(ChannelServer channel)
        {
            if (channel == null)
                return;
            // A copy of the children is iterated because RemoveObject removes models from the same
            // collection.
            foreach (var item in channel.Children.ToList())
            {
                RemoveObject(item.Object);
            }
            channel.Children.Clear();
        }

        /// <summary>
        /// Detaches a channel model from the workspace and notifies that Channels changed. Its
        /// children handler is removed first, so later changes under it no longer reach the cache.
        /// </summary>
        public void RemoveChannelServer(ChannelServer channel)
        {
            if (channel == null)
                return;
            channel.Children.CollectionChanged -= ModelOnCollectionChanged;
            // Removing it from Children raises the Remove event, which takes the channel itself
            // out of the cache.
            Children.Remove(channel);
            RaisePropertyChanged("Channels");
        }

        /// <summary>
        /// Overload shaped for RefreshBase. It suppresses the Channels notification, which Refresh
        /// raises once at the end.
        /// </summary>
        private ChannelServer CreateModelChannelServer(Workspace workspace, IObjectBase channelObject)
        {
            return CreateModelChannelServer(channelObject, false);
        }

        /// <summary>
        /// Returns the existing model for the object, or creates, subscribes and adds one. Only a
        /// newly created model can raise the Channels notification.
        /// </summary>
        private ChannelServer CreateModelChannelServer(IObjectBase channelObject, bool raise = true)
        {
            var model = ChannelByObject(channelObject);
            if (model == null)
            {
                model = new ChannelServer(this, channelObject);
                // The new channel's children are hooked before it is added, so the agent
                // controllers that its refresh adds are cached too.
                model.Children.CollectionChanged += ModelOnCollectionChanged;
                // Adding to Children caches the channel and refreshes it through the Add event.
                Children.Add(model);
                if (raise)
                    RaisePropertyChanged("Channels");
            }
            return model;
        }

        /// <summary>
        /// Returns the channel's existing agent-controller model or creates one. Three definition
        /// IDs get the IEC variant, and all others the plain class.
        /// </summary>
        private AgentController CreateModelAgentController(ChannelServer channel, IObjectBase controllerObject)
        {
            var model = channel.ControllerByObject(controllerObject);
            if (model == null)
            {
                switch ((ObjectConsts)controllerObject.Definition.ID)
                {
                    case ObjectConsts.Controller60870:
                    case ObjectConsts.Unit103IED:
                    case ObjectConsts.RcController:
                        model = new AgentControllerIEC(channel, controllerObject);
                        break;

                    default:
                        model = new AgentController(channel, controllerObject);
                        break;
                }
                // Hooked before adding, so controllers added while the new model refreshes are
                // cached.
                model.Children.CollectionChanged += ModelOnCollectionChanged;
                channel.Children.Add(model);
            }
            return model;
        }

        /// <summary>
        /// Gives a KPR01M controller a main channel when it has no center channels. Every other
        /// controller type, or one that already has centers, is left alone.
        /// </summary>
        private void AddDefaultChannelIfNeed(Controller kp)
        {
            // && binds before ||, so the method returns for a null or non-KPR01M controller, or
            // when Centers is non-null and not empty.
            if (kp == null || !(kp is ControllerKPR01M) || kp.Channels.Centers != null && kp.Channels.Centers.Count() > 0)
                return;

            // The main channel is created with the IEC 104 protocol; a null result leaves the
            // controller without one.
            var channelPU = kp.Channels.CreateChannelMain(this, ProtocolChannelQnx.IEC104);
            if (channelPU == null) return;
            // The new channel is named after its definition.
            channelPU.Name = channelPU.Object.Definition.Name;
        }

        /// <summary>
        /// Only center channels of MP-type controllers whose addressing type is still 0 are set to
        /// 1; other values are kept.
        /// </summary>
        private void UpdateDefaultValuesChannelPU(ChannelPU center)
        {
            if (center == null || !center.Controller.IsMPControllerType() || center.AddressingTypeValue != 0)
                return;
            center.AddressingTypeValue = 1;
        }

        /// <summary>
        /// Entry point for a single channel. Only ChannelPU channels have defaults, and a null
        /// channel fails the type test.
        /// </summary>
        internal void UpdateDefaultValues(ChannelKP channel)
        {
            if (channel is ChannelPU channelPU)
            {
                UpdateDefaultValuesChannelPU(channelPU);
            }
        }

        /// <summary>
        /// Turns on TM/IU collection for every controller that has a TM_IU section.
        /// </summary>
        private void UpdateDefaultValuesCommon(Controller kp)
        {
            if (kp == null || kp.TM_IU == null)
                return;
            kp.TM_IU.CollectionOfTM_IU = true;
        }

        /// <summary>
        /// Applies the same addressing default as UpdateDefaultValuesChannelPU to all center
        /// channels of an MP controller at once.
        /// </summary>
        private void UpdateDefaultValuesMP(ControllerMP04 mp)
        {
            if (mp.Channels.Centers == null || mp.Channels.Centers.Count() <= 0)
                return;
            foreach (ChannelPU channel in mp.Channels.Centers)
            {
                if (channel.AddressingTypeValue != 0)
                    continue;
                channel.AddressingTypeValue = 1;
            }
        }

        /// <summary>
        /// Устанавливает нужные значения по-умолчанию в модели контроллера
        /// </summary>
        /// <param name="kp">модель контроллера</param>
        internal void UpdateDefaultValues(Controller kp)
        {
            // The common defaults apply to every controller, and the MP defaults only to MP types.
            UpdateDefaultValuesCommon(kp);

            ControllerMP04 mp;
            if (kp.IsMPControllerType(out mp))
            {
                UpdateDefaultValuesMP(mp);
            }
        }

        /// <summary>
        /// Brings the number of controller input/output children of one definition to the
        /// relation's LimitCount, or to 0 when limitIsZero is set, by adding objects and models or
        /// by removing objects. Nothing happens when the controller's definition has no relation
        /// for paramID or when the count already matches.
        /// </summary>
        private void UpdateParameters(Controller kp, int paramID, bool limitIsZero = false)
        {
            var contObj = kp.Object;
            // Only direct INOUT children of the controller with this definition ID are counted.
            var existMeasurementsObject = contObj.ChildrenOfType(ObjectType.INOUT)?.Where(g => g.Definition.ID == paramID);
            var relObj = contObj.Definition.Relations.Where(r => r?.Object != null && r.Object.ID == paramID);
            if (relObj.IsNullOrEmpty())
                return;

            // When several relations name the same definition, only the first one sets the limit.
            var rel = relObj.First();
            var existMeasurementsCount = existMeasurementsObject?.Count() ?? 0;
            var limitCount = limitIsZero ? 0 : rel.LimitCount;
            if (existMeasurementsCount == limitCount)
                return;
            // For example, limit 2 with no existing objects adds two objects, and a model is made
            // for each.
            if (existMeasurementsCount < limitCount)
            {
                var objCollection = new List<IObjectBase>();
                for (var i = existMeasurementsCount; i < limitCount; i++)
                {
                    var obj = RightLogicObject.AddObject(contObj, rel.Object);
                    objCollection.Add(obj);
                }

                if (objCollection.IsNullOrEmpty())
                    return;

                foreach (var obj in objCollection)
                {
                    CreateModelInOutController(kp, obj);
                }
            }
            else if (existMeasurementsCount != 0)
            {
                //удаляем
                var idsToDel = new HashSet<int>();
                // Deletion starts from the highest names in string order. With names A1, A2 and A3
                // and limit 1, A3 and A2 are removed.
                var existMeasurementsOrderedByName = existMeasurementsObject.OrderByDescending(p => p.Name);
                var deleteCount = existMeasurementsCount - limitCount;
                for (var i = 0; i < deleteCount; i++)
                {
                    // Ids are collected first because the ordered query is deferred, and removing
                    // objects would change what it sees.
                    idsToDel.Add(existMeasurementsOrderedByName.ElementAt(i).Id);
                }

                foreach (var idToDel in idsToDel)
                {
                    // The children are read again for each id, since the previous removal changed
                    // them.
                    var parameters = contObj.ChildrenOfType(ObjectType.INOUT);
                    var paramToDel = parameters?.First(g => g.Id == idToDel);
                    RemoveObject(paramToDel);
                }
            }
        }

        /// <summary>
        /// Adds configuration objects of one group definition to a controller when its definition
        /// allows the group and no child of that group exists yet. Each Available-tagged relation
        /// for the group gets one object numbered 1 and a configuration model.
        /// </summary>
        private void AddIfNotExistObjectKPFromGroup(Controller kp, int groupID)
        {
            var contObj = kp.Object;
            var relationObj = contObj.Definition.Relations.Where(g => g.Object.ID == groupID);
            if (relationObj.IsNullOrEmpty())
                return;
            // Any existing child of the group definition stops the method, so it never adds a
            // second one.
            if (!contObj.Links.Where(g => g.To.Definition.ID == groupID).IsNullOrEmpty())
                return;
            var objCollection = new List<IObjectBase>();
            foreach (var rel in relationObj)
            {
                var childObject = rel.Object;
                if (childObject.CheckTag(TagID.Available))
                {
                    IObjectBase newInternalObject = RightLogicObject.AddObject(contObj, childObject, 1);
                    objCollection.Add(newInternalObject);
                }
            }

            if (objCollection.IsNullOrEmpty())
                return;
            foreach (var obj in objCollection)
            {
                CreateModelConfigurationController(kp, obj);
            }
        }

        /// <summary>
        /// Works like AddIfNotExistObjectKPFromGroup, except that the new group object's own linked
        /// children are the inputs/outputs that get controller models.
        /// </summary>
        private void AddIfNotExistMeasurementsFromGroup(Controller kp, int groupID)
        {
            var contObj = kp.Object;
            var relationObj = contObj.Definition.Relations.Where(g => g.Object.ID == groupID);
            if (relationObj.IsNullOrEmpty())
                return;
            if (!contObj.Links.Where(g => g.To.Definition.ID == groupID).IsNullOrEmpty())
                return;
            var objCollection = new List<IObjectBase>();
            foreach (var rel in relationObj)
            {
                var childObject = rel.Object;
                if (childObject.CheckTag(TagID.Available))
                {
                    // The new group object is created with number 1, and its links are read
                    // straight away.
                    List<ILinkBase> newInputOutputs = RightLogicObject.AddObject(contObj, childObject, 1).Links.ToList();
                    objCollection.AddRange(newInputOutputs.Select(r => r.To));
                }
            }

            if (objCollection.IsNullOrEmpty())
                return;
            foreach (var obj in objCollection)
            {
                CreateModelInOutController(kp, obj);
            }
        }

        /// <summary>
        /// Removes one measurement group under a controller along with its measurements. Only the
        /// first child of the group definition is handled, and a group with no children is simply
        /// removed.
        /// </summary>
        private void RemoveExistMeasurementsGroup(Controller kp, int groupID)
        {
            var existMeasurementsGroup = kp.Object.Links.Where(l => l.To.Definition.ID == groupID);
            if (existMeasurementsGroup.IsNullOrEmpty())
                return;
            var existMeasurementsGroupObject = existMeasurementsGroup.FirstOrDefault().To;
            if (existMeasurementsGroupObject == null)
                return;
            IEnumerable<IObjectBase> existMeasurementsObject = existMeasurementsGroupObject.Links.Select(l => l.To);
            if (existMeasurementsObject.IsNullOrEmpty())
            {
                RemoveObject(existMeasurementsGroupObject);
                return;
            }
            // Selects the controller input/output models whose object is one of the group's
            // children.
            var inputOuputObjects = kp.InputOutputs<InputOutput>().Where(io => existMeasurementsObject.Any(obj => obj == io.Object));
            if (inputOuputObjects.IsNullOrEmpty())
            {
                // When there are no such models, the group's child objects are removed by id and
                // then the group itself.
                var objToDelIds = existMeasurementsObject.Select(m => m.Id).ToArray();
                foreach (var idObj in objToDelIds)
                {
                    var objToDel = existMeasurementsObject.FirstOrDefault(m => m.Id == idObj);
                    if (objToDel != null)
                        RemoveObject(objToDel);
                }
                RemoveObject(existMeasurementsGroupObject);
                return;
            }
            // TOIs are taken first because removing models changes the enumeration they come from.
            var toiCollection = inputOuputObjects.Select(m => m.GetToi()).ToArray();

            foreach (var toiM in toiCollection)
            {
                // For each TOI, the first direct InputOutput child of the controller with that TOI
                // is removed; TOIs without a match are skipped.
                var existMeasurement = kp.Children.OfType<InputOutput>().FirstOrDefault(ch => ch.GetToi() == toiM);
                if (existMeasurement == null)
                    continue;
                existMeasurement.Remove();
            }
            // The group object is removed last, after its measurement models.
            RemoveObject(existMeasurementsGroupObject);
        }

        /// <summary>
        /// For MP controllers, three fixed definitions are brought to their relation limits, then
        /// the MP internal measurements are updated.
        /// </summary>
        private void UpdateInputMeasurementsMP(ControllerMP04 kp)
        {
            UpdateParameters(kp, 200080);
            UpdateParameters(kp, 200716);
            UpdateParameters(kp, 210506);
            UpdateMeasurementsMP04(kp);
        }

        /// <summary>
        /// Walks a path of definition IDs from the parent, where each step takes the first Attach
        /// child with that ID. For example, ids a then b give the child of type b under the first
        /// child of type a. The result is null when any step finds nothing or when no ids are
        /// given.
        /// </summary>
        private IObjectBase GetChildObjectByDefinitionIds(IObjectBase parent, params int[] ids)
        {
            if (ids.IsNullOrEmpty())
                return null;

            IObjectBase tempParent = parent;

            foreach (var defId in ids)
            {
                if (tempParent == null)
                    return null;
                tempParent = tempParent.Children(Relation.Attach).FirstOrDefault(o => o.Definition.ID == defId);
            }
            return tempParent;
        }

        /// <summary>
        /// Removes the measurements reached through each path in the outdated device definition
        /// list.
        /// </summary>
        private void RemoveOutDatedMeasurement(IObjectBase iuObject)
        {
            RemoveMeasurementsByDefIds(iuObject, ObjectConstsExtensions.OutdatedDeviceDefinitionIds);
        }

        /// <summary>
        /// Each inner array is one path for GetChildObjectByDefinitionIds, and the object at its
        /// end is removed when found.
        /// </summary>
        private void RemoveMeasurementsByDefIds(IObjectBase iuObject, params int[][] defIds)
        {
            if (defIds.IsNullOrEmpty())
                return;
            foreach (var item in defIds)
            {
                var measurement = GetChildObjectByDefinitionIds(iuObject, item);
                if (measurement != null)
                    RemoveObject(measurement);
            }
        }

        /// <summary>
        /// Applies the outdated-measurement cleanup to every device of the controller. A null
        /// controller, or one without devices, does nothing.
        /// </summary>
        private void UpdateIUMeasurements(Controller kp)
        {
            var devices = kp?.Devices();
            if (devices.IsNullOrEmpty())
                return;
            foreach (var device in devices)
            {
                RemoveOutDatedMeasurement(device.Object);
            }
        }

        /// <summary>
        /// For KPR01M controllers, three fixed definitions are brought to their relation limits,
        /// then the meter-dependent groups are updated.
        /// </summary>
        private void UpdateInputMeasurementsKPR01M(ControllerKPR01M kp)
        {
            UpdateParameters(kp, 200715);
            UpdateParameters(kp, 200717);
            UpdateParameters(kp, 200765);
            UpdateMeasurementsKPR01MWithMeter(kp);
        }

        /// <summary>
        /// Keeps an MP controller's internal measurements in line with its platform. Common
        /// parameters go to their limits, Linux-only parameters are removed off Linux and QNX-only
        /// parameters are removed on Linux. KPR groups are removed, and two optional groups are
        /// added or removed by platform and hot-reserve support.
        /// </summary>
        private void UpdateMeasurementsMP04(ControllerMP04 kp)
        {
            bool onLinux = kp.OnLinux();
            foreach (var paramID in ObjectConstsExtensions.InternalTITParametersMP)
            {
                UpdateParameters(kp, (int)paramID);
            }

            foreach (var paramID in ObjectConstsExtensions.InternalTITParametersMPOnLinux)
            {
                // limitIsZero is true when not on Linux, so every object of these definitions is
                // removed there.
                UpdateParameters(kp, (int)paramID, !onLinux);
            }

            foreach (var paramID in ObjectConstsExtensions.InternalTITParametersMPOnQNX)
            {
                // The reverse rule: these are removed on Linux and kept to their limits otherwise.
                UpdateParameters(kp, (int)paramID, onLinux);
            }

            // Groups listed for the KPR family, with and without meter, are always removed from MP
            // controllers.
            foreach (var groupID in ObjectConstsExtensions.InternalTITGroupsKPR)
            {
                RemoveExistMeasurementsGroup(kp, (int)groupID);
            }

            foreach (var groupID in ObjectConstsExtensions.InternalTITGroupsKPRWithMeter)
            {
                RemoveExistMeasurementsGroup(kp, (int)groupID);
            }

            if (onLinux)
                AddIfNotExistObjectKPFromGroup(kp, 200758);
            else
                RemoveExistMeasurementsGroup(kp, 200758);

            if (kp.SupportHotReserve())
                AddIfNotExistObjectKPFromGroup(kp, 200208);
            else
                RemoveExistMeasurementsGroup(kp, 200208);
        }

        private void UpdateMeasurementsKPR01MWithMeter(ControllerKPR01M kp)
        {
            // With an empty capability set, nothing is added or removed.
            CapabilitiesController capabilities = new CapabilitiesController(kp);
            if (capabilities.IsEmpty())
                return;

            // The ConfigCommon capability decides for all meter-dependent groups at once: when
            // present, missing groups are added; when absent, they are removed.
            var has = kp.IsSupportCapability(KP_Capabilities.ConfigCommon);
            foreach (var paramID in ObjectConstsExtensions.InternalTITGroupsKPRWithMeter)
            {
                if (has)
                    AddIfNotExistMeasurementsFromGroup(kp, (int)paramID);
                else
                    RemoveExistMeasurementsGroup(kp, (int)paramID);
            }

            // The GSM module capability decides whether that configuration group is present.
            if (kp.IsSupportCapability(KP_Capabilities.ModuleGSM))
                AddIfNotExistObjectKPFromGroup(kp, 200474);
            else
                RemoveExistMeasurementsGroup(kp, 200474);
        }

        /// <summary>
        /// Обновляет параметры контроллера
        /// </summary>
        internal void UpdateInputMeasurements(Controller kp)
        {
            // The IU device cleanup applies to every controller; the KPR and MP steps apply only
            // to their own types.
            UpdateIUMeasurements(kp);

            ControllerKPR01M kpr;
            if (kp.IsKPRControllerType(out kpr))
            {
                UpdateInputMeasurementsKPR01M(kpr);
            }

            ControllerMP04 mp;
            if (kp.IsMPControllerType(out mp))
            {
                UpdateInputMeasurementsMP(mp);
            }
        }

        /// <summary>
        /// Добавление контроллера
        /// </summary>
        private Controller CreateModelController(AgentController agent, IObjectBase controllerObject)
        {
            // Builds the physical controller model under an agent controller, choosing its class
            // by the device controller's subtype. It then applies default channels, internal
            // measurements and default values. controller stays null unless a new model is built
            // below.
            Controller controller = null;
            // Builds a new model only when there is none or this object has a higher Id, so the
            // newest controller object replaces the older model.
            if (agent.Physical == null || agent.Physical.Object.Id < controllerObject.Id)
            {
                // The model is built on the device controller object derived from the child
                // object.
                var physicalContObj = FnController.GetDeviceController(controllerObject);
                var subtype = physicalContObj.Definition.SubType.ID;
                if (subtype == ObjectSubtype.Controller_MP_04)
                {
                    var mp = new ControllerMP04(agent, physicalContObj);
                    // MP and KPR01M controllers have addressing tables, whose collections are
                    // hooked here so that table models are cached.
                    SubscribeAddressingConfig(mp.Addressing);
                    controller = mp;
                }
                else if (subtype == ObjectSubtype.ControllerUSPD)
                {
                    controller = new ControllerUSPD(agent, physicalContObj);
                }
                else if (subtype == ObjectSubtype.Controller_KPR_01M)
                {
                    var kpr = new ControllerKPR01M(agent, physicalContObj);
                    SubscribeAddressingConfig(kpr.Addressing);
                    controller = kpr;
                }
                else if (subtype == ObjectSubtype.ControllerCP2 || subtype == ObjectSubtype.ControllerCP2P || subtype == ObjectSubtype.ControllerCP2ZU)
                {
                    controller = new ControllerCP2(agent, physicalContObj);
                }
                else
                {
                    controller = new Controller(agent, physicalContObj);
                }
                // The old model is removed before the new one is wired in, so its cache entries
                // are cleared first.
                if (agent.Physical != null)
                    agent.Physical.Remove();
                // The agent link is set after the old model's removal and before the hooks and
                // initialisation.
                controller.Agent = agent;
                // Hooking Children means any models the controller adds later are cached and
                // refreshed.
                controller.Children.CollectionChanged += ModelOnCollectionChanged;

                // Interfaces that the controller already holds at construction raised no Add event
                // here, so they are cached and their children hooked explicitly.
                foreach (var inter in controller.Children.OfType<Interfaces.InterfaceKP>())
                {
                    SubscribeModel(inter);
                    inter.Children.CollectionChanged += ModelOnCollectionChanged;
                }

                // The agent receives the finished model as its physical device.
                agent.InitPhysicalDevice(controller);
            }

            // These three steps run even when an existing model is kept, and they are repeated on
            // every refresh.
            AddDefaultChannelIfNeed(controller);
            UpdateInputMeasurements(controller);

            UpdateDefaultValues(controller);

            return controller;
        }

        /// <summary>
        /// Keeps the table-collection hooks in step with the addressing tables: added tables are
        /// hooked, and tables about to be deleted are unhooked. Inputs is checked for null in both
        /// cases; Children and RetransmissionInputs are not.
        /// </summary>
        private void Addressing_TablesChanged(object sender, AddressingTableEventArgs e)
        {
            switch (e.State)
            {
                case AddressingTableStates.Added:
                    e.TableAddressing.Children.CollectionChanged += ModelOnCollectionChanged;
                    if (e.TableAddressing.Inputs != null)
                        e.TableAddressing.Inputs.CollectionChanged += ModelOnCollectionChanged;
                    e.TableAddressing.RetransmissionInputs.CollectionChanged += ModelOnCollectionChanged;
                    break;

                case AddressingTableStates.BeforeDelete:
                    e.TableAddressing.Children.CollectionChanged -= ModelOnCollectionChanged;
                    if (e.TableAddressing.Inputs != null)
                        e.TableAddressing.Inputs.CollectionChanged -= ModelOnCollectionChanged;
                    e.TableAddressing.RetransmissionInputs.CollectionChanged -= ModelOnCollectionChanged;
                    break;
            }
        }

        /// <summary>
        /// Builds the agent model for a stored agent object while a controller loads. The agent's
        /// stored interface index picks the interface. A missing interface deletes the agent object
        /// and returns null.
        /// </summary>
        internal AgentDevice CreateModelAgentOnLoad(Controller controller, IObjectBase agentObj)
        {
            AgentDevice model = null;

            //  материнский интерфейс
            KP_Interface interfaceNumber = agentObj.InterfaceForAgent();

            // This is null when the controller has no interface at that index.
            var ifaceKp = controller.InterfaceByIndex(interfaceNumber);
            if (ifaceKp != null)
            {
                var device = agentObj.GetDevice();
                // A meter agent whose device is not a device object is deleted, and no model is
                // made for it.
                if (RemoveJunkObject(agentObj, device))
                {
                    _log.Error("Удаление агента без устройства: Id={0} {1}", agentObj.Id, agentObj.Name);
                    return null;
                }

                // The device model is made or found first, so the agent can be attached to it.
                var controllerDevice = CreateModelDevice(controller, device);
                model = CreateModelAgent(ifaceKp, agentObj ?? device, controllerDevice);

                // For a meter with a second agent, this agent's channel is synced with the channel
                // of that second agent.
                if (model is AgentMeter meter)
                {
                    var channelKp = model.Channel;
                    var mainAgent = meter.SecondAgentChannel;
                    if (mainAgent != null && channelKp != null)
                    {
                        var templateChannel = mainAgent.Channel.Object;
                        ExtensionsInternal.SyncProperties(channelKp.Object, templateChannel);
                    }
                }

                // Server agents also set their channel's ranges, and every agent sets interface
                // ranges.
                if (model is AgentServer agentServer)
                {
                    controller.SetChannelRanges(agentServer.Channel);
                }
                controller.SetInterfacesRanges(model);
            }
            else
            {
                // An agent pointing to an interface the controller lacks is deleted.
                RemoveObject(agentObj);
            }
            return model;
        }

        /// <summary>
        /// Deletes a meter agent whose linked object is not a device and reports true. Any other
        /// agent is kept and false is returned.
        /// </summary>
        private bool RemoveJunkObject(IObjectBase agentObj, IObjectBase deviceObj)
        {
            if (agentObj.Definition.SubType.ID == ObjectSubtype.MeterAgent && !deviceObj.IsDevice())
            {
                RemoveObject(agentObj);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the agent object and channel for a device just added on an interface, and builds
        /// their models. When no agent model results, the object creation is undone. Template
        /// properties are copied only when deviceObj is a clone of template, that is, a different
        /// object.
        /// </summary>
        protected internal AgentDevice CreateModelAgentOnAdd(Interfaces.InterfaceKP interfaceKp, IObjectBase deviceObj, IObjectBase template, IEnumerable<IPropertyBase> templateProperties)
        {
            bool resultCreate = false;

            var controller = interfaceKp.Controller;

            // For example, Copy passes the same object twice, so it is no clone, while
            // AddObjectAsTemplate passes the new object and the group, so it is.
            var deviceIsClone = !ReferenceEquals(deviceObj, template);
            IObjectBase agentObj = CreateAgentByParams(controller.Object, deviceObj);
            // Template properties go onto the agent only for clones, and only when the agent is a
            // separate object.
            if (deviceIsClone && agentObj != deviceObj)
            {
                CopyObjects.CopyPropertsObjects(agentObj, templateProperties);
            }

            // When no agent object was made, the device itself acts as the agent object.
            IObjectBase agentOrDevice = agentObj ?? deviceObj;
            // Optional children are filled before the device model is made, so its Add-event
            // refresh sees them.
            RefreshObjectDataIfNeed(deviceObj);
            var controllerDevice = CreateModelDevice(controller, deviceObj);
            var model = CreateModelAgent(interfaceKp, agentOrDevice, controllerDevice);
            if (model != null)
            {
                // The channel object is created under the agent, and for server sites the template
                // is used to choose the protocol.
                var channelObj = CreateChannelByParams(agentOrDevice, interfaceKp.Object, deviceObj, template);
                if (deviceIsClone && channelObj != null)
                {
                    CopyObjects.CopyPropertsObjects(channelObj, templateProperties);
                }

                var chanelKp = CreateModelChannel(controller, channelObj, model);
                // Only center and radio-clock channels get their new-channel setup and are placed
                // in the controller's channel order.
                if (chanelKp is ChannelPU || chanelKp is ChannelRCH)
                {
                    chanelKp.OnNewCreate();
                    controller.SortChannelsKP(chanelKp);
                }

                // The model's name comes from the template, including for copies, where the
                // template is the new object itself.
                model.Name = template.GetNameFromTemplate();

                controller.SetInterfacesRanges(model);
                resultCreate=true;
            }

            // When no model could be made, the agent and device created for it are deleted so no
            // orphan objects remain.
            if (!resultCreate)
            {
                if (!ReferenceEquals(deviceObj, agentObj))
                    RemoveObject(agentObj);
                RemoveObject(deviceObj);
            }
            else if (controllerDevice != null)
            {
                // Default property values are filled on the device object only after a successful
                // creation.
                SetDefPropertyValueIfNeedForDevice(controllerDevice.Object);
            }
            if (model != null)
            {
                // Addresses are assigned to every new agent model.
                controller.InitAddressAgent(model, true);

                Meter meter = model.Device as Meter;
                if (meter != null && meter.SupportIU == true)
                {
                    // IU-capable meters start with TS and TU base addresses at 0.
                    meter.IED.BaseAddressTS = 0;
                    meter.IED.BaseAddressTU = 0;
                }
            }


            return model;
        }

        /// <summary>
        /// Finds or creates the logic channel object under the owner that suits the device and
        /// interface, then sets its interface type. The predicate picks the channel definition, and
        /// the result is null when the owner's definition has no matching relation.
        /// </summary>
        private IObjectBase CreateChannelByParams(IObjectBase owner, IObjectBase interfaceKp, IObjectBase deviceObj, IObjectBase template)
        {
            Predicate<IObjectDefinition> predicate;
            if (deviceObj.Definition.Type == ObjectType.Device)
            {
                if (deviceObj.Definition.SubType.ID == ObjectSubtype.MeterAgent)
                {
                    if (interfaceKp.Definition.SubType.ID == ObjectSubtype.ChannelEthernet)
                        predicate = def => def.IsChannelDevice(deviceObj) && def.CheckTag(TagID.LAN);
                    else if (interfaceKp.Definition.SubType.ID == ObjectSubtype.ChannelCAN)
                        predicate = def => def.IsChannelDevice(deviceObj) && def.CheckTag(TagID.CanMeterChannel);
                    else
                        predicate = def => def.IsChannelDevice(deviceObj) && def.CheckTag(TagID.RSMeterChannel);
                }
                else
                    predicate = def => def.IsChannelDevice(deviceObj);
            }
            else if (deviceObj.Definition.SubType.ID == ObjectSubtype.ServersiteAgent)
            {
                // For server sites, Ethernet gives IEC 104. Otherwise, a protocol property left at
                // its default gives HDLC and any other value gives IEC 101. For example, an RS
                // interface whose template has no protocol set gets HDLC.
                var channelSubtype = interfaceKp.Definition.SubType.ID == ObjectSubtype.ChannelEthernet
                                         ? ObjectSubtype.ChannelIEC104
                                         : (template.Get(PropertyType.ProtocolChannelNumber, default(ProtocolChannelQnx)) ==
                                            default(ProtocolChannelQnx)
                                                ? ObjectSubtype.ChannelHDLC
                                                : ObjectSubtype.ChannelIEC101);
                predicate = def => def.Type == ObjectType.LogicChannel && def.SubType.ID == channelSubtype;
            }
            else
            {
                predicate = def => def.Type == ObjectType.LogicChannel;
            }

            // Takes the first relation of the owner's definition whose child definition satisfies
            // the predicate.
            var childRelation = FnDictionary.FirstRelation(owner.Definition, predicate);
            if (childRelation == null)
                return null;

            var childDefinition = childRelation.Object;

            // Reuses an existing child of that definition before creating one.
            var channel = owner.GetSimpleChild(childDefinition) ?? CreateObject(owner, childDefinition);
            if (channel != null)
            {
                // A dictionary interface type of 0 leaves the channel's interface unset.
                var typeInter = interfaceKp.GetDicInterface();
                if (typeInter != 0)
                    channel.SetInterface(typeInter);
            }

            return channel;
        }

        /// <summary>
        /// Returns the object that acts as the agent for a device. A server-site object is its own
        /// agent. Otherwise, a new object of the first server-site definition that links to the
        /// device type is created under parent and linked to the device.
        /// </summary>
        private IObjectBase CreateAgentByParams(IObjectBase parent, IObjectBase deviceObj)
        {
            if (deviceObj.Definition.Type == ObjectType.ExhibitorDevice)
                return deviceObj;

            // Selects the definitions that point at this device type from a server-site
            // definition.
            IEnumerable<IObjectRelation> relations = deviceObj.Definition.IncomingRelations.Where(r => r.FirstObject.Type == ObjectType.ExhibitorDevice);

            IObjectBase agentObj = null;
            foreach (var rel in relations)
            {
                // Tries each server-site relation in turn; a NullReferenceException moves on to
                // the next, and if all fail agentObj stays null when it is linked.
                try
                {
                    agentObj = CreateObject(parent, rel.FirstObject);
                    break;
                }
                catch (NullReferenceException)
                {
                }
            }
            AddLink(agentObj, deviceObj, Relation.Attach);
            return agentObj;
        }

        /// <summary>
        /// Overload shaped for RefreshBase, taking the controller from the agent.
        /// </summary>
        private ChannelKP CreateModelChannel(AgentDevice agent, IObjectBase channel)
        {
            return CreateModelChannel(agent.Controller, channel, agent);
        }

        /// <summary>
        /// Returns the controller's existing channel model for the object, or builds one from its
        /// subtype; radio-clock and operator-panel channels are recognised by helper checks. A new
        /// model is registered with the controller and cached.
        /// </summary>
        protected internal ChannelKP CreateModelAnyChannel(Controller controller, IObjectBase channel, AgentDevice agent)
        {
            ChannelKP model = controller.ChannelByObject(channel);
            if (model != null)
                return model;

            if (channel.Definition.SubType.ID == ObjectSubtype.ChannelHDLC)
                model = new ChannelPU_OM(controller, channel);
            else if (channel.Definition.SubType.ID == ObjectSubtype.ChannelIEC104)
                model = new ChannelPU_104(controller, channel);
            else if (channel.Definition.SubType.ID == ObjectSubtype.ChannelIEC101)
                model = new ChannelPU_101(controller, channel);
            else if (channel.Definition.SubType.ID == ObjectSubtype.ChannelModbusRTU)
                model = new ChannelPU_Modbus(controller, channel);
            else if (channel.Definition.SubType.ID == ObjectSubtype.ChannelMI_120_1 || channel.Definition.SubType.ID == ObjectSubtype.ChannelMI_120_3)
                model = new ChannelPU_MI120(controller, channel);
            else if (channel.Definition.SubType.ID == ObjectSubtype.ChannelDLMS_TCP_HDLC)
                model = new ChannelPU_DLMS_TCP(controller, channel);
            else if (FnController.IsRadiowatchChannelKP(channel))
                model = new ChannelRCH(controller, agent, channel);
            else if (FnController.IsOperatorPanelChannelKP(channel))
                model = new ChannelLCD(controller, agent, channel);

            if (model != null)
            {
                controller.RegistrateChannel(model);
                SubscribeModel(model);
            }
            // Called even when model is null; the ChannelPU check inside ignores it.
            UpdateDefaultValues(model);
            return model;
        }

        /// <summary>
        /// Returns the agent's existing IU channel model, or builds one by tag: LAN, RS or CAN. Any
        /// other channel gives null.
        /// </summary>
        protected internal ChannelIU CreateModelChannelIU(IObjectBase channel, AgentDevice agent)
        {
            var model = agent.ChildByObject<ChannelIU>(channel);
            if (model != null)
                return model;
            if (channel.CheckTag(TagID.LAN))
                model = new ChannelIU_LAN(agent, channel);
            else if (channel.CheckTag(TagID.RSMeterChannel))
                model = new ChannelIU_RS(agent, channel);
            else if (channel.CheckTag(TagID.CanMeterChannel))
            {
                model = new ChannelIU_CAN(agent, channel);

                var speed = channel.Get(PropertyType.CAN_BAUD_RATE, 1000000);
                // Values of 1000 or below are treated as kbit/s and scaled by 1000; 500 becomes
                // 500000. The default is 1000000.
                if (speed <= 1000) channel.Set(PropertyType.CAN_BAUD_RATE, speed * 1000);
            }

            return model;
        }

        /// <summary>
        /// Routes IU channels to CreateModelChannelIU and all others to CreateModelAnyChannel, then
        /// attaches the result to the agent. A null channel object gives null.
        /// </summary>
        protected internal ChannelKP CreateModelChannel(Controller controller, IObjectBase channel, AgentDevice agent)
        {
            if (channel == null)
                return null;

            ChannelKP model;
            if (FnController.IsChannelIU(channel))
            {
                model = CreateModelChannelIU(channel, agent);
            }
            else
            {
                model = CreateModelAnyChannel(controller, channel, agent);
            }

            // The agent's channel is set even when the model is null.
            if (agent != null)
            {
                agent.Channel = model;
            }
            return model;
        }

        /// <summary>
        /// Subblock models exist only for CP2-group controllers. Each module subtype maps to one
        /// class, and any other subtype gives null.
        /// </summary>
        private SubblocBase CreateModelSubbloc(Controller controller, IObjectBase deviceObj)
        {
            if (controller.ModificationType.GroupOnly() != KP_Group.CP2)
                return null;

            switch (deviceObj.Definition.SubType.ID)
            {
                case ObjectSubtype.Module_TIT: return new SubblocTIT(controller, deviceObj);
                case ObjectSubtype.Module_TS: return new SubblocTS2(controller, deviceObj);
                case ObjectSubtype.Module_TS3: return new SubblocTS3(controller, deviceObj);
                case ObjectSubtype.Module_TU: return new SubblocTU(controller, deviceObj);
                case ObjectSubtype.Module_TII: return new SubblocTII2(controller, deviceObj);
                case ObjectSubtype.Module_TI: return new SubblocTI(controller, deviceObj);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Allows a new module while the controller has fewer than 31 modules overall and fewer
        /// than 31 of the requested type. For example, 31 modules of mixed types block everything,
        /// while 30 TIT modules still allow one more TIT.
        /// </summary>
        private bool AvailableForCreateModule(Controller controller, IObjectDefinition @object)
        {
            var alldevices = controller.Devices<ModuleBase>();
            // 31 is the cap both for all modules together and for each module type.
            if (alldevices != null && alldevices.Count() >= 31)
                return false;
            switch (@object.SubType.ID)
            {
                case ObjectSubtype.Module_USO:
                    var devices = controller.Devices<ModuleUSO>();
                    return devices == null || devices.Count() < 31;
                case ObjectSubtype.Module_TIT:
                    var devices1 = controller.Devices<ModuleTIT>();
                    return devices1 == null || devices1.Count() < 31;
                case ObjectSubtype.Module_TS:
                    var devices2 = controller.Devices<ModuleTS>();
                    return devices2 == null || devices2.Count() < 31;
                case ObjectSubtype.Module_TU:
                    var devices3 = controller.Devices<ModuleTU>();
                    return devices3 == null || devices3.Count() < 31;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Each module subtype maps to one class; other subtypes get no module model.
        /// </summary>
        private ModuleBase CreateModelModule(Controller controller, IObjectBase deviceObj)
        {
            switch (deviceObj.Definition.SubType.ID)
            {
                case ObjectSubtype.Module_USO: return new ModuleUSO(controller, deviceObj);
                case ObjectSubtype.Module_TIT: return new ModuleTIT(controller, deviceObj);
                case ObjectSubtype.Module_TS: return new ModuleTS(controller, deviceObj);
                case ObjectSubtype.Module_TU: return new ModuleTU(controller, deviceObj);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Operator-panel definitions, matched by subtype or by type, get no device model.
        /// </summary>
        private bool IsAgentWithoutModel(IObjectDefinition definition)
        {
            return definition.SubType.ID == ObjectSubtype.OperatorPanel || definition.Type == ObjectType.OperatorPanel;
        }

        /// <summary>
        /// Returns the controller's existing device model or builds one: meter-agent subtypes
        /// become meters, CP2 controllers get subblocks, and other controllers get modules.
        /// Operator panels and a null object give null.
        /// </summary>
        private Device CreateModelDevice(Controller controller, IObjectBase deviceObj)
        {
            var model = controller.DeviceByObject(deviceObj);
            if (model == null && deviceObj != null)
            {
                if (IsAgentWithoutModel(deviceObj?.Definition))
                    return model;

                if (deviceObj.Definition.SubType.ID == ObjectSubtype.MeterAgent)
                    model = new Meter(controller, deviceObj);
                else if (controller.ModificationType.GroupOnly() == KP_Group.CP2)
                    model = CreateModelSubbloc(controller, deviceObj);
                else
                    model = CreateModelModule(controller, deviceObj);

                if (model != null)
                {
                    // The model is cached and registered before outdated measurements are removed
                    // from its object, and its Children collection is hooked last.
                    SubscribeModel(model);
                    controller.RegistrateDevice(model);

                    //удаляем неактуальные измерения для аналогов
                    RemoveOutDatedMeasurement(model.Object);

                    model.Children.CollectionChanged += ModelOnCollectionChanged;
                }
            }
            return model;
        }

        /// <summary>
        /// Returns the interface's agent model for the object, or the agent of the device, or
        /// builds one by exhibitor subtype. Device and Interface are set every time, also on a
        /// model that already existed.
        /// </summary>
        private AgentDevice CreateModelAgent(Interfaces.InterfaceKP interfaceKp, IObjectBase agentOrDevice, Device device)
        {
            AgentDevice model = interfaceKp.ChildByObject<AgentDevice>(agentOrDevice) ?? interfaceKp.AgentByDevice(device);
            if (model == null)
            {
                if (agentOrDevice.IsExhibitor(ObjectSubtype.ServersiteAgent))
                    model = new AgentServer(interfaceKp, agentOrDevice);
                else if (agentOrDevice.IsExhibitor(ObjectSubtype.ClockRadio))
                    model = new AgentRadioClock(interfaceKp, agentOrDevice);
                else if (agentOrDevice.IsExhibitor(ObjectSubtype.OperatorPanel))
                    model = new AgentPanelOperator(interfaceKp, agentOrDevice);
                else if (agentOrDevice.IsExhibitor(ObjectSubtype.ControllerKP) || agentOrDevice.IsExhibitor(ObjectSubtype.AgentControllerGate) || agentOrDevice.IsExhibitor(ObjectSubtype.AgentControllerHost))
                    model = new AgentModule(interfaceKp, agentOrDevice);
                else if (agentOrDevice.IsExhibitor(ObjectSubtype.MeterAgent))
                    model = new AgentMeter(interfaceKp, agentOrDevice);
                else
                    model = new AgentDevice(interfaceKp, agentOrDevice);

                // Only new models are hooked, because existing ones already were.
                model.Children.CollectionChanged += ModelOnCollectionChanged;
            }
            model.Device = device;
            model.Interface = interfaceKp;
            return model;
        }

        /// <summary>
        /// Picks the module kind for a controller parameter from USPD-only or CE-only tags on the
        /// object or its parent, with USPD checked first. Non-INOUT objects and untagged ones give
        /// None.
        /// </summary>
        private EModule EModuleByParameterObject(IObjectBase inputOutput)
        {
            if (inputOutput.Definition.Type != ObjectType.INOUT)
                return EModule.None;

            var paren = inputOutput.Parent();

            if (inputOutput.CheckTag(TagID.Only_USPD) || (paren != null && paren.CheckTag(TagID.Only_USPD)))
                return EModule.GenericTIT;

            if (inputOutput.CheckTag(TagID.Only_CE) || (paren != null && paren.CheckTag(TagID.Only_CE)))
                return EModule.GenericTI;

            return EModule.None;
        }

        /// <summary>
        /// Builds a controller input measurement by TypeValue, but only for parameters that have a
        /// module kind. A missing TypeValue reads as -1 and gives null.
        /// </summary>
        private InputOutput CreateInputMeasurement(Controller controller, IObjectBase inputOutput)
        {
            if (inputOutput.Definition.Type != ObjectType.INOUT)
                return null;

            var type = (TypeValue)inputOutput.Properties.GetPropertyValue(PropertyType.TypeValue, -1);

            var modul = EModuleByParameterObject(inputOutput);
            if (modul == EModule.None)
                return null;

            switch (type)
            {
                case TypeValue.TIType:
                case TypeValue.TUType:
                case TypeValue.TSType:
                case TypeValue.AutoIUType:
                case TypeValue.GroupIType:
                case TypeValue.GroupTIType:
                    return new InputMeasurement_TIT(controller, inputOutput, modul);

                case TypeValue.Group:
                case TypeValue.Discrete:
                    return new InputMeasurement_TS(controller, inputOutput, modul);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds configuration models under a controller or under a configuration group model.
        /// Non-configuration objects and a null controller or configuration give null without
        /// building anything, and an existing model is returned as it is.
        /// </summary>
        private Base CreateModelConfigurationController(Controller controller, IObjectBase configuration)
        {
            if (controller == null || configuration == null || configuration.Definition.Type != ObjectType.CONFIG)
                return null;

            // Takes the configuration's parent object. If it is a configuration group with a
            // model, the new model goes under that group; otherwise it goes under the controller.
            var grpObj = configuration.Parent();
            Base grpModel = controller.ChildByObject<BaseConfig>(grpObj);
            var parentModel = controller.Object != grpObj && grpModel != null ? grpModel : controller;
            var model = parentModel.ChildByObject<Base>(configuration);
            if (model != null)
                return model;

            bool isNeed = true;

            if (configuration.Definition.SubType.ID == ObjectSubtype.Measures)
            {
                // Only Measures-subtype configurations with one of these definition IDs get a
                // model; others return null.
                switch (configuration.Definition.ID)
                {
                    case 200474:
                        model = new GSMModuleConfig(controller, configuration);
                        break;

                    case 200208:
                        model = new HotReserveConfig(controller, configuration);
                        break;

                    case 200779:
                    case 200780:
                        // Only the first object of these definitions (lowest Id) under the parent
                        // gets a model; later ones are deleted.
                        if (parentModel.Object.LinkTo(l => l.Definition.ID == configuration.Definition.ID && l.Id < configuration.Id) != null)
                            isNeed = false;
                        else
                            model = new HotReserveMainConfig(parentModel, configuration);
                        break;

                    case 200758:
                        model = new CommunicationChannelDLMSConfig(controller, configuration);
                        break;

                    case 200937:
                        model = new IEC60870Config(controller, configuration);
                        break;

                    case 200769:
                        model = new AccountingKPConfig(controller, configuration);
                        break;

                    case 200770:
                        model = new ObjectModelConfig(controller, configuration);
                        break;
                }
            }
            // Duplicates found above are removed from the address space.
            if (!isNeed)
                RemoveObject(configuration);
            if (model != null)
                parentModel.Children.Add(model);
            return model;
        }

        /// <summary>
        /// Returns the controller's existing model for an input/output, or builds one from its
        /// subtype and definition ID. Many IDs get a model only on a certain controller type, and
        /// anything unmatched gives null.
        /// </summary>
        private InputOutput CreateModelInOutController(Controller controller, IObjectBase inputOutput)
        {
            if (inputOutput == null || inputOutput.Definition.Type != ObjectType.INOUT)
                return null;

            var model = controller.ChildByObject<InputOutput>(inputOutput);
            if (model != null)
                return model;

            switch (inputOutput.Definition.SubType.ID)
            {
                case ObjectSubtype.DC_CTS:
                    model = new InputTS_CTS(controller, inputOutput);
                    break;

                case ObjectSubtype.ReadUSPD:
                    model = new InputTSTII_USPD(controller, inputOutput);
                    break;

                case ObjectSubtype.TU_SUBTYPE:
                    switch (inputOutput.Definition.ID)
                    {
                        case 210506:
                            if (controller.IsMPControllerType())
                                model = new OutputTU_MP(controller, inputOutput);
                            break;

                        case 200765:
                            if (controller is ControllerKPR01M)
                                model = new OutputTU_KPR(controller, inputOutput);
                            break;
                    }
                    break;

                case ObjectSubtype.TS_SUBTYPE:
                    switch (inputOutput.Definition.ID)
                    {
                        case 200080:
                            if (controller.IsMPControllerType())
                            {
                                model = new InputTS_MP(controller, inputOutput);
                                if (!controller.Children.OfType<InputTS_MP>().Any())
                                {
                                    var ifaces = controller.Interfaces();
                                    if (ifaces.Any())
                                    {
                                        // The first MP input creates a controller-level module
                                        // agent on the first interface; the Any check is done
                                        // before this model is added.
                                        AgentModuleController agentModuleController = new AgentModuleController(ifaces.FirstOrDefault(), controller.Object, model.Object.Definition.Name);
                                        controller.Children.Add(agentModuleController);
                                    }
                                }
                            }

                            break;

                        case 200715:
                            if (controller is ControllerKPR01M)
                            {
                                model = new InputTS_KPR(controller, inputOutput);
                                var children = controller.Children.OfType<InputTS_KPR>();
                                if (!children.Any())
                                {
                                    var ifaces = controller.Interfaces();
                                    if (ifaces.Any())
                                    {
                                        AgentModuleController agentModuleController = new AgentModuleController(ifaces.FirstOrDefault(), controller.Object, model.Object.Definition.Name);
                                        controller.Children.Add(agentModuleController);
                                    }
                                }
                            }
                            break;

                        case 200081:
                            if (controller is ControllerCP2)
                            {
                                model = new InputTS_CP2(controller, inputOutput);
                            }

                            break;
                    }
                    break;

                case ObjectSubtype.DS_SUBTYPE:
                    switch (inputOutput.Definition.ID)
                    {
                        case 200317:
                        case 200446:
                        case 200447:
                        case 200448:
                        case 200556:
                            // These special inputs get models on every controller except KPR01M.
                            if (!(controller is ControllerKPR01M))
                                model = new InputTS_Special(controller, inputOutput);
                            break;
                    }
                    break;

                case ObjectSubtype.DIS:
                    // Only definition 200717 under the DIS subtype gets a model.
                    if (inputOutput.Definition.ID == 200717)
                        model = new InputDTS_KPR(controller, inputOutput);
                    break;

                case ObjectSubtype.StatusOfAutomation:
                    switch (inputOutput.Definition.ID)
                    {
                        case 200364:
                        case 200365:
                            model = new InputTIT_Special(controller, inputOutput);
                            break;

                        case 200444:
                            model = new Input_MeterTI(controller, inputOutput);
                            break;
                    }
                    break;

                case ObjectSubtype.TII_SUBTYPE_MP:
                    if (inputOutput.Definition.ID.IsInternalTITMeasurementsKPOnLinux())
                    {
                        model = new InputTITNumbered_KPR(controller, inputOutput);
                    }
                    break;

                case ObjectSubtype.Measures:
                    // Both checks run, so an ID matching both ends up with the second model.
                    if (inputOutput.Definition.ID.IsInternalTITRangesKP())
                    {
                        model = new IOControllerTIT(controller, inputOutput);
                    }
                    if (inputOutput.Definition.ID.IsInternalTITMeasurementsKPOnLinux())
                    {
                        model = new InputTIT_KPR(controller, inputOutput);
                    }
                    break;
            }
            // Adding to Children caches and refreshes the new model.
            if (model != null)
                controller.Children.Add(model);

            return model;
        }

        /// <summary>
        /// Returns the module's existing input/output model, or builds one by subtype. Output
        /// subtypes remove their linked children first.
        /// </summary>
        private InputOutput CreateModelInOutModule(ModuleBase module, IObjectBase inputOutput)
        {
            if (inputOutput.Definition.Type != ObjectType.INOUT)
                return null;

            var model = module.InputOutputByObject(inputOutput);
            if (model == null)
            {
                switch (inputOutput.Definition.SubType.ID)
                {
                    case ObjectSubtype.TIT_SUBTYPE:
                        model = new ModInputTIT(module, inputOutput);
                        break;

                    case ObjectSubtype.TS_SUBTYPE:
                        model = new ModInputTS(module, inputOutput);
                        break;

                    case ObjectSubtype.DIS:
                        model = new ModInputDTS(module, inputOutput);
                        break;

                    case ObjectSubtype.ControlToReference:
                        // Output objects drop their linked children before the model is made.
                        foreach (var link in inputOutput.Links.ToArray())
                        {
                            RemoveObject(link.To);
                        }
                        model = new ModOutputDTU(module, inputOutput);
                        break;

                    case ObjectSubtype.TU_SUBTYPE:
                        foreach (var link in inputOutput.Links.ToArray())
                        {
                            RemoveObject(link.To);
                        }
                        model = new ModOutputTU(module, inputOutput);
                        break;

                    case ObjectSubtype.State_TU:
                        foreach (var link in inputOutput.Links.ToArray())
                        {
                            RemoveObject(link.To);
                        }
                        model = new ModStateTU(module, inputOutput);
                        break;

                    case ObjectSubtype.StatusOfAutomation:
                        model = new DevState(module, inputOutput);
                        break;
                }
                if (model != null)
                    module.Children.Add(model);
            }
            return model;
        }

        /// <summary>
        /// Uses the same scheme for subblocks, except that here only TU outputs remove their linked
        /// children.
        /// </summary>
        private InputOutput CreateInOutSubbloc(SubblocBase module, IObjectBase param)
        {
            if (param.Definition.Type != ObjectType.INOUT)
                return null;

            var model = module.InputOutputByObject(param);
            if (model != null)
                return model;

            switch (param.Definition.SubType.ID)
            {
                case ObjectSubtype.TIT_SUBTYPE:
                    model = new SubInputTIT(module, param);
                    break;

                case ObjectSubtype.TS_SUBTYPE:
                    model = new SubInputTS2(module, param);
                    break;

                case ObjectSubtype.DIS:
                    model = new SubInputTS3(module, param);
                    break;

                case ObjectSubtype.TU_SUBTYPE:
                    foreach (var link in param.Links.ToArray())
                    {
                        RemoveObject(link.To);
                    }
                    model = new SubOutputTU(module, param);
                    break;

                case ObjectSubtype.State_TU:
                    model = new SubStateTU(module, param);
                    break;

                case ObjectSubtype.ControlToReference:
                    model = new SubOutputDTU(module, param);
                    break;

                case ObjectSubtype.VI_SUBTYPE:
                    model = new SubInputTI(module, param);
                    break;

                case ObjectSubtype.TII_SUBTYPE:
                    model = new SubInputTII(module, param);
                    break;

                case ObjectSubtype.StatusOfAutomation:
                    model = new DevState(module, param);
                    break;
            }
            if (model != null)
                module.Children.Add(model);

            return model;
        }

        /// <summary>
        /// Adds an object of the definition under the parent's object. For a channel parent it
        /// refreshes the channel and returns the controller model for the new object; for any other
        /// parent it returns null.
        /// </summary>
        private Base CreateModelByDefinition(Base parent, IObjectDefinition definition)
        {
            var newObj = RightLogicObject.AddObject(parent.Object, definition);
            // Only channel parents return a model; the object is still created for other parents.
            if (parent is ChannelServer channel)
            {
                RefreshChannel(channel);
                return ControllerByObject(newObj);
            }
            return null;
        }

        /// <summary>
        /// Добавляет к parent-у объект определенного типа
        /// </summary>
        /// <param name="parent">Родительская ветка</param>
        /// <param name="idDefinition">Id объекта описания</param>
        public Base CreateModelByDefinitionId(Base parent, ObjectConsts idDefinition)
        {
            // Looks up the definition by ID and builds the object and its model. For a new
            // controller, it also fills its agent's optional children and refreshes the
            // controller.
            IObjectDefinition definition = AddressSpace.Dictionary.GetObjectByID((int)idDefinition);
            Base model = CreateModelByDefinition(parent, definition);
            var controller = model as Controller;
            if (controller != null)
            {
                RefreshObjectDataIfNeed(controller.Agent.Object);
                // The full controller refresh runs after the agent object's optional children
                // exist.
                RefreshController(controller);
            }
            return model;
        }

        /// <summary>
        /// Finds the workspace's channel server model for the object.
        /// </summary>
        private ChannelServer ChannelByObject(IObjectBase @object)
        {
            return this.ChildByObject<ChannelServer>(@object);
        }

        /// <summary>
        /// Adds a device of the given subtype under the controller with a fixed number, and builds
        /// its agent on the given interface. The relation comes from the controller's equipment
        /// set; without one, nothing is created and null is returned. The result is also null when
        /// the agent is not of type T.
        /// </summary>
        internal T AddModuleByType<T>(Controller controller, ObjectSubtype subtype, int number, KP_Interface interfaceKP) where T : AgentDevice
        {
            var rel = FnDictionary.FirstRelationByTypeSubType(controller.EquipmentSetObject(), ObjectType.Device, subtype);
            if (rel != null)
            {
                // Objects are added here through the shared logic instance rather than through
                // RightLogicObject.
                var newServer = InstanceCasket.GetInstance().Logic.AddObject(controller.Object, rel.Object, number);
                // Refresh runs before the null check, so a null from AddObject would throw first.
                RefreshObjectDataIfNeed(newServer);
                if (newServer == null)
                {
                    return null;
                }
                return CreateModelAgentOnAdd(controller.InterfaceByIndex(interfaceKP), newServer, newServer, newServer.Properties) as T;
            }
            return null;
        }

        /// <summary>
        /// A removed channel is detached through RemoveChannelServer; any other model is just taken
        /// out of the cache.
        /// </summary>
        protected internal override void RemoveChild(Base model)
        {
            if (model is ChannelServer channel)
                RemoveChannelServer(channel);
            else
                UnsubscribeModel(model);
        }

        /// <summary>
        /// Hooks a controller's addressing tables: TablesChanged covers later changes, and each
        /// table present now is cached with its collections hooked. A null configuration does
        /// nothing.
        /// </summary>
        private void SubscribeAddressingConfig(AddressingTablesConfig addressingTablesConfig)
        {
            if (addressingTablesConfig == null)
                return;
            addressingTablesConfig.TablesChanged += Addressing_TablesChanged;

            // Default tables get their Children and RetransmissionInputs hooked, but not their
            // Inputs.
            foreach (TableAddressing item in addressingTablesConfig.DefaultTables)
            {
                SubscribeModel(item);
                item.Children.CollectionChanged += ModelOnCollectionChanged;
                item.RetransmissionInputs.CollectionChanged += ModelOnCollectionChanged;
            }
            foreach (TableAddressing item in addressingTablesConfig.Tables)
            {
                SubscribeModel(item);
                item.Children.CollectionChanged += ModelOnCollectionChanged;
                item.Inputs.CollectionChanged += ModelOnCollectionChanged;
                item.RetransmissionInputs.CollectionChanged += ModelOnCollectionChanged;
            }
        }

        /// <summary>
        /// Caches a model by its object and raises ObjectAdded. A null model does nothing, and
        /// ObjectAdded is raised after the lock is released.
        /// </summary>
        private void SubscribeModel(Base item)
        {
            if (item == null)
                return;

            lock (_guard)
            {
                // Every cached model needs an object, since the cache is keyed by object. A model on
                // its parent's object (the МП-04's module agent of its own inputs) leaves the parent there.
                if (item.Object == null)
                    throw new NullReferenceException($"NullObject {item.Name}");
                if (!(_objectToModelCache.TryGetValue(item.Object, out var owner) && owner.Children.Contains(item)))
                    _objectToModelCache[item.Object] = item;
            }

            if (ObjectAdded != null)
            {
                new ObjectAddRemoveEventArgs(item).Raise(this, ref ObjectAdded);
            }
        }

        /// <summary>
        /// Raises ObjectRemoved and then drops the cache entry, but only when the entry still
        /// points to this model, so a newer model registered for the same object stays.
        /// </summary>
        private void UnsubscribeModel(Base item)
        {
            if (item == null)
                return;

            // Removal is announced before the cache entry goes, so handlers can still look the
            // model up.
            if (ObjectRemoved != null)
            {
                new ObjectAddRemoveEventArgs(item).Raise(this, ref ObjectRemoved);
            }

            lock (_guard)
            {
                // ModelByObject takes _guard again; C# locks are re-entrant on the same thread, so
                // this nests.
                if (ModelByObject(item.Object) == item)
                    _objectToModelCache.Remove(item.Object);
            }
        }

        /// <summary>
        /// The single handler for every hooked Children, Inputs and RetransmissionInputs
        /// collection: added models are cached and loaded, and removed models are uncached.
        /// </summary>
        private void ModelOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            switch (eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in eventArgs.NewItems.OfType<Base>())
                    {
                        SubscribeModel(item);
                        // Each added model loads its own children, which raises further Add events
                        // that fill the cache recursively.
                        RefreshTyped(item);
                    }
                    break;

                // Each removed model is uncached through UnsubscribeModel.
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in eventArgs.OldItems.OfType<Base>())
                    {
                        UnsubscribeModel(item);
                    }
                    break;

                // Reset, Replace and Move change nothing here; for an ObservableCollection, a
                // Clear raises Reset.
                default:
                    return;
            }
        }

        /// <summary>
        /// Loads the children of a model according to its type. Agents have their logic channel
        /// loaded and then go on through the later checks; for other types, the first matching
        /// check returns.
        /// </summary>
        private void RefreshTyped(Base item)
        {
            // Agents are refreshed as channels first and then can go on to a later type check,
            // since there is no return here.
            var agent = item as AgentDevice;
            if (agent != null)
            {
                RefreshAgentDevice(agent);
            }

            var agentController = item as AgentController;
            if (agentController != null)
            {
                RefreshAgentController(agentController);
                return;
            }

            var module = item as ModuleBase;
            if (module != null)
            {
                RefreshModule(module);
                return;
            }

            var subbloc = item as SubblocBase;
            if (subbloc != null)
            {
                RefreshSubbloc(subbloc);
                return;
            }

            var controller = item as Controller;
            if (controller != null)
            {
                RefreshController(controller);
                return;
            }

            var device = item as Device;
            if (device != null)
            {
                RefreshDevice(device);
                return;
            }

            var chanel = item as ChannelServer;
            if (chanel != null)
            {
                RefreshChannel(chanel);
            }
        }

        /// <summary>
        /// Resets each property of a group object whose value is judged undefined to its definition
        /// default. A null group does nothing.
        /// </summary>
        private void SetDefPropertiesForGroupObject(IObjectBase group)
        {
            if (group == null)
                return;

            foreach (var prop in group.Properties)
            {
                // Only values judged undefined are reset to the definition default; invalid but
                // defined values stay.
                if (ValueValidation.ValidateValue(prop.Definition, prop.Value, prop.Ranges) == ValidationResult.UndefinedValue)
                {
                    prop.Value = prop.Definition.DefaultValue;
                }
            }
        }

        /// <summary>
        /// Fills default values on a new device. An empty channel password on a DeviceIU device
        /// gets the template's default, and the signalization and calculated-parameter groups get
        /// defaults for undefined values. Non-device objects are skipped.
        /// </summary>
        private void SetDefPropertyValueIfNeedForDevice(IObjectBase device)
        {
            if (!device.IsDevice())
                return;

            if (device.Definition.Is(ObjectConsts.DeviceIU))
            {
                var ch_pass = device[PropertyType.CH_PASS];
                var template = device[PropertyType.TemplateCsv].Get(string.Empty);
                if (string.IsNullOrWhiteSpace(ch_pass.Get(string.Empty)))
                {
                    // Empty passwords get the template's default.
                    ch_pass.Set(KP_Passwords.GetDefaultPassword(template));
                }
            }

            SetDefPropertiesForGroupObject(device.ChildOfType(ObjectConsts.SIGNALIZATION_GROUP));
            SetDefPropertiesForGroupObject(device.ChildOfType(ObjectConsts.CALC_PARAMS_GROUP));
        }

        /// <summary>
        /// Returns the server object's channel children.
        /// </summary>
        private IEnumerable<IObjectBase> ChannelObjects()
        {
            return Object.ChildrenOfType(ObjectType.Channel);
        }

        /// <summary>
        /// Проверка наличия флага в наборе возможностей
        /// </summary>
        public bool IsSupportCapabilityIn(Test_Capabilities capabilities, Test_Capabilities flag)
        {
            // True only when every bit of flag is set. For example, FullKPCapabilities within None
            // gives false, and None within anything gives true.
            return ((capabilities & flag) == flag);
        }

        /// <summary>
        /// Инструмент разработчика. Вывод в Лог и сохранения в файл в формате *.xml информации по всем объектам и свойствам выбранного контроллера
        /// </summary>
        /// <param name="selectedObj">выбранный объект левом дереве АРМ</param>
        /// <param name="scenary">Сценаий работы метода</param>
        /// <param name="DevelopPath">Путь сохранения отчетов DevelopPathByUserSetting</param>
        /// <param name="mode">Запускаемый режим DevelopPathByUserSetting</param>
        public void DevelopTest(IObjectBase selectedObj, Test_KPModes scenary, string DevelopPath = null, Test_Capabilities mode = Test_Capabilities.None)
        {
            // Runs one diagnostic scenario for the controller of the selected object and logs it
            // between scenario tags. With FullKPCapabilities in mode, full capabilities are stored
            // for the run and the previous ones are put back in finally. Errors are logged.
            _log.Info("\n\t\t\t[DevelopTest]");
            Controller controller = null;
            // Replaced by the controller's stored capabilities before full ones are set; the
            // finally block uses it only in that case.
            var storedCapabilities = KP_Capabilities.BootIsFromRam;
            try
            {
                controller = ControllerByObject(selectedObj);
                // Full capabilities are set only for this run and put back in the finally block.
                var action = controller != null && IsSupportCapabilityIn(mode, Test_Capabilities.FullKPCapabilities);
                if (action)
                {
                    storedCapabilities = controller.GetStoredCapabilities();
                    controller.SetStoredCapabilities(true, Melnoro.IKPBasis.KP.KPCapabilitiesExtensions.GetFullCapabilities());
                }

                if (controller != null)
                {
                    //Узнать Коды счета, чтобы правильно выбрать маску ioa для IoaConverter 0006 или 000006. Чтобы понимать долгий адрес или короткий IEC нужно для первого центра (контроллера).
                    var table = controller.Accounting.UchetSpace == UchetSpace.Quality_1 ? DefaultProtoAddresing.IEC60870Std101 : DefaultProtoAddresing.CT_Based_30xxx;
                    var ios = controller.TotalInputOutputs()?.ToArray();
                    var ioWithCommands = ios.Where(i => i.GetUniqueToiCommand() != null);
                    // The totals in the log count plain inputs and inputs that have a unique
                    // command.
                    var ios_count = ios.IsNullOrEmpty() ? 0 : ios.Length;
                    var ios_count_virt = ioWithCommands.IsNullOrEmpty() ? 0 : ioWithCommands.Count();
                    var spec = action ? "Полные" : "Исходные";

                    _log.Info("<Сценарий Идентификатор={0} Описание=\"{1}\"\n\t\t\tДанныеКП=\"Имя={2}, Возможности={3}, ВсегоВходов={4}, Входов={5}, ВиртуальныхВходов={6}\" />",
                        (int)scenary, GetDescription(scenary), controller.NameView, spec, ios_count + ios_count_virt, ios_count, ios_count_virt);

                    switch (scenary)
                    {
                        case Test_KPModes.PrintAndSaveInXMLObjectsAndProperties:
                        case Test_KPModes.PrintAndSaveInXMLObjects:
                            // The save path changes only for an existing directory; otherwise the
                            // path stored by an earlier run is used.
                            if (!string.IsNullOrWhiteSpace(DevelopPath) && Directory.Exists(DevelopPath))
                            {
                                PathForXmlMapControllers = DevelopPath;
                            }
                            XmlMapController(controller, ios, scenary);
                            break;

                        case Test_KPModes.PrintAllIOWithTOIAndOID:
                            PrintIOs_TOIAndOIDDataToLog(ios);
                            break;

                        case Test_KPModes.PrintAllIOWithCustomIOAForFirstCenter:
                            PrintIOs_CustomIOAForFirstCenterToLog(ios, table);
                            break;
                    }

                    _log.Info("</Сценарий>\n");
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            finally
            {
                if (controller != null && IsSupportCapabilityIn(mode, Test_Capabilities.FullKPCapabilities))
                {
                    controller.SetStoredCapabilities(false, Melnoro.IKPBasis.KP.KPCapabilitiesExtensions.GetFullCapabilities());
                    controller.SetStoredCapabilities(true, storedCapabilities);
                }
            }
        }

        /// <summary>
        /// Returns the description text for each scenario; Unknown and unlisted values give an
        /// empty string.
        /// </summary>
        private string GetDescription(Test_KPModes mode)
        {
            switch (mode)
            {
                case Test_KPModes.PrintAllIOWithTOIAndOID:
                    return TestModePrintAllIOWithTOIAndOID;

                case Test_KPModes.PrintAllIOWithCustomIOAForFirstCenter:
                    return TestModePrintAllIOWithCustomIOAForFirstCenter;

                case Test_KPModes.PrintAndSaveInXMLObjectsAndProperties:
                    return TestModePrintAndSaveInXMLObjectsAndProperties;

                case Test_KPModes.PrintAndSaveInXMLObjects:
                    return TestModePrintAndSaveInXMLObjects;
            }
            return String.Empty;
        }

        /// <summary>
        /// Logs each input whose default common IOA differs from the IOA computed for the table;
        /// equal ones are not logged. parent, child and i are kept outside the loop so a failure
        /// can report where it happened.
        /// </summary>
        private void PrintIOs_CustomIOAForFirstCenterToLog(IEnumerable<InputOutput> ios, DefaultProtoAddresing table)
        {
            if (ios.IsNullOrEmpty())
            {
                _log.Info("Измерения отсутствуют");
                return;
            }
            int i = 0;
            string parent = string.Empty;
            string child = string.Empty;
            try
            {
                foreach (var m in ios)
                {
                    if (m != null)
                    {
                        parent = m.Parent != null ? m.Parent.NameView : string.Empty;
                        child = m.NameView;

                        // The converter receives a clone of the TOI.
                        var toi = m.GetToi().Clone();

                        var ioaCommon = m.GetIoaCommonDefault();
                        var ioaShort = IoaConverter.GetIoa(toi, table);
                        if (ioaCommon != ioaShort)
                        {
                            _log.Info($"{parent}.{child} ioa={ioaCommon} ioaShort={ioaShort}");
                        }

                        i++;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Warn(e, string.Format("{0}.{1} index={2}", parent, child, i));
                // Rethrowing with throw e resets the stack trace; the caller logs the error.
                throw e;
            }
        }

        /// <summary>
        /// Logs one line per input: parent.child, TOI and OID, each followed by the command's value
        /// when there is one.
        /// </summary>
        private void PrintIOs_TOIAndOIDDataToLog(IEnumerable<InputOutput> ios)
        {
            if (ios.IsNullOrEmpty())
            {
                _log.Info("Измерения отсутствуют");
                return;
            }
            int i = 0;
            string parent = string.Empty;
            string child = string.Empty;
            try
            {
                foreach (var m in ios)
                {
                    if (m != null)
                    {
                        parent = m.Parent != null ? m.Parent.NameView : string.Empty;
                        child = m.NameView;

                        TOI cmd = m.GetToiCommand();
                        string toiCmdStr = cmd?.ToString();
                        if (!toiCmdStr.IsNullOrEmpty())
                        {
                            toiCmdStr = $" | CMD={toiCmdStr}";
                        }

                        string oidCmdStr = String.Empty;
                        // One OID object serves both conversions: first for the command, then
                        // overwritten from the input's own TOI.
                        var oid = new OID();
                        if (cmd != null && oid.ConvertFromToi(cmd))
                        {
                            oidCmdStr = $" | CMD={oid}";
                        }

                        TOI toi = m.GetToi();
                        oid.ConvertFromToi(toi);

                        string toiStr = toi.ToString() + toiCmdStr;
                        string oidStr = oid + oidCmdStr;

                        _log.Info($"{parent}.{child} | {toiStr} | {oidStr}");

                        i++;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Warn(e, string.Format("{0}.{1} index={2}", parent, child, i));
                throw e;
            }
        }

        /// <summary>
        /// Logs each property of the model's object at the given indent, and adds a field element
        /// holding the property name under xParent.
        /// </summary>
        private void XmlProperties(XElement xParent, Base node, int rootLevel)
        {
            if (node == null || node.Object == null || node.Object.Properties.IsNullOrEmpty())
                return;
            string strbuf = string.Empty;
            // Uses one tab per level, so rootLevel 2 gives two tabs.
            for (int s = 0; s < rootLevel; s++)
            {
                strbuf += "\t";
            }

            foreach (var prop in node.Object.Properties)
            {
                if (prop == null)
                    continue;
                _log.Info("{0}<Свойство Имя=\"{1}\" Type=\"{2}\" DicId=\"{3}\"/>", strbuf, prop.Definition.Name, (int)prop.Definition.Type, prop.Definition.ID);

                var xElement = new XElement("field", prop.Definition.Name);
                xParent.Add(xElement);
                xElement.Add();
            }
        }

        /// <summary>
        /// Logs a model as an opening tag and writes it as an Obj element with name, number,
        /// dictionary ID and type. It then does the same for its properties and children one level
        /// deeper.
        /// </summary>
        private void XmlObjectBase(XElement xParent, IEnumerable<InputOutput> ios, Base node, bool add_prop, int rootLevel)
        {
            if (node == null || node.Object == null)
                return;
            string strbuf = string.Empty;
            for (int s = 0; s < rootLevel; s++)
            {
                strbuf += "\t";
            }

            int id = node.Object.Definition.ID;
            int child_count = node.Children.IsNullOrEmpty() ? 0 : node.Children.Count;
            int prop_count = node.Object.Properties.IsNullOrEmpty() ? 0 : node.Object.Properties.Count();
            // Self-closing when there are no children and either properties are off or there are
            // none.
            var closebuf = (!add_prop && child_count == 0) || (child_count == 0 && prop_count == 0) ? "/" : String.Empty;
            // Models in the ios list that are InputOutput are labelled with their numeric TOI;
            // others are labelled as objects.
            var type = (ios.Any(i => node == i) && node is InputOutput inputOutput) ? "IO TOI=" + inputOutput.GetToi().ToStringNumeric() : "Объект";
            if (add_prop)
            {
                _log.Info("{0}<{1} Name=\"{2}\" DicId=\"{3}\" Объектов_шт=\"{4}\" Свойств_шт=\"{5}\"{6}>", strbuf, type, node.NameView, id, child_count, prop_count, closebuf);
            }
            else
            {
                _log.Info("{0}<{1} Name=\"{2}\" DicId=\"{3}\" Объектов_шт=\"{4}\"{5}>", strbuf, type, node.NameView, id, child_count, closebuf);
            }

            var objElement = new XElement("Obj");
            xParent.Add(objElement);
            objElement.Add(new XAttribute("name", node.Object.Definition.Name),
                           new XAttribute("num", node.Number),
                           new XAttribute("dicId", node.Object.Definition.ID),
                           new XAttribute("type", node.GetType()));

            // Input/output elements also carry toi, view and oid attributes.
            if (node is InputOutput ioElement)
            {
                if (ioElement.GetUniqueToiCommand() != null)
                {
                    _log.Info("{0}*<IOCmd TOI={1} Name=\"Команда {2}\"/>", strbuf, ioElement.GetUniqueToiCommand().ToStringNumeric(), node.NameView);
                }
                TOI toi = ioElement.GetToi();
                var oid = new OID();
                oid.ConvertFromToi(toi);
                objElement.Add(new XAttribute("toi", toi.ToStringNumeric()), new XAttribute("view", toi), new XAttribute("oid", oid.ToStringNumeric()));
            }

            // Properties are written before children, so they come first in both the log and the
            // XML.
            if (add_prop)
                XmlProperties(objElement, node, rootLevel + 1);

            foreach (var child in node.Children)
            {
                XmlObjectBase(objElement, ios, child, add_prop, rootLevel + 1);
            }

            // A closing tag is logged only when the opening tag was not self-closing.
            if (!closebuf.Equals("/"))
                _log.Info("{0}</Объект>", strbuf);
        }

        /// <summary>
        /// Writes a controller map. It logs the controller, its stored capabilities, and optionally
        /// its properties and every child model, and builds the same tree as XML. The XML is saved
        /// as the definition name plus .xml in PathForXmlMapControllers, replacing an existing
        /// file. A missing directory is logged and nothing is saved; other errors are logged too.
        /// </summary>
        private void XmlMapController(Controller kp, IEnumerable<InputOutput> ios, Test_KPModes scenary, Test_Capabilities mode = Test_Capabilities.None)
        {
            if (kp == null || kp.Object == null)
            {
                _log.Info("<Empty/>");
                return;
            }
            // Properties are included only for the objects-and-properties scenario.
            bool optionProperty = scenary == Test_KPModes.PrintAndSaveInXMLObjectsAndProperties;
            try
            {
                int id = kp.Object.Definition.ID;
                var xDoc = new XDocument();

                var xRoot = new XElement("root");
                xDoc.Add(xRoot);

                var xController = new XElement("Obj");
                xController.Add(new XAttribute("name", kp.NameView), new XAttribute("dicId", id));

                int child_count = kp.Children.Count;
                int prop_count = kp.Object.Properties.Count();
                if (optionProperty)
                {
                    _log.Info("<Контроллер Имя=\"{0}\" DicId=\"{1}\" Объектов_шт=\"{2}\" Свойств_шт=\"{3}\">", kp.NameView, id, child_count, prop_count);
                }
                else
                {
                    _log.Info("<Контроллер Имя=\"{0}\" DicId=\"{1}\" Объектов_шт=\"{2}\">", kp.NameView, id, child_count);
                }

                //Выводим кэпбилити контроллера
                _log.Info("\t<Возможности>");
                var caps = kp.GetStoredCapabilities().GetListCapabilities();
                if (!caps.IsNullOrEmpty())
                {
                    foreach (var itemCaps in caps)
                    {
                        _log.Info("\t\t" + itemCaps);
                    }
                }
                _log.Info("\t</Возможности>");

                if (optionProperty)
                {
                    XmlProperties(xController, kp, 1); //Параметры центра DIRECT
                }
                xRoot.Add(xController);

                foreach (var clild in kp.Children)
                {
                    XmlObjectBase(xController, ios, clild, optionProperty, 1);
                }
                _log.Info("</Контроллер>");

                string path = System.IO.Path.Combine(PathForXmlMapControllers, kp.Object.Definition.Name + ".xml");
                if (!Directory.Exists(PathForXmlMapControllers))
                {
                    _log.Error("Не удалось сохранить отчет {0}, по причине отсутсвия доступа по указанному пути {1}", path, PathForXmlMapControllers);
                }
                else
                {
                    // An existing report of the same name is deleted before saving.
                    if (File.Exists(path)) //Удаляем файл
                        File.Delete(path);

                    xDoc.Save(path);
                    _log.Info("Файл отчета {0} сохранен", path);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        /// <summary>
        /// Инструмент разработчика. Режим вывода в Лог информации по идентификаторам TOI и OID всех входов, всех устройств выбранного контроллера
        /// </summary>
        private const string TestModePrintAllIOWithTOIAndOID = "Вывод в Лог информации по идентификаторам TOI и OID всех входов, всех устройств выбранного контроллера";

        /// <summary>
        /// Инструмент разработчика. Режим вывода в Лог информации по измененным IEC-адресам
        /// </summary>
        private const string TestModePrintAllIOWithCustomIOAForFirstCenter = "Вывод в Лог информации по измененным адресам МЭК для выдачи в первый центр";

        /// <summary>
        /// Инструмент разработчика. Режим вывода в Лог и сохранения в файл в формате *.xml информации по всем объектам и свойствам выбранного контроллера
        /// </summary>
        private const string TestModePrintAndSaveInXMLObjectsAndProperties = "Вывод в Лог и сохранения в файл в формате *.xml информации по всем объектам и свойствам выбранного контроллера";

        /// <summary>
        /// Инструмент разработчика. Режим вывода в Лог и сохранения в файл в формате *.xml информации по всем объектам выбранного контроллера
        /// </summary>
        private const string TestModePrintAndSaveInXMLObjects = "Вывод в Лог и сохранения в файл в формате *.xml информации по всем объектам выбранного контроллера";

        /// <summary>
        /// Folder for XML reports, set by DevelopTest from a DevelopPath that names an existing
        /// directory.
        /// </summary>
        private string PathForXmlMapControllers;

        /// <summary>
        /// Raised by SubscribeModel after a model is cached.
        /// </summary>
        public event EventHandler<ObjectAddRemoveEventArgs> ObjectAdded;

        /// <summary>
        /// Raised by UnsubscribeModel before the model's cache entry is removed.
        /// </summary>
        public event EventHandler<ObjectAddRemoveEventArgs> ObjectRemoved;

        /// <summary>
        /// Raised at the end of RefreshController, outside its lock.
        /// </summary>
        public event EventHandler<ControllerRefreshedEventArgs> ControllerRefreshed;

        /// <summary>
        /// Инструмент разработчика. Режимы работы служебного метода DevelopTest
        /// </summary>
        public enum Test_KPModes
        {
            /// <summary>
            /// Нет режима
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// Выодит в Лог информацию о TOI/OID идентификаторах всех входов и устройств выбранного контроллера
            /// </summary>
            PrintAllIOWithTOIAndOID = 1,

            /// <summary>
            /// Выодит в Лог информацию о пересчитанных измерениях МЭК для выдачи в первый центр в зависимости от Кодов счета контроллера
            /// </summary>
            PrintAllIOWithCustomIOAForFirstCenter = 2,

            /// <summary>
            /// Выводит в Лог и сохраняет в формат *.xml информацию по всем объектам и свойствам выбранного контроллера
            /// </summary>
            PrintAndSaveInXMLObjectsAndProperties = 3,

            /// <summary>
            /// Выводит в Лог и сохраняет в формат *.xml информацию по всем объектам выбранного контроллера
            /// </summary>
            PrintAndSaveInXMLObjects = 4,
        };

        /// <summary>
        /// Возможности режима в DevelopTest
        /// </summary>
        [Flags]
        public enum Test_Capabilities
        {
            /// <summary>
            /// Нет возможностей
            /// </summary>
            None = 0x0000,

            /// <summary>
            /// Включены все доступные возможности контроллера
            /// </summary>
            FullKPCapabilities = 0x0001,
        };
    }
}
