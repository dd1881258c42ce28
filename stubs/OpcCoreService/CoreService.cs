// Stand-in for the OPC core service's runtime endpoint (net.tcp://host:port/Core, Valnevia.OPC.Core.Service's IService),
// the runtime side of Session (one a client channel), reading and writing the shared AddressSpace and calling subscribed
// sessions back with changed properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Service;
using Valnevia.OPC.Core.Service.Config;

namespace OpcCoreService
{
    /// <summary>
    /// One session of either endpoint: the runtime side here, the configuration side in
    /// ConfigService.cs (one service class, as Mono lets one host only listen on a port).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public partial class Session : IService
    {
        readonly AddressSpace _space = Server.Space;
        IServiceCallbacks _coreCallback;
        readonly HashSet<long> _objectIds = new HashSet<long>();
        readonly HashSet<long> _propertyIds = new HashSet<long>();
        bool _started;

        public ClientInfo CoreInfo { get; private set; }
        public Guid Id { get; private set; }

        void IService.KeepAlive()
        {
        }

        public Guid Init(ClientInfo info, Guid? oldId = null)
        {
            CoreInfo = info;
            Id = oldId ?? Guid.NewGuid();
            Server.Log("Core: Init " + info.ClientName + " " + Id);
            return Id;
        }

        public int Start()
        {
            lock (_space.Sync)
            {
                if (!_started) { _started = true; _space.Started++; }
            }
            Server.Log("Core: Start");
            // The stand-in has no plug-ins to start.
            return 0;
        }

        public int Stop()
        {
            lock (_space.Sync)
            {
                if (_started) { _started = false; _space.Started--; }
            }
            Server.Log("Core: Stop");
            return 0;
        }

        void IService.Subscribe()
        {
            _coreCallback = OperationContext.Current.GetCallbackChannel<IServiceCallbacks>();
            lock (_space.Sync)
                if (!_space.CoreSessions.Contains(this)) _space.CoreSessions.Add(this);
            OperationContext.Current.Channel.Closed += (s, e) => LeaveCore();
            OperationContext.Current.Channel.Faulted += (s, e) => LeaveCore();
            Server.Log("Core: Subscribe");
        }

        void IService.Disconnect()
        {
            Server.Log("Core: Disconnect");
            LeaveCore();
        }

        void LeaveCore()
        {
            lock (_space.Sync)
            {
                _space.CoreSessions.Remove(this);
                if (_started) { _started = false; _space.Started--; }
            }
        }

        static ObjectInfo ToInfo(ObjectInfoFull o)
        {
            return new ObjectInfo { ObjectId = o.ObjectId, Name = o.Name };
        }

        public ObjectInfo[] GetRoots()
        {
            lock (_space.Sync) return _space.Roots().Select(ToInfo).ToArray();
        }

        ObjectInfo[] IService.GetObjects(long[] ids)
        {
            lock (_space.Sync) return ids.Select(_space.Object).Where(o => o != null).Select(ToInfo).ToArray();
        }

        ObjectInfo[] IService.GetChildren(long[] ids)
        {
            lock (_space.Sync) return ids.SelectMany(_space.Children).Select(ToInfo).ToArray();
        }

        ObjectInfo[] IService.GetParents(long id)
        {
            lock (_space.Sync) return Server.Parents(_space, id).Select(ToInfo).ToArray();
        }

        public ObjectProperty[] GetProperties(long objectId, long[] types = null)
        {
            lock (_space.Sync) return _space.PropertiesOf(objectId).Where(p => types == null || types.Contains(p.DefinitionId)).ToArray();
        }

        public ObjectProperty[] GetPropertiesEx(long[] objectsIds, long[] types = null)
        {
            return objectsIds.SelectMany(id => GetProperties(id, types)).ToArray();
        }

        public ObjectProperty[] GetPropertiesEx1(long[] propertyIds)
        {
            lock (_space.Sync) return propertyIds.Select(_space.Property).Where(p => p != null).ToArray();
        }

        UpdatePropertyResult[] IService.UpdateProperties(UpdatePropertyData[] props)
        {
            return Server.UpdateProperties(_space, props);
        }

        public PropertyDefinition[] GetPropertyDefinitions()
        {
            lock (_space.Sync) return _space.PropertyDefinitions.Select(d => new PropertyDefinition { Id = d.Key, Name = d.Value }).ToArray();
        }

        public PropertyDefinitionFull[] GetSpecificPropertyDefinitions(long[] definitionIds)
        {
            lock (_space.Sync)
                return definitionIds.Distinct().Where(_space.PropertyDefinitions.ContainsKey)
                    .Select(id => new PropertyDefinitionFull { Id = id, Name = _space.PropertyDefinitions[id] }).ToArray();
        }

        public void SubscribeForObjectProperties(long[] objectIds)
        {
            lock (_space.Sync) _objectIds.UnionWith(objectIds);
        }

        public void UnsubscribeForObjectProperties(long[] objectIds)
        {
            lock (_space.Sync) _objectIds.ExceptWith(objectIds);
        }

        public void SubscribeForProperties(long[] propertyIds)
        {
            lock (_space.Sync) _propertyIds.UnionWith(propertyIds);
        }

        public void UnsubscribeForProperties(long[] propertyIds)
        {
            lock (_space.Sync) _propertyIds.ExceptWith(propertyIds);
        }

        public string[] GetFullNamesFromIds(params long[] ids)
        {
            lock (_space.Sync) return ids.Select(_space.Object).Where(o => o != null).Select(_space.FullName).ToArray();
        }

        public ObjectInfoFull[] GetObjectsFromFullNames(params string[] fullNames)
        {
            lock (_space.Sync) return fullNames.Select(_space.FindObject).Where(o => o != null).ToArray();
        }

        /// <summary>One entry a name in each array: the object, or the property, the other null.</summary>
        public ObjectInfoFull[] GetObjectsOrPropertiesFromFullNames(string[] fullNames, out ObjectProperty[] properties)
        {
            lock (_space.Sync)
            {
                var objects = fullNames.Select(_space.FindObject).ToArray();
                properties = fullNames.Select((n, i) => objects[i] == null ? _space.FindProperty(n) : null).ToArray();
                return objects;
            }
        }

        public ObjectSubscribeInfo[] GetSubscribeInfo(string[] items)
        {
            lock (_space.Sync)
                return items.Select(n => new ObjectSubscribeInfo { ObjectId = (_space.FindObject(n) ?? _space.Object(_space.FindProperty(n)?.ObjectId ?? -1))?.ObjectId ?? -1 }).ToArray();
        }

        /// <summary>A property's name gives the property; an object's gives the properties of its subtree.</summary>
        public ObjectProperty[] GetFlatProperties(string[] items)
        {
            lock (_space.Sync)
                return items.SelectMany(n =>
                {
                    var o = _space.FindObject(n);
                    if (o != null)
                        return _space.Subtree(o.ObjectId).SelectMany(x => _space.PropertiesOf(x.ObjectId));
                    var p = _space.FindProperty(n);
                    return p != null ? new[] { p } : Enumerable.Empty<ObjectProperty>();
                }).ToArray();
        }

        public string GetAddressSpaceGuid()
        {
            return _space.Guid.ToString();
        }

        /// <summary>
        /// Full names of the properties under objectId whose names match the mask, GZip-packed: the
        /// count, then each name. dataTypeFilter is a VARTYPE (0: any); the stand-in has no access
        /// rights, so accessRightFilter passes everything.
        /// </summary>
        public byte[] Scan(long objectId, string filter, short dataTypeFilter, int accessRightFilter)
        {
            string[] names;
            lock (_space.Sync)
            {
                var mask = AddressSpace.Mask(string.IsNullOrEmpty(filter) ? "*" : filter);
                names = _space.Subtree(objectId).SelectMany(o => _space.PropertiesOf(o.ObjectId))
                    .Where(p => dataTypeFilter == 0 || Server.VarType(p.Value) == dataTypeFilter)
                    .Select(_space.FullName).Where(n => mask.IsMatch(n)).ToArray();
            }
            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, CompressionMode.Compress))
                using (var bw = new BinaryWriter(gz, Encoding.UTF8))
                {
                    bw.Write(names.Length);
                    foreach (var n in names) bw.Write(n);
                }
                return ms.ToArray();
            }
        }

        /// <summary>Calls this session back with the changed properties it subscribed to (by property or by object).</summary>
        public void Notify(IEnumerable<ObjectProperty> changed)
        {
            ObjectProperty[] mine;
            lock (_space.Sync)
                mine = changed.Where(p => _propertyIds.Contains(p.Id) || _objectIds.Contains(p.ObjectId)).ToArray();
            if (mine.Length == 0 || _coreCallback == null) return;
            try
            {
                _coreCallback.OnPropertiesChanged(new[] { mine });
            }
            catch (Exception ex)
            {
                Server.Log("Core: callback failed: " + ex.Message);
                LeaveCore();
            }
        }
    }
}
