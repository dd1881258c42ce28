// Stand-in for the OPC core service's address space: the objects and properties the clients give
// it (through IServiceConfig) and read and write (through IService), with the sessions that want
// to hear of changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Valnevia.OPC.Core;

namespace OpcCoreService
{
    public class AddressSpace
    {
        public readonly object Sync = new object();

        /// <summary>Object types and property types by id: the service's dictionary.</summary>
        public readonly Dictionary<long, string> ObjectDefinitions = new Dictionary<long, string>();
        public readonly Dictionary<long, string> PropertyDefinitions = new Dictionary<long, string>();

        readonly Dictionary<long, ObjectInfoFull> _objects = new Dictionary<long, ObjectInfoFull>();
        readonly Dictionary<long, ObjectProperty> _properties = new Dictionary<long, ObjectProperty>();
        long _nextObjectId, _nextPropertyId, _nextOperationId;

        public readonly Guid Guid = Guid.NewGuid();

        public readonly List<Session> ConfigSessions = new List<Session>();
        public readonly List<Session> CoreSessions = new List<Session>();

        /// <summary>Sessions that called Start and not yet Stop.</summary>
        public int Started;

        /// <summary>Reads a dictionary file: lines "object;id;name" and "property;id;name".</summary>
        public void LoadDictionary(string path)
        {
            foreach (var line in File.ReadAllLines(path))
            {
                var parts = line.Split(';');
                if (parts.Length != 3) continue;
                var target = parts[0].Trim().Equals("object", StringComparison.OrdinalIgnoreCase) ? ObjectDefinitions : PropertyDefinitions;
                target[long.Parse(parts[1].Trim())] = parts[2].Trim();
            }
        }

        public ObjectInfoFull Object(long id)
        {
            ObjectInfoFull o;
            return _objects.TryGetValue(id, out o) ? o : null;
        }

        public ObjectProperty Property(long id)
        {
            ObjectProperty p;
            return _properties.TryGetValue(id, out p) ? p : null;
        }

        public IEnumerable<ObjectInfoFull> Children(long parentId)
        {
            return _objects.Values.Where(o => o.ParentId == parentId).OrderBy(o => o.ObjectId);
        }

        public IEnumerable<ObjectInfoFull> Subtree(long id)
        {
            var o = Object(id);
            if (o == null) yield break;
            yield return o;
            foreach (var c in Children(id).ToArray())
                foreach (var x in Subtree(c.ObjectId))
                    yield return x;
        }

        public IEnumerable<ObjectProperty> PropertiesOf(long objectId)
        {
            return _properties.Values.Where(p => p.ObjectId == objectId).OrderBy(p => p.Id);
        }

        /// <summary>Names from the root down, joined by '.'.</summary>
        public string FullName(ObjectInfoFull o)
        {
            var parent = Object(o.ParentId);
            return parent == null ? o.Name : FullName(parent) + "." + o.Name;
        }

        public string FullName(ObjectProperty p)
        {
            return FullName(Object(p.ObjectId)) + "." + PropertyDefinitions[p.DefinitionId];
        }

        public ObjectInfoFull FindObject(string fullName)
        {
            return _objects.Values.FirstOrDefault(o => string.Equals(FullName(o), fullName, StringComparison.OrdinalIgnoreCase));
        }

        public ObjectProperty FindProperty(string fullName)
        {
            var dot = (fullName ?? string.Empty).LastIndexOf('.');
            if (dot < 0) return null;
            var owner = FindObject(fullName.Substring(0, dot));
            if (owner == null) return null;
            var name = fullName.Substring(dot + 1);
            return PropertiesOf(owner.ObjectId).FirstOrDefault(p => string.Equals(PropertyDefinitions[p.DefinitionId], name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds an object under parentId (-1: a root); a name taken under the parent gives the existing object.</summary>
        public UpdateObjectResult AddObject(long parentId, NewObjectData data, bool check)
        {
            if (parentId != -1 && Object(parentId) == null)
                return new UpdateObjectResult { ObjectId = parentId, Result = OperationResult.UnknownIdentity };
            if (!ObjectDefinitions.ContainsKey(data.DefinitionId))
                return new UpdateObjectResult { ObjectId = -1, Result = OperationResult.UnknownIdentity };
            if (string.IsNullOrEmpty(data.Name) || data.Name.Contains("."))
                return new UpdateObjectResult { ObjectId = -1, Result = OperationResult.WrongValue };
            var existing = Children(parentId).FirstOrDefault(c => string.Equals(c.Name, data.Name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                return new UpdateObjectResult { ObjectId = existing.ObjectId, Result = OperationResult.SuccessExistsAlready };
            if (check)
                return new UpdateObjectResult { ObjectId = -1, Result = OperationResult.Success };
            var o = new ObjectInfoFull { ObjectId = ++_nextObjectId, Name = data.Name, DefinitionId = data.DefinitionId, ParentId = parentId };
            _objects[o.ObjectId] = o;
            return new UpdateObjectResult { ObjectId = o.ObjectId, Result = OperationResult.Success };
        }

        public UpdatePropertyResult AddProperty(long objectId, long typeId, bool check)
        {
            if (Object(objectId) == null || !PropertyDefinitions.ContainsKey(typeId))
                return new UpdatePropertyResult { Id = -1, Result = OperationResult.UnknownIdentity };
            var existing = PropertiesOf(objectId).FirstOrDefault(p => p.DefinitionId == typeId);
            if (existing != null)
                return new UpdatePropertyResult { Id = existing.Id, Result = OperationResult.SuccessExistsAlready };
            if (check)
                return new UpdatePropertyResult { Id = -1, Result = OperationResult.Success };
            var prop = new ObjectProperty { Id = ++_nextPropertyId, ObjectId = objectId, DefinitionId = typeId, Timestamp = DateTime.Now, Quality = QualityBad };
            _properties[prop.Id] = prop;
            return new UpdatePropertyResult { Id = prop.Id, Result = OperationResult.Success };
        }

        /// <summary>OPC DA qualities: 192 good, 0 bad (no value yet).</summary>
        public const short QualityGood = 192, QualityBad = 0;

        public UpdatePropertyResult SetValue(UpdatePropertyData data, List<ObjectProperty> changed)
        {
            var prop = Property(data.Id);
            if (prop == null)
                return new UpdatePropertyResult { Id = data.Id, Result = OperationResult.UnknownIdentity };
            prop.Value = data.Value;
            prop.Timestamp = DateTime.Now;
            prop.Quality = QualityGood;
            changed.Add(prop);
            return new UpdatePropertyResult { Id = data.Id, Result = OperationResult.Success };
        }

        /// <summary>Removes an object with its subtree and their properties; gives the removed properties.</summary>
        public List<ObjectProperty> RemoveObject(long id)
        {
            var removed = new List<ObjectProperty>();
            foreach (var o in Subtree(id).ToArray())
            {
                foreach (var p in PropertiesOf(o.ObjectId).ToArray())
                {
                    _properties.Remove(p.Id);
                    removed.Add(p);
                }
                _objects.Remove(o.ObjectId);
            }
            return removed;
        }

        public void RemoveProperty(long id)
        {
            _properties.Remove(id);
        }

        public IEnumerable<ObjectInfoFull> Roots()
        {
            return Children(-1);
        }

        public long NextOperationId()
        {
            return ++_nextOperationId;
        }

        /// <summary>The '*' and '?' mask of Scan and DeleteObjectsByMask as a regular expression (masks of DeleteObjectsByMask are one already).</summary>
        public static Regex Mask(string mask)
        {
            return new Regex("^" + Regex.Escape(mask ?? "*").Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
        }
    }
}
