// Stand-in for the OPC core service's configuration endpoint (net.tcp://host:port/Core/Config,
// Valnevia.OPC.Core.Service's IServiceConfig), the configuration side of Session: edits the shared AddressSpace and
// tells every subscribed configuration session what changed. Import/export, links, search, defaults and value replacing are not
// served by the stand-in: they fault.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Searching;
using Valnevia.OPC.Core.Service.Config;

namespace OpcCoreService
{
    public partial class Session : IServiceConfig
    {
                IServiceConfigCallback _configCallback;

        public ClientInfo ConfigInfo { get; private set; }
        public Guid ClientId { get; private set; }

        void IServiceConfig.KeepAlive()
        {
        }

        public void SetClientInfo(ClientInfo info, Guid clientId)
        {
            ConfigInfo = info;
            ClientId = clientId;
            Server.Log("Config: SetClientInfo " + info.ClientName + " " + clientId);
        }

        void IServiceConfig.Subscribe()
        {
            _configCallback = OperationContext.Current.GetCallbackChannel<IServiceConfigCallback>();
            lock (_space.Sync)
                if (!_space.ConfigSessions.Contains(this)) _space.ConfigSessions.Add(this);
            OperationContext.Current.Channel.Closed += (s, e) => LeaveConfig();
            OperationContext.Current.Channel.Faulted += (s, e) => LeaveConfig();
            Server.Log("Config: Subscribe");
        }

        void IServiceConfig.Disconnect()
        {
            Server.Log("Config: Disconnect");
            LeaveConfig();
        }

        void LeaveConfig()
        {
            lock (_space.Sync) _space.ConfigSessions.Remove(this);
        }

        /// <summary>Runs a callback on every subscribed configuration session.</summary>
        void ToAll(Action<IServiceConfigCallback> call)
        {
            Server.ToConfigSessions(_space, call);
        }

        public void CallBack(Action<IServiceConfigCallback> call)
        {
            if (_configCallback == null) return;
            try
            {
                call(_configCallback);
            }
            catch (Exception ex)
            {
                Server.Log("Config: callback failed: " + ex.Message);
                LeaveConfig();
            }
        }

        // The stand-in has no plug-ins and so no plug-in parameters.
        public PluginInfo[] GetPlugins() { return new PluginInfo[0]; }

        public Parameter[] GetParameters(int pluginId) { return new Parameter[0]; }

        public UpdateParameterResult[] UpdateParameters(params UpdateParameter[] updates)
        {
            return updates.Select(u => new UpdateParameterResult { PluginId = u.PluginId, Id = u.Id, Result = OperationResult.UnknownIdentity }).ToArray();
        }

        public object[] GetParameterRecentValues(ParameterIdentity parameter) { return new object[0]; }

        public UpdateObjectResult[] UpdateObjects(params UpdateObjectData[] updates)
        {
            var results = new List<UpdateObjectResult>();
            var done = new List<UpdateObjectData>();
            lock (_space.Sync)
                foreach (var u in updates)
                {
                    var o = _space.Object(u.ObjectId);
                    if (o == null)
                        results.Add(new UpdateObjectResult { ObjectId = u.ObjectId, Result = OperationResult.UnknownIdentity });
                    else if (string.IsNullOrEmpty(u.Name) || u.Name.Contains(".") || _space.Children(o.ParentId).Any(c => c != o && string.Equals(c.Name, u.Name, StringComparison.OrdinalIgnoreCase)))
                        results.Add(new UpdateObjectResult { ObjectId = u.ObjectId, Result = OperationResult.WrongValue });
                    else
                    {
                        o.Name = u.Name;
                        done.Add(u);
                        results.Add(new UpdateObjectResult { ObjectId = u.ObjectId, Result = OperationResult.Success });
                    }
                }
            if (done.Count > 0) ToAll(c => c.OnObjectsUpdated(done.ToArray()));
            return results.ToArray();
        }

        public ObjectInfoFull[] RootObjects()
        {
            lock (_space.Sync) return _space.Roots().ToArray();
        }

        ObjectInfoFull[] IServiceConfig.GetObjects(long[] ids)
        {
            lock (_space.Sync) return ids.Select(_space.Object).Where(o => o != null).ToArray();
        }

        ObjectInfoFull[] IServiceConfig.GetChildren(long[] ids)
        {
            lock (_space.Sync) return ids.SelectMany(_space.Children).ToArray();
        }

        ObjectInfoFull[] IServiceConfig.GetParents(long id)
        {
            lock (_space.Sync) return Server.Parents(_space, id).ToArray();
        }

        // The stand-in keeps no links, so nothing refers to an object.
        public ObjectInfoFull[] GetIncomingLinks(long id) { return new ObjectInfoFull[0]; }

        public ObjectDefinitionFull[] GetObjectDefinitions(params long[] definitionIds)
        {
            lock (_space.Sync)
                return definitionIds.Where(_space.ObjectDefinitions.ContainsKey).Select(id => new ObjectDefinitionFull { Id = id, Name = _space.ObjectDefinitions[id] }).ToArray();
        }

        // Any object type may hold any object and any property in the stand-in.
        public long[] GetObjectSupportedChildrenTypes(long definitionId)
        {
            lock (_space.Sync) return _space.ObjectDefinitions.Keys.ToArray();
        }

        public long[] GetObjectSupportedPropertiesTypes(long definitionId)
        {
            lock (_space.Sync) return _space.PropertyDefinitions.Keys.ToArray();
        }

        public long[] GetAllObjectSupportedPropertiesTypes(long[] objectIds)
        {
            lock (_space.Sync) return _space.PropertyDefinitions.Keys.ToArray();
        }

        public UpdateObjectResult[] CanAddObjects(long objectId, params NewObjectData[] objects)
        {
            lock (_space.Sync) return objects.Select(o => _space.AddObject(objectId, o, true)).ToArray();
        }

        public UpdatePropertyResult[] CanAddProperties(long[] objectIds, params long[] propertyTypeIds)
        {
            lock (_space.Sync) return objectIds.SelectMany(o => propertyTypeIds.Select(t => _space.AddProperty(o, t, true))).ToArray();
        }

        public UpdateObjectResult[] DeleteObjects(params long[] objectIds)
        {
            var results = new List<UpdateObjectResult>();
            var deleted = new List<long>();
            lock (_space.Sync)
                foreach (var id in objectIds)
                {
                    if (_space.Object(id) == null)
                    {
                        results.Add(new UpdateObjectResult { ObjectId = id, Result = OperationResult.UnknownIdentity });
                        continue;
                    }
                    _space.RemoveObject(id);
                    deleted.Add(id);
                    results.Add(new UpdateObjectResult { ObjectId = id, Result = OperationResult.Success });
                }
            if (deleted.Count > 0) ToAll(c => c.OnObjectsDeleted(deleted.ToArray()));
            return results.ToArray();
        }

        /// <summary>Deletes the objects (under objectIds, themselves included) whose names match the regular expression; done at once.</summary>
        public OperationState DeleteObjectsByMask(string maskRegExp, params long[] objectIds)
        {
            long[] matching;
            lock (_space.Sync)
            {
                var mask = new Regex(maskRegExp);
                matching = objectIds.SelectMany(_space.Subtree).Where(o => mask.IsMatch(o.Name)).Select(o => o.ObjectId).ToArray();
            }
            return Finished(DeleteObjects(matching).All(r => r.Result == OperationResult.Success) ? OperationResult.Success : OperationResult.Fail);
        }

        public OperationState DeleteObjectsByListFromFile(long[] rootIds, long fileId) { throw NotServed(); }

        public UpdatePropertyResult[] DeleteProperties(params long[] propertyIds)
        {
            var results = new List<UpdatePropertyResult>();
            var deleted = new List<PropertyIdentity>();
            lock (_space.Sync)
                foreach (var id in propertyIds)
                {
                    var p = _space.Property(id);
                    if (p == null)
                    {
                        results.Add(new UpdatePropertyResult { Id = id, Result = OperationResult.UnknownIdentity });
                        continue;
                    }
                    _space.RemoveProperty(id);
                    deleted.Add(new PropertyIdentity { Id = p.Id, ObjectId = p.ObjectId, DefinitionId = p.DefinitionId });
                    results.Add(new UpdatePropertyResult { Id = id, Result = OperationResult.Success });
                }
            if (deleted.Count > 0) ToAll(c => c.OnPropertiesDeleted(deleted.ToArray()));
            return results.ToArray();
        }

        public UpdatePropertyResult[] DeletePropertiesEx(long[] objectIds, params long[] propertyTypeIds)
        {
            long[] ids;
            lock (_space.Sync)
                ids = objectIds.SelectMany(_space.PropertiesOf).Where(p => propertyTypeIds.Contains(p.DefinitionId)).Select(p => p.Id).ToArray();
            return DeleteProperties(ids);
        }

        public UpdatePropertyResult[] AddProperties(long[] objectIds, params long[] propertyTypeIds)
        {
            var results = new List<UpdatePropertyResult>();
            var added = new List<PropertyIdentity>();
            lock (_space.Sync)
                foreach (var o in objectIds)
                    foreach (var t in propertyTypeIds)
                    {
                        var r = _space.AddProperty(o, t, false);
                        results.Add(r);
                        if (r.Result == OperationResult.Success)
                            added.Add(new PropertyIdentity { Id = r.Id, ObjectId = o, DefinitionId = t });
                    }
            if (added.Count > 0) ToAll(c => c.OnPropertiesAdded(added.ToArray()));
            return results.ToArray();
        }

        public UpdatePropertyResult[] AddAllProperties(params long[] objectIds)
        {
            long[] types;
            lock (_space.Sync) types = _space.PropertyDefinitions.Keys.ToArray();
            return AddProperties(objectIds, types);
        }

        public OperationState AddPropertiesRecursively(long[] objectIds, params long[] propertyTypeIds)
        {
            long[] all;
            lock (_space.Sync) all = objectIds.SelectMany(_space.Subtree).Select(o => o.ObjectId).ToArray();
            return Finished(AddProperties(all, propertyTypeIds).All(r => r.Result != OperationResult.UnknownIdentity) ? OperationResult.Success : OperationResult.Fail);
        }

        public UpdateObjectResult[] AddObjects(long objectId, params NewObjectData[] objects)
        {
            var results = new List<UpdateObjectResult>();
            var added = new List<ObjectInfoFull>();
            lock (_space.Sync)
                foreach (var data in objects)
                {
                    var r = _space.AddObject(objectId, data, false);
                    results.Add(r);
                    if (r.Result == OperationResult.Success)
                        added.Add(_space.Object(r.ObjectId));
                }
            if (added.Count > 0) ToAll(c => c.OnObjectsAdded(added.ToArray()));
            return results.ToArray();
        }

        /// <summary>Add: as AddObjects; an existing object counts as done in the update modes.</summary>
        public UpdateObjectResultEx[] AddObjectsEx(long objectId, AddMode mode, NewObjectDataEx[] objects)
        {
            return AddObjects(objectId, objects).Select(r => new UpdateObjectResultEx
            {
                ObjectId = r.ObjectId,
                Result = r.Result == OperationResult.SuccessExistsAlready && mode != AddMode.Add ? OperationResult.Success : r.Result
            }).ToArray();
        }

        /// <summary>Copies an object (with its properties and, if asked, its children) count times under toId; done at once.</summary>
        public OperationState CopyObject(long id, long toId, bool withChildren, int count = 1)
        {
            var added = new List<ObjectInfoFull>();
            var result = OperationResult.Success;
            lock (_space.Sync)
            {
                var source = _space.Object(id);
                if (source == null || (toId != -1 && _space.Object(toId) == null))
                    result = OperationResult.UnknownIdentity;
                else
                    for (var i = 0; i < count; i++)
                    {
                        var name = source.Name;
                        for (var n = 1; _space.Children(toId).Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)); n++)
                            name = source.Name + "_" + n;
                        Copy(source, toId, name, withChildren, added);
                    }
            }
            if (added.Count > 0) ToAll(c => c.OnObjectsAdded(added.ToArray()));
            return Finished(result);
        }

        void Copy(ObjectInfoFull source, long toId, string name, bool withChildren, List<ObjectInfoFull> added)
        {
            var r = _space.AddObject(toId, new NewObjectData { DefinitionId = source.DefinitionId, Name = name }, false);
            var copy = _space.Object(r.ObjectId);
            added.Add(copy);
            foreach (var p in _space.PropertiesOf(source.ObjectId).ToArray())
            {
                var pr = _space.AddProperty(copy.ObjectId, p.DefinitionId, false);
                var np = _space.Property(pr.Id);
                np.Value = p.Value;
                np.Quality = p.Quality;
            }
            if (withChildren)
                foreach (var c in _space.Children(source.ObjectId).ToArray())
                    Copy(c, copy.ObjectId, c.Name, true, added);
        }

        public UpdateObjectResult MoveObject(long id, long toId)
        {
            long from;
            lock (_space.Sync)
            {
                var o = _space.Object(id);
                if (o == null || (toId != -1 && _space.Object(toId) == null))
                    return new UpdateObjectResult { ObjectId = id, Result = OperationResult.UnknownIdentity };
                if (toId != -1 && _space.Subtree(id).Any(x => x.ObjectId == toId))
                    return new UpdateObjectResult { ObjectId = id, Result = OperationResult.CyclicReference };
                if (_space.Children(toId).Any(c => string.Equals(c.Name, o.Name, StringComparison.OrdinalIgnoreCase)))
                    return new UpdateObjectResult { ObjectId = id, Result = OperationResult.WrongValue };
                from = o.ParentId;
                o.ParentId = toId;
            }
            ToAll(c => c.OnChildrenListReseted(new[] { from, toId }));
            return new UpdateObjectResult { ObjectId = id, Result = OperationResult.Success };
        }

        public OperationState ExportToXML(long objectId) { throw NotServed(); }

        public OperationState ImportFromXML(long objectId, int? startNumber, int count, long fileId, string originalFileName, AddMode mode) { throw NotServed(); }

        // Operations of the stand-in finish before they return, so there is nothing to cancel.
        public void CancelOperation(long id) { }

        public UpdateObjectResult SetLink(long referenceId, long targetId = -1) { throw NotServed(); }

        public OperationState SearchItem(string searchString, long rootId = -1) { throw NotServed(); }

        public OperationState SearchNext() { throw NotServed(); }

        public AddressSpaceItemIdentity GetFindedItem() { throw NotServed(); }

        public void CloseSearch() { throw NotServed(); }

        public UpdatePropertyResult[] SetDefaultPropertyValues(long[] objectIds, long[] propertyTypeIds, bool useValues, bool useSettings) { throw NotServed(); }

        public OperationState SetDefaultPropertyValuesRecursively(long[] objectIds, long[] propertyTypeIds, bool useValues, bool useSettings) { throw NotServed(); }

        public UpdateObjectResult[] ReplaceLinks(long searchRootObjectId, string searchString, string replaceString) { throw NotServed(); }

        UpdatePropertyResult[] IServiceConfig.UpdateProperties(UpdatePropertyData[] updates)
        {
            return Server.UpdateProperties(_space, updates);
        }

        public OperationState ReplaceValues(ValueReplaceArgs args) { throw NotServed(); }

        public OperationState SearchProperties(PropertySearchQuery query) { throw NotServed(); }

        /// <summary>A long operation that finished at once: its state goes to every session.</summary>
        OperationState Finished(OperationResult result)
        {
            OperationState state;
            lock (_space.Sync) state = new OperationState { Id = _space.NextOperationId(), Result = result };
            ToAll(c => c.OnOperationsStateChanged(state));
            return state;
        }

        static FaultException NotServed()
        {
            return new FaultException("Not served by the OPC core service stand-in");
        }
    }
}
