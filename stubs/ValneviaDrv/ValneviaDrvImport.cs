// Stand-in for the native driver ValneviaDrv.dll behind Valnevia.OPC.Plugin.Om.ObroTia's imports (ValneviaDrvImport): keeps
// the objects and properties the host creates in it; a value written (SetDataEx) reaches the
// device at once and comes back through the data callback, as do the values of the properties
// prepared for polling (PrepareGroup) once the driver runs and has a callback. Each object's
// stored data is read through the object data handler when the driver starts and written back
// when it closes. It reports no self-diagnostics: no device hangs here. Callbacks come before
// the call that caused them returns. The callbacks are the host's Cdecl delegates, taken as
// Delegate (they are declared in Valnevia.OPC.Plugin.Om.ObroTia, which references this stand-in).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;

namespace Valnevia.OPC.Plugin.Om.ObroTia
{
    public static class ValneviaDrvImport
    {
        class DrvObject
        {
            public int Handle, Owner;
            public ObjectParam Param;
            public string Name;
            public readonly Dictionary<int, PropertyParam> Properties = new Dictionary<int, PropertyParam>();
            public object Data;
        }

        static readonly object _sync = new object();
        static readonly Dictionary<int, DrvObject> _objects = new Dictionary<int, DrvObject>();
        static readonly HashSet<int> _polled = new HashSet<int>();
        static Delegate _dataCallback, _getObjectHandle, _getObjectHandleForRef, _selfDiagnostic, _objectData;
        static bool _open, _running;

        /// <summary>Where the driver writes its debug logs, its id (the dispatcher's number) and whether formulas run in it.</summary>
        public static string DebugPath { get; private set; }
        public static int Id { get; private set; }

        public static void OpenEx1(string debugPath, int id, bool formulasInHost)
        {
            lock (_sync)
            {
                _objects.Clear();
                _polled.Clear();
                DebugPath = debugPath;
                Id = id;
                _open = true;
            }
        }

        public static void Close()
        {
            List<DrvObject> objects;
            lock (_sync)
            {
                objects = _objects.Values.Where(o => o.Data != null).ToList();
                _open = false;
                _running = false;
                _objects.Clear();
                _polled.Clear();
            }
            // The objects' data goes back to the host to be kept.
            foreach (var o in objects)
                ObjectData(o, true);
        }

        /// <summary>Reads (write = false) or writes an object's data through the host's handler; 0 done.</summary>
        static int ObjectData(DrvObject o, bool write)
        {
            var handler = _objectData;
            if (handler == null) return 1;
            var args = new object[] { o.Handle, write, o.Data };
            var result = (int)handler.DynamicInvoke(args);
            if (!write && result == 0) o.Data = args[2];
            return result;
        }

        public static void SetObjectDataHandler(Delegate handler) { _objectData = handler; }

        public static void SetGetObjectHandle(Delegate handler) { _getObjectHandle = handler; }

        public static void SetGetObjectHandleForRef(Delegate handler) { _getObjectHandleForRef = handler; }

        public static void SetSelfDiagnosticEventHandler(Delegate handler, int timeoutSeconds) { _selfDiagnostic = handler; }

        /// <summary>A callback set while the driver runs gets the values of the polled properties.</summary>
        public static void SetCallback(Delegate callback)
        {
            _dataCallback = callback;
            if (callback != null && _running) Report(Polled());
        }

        static List<PropertyParam> Polled()
        {
            lock (_sync)
                return _objects.Values.SelectMany(o => o.Properties.Values).Where(p => _polled.Contains(p.m_Handle)).ToList();
        }

        /// <summary>Creates object h under hOwner with its properties (an array of pointers to PropertyParam); 0 done, 1 not (driver closed, handle taken).</summary>
        public static int CreateObjectEx(int hOwner, int h, IntPtr objectParam, int propertyCount, IntPtr properties, string name)
        {
            var o = new DrvObject { Handle = h, Owner = hOwner, Name = name, Param = (ObjectParam)Marshal.PtrToStructure(objectParam, typeof(ObjectParam)) };
            for (var i = 0; i < propertyCount; i++)
            {
                var p = (PropertyParam)Marshal.PtrToStructure(Marshal.ReadIntPtr(properties, i * IntPtr.Size), typeof(PropertyParam));
                o.Properties[p.m_PropertyID] = p;
            }
            lock (_sync)
            {
                if (!_open || _objects.ContainsKey(h))
                    return 1;
                _objects[h] = o;
                return 0;
            }
        }

        /// <summary>Puts properties into the polling group; the driver reports their values when it runs.</summary>
        public static void PrepareGroup(ref int rate, int count, PrepareParam[] parameters)
        {
            var prepared = new List<PropertyParam>();
            lock (_sync)
                foreach (var pp in parameters.Take(count))
                {
                    var p = (PropertyParam)Marshal.PtrToStructure(pp.pProperty, typeof(PropertyParam));
                    DrvObject o;
                    if (!_objects.TryGetValue(pp.hObject, out o) || !o.Properties.ContainsKey(p.m_PropertyID)) continue;
                    _polled.Add(p.m_Handle);
                    prepared.Add(o.Properties[p.m_PropertyID]);
                }
            if (_running) Report(prepared);
        }

        /// <summary>Runs the driver: the objects' stored data is read first.</summary>
        public static void Start()
        {
            List<DrvObject> objects;
            lock (_sync)
            {
                _running = true;
                objects = _objects.Values.ToList();
            }
            foreach (var o in objects)
                ObjectData(o, false);
            Report(Polled());
        }

        /// <summary>Writes a property of an object to the device; 0 done, 1 unknown object or property.</summary>
        public static int SetDataEx(short objectType, int hObject, int propertyId, ref object value, double timestamp, short quality)
        {
            PropertyParam p;
            lock (_sync)
            {
                DrvObject o;
                if (!_open || !_objects.TryGetValue(hObject, out o) || !o.Properties.TryGetValue(propertyId, out p))
                    return 1;
                p.m_Value = value;
                p.m_Quality = quality;
                p.m_TimeStamp = timestamp;
                p.m_Updated = 1;
                o.Properties[propertyId] = p;
            }
            Report(new List<PropertyParam> { p });
            return 0;
        }

        /// <summary>Calls the data callback with one CallbackData a property.</summary>
        static void Report(List<PropertyParam> properties)
        {
            var callback = _dataCallback;
            if (callback == null || !_running || properties.Count == 0) return;
            {
                var size = Marshal.SizeOf(typeof(CallbackData));
                var items = properties.Select(p =>
                {
                    var ptr = Marshal.AllocCoTaskMem(size);
                    Marshal.StructureToPtr(new CallbackData
                    {
                        type = CallbackType.ctProperty,
                        h = p.m_Handle,
                        propertyParam = p,
                        flags = CallbackFlags.fValue | CallbackFlags.fUpdated | CallbackFlags.fCallback,
                    }, ptr, false);
                    return ptr;
                }).ToArray();
                var array = Marshal.AllocCoTaskMem(IntPtr.Size * items.Length);
                try
                {
                    Marshal.Copy(items, 0, array, items.Length);
                    callback.DynamicInvoke(items.Length, array);
                }
                finally
                {
                    foreach (var ptr in items)
                    {
                        Marshal.DestroyStructure(ptr, typeof(CallbackData));
                        Marshal.FreeCoTaskMem(ptr);
                    }
                    Marshal.FreeCoTaskMem(array);
                }
            }
        }
    }
}
