using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Valnevia.OPC.Core.Client.Core;
using Valnevia.OPC.Core.Service.Config;
using Thread.Utils;
using Valnevia.Wcf;

namespace Valnevia.OPC.Core.Client
{
    /// <summary>
    /// Callbacks run on pool threads and may run concurrently; PropertiesChanged handlers must be
    /// thread-safe.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CoreClient : BaseClient<ServiceClient, IService>, IServiceCallback
    {
        /// <summary>
        /// Максимальный размер пакета
        /// </summary>
        private const int MaxItemPackSize = 100000;

        /// <summary>
        /// 0 when no KeepAlive is running, 1 while one is; guards against overlapping timer ticks.
        /// </summary>
        private int _inPooling;

        private Timer _poolServiceTimer;

        /// <summary>
        /// Starts true, so Stop before Start returns 0 without calling the service.
        /// </summary>
        private volatile bool _stopped;

        /// <summary>
        /// Null until the first Init; later Inits send the stored id so the service can recognize
        /// the same client again.
        /// </summary>
        private Guid? _id;

        /// <summary>
        /// Создатель
        /// </summary>
        public CoreClient()
        {
            // The client counts as stopped until Start is called.
            _stopped = true;
        }

        /// <summary>
        /// Инициализация службы
        /// </summary>
        public Guid Init(string clientName, bool opcCompliance = false)
        {
            ClientInfo info = CreateClientInfo(clientName, opcCompliance);
            // The previous id, or null on first call, goes to the service and its reply replaces
            // it.
            _id = CallFunction(() => base.Channel.Init(info, _id));

            // Throws if the service returned null.
            return _id.Value;
        }

        /// <summary>
        /// Получить Guid рабочего пространства
        /// </summary>
        /// <returns>Guid рабочего пространства</returns>
        public string GetAddressSpaceGuid()
        {
            return CallFunction(() => base.Channel.GetAddressSpaceGuid());
        }

        /// <summary>
        /// Shared with ConfigClient so both clients report the same host, domain, user and version.
        /// </summary>
        public static ClientInfo CreateClientInfo(string clientName, bool opcCompliance = false)
        {
            ClientInfo info = new ClientInfo()
            {
                ComputerName = Dns.GetHostName(),
                DomainName = IPGlobalProperties.GetIPGlobalProperties().DomainName,
                UserName = Environment.UserDomainName + "\\" + Environment.UserName,
                ClientName = clientName,
                OPCCompliance = opcCompliance,
            };

            var ips = Dns.GetHostEntry(info.ComputerName).AddressList.Where(ip => !IPAddress.IsLoopback(ip));
            info.IPAddress = String.Join(";", ips.Select(a => a.ToString()));


            // GetEntryAssembly can return null, for example when hosted from unmanaged code; the
            // version then becomes empty.
            try
            {
                info.Version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
                info.Version = String.Empty;
            }

            return info;
        }

        /// <summary>
        /// Отключение от службы
        /// </summary>
        public void Disconnect()
        {
            // The flag is set under the base class lock so a reconnect in progress sees it.
            lock (_sync)
            {
                _doNotConnect = true;
            }

            // Stop the keep-alive first so no tick uses a channel that is being closed.
            if (_poolServiceTimer != null) _poolServiceTimer.Dispose();
            CallActionSilent(() =>
            {
                if (base.Channel != null)
                    base.Channel.Disconnect();
            });
        }

        /// <summary>
        /// Запуск основных процедур обработки данных
        /// </summary>
        /// <returns>Запущено всего плагинов</returns>
        public int Start()
        {
            // Marked as running before the call, so a later Stop sends Stop to the service even if
            // Start threw.
            _stopped = false;
            return CallFunction(() => base.Channel.Start());
        }

        /// <summary>
        /// Остановка основных процедур обработки данных
        /// </summary>
        /// <returns>Остановлено всего плагинов</returns>
        public int Stop()
        {
            // Repeated Stop calls do not reach the service; only the first after Start does.
            if (_stopped) return 0;
            _stopped = true;
            return CallFunction(() => base.Channel.Stop());
        }

        /// <summary>
        /// Получить узлы первого уровня
        /// </summary>
        /// <returns>Список узлов первого уровня</returns>
        public ObjectInfo[] GetRoots()
        {
            return CallFunction(() => base.Channel.GetRoots());
        }

        /// <summary>
        /// Получить информацию об элементах по идентификаторам
        /// </summary>
        /// <param name="ids">Набор идентификаторов</param>
        /// <returns>Набор объектов</returns>
        public ObjectInfo[] GetObjects(long[] ids)
        {
            // Object names are interned to share one string per distinct name across large trees;
            // a null array from the service would throw.
            return Intern(CallFunction(() => base.Channel.GetObjects(ids)));
        }

        /// <summary>
        /// Получить информацию о дочерних объектах
        /// </summary>
        /// <param name="ids">Набор родительских идентификаторов</param>
        /// <returns>Набор дочерних объектов</returns>
        public ObjectInfo[] GetChildren(long[] ids)
        {
            return Intern(CallFunction(() => base.Channel.GetChildren(ids)));
        }

        /// <summary>
        /// Получить родительские объекты
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        /// <returns>Набор родительских объектов</returns>
        public ObjectInfo[] GetParents(long id)
        {
            return Intern(CallFunction(() => base.Channel.GetParents(id)));
        }

        public PropertyDefinition[] GetPropertyDefinitions()
        {
            return CallFunction(() => base.Channel.GetPropertyDefinitions());
        }

        /// <summary>
        /// Получить определение свойства по идентификаторам
        /// </summary>
        /// <param name="definitionIds">Идентификаторы</param>
        /// <returns>Определение свойства</returns>
        public PropertyDefinitionFull[] GetSpecificPropertyDefinitions(params long[] definitionIds)
        {
            return CallFunction(() => base.Channel.GetSpecificPropertyDefinitions(definitionIds));
        }

        /// <summary>
        /// Получить свойства объекта
        /// </summary>
        /// <param name="objectId">Идентификатор объекта</param>
        /// <param name="types">Типы свойств, которые надо получить, если null, то выдается вся информация</param>
        /// <returns>Список свойств</returns>
        public ObjectProperty[] GetProperties(long objectId, long[] types = null)
        {
            return CallFunction(() => base.Channel.GetProperties(objectId, types));
        }

        /// <summary>
        /// Получить свойства объектов
        /// </summary>
        /// <param name="objectsIds">Идентификаторы объектов</param>
        /// <param name="types">Типы свойств, которые надо получить, если null, то выдается вся информация</param>
        /// <returns>Список свойств</returns>
        public ObjectProperty[] GetPropertiesEx(long[] objectsIds, long[] types = null)
        {
            return CallFunction(() => base.Channel.GetPropertiesEx(objectsIds, types));
        }

        /// <summary>
        /// Получить свойства по их идентификаторам
        /// </summary>
        /// <param name="propertyIds">Идентификаторы свойств</param>
        /// <returns>Свойства</returns>
        public ObjectProperty[] GetPropertiesEx1(long[] propertyIds)
        {
            return CallFunction(() => base.Channel.GetPropertiesEx1(propertyIds));
        }

        public UpdatePropertyResult[] UpdateProperties(UpdatePropertyData[] props)
        {
            // The extra argument 1 is passed to the base class call helper, unlike the other calls
            // here.
            return CallFunction(() => base.Channel.UpdateProperties(props), 1);
        }

        /// <summary>
        /// Подписаться на изменения свойств
        /// </summary>
        /// <param name="ids">Подписываемые объекты</param>
        public void Subscribe(params long[] ids)
        {
            CallAction(() => base.Channel.SubscribeForObjectProperties(ids));
        }

        /// <summary>
        /// Отписаться от изменения свойств
        /// </summary>
        /// <param name="ids">Отписываемые объекты</param>
        public void Unsubscribe(params long[] ids)
        {
            // The channel null check runs inside the call, so unsubscribing before any connect
            // sends nothing.
            CallAction(() =>
            {
                if (base.Channel != null)
                    base.Channel.UnsubscribeForObjectProperties(ids);
            });
        }

        /// <summary>
        /// Подписаться на изменения свойства
        /// </summary>
        /// <param name="ids">Подписываемые свойства</param>
        public void SubscribeProperties(params long[] ids)
        {
            CallAction(() => base.Channel.SubscribeForProperties(ids));
        }

        /// <summary>
        /// Получить полные имена объектов по идентификаторам
        /// </summary>
        /// <param name="ids">Идентификаторы</param>
        /// <returns>Получение имен</returns>
        public string[] GetFullNamesFromIds(params long[] ids)
        {
            return CallFunction(() => base.Channel.GetFullNamesFromIds(ids));
        }

        /// <summary>
        /// Отписаться от изменения свойств
        /// </summary>
        /// <param name="ids">Отписываемые свойства</param>
        public void UnsubscribeProperties(params long[] ids)
        {
            CallAction(() =>
            {
                if (base.Channel != null)
                    base.Channel.UnsubscribeForProperties(ids);
            });
        }

        /// <summary>
        /// Получить информацию об элементах по полным именам
        /// </summary>
        /// <param name="fullNames">Полные имена объектов</param>
        /// <returns>Информация об объектах</returns>
        public ObjectInfoFull[] GetObjectsFromFullNames(params string[] fullNames)
        {
            return CallFunction(() => base.Channel.GetObjectsFromFullNames(fullNames));
        }

        /// <summary>
        /// Получить информацию об элементах по полным именам. В случае, если был передан идентификатор свойства, происходит получения свойства.
        /// </summary>
        /// <param name="fullNames">Полные имена объектов</param>
        /// <param name="properties">Информация о свойствах</param>
        /// <returns>Информация об объектах</returns>
        public ObjectInfoFull[] GetObjectsOrPropertiesFromFullNames(string[] fullNames, out ObjectProperty[] properties)
        {
            // A lambda cannot assign an out parameter directly, so a local is captured and copied
            // out after the call.
            ObjectProperty[] props = null;
            ObjectInfoFull[] objInfos = CallFunction(() => base.Channel.GetObjectsOrPropertiesFromFullNames(out props, fullNames));
            properties = props;
            return objInfos;
        }

        /// <summary>
        /// Получить информацию о позиции объектов
        /// </summary>
        /// <param name="items">Полные имена объектов</param>
        /// <returns>Информация о состояния элементов</returns>
        public ObjectSubscribeInfo[] GetSubscribeInfo(params string[] items)
        {
            return CallFunction(() => base.Channel.GetSubscribeInfo(items));
        }

        /// <summary>
        /// Получить плоский вид объектов
        /// </summary>
        /// <param name="items">Полные имена объектов</param>
        /// <returns>Объекты</returns>
        public ObjectProperty[] GetFlatProperties(params string[] items)
        {
            // Пакетная передача списка сигналов, отправляется не больше чем 100000 элементов за раз
            if (items.Length <= MaxItemPackSize)
            {
                return CallFunction(() => base.Channel.GetFlatProperties(items));
            }

            // Если запрошено больше, чем максимальный размер пакета, необходимо разбить его на несколько более мелких пакетов
            var result = new System.Collections.Generic.List<ObjectProperty>();
            // Example: 250000 items are sent in packs of 100000, 100000 and 50000, and the results
            // are joined in order.
            var position = 0;
            while (position < items.Length)
            {
                // The last pack takes only what remains, so no pack goes past the end of the
                // array.
                var packSize = position + MaxItemPackSize <= items.Length ? MaxItemPackSize : (items.Length - position);
                // A fresh array per pack keeps each lambda bound to its own pack.
                var itemsPack = new string[packSize];
                Array.Copy(items, position, itemsPack, 0, packSize);
                result.AddRange(CallFunction(() => base.Channel.GetFlatProperties(itemsPack)));
                position += packSize;
            }

            return result.ToArray();
        }

        /// <summary>
        /// Сканировать адресное пространство, производит выборку по фильтру и маске
        /// </summary>
        /// <param name="id">Идентификатор объекта сканирования</param>
        /// <param name="filter">Маска поиска</param>
        /// <param name="dataTypeFilter">Фильтр по типу данных</param>
        /// <param name="accessRightFilter">Фильтр по правам доступа</param>
        /// <returns>Полные имена объектов</returns>
        public string[] Scan(long id, string filter, short dataTypeFilter, int accessRightFilter)
        {
            // The service returns a GZip stream holding an Int32 count followed by that many
            // length-prefixed UTF-8 strings.
            byte[] compressedIds = CallFunction(() => base.Channel.Scan(id, filter, dataTypeFilter, accessRightFilter));

            // Данные передаются в сжатом поточном виде
            if (compressedIds.Length == 0)
                return new string[0];

            var rv = new System.Collections.Generic.List<string>();

            using (var ms = new MemoryStream(compressedIds))
            {
                using (GZipStream compressionStream = new GZipStream(ms, CompressionMode.Decompress))
                {
                    using (BinaryReader br = new BinaryReader(compressionStream, Encoding.UTF8))
                    {
                        // The count comes from the stream; a stream shorter than it says makes
                        // ReadString throw.
                        var length = br.ReadInt32();
                        for (var i = 0; i < length; i++)
                        {
                            rv.Add(br.ReadString());
                        }
                    }
                }
            }

            return rv.ToArray();
        }

        /// <summary>
        /// Зарегистрирован ли клиент
        /// </summary>
        public Guid? Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// The subscription is made before the timer, so a failed subscription rethrows and no
        /// keep-alive starts.
        /// </summary>
        protected override void AfterConnect()
        {
            base.AfterConnect();

            try
            {
                CallAction(() => base.Channel.Subscribe());
                lock (_sync)
                {
                    if (_poolServiceTimer != null) _poolServiceTimer.Dispose();
                    // Both first call and period are 60 s; the old timer is replaced under the
                    // lock so reconnects never leave two running.
                    _poolServiceTimer = new Timer(PoolServiceTimerProc, this, 60000, 60000);
                }
            }
            catch
            {
                throw;
            }
        }

        protected override string ContractAddress()
        {
            // The core service lives at the base address itself, with no contract suffix.
            return string.Empty;
        }

        protected override string BaseAddress()
        {
            return "/Core";
        }

        protected override ServiceClient CreateChannel()
        {
            // The InstanceContext routes duplex callbacks to this object's IServiceCallback
            // methods.
            return new ServiceClient(new InstanceContext(this), ConfigureTcpBindingForPolling(new NetTcpBinding()), new EndpointAddress(ServiceAddress + ContractAddress()));
        }

        private ObjectInfo[] Intern(ObjectInfo[] objectInfo)
        {
            foreach (ObjectInfo i in objectInfo)
            {
                // Names are interned in place, so the objects in the returned array are the ones
                // changed.
                i.Name = string.Intern(i.Name);
            }
            return objectInfo;
        }

        private void PoolServiceTimerProc(object state)
        {
            // Only one KeepAlive may run at a time; an overlapping tick skips its turn.
            if (Interlocked.CompareExchange(ref _inPooling, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // Errors are ignored so a lost connection does not crash the timer thread.
                CallAction(() => base.Channel.KeepAlive());
            }
            catch
            {
            }

            // Reset after every attempt, successful or not, so the next tick can retry.
            Interlocked.CompareExchange(ref _inPooling, 0, 1);
        }

        public event EventHandler<PropertiesChangedEventArgs> PropertiesChanged;

        #region  Пришедшие от службы события

        void IServiceCallback.OnPropertiesChanged(ObjectProperty[][] callbacks)
        {
            if ((this.PropertiesChanged != null))
            {
                // The service sends batches of property changes; each batch is raised as its own
                // event, in the order received.
                foreach (var callback in callbacks)
                {
                    PropertiesChangedEventArgs e = new PropertiesChangedEventArgs(callback);
                    this.PropertiesChanged.Raise(this, e);
                }
            }
        }
        #endregion
    }
}
