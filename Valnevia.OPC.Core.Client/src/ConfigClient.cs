using System;
using System.ServiceModel;
using System.Threading;
using Valnevia.OPC.Core.Client.Config;
using Valnevia.OPC.Core.Searching;
using Valnevia.OPC.Core.Service.Config;
using Thread.Utils;
using Valnevia.Wcf;
using IServiceConfig = Valnevia.OPC.Core.Client.Config.IServiceConfig;
using IServiceConfigCallback = Valnevia.OPC.Core.Client.Config.IServiceConfigCallback;

namespace Valnevia.OPC.Core.Client
{
    /// <summary>
    /// Callbacks are not marshalled to a UI context and may run on several threads at once, so
    /// event handlers must do their own thread switching and locking.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ConfigClient : BaseClient<ServiceConfigClient, IServiceConfig>, IServiceConfigCallback
    {
        /// <summary>
        /// Reentrancy flag for the keep-alive timer: 0 when idle, 1 while a KeepAlive call is in
        /// flight; changed only through Interlocked.
        /// </summary>
        private int _inPooling;

        /// <summary>
        /// Recreated on every successful connect and disposed on Disconnect; a callback already
        /// running may still finish after disposal.
        /// </summary>
        private Timer _poolServiceTimer;

        /// <summary>
        /// Holds the info sent by the last SetClientInfo call; it is stored before the service
        /// call, so it is set even if that call throws.
        /// </summary>
        private ClientInfo _clientInfo;

        public event EventHandler<ParametersChangedEventArgs> ParametersChanged;

        public event EventHandler<ObjectsUpdatedEventArgs> ObjectsUpdated;

        public event EventHandler<ObjectsEventArgs> ObjectsAdded;

        public event EventHandler<IdsEventArgs> ObjectsDeleted;

        public event EventHandler<IdsEventArgs> ChildrenListReseted;

        public event EventHandler<PropertiesEventArgs> PropertiesAdded;

        public event EventHandler<PropertiesEventArgs> PropertiesDeleted;

        public event EventHandler<OperationStateEventArgs> OperationsStateChanged;

        public event EventHandler<EventArgs> AddressSpaceTotallyChanged;

        public event EventHandler<AddressSpaceEventArgs> AddressSpaceTotallyChangesStarted;

        public event EventHandler<PropertySearchResultEventArgs> PropertySearchCompleted;

        public ConfigClient()
        {
        }

        /// <summary>
        /// Установка параметров клиента
        /// </summary>
        /// <param name="clientName">Имя клиента</param>
        public void SetClientInfo(string clientName, Guid clientId)
        {
            // The same host, user and version data as the core client registration, built by the
            // shared static helper.
            ClientInfo info = CoreClient.CreateClientInfo(clientName);
            _clientInfo = info;
            // The local copy is captured by the lambda, so a later SetClientInfo cannot change
            // what a retried call sends.
            CallAction(() => base.Channel.SetClientInfo(info, clientId));
        }

        /// <summary>
        /// Отключение от службы
        /// </summary>
        public void Disconnect()
        {
            // Setting the flag under the base class lock keeps a concurrent reconnect from racing
            // with the disconnect.
            lock (_sync)
            {
                _doNotConnect = true;
            }

            // The timer is stopped before the service is told, so no KeepAlive is started against
            // a channel that is closing.
            if (_poolServiceTimer != null) _poolServiceTimer.Dispose();
            // Errors are swallowed here; a lost or faulted connection still counts as
            // disconnected.
            CallActionSilent(() =>
            {
                // The channel may never have been created if the client never connected.
                if (base.Channel != null)
                    base.Channel.Disconnect();
            });
        }

        /// <summary>
        /// Копирование узлов
        /// </summary>
        /// <param name="sourceId">Источник копирования</param>
        /// <param name="targetId">Цель копирования</param>
        /// <param name="withChildren">Надо ли копить дочерние узлы</param>
        /// <param name="count">Число копирований</param>
        /// <returns>Если null, то операция закончена успешно, в противном случае заполнен OperationState</returns>
        public OperationState CopyObject(long sourceId, long targetId, bool withChildren, int count)
        {
            // Per the existing summary, a null result means the copy finished at once; otherwise
            // the returned state tracks a long-running operation.
            return CallFunction<OperationState>(() => base.Channel.CopyObject(sourceId, targetId, withChildren, count));
        }

        /// <summary>
        /// Перемещение объекта
        /// </summary>
        /// <param name="sourceId">Исходный объект</param>
        /// <param name="targetId">Цель перемещения</param>
        /// <returns>Результат операции</returns>
        public UpdateObjectResult MoveObject(long sourceId, long targetId)
        {
            return CallFunction(() => base.Channel.MoveObject(sourceId, targetId));
        }

        /// <summary>
        /// Экспорт объекта в XML
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        /// <returns>Объект состояния</returns>
        public OperationState ExportToXML(long id)
        {
            return CallFunction(() => base.Channel.ExportToXML(id));
        }

        /// <summary>
        /// Импорт объекта из XML
        /// </summary>
        public OperationState ImportFromXML(long id, int? startNumber, int count, long fileId, string originalFileName, AddMode mode)
        {
            return CallFunction(() => base.Channel.ImportFromXML(id, startNumber, count, fileId, originalFileName, mode));
        }

        /// <summary>
        /// Обновление свойств параметров
        /// </summary>
        /// <param name="updates">Массив обновляемых параметров и свойств</param>
        /// <returns>Массив обновленных параметров</returns>
        public UpdateParameterResult[] UpdateParameters(UpdateParameter[] updates)
        {
            return CallFunction(() => base.Channel.UpdateParameters(updates));
        }

        /// <summary>
        /// Returns recent values of one parameter as untyped objects; callers must know the
        /// parameter's data type to cast them.
        /// </summary>
        public object[] GetParameterRecentValues(ParameterIdentity parameter)
        {
            return CallFunction(() => base.Channel.GetParameterRecentValues(parameter));
        }

        /// <summary>
        /// Обновление объектов
        /// </summary>
        /// <param name="updates">Объекты</param>
        /// <returns>Результат</returns>
        public UpdateObjectResult[] UpdateObjects(UpdateObjectData[] updates)
        {
            return CallFunction(() => base.Channel.UpdateObjects(updates));
        }

        /// <summary>
        /// The extra argument 1 is passed to the base class call helper, unlike the other calls
        /// here; its effect is defined there.
        /// </summary>
        public UpdatePropertyResult[] UpdateProperties(UpdatePropertyData[] props)
        {
            return CallFunction(() => base.Channel.UpdateProperties(props), 1);
        }


        /// <summary>
        /// Получить определение объекта по идентификаторам определения
        /// </summary>
        /// <param name="definitionIds">Идентификаторы определения</param>
        /// <returns>Определение объекта</returns>
        public ObjectDefinitionFull[] GetObjectDefinitions(long[] definitionIds)
        {
            return CallFunction(() => base.Channel.GetObjectDefinitions(definitionIds));
        }

        /// <summary>
        /// Получить список плагинов
        /// </summary>
        /// <returns>Список плагинов</returns>
        public PluginInfo[] GetPlugins()
        {
            return CallFunction(() => base.Channel.GetPlugins());
        }

        /// <summary>
        /// Получить список параметров
        /// </summary>
        /// <param name="pluginId">Плагин, 0 - внутренние параметры</param>
        /// <returns>Набор параметров</returns>
        public Parameter[] GetParameters(int pluginId)
        {
            return CallFunction(() => base.Channel.GetParameters(pluginId));
        }

        /// <summary>
        /// Получить узлы первого уровня
        /// </summary>
        /// <returns>Список узлов первого уровня</returns>
        public ObjectInfoFull[] GetRoots()
        {
            return CallFunction(() => base.Channel.RootObjects());
        }

        /// <summary>
        /// Получить информацию об элементах по идентификаторам
        /// </summary>
        /// <param name="ids">Набор идентификаторов</param>
        /// <returns>Набор объектов</returns>
        public ObjectInfoFull[] GetObjects(long[] ids)
        {
            return CallFunction(() => base.Channel.GetObjects(ids));
        }

        /// <summary>
        /// Получить информацию о дочерних объектах
        /// </summary>
        /// <param name="ids">Набор родительских идентификаторов</param>
        /// <returns>Набор дочерних объектов</returns>
        public ObjectInfoFull[] GetChildren(long[] ids)
        {
            return CallFunction(() => base.Channel.GetChildren(ids));
        }

        /// <summary>
        /// Получить родительские объекты
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        /// <returns>Набор родительских объектов</returns>
        public ObjectInfoFull[] GetParents(long id)
        {
            return CallFunction(() => base.Channel.GetParents(id));
        }

        /// <summary>
        /// Получить входящие ссылки
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        public ObjectInfoFull[] GetIncomingLinks(long id)
        {
            return CallFunction(() => base.Channel.GetIncomingLinks(id));
        }

        /// <summary>
        /// Returns the definition ids of child object types allowed under objects of the given
        /// definition.
        /// </summary>
        public long[] GetObjectSupportedChildrenTypes(long definitionId)
        {
            return CallFunction(() => base.Channel.GetObjectSupportedChildrenTypes(definitionId));
        }

        /// <summary>
        /// Поддерживаемые объектом типы свойств
        /// </summary>
        /// <param name="definitionId">Идентификатор типа объекта</param>
        public long[] GetObjectSupportedPropertiesTypes(long definitionId)
        {
            return CallFunction(() => base.Channel.GetObjectSupportedPropertiesTypes(definitionId));
        }

        /// <summary>
        /// Takes object ids rather than a definition id, so one call covers objects of mixed types.
        /// </summary>
        public long[] GetAllObjectSupportedPropertiesTypes(long[] objectIds)
        {
            return CallFunction(() => base.Channel.GetAllObjectSupportedPropertiesTypes(objectIds));
        }


        /// <summary>
        /// Может ли быть добавленны объекты
        /// </summary>
        /// <param name="objectId">Идентификатор объекта</param>
        /// <param name="objects">Указание на добавляемые объекты</param>
        /// <returns>Результат проверки каждого объекта</returns>
        public UpdateObjectResult[] CanAddObjects(long objectId, params NewObjectData[] objects)
        {
            return CallFunction(() => base.Channel.CanAddObjects(objectId, objects));
        }

        /// <summary>
        /// Может ли быть добавленны свойства
        /// </summary>
        /// <param name="objectIds">Объекты</param>
        /// <param name="propertyTypeIds">Свойства</param>
        /// <returns>Результат проверки каждого свойства</returns>
        public UpdatePropertyResult[] CanAddProperties(long[] objectIds, params long[] propertyTypeIds)
        {
            return CallFunction(() => base.Channel.CanAddProperties(objectIds, propertyTypeIds));
        }

        /// <summary>
        /// Удалить объекты из configdb
        /// </summary>
        /// <param name="objectIds">Идентификаторы объектов</param>
        /// <returns>Результаты удаления</returns>
        public UpdateObjectResult[] DeleteObjects(params long[] objectIds)
        {
            return CallFunction(() => base.Channel.DeleteObjects(objectIds));
        }

        /// <summary>
        /// Удалить объекты по маске
        /// </summary>
        /// <param name="maskRegExp">Маска</param>
        /// <param name="objectIds">Родительские объекты, объекты, дочерние от которого будут проверяться (объекты тоже проверяются)</param>
        public OperationState DeleteObjectsByMask(string maskRegExp, params long[] objectIds)
        {
            return CallFunction(() => base.Channel.DeleteObjectsByMask(maskRegExp, objectIds));
        }


        /// <summary>
        /// Удаление объектов из списка объектов файла
        /// </summary>
        /// <param name="rootIds">Объекты, дочерние от которых будут проверятся</param>
        /// <param name="fileId">Идентификатор загруженного файла</param>
        /// <returns>Состояние операции</returns>
        public OperationState DeleteObjectsByListFromFile(long[] rootIds, long fileId)
        {
            return CallFunction(() => base.Channel.DeleteObjectsByListFromFile(rootIds, fileId));
        }

        /// <summary>
        /// Удалить свойства из configdb
        /// </summary>
        /// <param name="propertyIds">Идентификаторы свойств</param>
        /// <returns>Результаты удаления</returns>
        public UpdatePropertyResult[] DeleteProperties(params long[] propertyIds)
        {
            return CallFunction(() => base.Channel.DeleteProperties(propertyIds));
        }

        /// <summary>
        /// Удалить свойства из конфигурации
        /// </summary>
        /// <param name="objectIds">Объекты</param>
        /// <param name="propertyTypeIds">Типы свойств</param>
        /// <returns>Результаты удаления</returns>
        public UpdatePropertyResult[] DeletePropertiesEx(long[] objectIds, params long[] propertyTypeIds)
        {
            return CallFunction(() => base.Channel.DeletePropertiesEx(objectIds, propertyTypeIds));
        }

        /// <summary>
        /// Добавить свойства
        /// </summary>
        /// <param name="objectIds">Объекты</param>
        /// <param name="propertyTypeIds">Типы свойств</param>
        /// <returns>Результат добавления свойств</returns>
        public UpdatePropertyResult[] AddProperties(long[] objectIds, params long[] propertyTypeIds)
        {
            return CallFunction(() => base.Channel.AddProperties(objectIds, propertyTypeIds));
        }

        /// <summary>
        /// Добавить все свойства
        /// </summary>
        /// <param name="objectIds">Объекты</param>
        /// <returns>Результаты операций</returns>
        public UpdatePropertyResult[] AddAllProperties(params long[] objectIds)
        {
            return CallFunction(() => base.Channel.AddAllProperties(objectIds));
        }

        /// <summary>
        /// Рекурсивное добавление свойств
        /// </summary>
        /// <param name="objectIds">Объекты</param>
        /// <param name="propertyTypeIds">Свойства</param>
        /// <returns>Состояние операции</returns>
        public OperationState AddPropertiesRecursively(long[] objectIds, params long[] propertyTypeIds)
        {
            return CallFunction(() => base.Channel.AddPropertiesRecursively(objectIds, propertyTypeIds));
        }

        /// <summary>
        /// Установка значений свойств по умолчанию
        /// </summary>
        /// <param name="objectIds">Объекты</param>
        /// <param name="propertyTypeIds">Типы свойств</param>
        /// <param name="useValues">Устанавливать значения</param>
        /// <param name="useSettings">Устанавливать дополнительные параметры</param>
        /// <returns>Список результатов</returns>
        public UpdatePropertyResult[] SetDefaultPropertyValues(long[] objectIds, long[] propertyTypeIds, bool useValues, bool useSettings)
        {
            return CallFunction(() => base.Channel.SetDefaultPropertyValues(objectIds, propertyTypeIds, useValues, useSettings));
        }

        /// <summary>
        /// Установка значений свойств по умолчанию с рекурсией
        /// </summary>
        /// <param name="objectIds">Объекты</param>
        /// <param name="propertyTypeIds">Типы свойств</param>
        /// <param name="useValues">Устанавливать значения</param>
        /// <param name="useSettings">Устанавливать дополнительные параметры</param>
        /// <returns>Список результатов</returns>
        public OperationState SetDefaultPropertyValuesRecursively(long[] objectIds, long[] propertyTypeIds, bool useValues, bool useSettings)
        {
            return CallFunction(() => base.Channel.SetDefaultPropertyValuesRecursively(objectIds, propertyTypeIds, useValues, useSettings));
        }

        /// <summary>
        /// Добавить объекты
        /// </summary>
        /// <param name="objectId">Идентификатор объекта добавления</param>
        /// <param name="objects">Указание на добавляемые объекты</param>
        /// <returns>Результат добавления каждого объекта</returns>
        public UpdateObjectResult[] AddObjects(long objectId, params NewObjectData[] objects)
        {
            return CallFunction(() => base.Channel.AddObjects(objectId, objects));
        }

        /// <summary>
        /// Добавить объекты
        /// </summary>
        /// <param name="objectId">Идентификатор объекта добавления</param>
        /// <param name="mode">Режим добавления объекта</param>
        /// <param name="objects">Указание на добавляемые объекты</param>
        /// <returns>Результат добавления каждого объекта</returns>
        public UpdateObjectResultEx[] AddObjectsEx(long objectId, AddMode mode, NewObjectDataEx[] objects)
        {
            return CallFunction(() => base.Channel.AddObjectsEx(objectId, mode, objects));
        }

        /// <summary>
        /// Отменить операцию
        /// </summary>
        /// <param name="id">Идентификатор операции</param>
        public void CancelOperation(long id)
        {
            CallAction(() => base.Channel.CancelOperation(id));
        }

        /// <summary>
        /// Установить ссылки на объекты
        /// </summary>
        /// <param name="sourceId">Источник ссылки</param>
        /// <param name="targetId">Цель ссылки</param>
        /// <returns>Результат операции</returns>
        public UpdateObjectResult SetLink(long sourceId, long targetId)
        {
            return CallFunction(() => base.Channel.SetLink(sourceId, targetId));
        }

        /// <summary>
        /// Заменить адрес ссылки
        /// </summary>
        /// <param name="searchRootObjectId">Объект, начиная с которого будут осуществляться изменения</param>
        /// <param name="searchString">Строка поиска</param>
        /// <param name="replaceString">Строка замены</param>
        /// <returns>Результаты обновления</returns>
        public UpdateObjectResult[] ReplaceLinks(long searchRootObjectId, string searchString, string replaceString)
        {
            return CallFunction(() => base.Channel.ReplaceLinks(searchRootObjectId, searchString, replaceString));
        }

        /// <summary>
        /// Начать поиск элемента
        /// </summary>
        /// <param name="searchString">Строка поиска</param>
        /// <param name="rootId">Идентификатор объекта, среди дочерних объектов/свойств которого будет идти поиск</param>
        /// <returns>Состояние операции</returns>
        public OperationState SearchItem(string searchString, long rootId = -1)
        {
            // The default rootId of -1 is passed through unchanged; how the service treats it is
            // decided on the server side.
            return CallFunction(() => base.Channel.SearchItem(searchString, rootId));
        }

        /// <summary>
        /// Выполняет поиск следующего объекта, соответствующего строке поиска
        /// </summary>
        /// <returns>Состояние операции</returns>
        public OperationState SearchNext()
        {
            // Uses search state kept on the server from the last SearchItem, so SearchItem must
            // come first and CloseSearch last.
            return CallFunction(() => base.Channel.SearchNext());
        }

        /// <summary>
        /// Получить найденный объект
        /// </summary>
        /// <returns>Найденный объект</returns>
        public AddressSpaceItemIdentity GetFindedItem()
        {
            // Reads the item found by the last SearchItem or SearchNext step of the server-side
            // search session.
            return CallFunction(() => base.Channel.GetFindedItem());
        }

        
        /// <summary>
        /// Starts a value replacement described by args; progress arrives through
        /// OperationsStateChanged.
        /// </summary>
        public OperationState ReplaceValues(ValueReplaceArgs args)
        {
            return CallFunction(() => base.Channel.ReplaceValues(args));
        }

        /// <summary>
        /// Завершить поиск элемента
        /// </summary>
        public void CloseSearch()
        {
            CallAction(() => base.Channel.CloseSearch());
        }

        /// <summary>
        /// Поиск по свойствам
        /// </summary>
        /// <param name="query">Запрос поиска</param>
        /// <returns>Состояние операции</returns>
        public OperationState SearchProperties(PropertySearchQuery query)
        {
            // The result arrives later through PropertySearchCompleted; the returned state only
            // identifies the operation.
            return CallFunction(() => base.Channel.SearchProperties(query));
        }

        /// <summary>
        /// Подключенный клиент
        /// </summary>
        public Valnevia.OPC.Core.Service.Config.ClientInfo ClientInfo
        {
            get { return _clientInfo; }
        }

        /// <summary>
        /// Runs after each (re)connect: the service subscription is made first, so the keep-alive
        /// timer is only armed on a subscribed channel.
        /// </summary>
        protected override void AfterConnect()
        {
            base.AfterConnect();

            try
            {
                // Registers this instance for callbacks; without it none of the events below are
                // raised.
                CallAction(() => base.Channel.Subscribe());
                if (_poolServiceTimer != null) _poolServiceTimer.Dispose();
                // First keep-alive after 60 s, then every 90 s; any earlier timer is disposed
                // first so reconnects never leave two running.
                _poolServiceTimer = new Timer(PoolServiceTimerProc, this, 60000, 90000);

            }
            catch
            {
                // The catch only rethrows, so a failed subscription propagates to the connect
                // logic and no timer is created.
                throw;
            }
        }

        /// <summary>
        /// Appended to the service address, so this client talks to the "/Config" endpoint next to
        /// the core one.
        /// </summary>
        protected override string ContractAddress()
        {
            return ("/Config");
        }

        protected override string BaseAddress()
        {
            return "/Core";
        }

        protected override ServiceConfigClient CreateChannel()
        {
            // The InstanceContext wraps this object so the duplex channel delivers callbacks to
            // the interface methods below.
            return new ServiceConfigClient(new InstanceContext(this), ConfigureTcpBindingForPolling(new NetTcpBinding()), new EndpointAddress(ServiceAddress + ContractAddress()));
        }

        /// <summary>
        /// Timer callbacks can overlap if a KeepAlive call outlasts the period; the flag makes an
        /// overlapping tick return at once.
        /// </summary>
        private void PoolServiceTimerProc(object state)
        {
            // Sets the flag to 1 only if it was 0; any other value means a call is already
            // running.
            if (Interlocked.CompareExchange(ref _inPooling, 1, 0) != 0)
            {
                return;
            }

            // Failures are ignored so a dead connection does not crash the timer thread.
            try
            {
                CallAction(() => base.Channel.KeepAlive());
            }
            catch
            {
            }

            // The flag is reset after the call even if it failed, so the next tick can try again.
            Interlocked.CompareExchange(ref _inPooling, 0, 1);
        }

        #region Пришедшие от службы события

        /// <summary>
        /// Each service callback checks for subscribers first and skips building event arguments
        /// when nobody listens.
        /// </summary>
        void IServiceConfigCallback.OnParametersUpdated(UpdateParameter[] parameters)
        {
            if ((this.ParametersChanged != null))
            {
                ParametersChangedEventArgs e = new ParametersChangedEventArgs(parameters);
                this.ParametersChanged.Raise(this, e);
            }

        }

        void IServiceConfigCallback.OnObjectsUpdated(UpdateObjectData[] updates)
        {
            if ((this.ObjectsUpdated != null))
            {
                ObjectsUpdatedEventArgs e = new ObjectsUpdatedEventArgs(updates);
                this.ObjectsUpdated.Raise(this, e);
            }
        }

        void IServiceConfigCallback.OnObjectsAdded(ObjectInfoFull[] objects)
        {
            if ((this.ObjectsAdded != null))
            {
                ObjectsEventArgs e = new ObjectsEventArgs(objects);
                this.ObjectsAdded.Raise(this, e);
            }
        }

        void IServiceConfigCallback.OnChildrenListReseted(long[] objectsIds)
        {
            if ((this.ChildrenListReseted != null))
            {
                IdsEventArgs e = new IdsEventArgs(objectsIds);
                this.ChildrenListReseted.Raise(this, e);
            }
        }

        void IServiceConfigCallback.OnObjectsDeleted(long[] objectIds)
        {
            if ((this.ObjectsDeleted != null))
            {
                IdsEventArgs e = new IdsEventArgs(objectIds);
                this.ObjectsDeleted.Raise(this, e);
            }
        }

        void IServiceConfigCallback.OnPropertiesAdded(PropertyIdentity[] properties)
        {
            if ((this.PropertiesAdded != null))
            {
                PropertiesEventArgs e = new PropertiesEventArgs(properties);
                this.PropertiesAdded.Raise(this, e);
            }
        }

        void IServiceConfigCallback.OnPropertiesDeleted(PropertyIdentity[] properties)
        {
            if ((this.PropertiesDeleted != null))
            {
                PropertiesEventArgs e = new PropertiesEventArgs(properties);
                this.PropertiesDeleted.Raise(this, e);
            }
        }

        void IServiceConfigCallback.OnOperationsStateChanged(OperationState[] states)
        {
            if ((this.OperationsStateChanged != null))
            {
                OperationStateEventArgs e = new OperationStateEventArgs(states);
                this.OperationsStateChanged.Raise(this, e);
            }

        }

        /// <summary>
        /// Signals that the whole address space was replaced; cached tree data should be reloaded
        /// instead of patched.
        /// </summary>
        void IServiceConfigCallback.OnAddressSpaceTotallyChanged()
        {
            if ((this.AddressSpaceTotallyChanged != null))
            {
                EventArgs e = new EventArgs();
                this.AddressSpaceTotallyChanged.Raise(this, e);
            }
        }



        /// <summary>
        /// Announces the start of a full change under the given operation id, before
        /// AddressSpaceTotallyChanged is raised.
        /// </summary>
        void IServiceConfigCallback.OnAddressSpaceTotallyChangeBegin(long operationId)
        {
            if ((this.AddressSpaceTotallyChangesStarted != null))
            {
                AddressSpaceEventArgs e = new AddressSpaceEventArgs(operationId);
                this.AddressSpaceTotallyChangesStarted.Raise(this, e);
            }
        }



        void IServiceConfigCallback.OnPropertySearchComplete(PropertySearchResult searchResult)
        {
            if ((this.PropertySearchCompleted != null))
            {
                PropertySearchResultEventArgs e = new PropertySearchResultEventArgs(searchResult);
                this.PropertySearchCompleted.Raise(this, e);
            }
        }

        #endregion
    }

    /// <summary>
    /// Событие об изменении состояния операции
    /// </summary>
    public class OperationStateEventArgs : EventArgs
    {
        /// <summary>
        /// States are stored as given; a null array reaches subscribers as null.
        /// </summary>
        internal OperationStateEventArgs(params OperationState[] states)
        {
            States = states;
        }

        /// <summary>
        /// Состояние операций
        /// </summary>
        public OperationState[] States { get; }
    }

    /// <summary>
    /// Событие о внутренних изменениях в свойствах
    /// </summary>
    public class PropertiesEventArgs : EventArgs
    {
        internal PropertiesEventArgs(params PropertyIdentity[] properties)
        {
            Properties = properties;
        }

        /// <summary>
        /// Измененные свойства
        /// </summary>
        public PropertyIdentity[] Properties { get; }
    }

    /// <summary>
    /// Carries object ids from delete and child-list reset callbacks; the array is the one received
    /// from the service.
    /// </summary>
    public class IdsEventArgs : EventArgs
    {
        internal IdsEventArgs(params long[] ids)
        {
            Ids = ids;
        }

        public readonly long[] Ids;
    }
}
