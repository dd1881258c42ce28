// Stand-in for the OPC core service host: Core at net.tcp://host:port/Core, Config at /Core/Config,
// with the binding the clients of Valnevia.OPC.Core.Client configure (Valnevia.Wcf BaseClient.ConfigureTcpBindingForPolling).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Service;
using Valnevia.OPC.Core.Service.Config;
using ClientConfig = Valnevia.OPC.Core.Client.Config.IServiceConfig;

namespace OpcCoreService
{
    public class Server : IDisposable
    {
        /// <summary>The one address space of this process.</summary>
        public static AddressSpace Space = new AddressSpace();

        public static bool Verbose;

        readonly ServiceHost _host;

        public Server(string host, int port)
        {
            var baseAddress = string.Format("net.tcp://{0}:{1}/Core", host, port);
            // One binding for both endpoints: Mono shares a listener only between them.
            var binding = Binding();
            _host = new ServiceHost(typeof(Session));
            _host.AddServiceEndpoint(typeof(IService), binding, baseAddress);
            var config = _host.AddServiceEndpoint(typeof(IServiceConfig), binding, baseAddress + "/Config");
            AddClientKnownTypes(config.Contract);
        }

        public void Open()
        {
            _host.Open();
        }

        public void Dispose()
        {
            try { _host.Close(TimeSpan.FromSeconds(2)); } catch { _host.Abort(); }
        }

        /// <summary>
        /// The binding of Valnevia.Wcf's ConfigureTcpBindingForPolling. Mono has no reliable session
        /// (NetTcpBinding.ReliableSession is null there), so there it is left out.
        /// </summary>
        public static NetTcpBinding Binding()
        {
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxBufferSize = int.MaxValue,
                MaxBufferPoolSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                OpenTimeout = TimeSpan.FromMinutes(1),
                CloseTimeout = TimeSpan.FromMinutes(1),
                ReceiveTimeout = TimeSpan.FromMinutes(2),
                SendTimeout = TimeSpan.FromMinutes(2),
            };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            if (binding.ReliableSession != null)
            {
                binding.ReliableSession.Enabled = true;
                binding.ReliableSession.InactivityTimeout = TimeSpan.FromMinutes(2);
                binding.ReliableSession.Ordered = false;
            }
            return binding;
        }

        /// <summary>
        /// Valnevia.OPC.Core.Service names no known types for its object-typed payloads; the client's contract (Valnevia.OPC.Core.Client) does,
        /// on the same operations: the service takes them from there.
        /// </summary>
        static void AddClientKnownTypes(ContractDescription contract)
        {
            foreach (var method in typeof(ClientConfig).GetMethods())
            {
                var op = contract.Operations.Find(method.Name);
                if (op == null) continue;
                foreach (var a in method.GetCustomAttributes<ServiceKnownTypeAttribute>())
                    if (a.Type != null && !op.KnownTypes.Contains(a.Type))
                        op.KnownTypes.Add(a.Type);
            }
        }

        public static void Log(string text)
        {
            if (Verbose) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
        }

        /// <summary>The parents of an object, nearest first.</summary>
        public static IEnumerable<ObjectInfoFull> Parents(AddressSpace space, long id)
        {
            var o = space.Object(id);
            while (o != null && (o = space.Object(o.ParentId)) != null)
                yield return o;
        }

        /// <summary>
        /// Writes values, then calls back the runtime sessions subscribed to what changed. Callbacks
        /// go out before the reply: Mono's duplex channel takes a client's next request for the
        /// answer of a callback sent meanwhile.
        /// </summary>
        public static UpdatePropertyResult[] UpdateProperties(AddressSpace space, UpdatePropertyData[] updates)
        {
            var changed = new List<ObjectProperty>();
            UpdatePropertyResult[] results;
            Session[] sessions;
            lock (space.Sync)
            {
                results = updates.Select(u => space.SetValue(u, changed)).ToArray();
                sessions = space.CoreSessions.ToArray();
            }
            Log("UpdateProperties: " + changed.Count + " changed");
            if (changed.Count > 0)
            {
                var copy = changed.Select(p => new ObjectProperty { Id = p.Id, ObjectId = p.ObjectId, DefinitionId = p.DefinitionId, Value = p.Value, Timestamp = p.Timestamp, Quality = p.Quality }).ToArray();
                foreach (var s in sessions) s.Notify(copy);
            }
            return results;
        }

        public static void ToConfigSessions(AddressSpace space, Action<IServiceConfigCallback> call)
        {
            Session[] sessions;
            lock (space.Sync) sessions = space.ConfigSessions.ToArray();
            foreach (var s in sessions) s.CallBack(call);
        }

        /// <summary>The VARTYPE of a value (VT_BOOL 11, VT_UI1 17, VT_I2 2, VT_I4 3, VT_R4 4, VT_R8 5, VT_BSTR 8, VT_DATE 7, arrays VT_ARRAY|type), 0 for none.</summary>
        public static short VarType(object value)
        {
            if (value == null) return 0;
            if (value is Array a) return (short)(0x2000 | VarType(Activator.CreateInstance(a.GetType().GetElementType())));
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Boolean: return 11;
                case TypeCode.Byte: return 17;
                case TypeCode.SByte: return 16;
                case TypeCode.Int16: return 2;
                case TypeCode.UInt16: return 18;
                case TypeCode.Int32: return 3;
                case TypeCode.UInt32: return 19;
                case TypeCode.Int64: return 20;
                case TypeCode.UInt64: return 21;
                case TypeCode.Single: return 4;
                case TypeCode.Double: return 5;
                case TypeCode.DateTime: return 7;
                case TypeCode.String: return 8;
                default: return 12;
            }
        }
    }
}
