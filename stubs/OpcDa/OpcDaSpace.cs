// Stand-in for the address space of the OPC DA server ("VALNEVIA.OPCServerOm3"): one per process,
// shared by the OPCRuntime stand-in (which edits it) and the OpcServer stand-in (which reads it).
using System;
using System.Collections.Generic;
using System.Linq;

namespace OPC
{
    /// <summary>An object of the stand-in address space: its numeric id, item id and properties by dictionary id.</summary>
    public class OpcDaObject
    {
        public int Id;
        public string ItemId;
        public string Name;
        public int Type;
        public int UserId;
        public int Number;
        public OpcDaObject Parent;
        public readonly List<OpcDaObject> Children = new List<OpcDaObject>();
        public readonly Dictionary<int, object> Properties = new Dictionary<int, object>();
        public readonly Dictionary<int, DateTime> Timestamps = new Dictionary<int, DateTime>();
    }

    /// <summary>
    /// The tree of the stand-in OPC DA server. Property names (the last part of a property's item
    /// id) come from <see cref="PropertyNames"/>, the server's dictionary: id to name.
    /// </summary>
    public static class OpcDaSpace
    {
        public static readonly object Sync = new object();

        public static readonly Dictionary<int, string> PropertyNames = new Dictionary<int, string>();

        static readonly Dictionary<int, OpcDaObject> _byId = new Dictionary<int, OpcDaObject>();
        static readonly Dictionary<string, OpcDaObject> _byItemId = new Dictionary<string, OpcDaObject>(StringComparer.OrdinalIgnoreCase);
        static int _nextId;

        /// <summary>True while the drivers run (StopServer / StartServer).</summary>
        public static bool Running = true;

        /// <summary>The root (item id ""), parent of the systems.</summary>
        public static readonly OpcDaObject Root = new OpcDaObject { Id = 0, ItemId = string.Empty, Name = string.Empty };

        static OpcDaSpace()
        {
            _byId[0] = Root;
            _byItemId[string.Empty] = Root;
        }

        public static OpcDaObject Find(int id)
        {
            lock (Sync) { OpcDaObject o; return _byId.TryGetValue(id, out o) ? o : null; }
        }

        public static OpcDaObject Find(string itemId)
        {
            lock (Sync) { OpcDaObject o; return _byItemId.TryGetValue(itemId ?? string.Empty, out o) ? o : null; }
        }

        /// <summary>Adds a child; a name already taken under the parent gets the next free "_N" suffix.</summary>
        public static OpcDaObject Add(OpcDaObject parent, string name, int type, int userId, int number)
        {
            lock (Sync)
            {
                var unique = name;
                for (var i = 1; parent.Children.Any(c => string.Equals(c.Name, unique, StringComparison.OrdinalIgnoreCase)); i++)
                    unique = name + "_" + i;
                var o = new OpcDaObject { Id = ++_nextId, Name = unique, Type = type, UserId = userId, Number = number, Parent = parent };
                o.ItemId = parent == Root ? unique : parent.ItemId + "." + unique;
                parent.Children.Add(o);
                _byId[o.Id] = o;
                _byItemId[o.ItemId] = o;
                return o;
            }
        }

        public static void Remove(OpcDaObject o)
        {
            lock (Sync)
            {
                foreach (var c in o.Children.ToArray())
                    Remove(c);
                o.Parent?.Children.Remove(o);
                _byId.Remove(o.Id);
                _byItemId.Remove(o.ItemId);
            }
        }

        public static void Rename(OpcDaObject o, string name)
        {
            lock (Sync)
            {
                var all = new List<OpcDaObject>();
                Collect(o, all);
                foreach (var x in all) _byItemId.Remove(x.ItemId);
                o.Name = name;
                foreach (var x in all)
                {
                    x.ItemId = x.Parent == Root ? x.Name : x.Parent.ItemId + "." + x.Name;
                    _byItemId[x.ItemId] = x;
                }
            }
        }

        static void Collect(OpcDaObject o, List<OpcDaObject> all)
        {
            all.Add(o);
            foreach (var c in o.Children) Collect(c, all);
        }

        public static string PropertyName(int dicId)
        {
            lock (Sync) { string n; return PropertyNames.TryGetValue(dicId, out n) ? n : dicId.ToString(); }
        }

        public static int PropertyId(string name)
        {
            lock (Sync) { return PropertyNames.Where(p => string.Equals(p.Value, name, StringComparison.OrdinalIgnoreCase)).Select(p => p.Key).DefaultIfEmpty(-1).First(); }
        }

        /// <summary>Resolves "object.Property" to its object and dictionary id; false when either is unknown.</summary>
        public static bool FindProperty(string itemId, out OpcDaObject owner, out int dicId)
        {
            owner = null; dicId = -1;
            var dot = (itemId ?? string.Empty).LastIndexOf('.');
            if (dot < 0) return false;
            owner = Find(itemId.Substring(0, dot));
            if (owner == null) return false;
            dicId = PropertyId(itemId.Substring(dot + 1));
            lock (Sync) return dicId >= 0 && owner.Properties.ContainsKey(dicId);
        }

        /// <summary>Raised after a property got a value: its object and dictionary id.</summary>
        public static event Action<OpcDaObject, int> ValueChanged;

        /// <summary>Gives a property of an object its value (adding the property if it lacks it) and tells the groups.</summary>
        public static void SetValue(OpcDaObject o, int dicId, object value)
        {
            lock (Sync)
            {
                o.Properties[dicId] = value;
                o.Timestamps[dicId] = DateTime.Now;
            }
            ValueChanged?.Invoke(o, dicId);
        }

        /// <summary>Empties the tree (a new server).</summary>
        public static void Clear()
        {
            lock (Sync)
            {
                foreach (var c in Root.Children.ToArray()) Remove(c);
                PropertyNames.Clear();
                Running = true;
            }
        }
    }
}
