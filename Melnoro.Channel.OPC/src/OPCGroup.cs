/*
 * Wraps one OPC group for a client and sends each operation to one of two back ends, chosen in the
 * constructor: a server object with a group of registered items (v3) when no core client is given,
 * and a core client with property subscriptions (v5) otherwise. For v3, items are registered on
 * the server and cached in Tags under their client handles. Server callbacks update that cache and
 * then either forward the changes at once or, when UpdateRate is nonzero, leave them for a timer
 * that forwards only the tags changed since its last tick. Reads and writes look tags up by name
 * and call the group with server handles. A failure whose message holds a particular error code
 * sets the server-unavailable flag, and most paths also fire OnServerNAError. After a lost
 * connection, Restore takes a new server object, recreates the group and re-registers the cached
 * tags, while a reader-writer lock guards Tags against callbacks, the timer and callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Client;
using NLog;
using OPC.Common;
using OPC.Data;
using Melnoro.IKPBasis;
using VarEnum = System.Runtime.InteropServices.VarEnum;

namespace Melnoro.Channel.OPC
{
    /// <summary>
    /// класс производит действия с группами для klients, которым требуется доступ к серверу OPC
    /// </summary>
    public class OPCGroup
    {
        /// <summary>
        /// Показывает - с кем мы общаемся: сервер OPC v3 или KEPServer OPC v5
        /// </summary>
        private readonly OPCType opcType;

        /// <summary>
        /// Guards Tags and the tag objects in it. Every acquisition passes -1, an infinite timeout,
        /// so a caller blocks until the lock is free.
        /// </summary>
        private readonly ReaderWriterLock RWLocker = new ReaderWriterLock();

        /// <summary>
        /// Group number. Formatted as three digits it becomes part of the group name, and it is
        /// passed into every OnDataChangeEventArgs.
        /// </summary>
        public int handle;
        /// <summary>
        /// Remove, Restore and the private AddItems write this field directly, which flags the
        /// server as unavailable without firing OnServerNAError.
        /// </summary>
        private volatile bool _srvNAError;
        private OpcServer srv;
        private readonly CoreClient opcCore;
        /// <summary>
        /// Ids of every v5 property subscribed so far. AddItemsToOPCv5 re-sends the whole list each
        /// time, and Remove unsubscribes all of it.
        /// </summary>
        private readonly List<long> subscribedProperties;

        public bool srvNAError
        {
            get { return _srvNAError; }
            // Any assignment of true fires OnServerNAError, even if the flag was already true;
            // assigning false fires nothing.
            private set
            {
                _srvNAError = value;
                if (value && OnServerNAError != null)
                    OnServerNAError(this, new EventArgs());
            }
        }

        /// <summary>
        /// Null for v5, and for v3 when group creation failed or after Remove; Error and the v3
        /// operations test it before touching the server.
        /// </summary>
        private volatile OpcGroup group;
        /// <summary>
        /// Zero means callbacks are forwarded immediately; a nonzero value means changes are
        /// batched by updateTimer.
        /// </summary>
        private volatile int updateRate;

        /// <summary>
        /// период опроса группы сервера OPC в миллисекундах
        /// </summary>
        public int UpdateRate
        {
            get { return updateRate; }
            // Assigning the current value does nothing, so an unchanged rate never restarts the
            // timer.
            set
            {
                if (updateRate == value)
                    return;

                updateRate = value;

                // DataChange and OpcCore_PropertiesChanged raise their events only while
                // updateRate is 0, so stopping the timer here hands forwarding back to them.
                if (updateRate == 0) // Умный опрос
                {
                    updateTimer.Stop();
                    return;
                }

                // The timer is created on the first nonzero rate and then reused; for example,
                // setting 500 makes UpdateTimerElapsed report the changed tags every 500 ms.
                if (updateTimer == null)
                {
                    updateTimer = new System.Timers.Timer(updateRate);
                    updateTimer.Elapsed += UpdateTimerElapsed;
                }

                updateTimer.Interval = updateRate;
                updateTimer.Start();
            }
        }

        private System.Timers.Timer updateTimer;
        /// <summary>
        /// Incremented atomically in DataChange, because callbacks may arrive on other threads than
        /// the readers of CallbackNumber.
        /// </summary>
        private int callbackNumber;

        /// <summary>
        /// количество пришедших обратных вызовов от сервера OPC
        /// </summary>
        public int CallbackNumber
        {
            get { return callbackNumber; }
        }

        public string Name
        {
            // Falls back to the three-digit handle when no group exists, such as for v5; for
            // example, handle 7 gives "007".
            get { return group == null ? handle.ToString("D3") : group.Name; }
        }

        public bool Error
        {
            // Only a v3 group can report an error: true while its group failed to be created or
            // has been removed.
            get { return (opcType == OPCType.OPCv3 && group == null); }
        }

        /// <summary>
        /// Next client handle to hand out. It starts at 1 and only grows, so the handles of removed
        /// tags are not given out again.
        /// </summary>
        private int TagHandle = 1;
        /// <summary>
        /// Cache of v3 tags keyed by client handle, which is the key that server callbacks and
        /// AddItems results use to find a tag.
        /// </summary>
        private readonly Dictionary<int, OPCTag> Tags;

        public IEnumerable<string> GetItems()
        {
            // Item IDs are copied under the read lock, so later changes to Tags do not alter the
            // returned list.
            RWLocker.AcquireReaderLock(-1);
            List<string> v = new List<string>();
            foreach (var kvp in Tags)
            {
                v.Add(kvp.Value.ItemID);
            }

            RWLocker.ReleaseReaderLock();
            return v;
        }

        private readonly string clientName;
        /// <summary>
        /// Server-side update rate passed to AddGroup in both creation paths; it is separate from
        /// UpdateRate, which only controls local forwarding.
        /// </summary>
        private readonly int requestedUpdateRate;
        private readonly Logger _logger;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="_srv">Текущий opc-сервер</param>
        /// <param name="_clientName">Имя клиента сервера OPC</param>
        /// <param name="_handle">идентификатор группы</param>
        /// <param name="items">список имен тегов для добавления в группу</param>
        /// <param name="_OnDataChange">событие на изменение данных в теге</param>
        /// <param name="_OnServerNAError">событие на недоступность сервера OPC</param>
        public OPCGroup(OpcServer _srv, CoreClient _opcCore, string _clientName, int _handle, List<string> items, EventHandler<OnDataChangeEventArgs> _OnDataChange, EventHandler<PropertiesChangedEventArgs> _OnPropertiesChanged, EventHandler<EventArgs> _OnServerNAError = null, int _requestedUpdateRate = 20)
        {
            // The back end is v5 exactly when a core client is given; srv is stored either way and
            // is used by the v3 read, write and restore paths.
            srv = _srv;
            opcCore = _opcCore;
            if (opcCore != null)
                opcType = OPCType.OPCv5;
            else
                opcType = OPCType.OPCv3;

            subscribedProperties = new List<long>();
            srvNAError = false;
            handle = _handle;
            clientName = _clientName;
            requestedUpdateRate = _requestedUpdateRate;
            Tags = new Dictionary<int, OPCTag>();
            _logger = LogManager.GetCurrentClassLogger();

            // Only the handler that matches the back end is attached, because DataChange is wired
            // up only for v3 and OpcCore_PropertiesChanged only for v5.
            switch (opcType)
            {
                case OPCType.OPCv3:
                    OnDataChange += _OnDataChange;
                    break;

                case OPCType.OPCv5:
                    OnPropertiesChanged += _OnPropertiesChanged;
                    break;
            }

            if (_OnServerNAError != null)
                OnServerNAError += _OnServerNAError;

            // Добавление группы
            AddGroupForOPCServer();
            // Добавление тегов в группу
            AddItems(items);
        }

        /// <summary>
        /// Добавление группы OPC v3
        /// </summary>
        private void AddGroupForOPCv3()
        {
            try
            {
                // The group name is the client name, ".Group_" and the three-digit handle; for
                // example, client "K" with handle 12 gives "K.Group_012". Restore uses the same
                // name when it recreates the group.
                group = srv.AddGroup(clientName + ".Group_" + handle.ToString("D3"), true, requestedUpdateRate);
                // Server data callbacks for this group reach the cache through DataChange.
                group.DataChanged += DataChange;
                _logger.Trace("Добавлена группа " + group.Name);
            }
            catch (Exception ex)
            {
                // On failure the group stays null, so Error reports true and the v3 operations
                // return early. Only a message containing that code marks the server unavailable;
                // other exceptions are only logged.
                group = null;
                _logger.Error(ex, "Исключение при добавлении группы " + handle.ToString("D3"));
                if (ex.Message.Contains("0x800706BA"))
                {
                    srvNAError = true;
                }
            }
        }

        private void AddGroupForOPCv5()
        {
            // v5 creates no server-side group; it only listens for the core client's property
            // changes.
            opcCore.PropertiesChanged += OpcCore_PropertiesChanged;
        }

        private void AddGroupForOPCServer()
        {
            switch (opcType)
            {
                case OPCType.OPCv3:
                    AddGroupForOPCv3();
                    break;

                case OPCType.OPCv5:
                    AddGroupForOPCv5();
                    break;
            }
        }

        /// <summary>
        /// Удаление группы для OPC v3
        /// </summary>
        public void Remove()
        {
            if (group != null)
            {
                _logger.Trace("Удаление группы " + group.Name);
                // DataChange is detached before the server call. The reference is cleared
                // afterwards even if removal throws.
                group.DataChanged -= DataChange;
                try
                {
                    group.Remove(false);
                }
                catch (Exception e)
                {
                    if (e.Message.Contains("0x800706BA"))
                    {
                        // The field is set directly, so OnServerNAError is not raised from Remove.
                        _srvNAError = true;
                    }
                }

                group = null;
            }

            // v5 teardown unsubscribes every accumulated property id and stops listening for
            // property changes.
            if (opcCore != null)
            {
                if (subscribedProperties.Count > 0)
                    opcCore.UnsubscribeProperties(subscribedProperties.ToArray());
                opcCore.PropertiesChanged -= OpcCore_PropertiesChanged;
            }
        }

        /// <summary>
        /// Timer path for a nonzero UpdateRate. Reading Changed also clears it, so each change is
        /// reported at most once per tick, and no event is raised when no tag changed.
        /// </summary>
        private void UpdateTimerElapsed(object sender, EventArgs e)
        {
            if (OnDataChange == null)
                return;
            // The tag data is copied into snapshots while the read lock is held; the event is
            // raised only after the lock is released.
            OnDataChangeEventArgs args = new OnDataChangeEventArgs(handle);
            RWLocker.AcquireReaderLock(-1);

            try
            {
                foreach (KeyValuePair<int, OPCTag> kvp in Tags)
                {
                    if (kvp.Value.Changed)
                    {
                        args.data.Add
                        (
                            new OPCTagData
                            (
                                kvp.Value.ItemID,
                                kvp.Value.Value,
                                kvp.Value.TimeStamp,
                                kvp.Value.Quality
                            )
                        );
                    }
                }
            }
            finally
            {
                RWLocker.ReleaseReaderLock();
            }

            if(args.data.Count > 0)
                OnDataChange(this, args);
        }

        /// <summary>
        /// Post-increment, so the first call returns 1 and the next returns 2. AddItemsToOPCv3
        /// calls it while holding the writer lock.
        /// </summary>
        public int GetTagHandle()
        {
            return TagHandle++;
        }

        /// <summary>
        /// Добавление тегов в группу
        /// </summary>
        /// <param name="items">теги для добавления на сервер OPC</param>
        public bool AddItemsToOPCv3(List<string> items)
        {
            // Also returns false for v5, whose group is always null here.
            if (group == null || items.Count == 0)
                return false;

            int itemCount = items.Count;
            OPCItemDef[] def = new OPCItemDef[itemCount];

            int ii = 0;
            // Tags enter the cache before the server call, so an item the server rejects stays in
            // Tags with handleServer -1.
            RWLocker.AcquireWriterLock(-1);
            try
            {
                foreach (string s in items)
                {
                    OPCTag tag = new OPCTag(s, GetTagHandle());
                    Tags.Add(tag.handleClient, tag);

                    // The client handle lets callbacks and results find the tag again. VT_EMPTY
                    // asks the server for the item's canonical type.
                    def[ii++] = new OPCItemDef
                    (
                        s,
                        true,
                        tag.handleClient,
                        VarEnum.VT_EMPTY
                    );
                }
            }
            finally
            {
                RWLocker.ReleaseWriterLock();
            }

            _logger.Trace("Добавление тегов в группу " + group.Name + "...");
            OPCItemResult[] result;
            try
            {
                // The result array lines up with def by position; each result entry describes the
                // item at the same index.
                group.AddItems(def, out result);
            }
            catch (COMException ex)
            {
                _logger.Error(ex);
                if (ex.Message.Contains("0x800706BA"))
                {
                    srvNAError = true;
                }

                return false;
            }

            if (result == null)
            {
                return false;
            }

            // True if at least one item was accepted. For example, with three items and one
            // rejected, the result is true, and the rejected tag is logged and keeps handleServer
            // -1.
            bool succeeded = false;
            RWLocker.AcquireWriterLock(-1);
            try
            {
                ii = 0;
                for (; ii < itemCount; ii++)
                {
                    if (result[ii].Error == 0)
                    {
                        OPCTag tag = Tags[def[ii].ClientHandle];
                        tag.handleServer = result[ii].HandleServer;
                        tag.CanonicalDataType = result[ii].CanonicalDataType;
                        tag.AccessRight = result[ii].AccessRights;
                        succeeded = true;
                        _logger.Trace(tag.ItemID);
                    }
                    else
                    {
                        _logger.Error(def[ii].ItemId + " - ошибка 0x" + result[ii].Error.ToString("X"));
                    }
                }
            }
            finally
            {
                RWLocker.ReleaseWriterLock();
            }

            return succeeded;
        }

        /// <summary>
        /// Добавление тегов в группу для OPC v5
        /// </summary>
        /// <param name="items">теги для добавления на сервер OPC</param>
        public bool AddItemsToOPCv5(List<string> items)
        {
            if (items.Count == 0)
                return false;

            bool succeeded = false;
            ObjectProperty[] retProperties;
            // Names that cannot be resolved come back as null entries and are skipped. The
            // remaining ids are appended, and the whole accumulated list is subscribed again.
            opcCore.GetObjectsOrPropertiesFromFullNames(items.ToArray(), out retProperties);
            subscribedProperties.AddRange(retProperties.Where(p => p != null).Select(p => p.Id));
            opcCore.SubscribeProperties(subscribedProperties.ToArray());

            return succeeded;
        }

        /// <summary>
        /// Добавление тегов в группу
        /// </summary>
        /// <param name="items">теги для добавления на сервер OPC</param>
        public bool AddItems(List<string> items)
        {
            // Any other opcType value falls through to false.
            switch (opcType)
            {
                case OPCType.OPCv3:
                    return AddItemsToOPCv3(items);

                case OPCType.OPCv5:
                    return AddItemsToOPCv5(items);
            }

            return false;
        }

        /// <summary>
        /// Удаление тегов из группы
        /// </summary>
        /// <param name="items"></param>
        public bool RemoveItems(List<string> items)
        {
            // Only v3 can remove items, because v5 has no group.
            if (group == null || items.Count == 0)
            {
                return false;
            }

            _logger.Trace("Удаление тегов из группы " + group.Name + "...");
            int itemCount = items.Count;
            int[] serverHandles = new int[itemCount];
            int[] clientHandles = new int[itemCount];

            // Only tags that exist and were accepted by the server are packed at the front of both
            // arrays; ii counts them.
            int ii = 0;
            foreach (string s in items)
            {
                _logger.Trace(s);
                OPCTag tag = GetTagByName(s);
                if (tag != null && tag.handleServer != -1)
                {
                    serverHandles[ii] = tag.handleServer;
                    clientHandles[ii] = tag.handleClient;
                    ii++;
                }
            }

            int[] errors;

            try
            {
                group.RemoveItems(serverHandles, out errors);
            }
            catch (COMException ex)
            {
                _logger.Error(ex);
                if (ex.Message.Contains("0x800706BA"))
                {
                    srvNAError = true;
                }

                return false;
            }

            // A tag leaves the cache only when the server reports 0 for its position, so a tag
            // whose removal failed stays usable.
            RWLocker.AcquireWriterLock(-1);

            try
            {
                ii = 0;
                foreach (int error in errors)
                {
                    if (error == 0)
                        Tags.Remove(clientHandles[ii]);
                    ii++;
                }
            }
            finally
            {
                RWLocker.ReleaseWriterLock();
            }

            // True once the server call itself succeeded, even if some items reported errors.
            return true;
        }

        /// <summary>
        /// Linear search by item ID that returns the first match or null. DataChange calls it while
        /// holding the writer lock; ReaderWriterLock lets a thread that holds the writer lock also
        /// take the reader lock.
        /// </summary>
        private OPCTag GetTagByName(string ItemID)
        {
            RWLocker.AcquireReaderLock(-1);
            try
            {
                foreach (OPCTag tag in Tags.Values)
                {
                    if (tag.ItemID == ItemID)
                        return tag;
                }

                return null;
            }
            finally
            {
                RWLocker.ReleaseReaderLock();
            }
        }

        public event EventHandler<OnDataChangeEventArgs> OnDataChange;
        public event EventHandler<PropertiesChangedEventArgs> OnPropertiesChanged;
        public event EventHandler<EventArgs> OnServerNAError;

        /// <summary>
        /// v5 changes are forwarded only while updateRate is 0, because the timer path reads only
        /// Tags, which holds no v5 properties.
        /// </summary>
        private void OpcCore_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
        {
            if (OnPropertiesChanged != null && updateRate == 0)
                OnPropertiesChanged(this, e);
        }

        /// <summary>
        /// v3 server callback. It counts the callback, copies each successful item state into its
        /// cached tag (which sets Changed) and collects those tags into args; a failed state is
        /// logged and leaves its tag as it was.
        /// </summary>
        private void DataChange(object sender, DataChangeEventArgs e)
        {
            Interlocked.Increment(ref callbackNumber);
            OnDataChangeEventArgs args = new OnDataChangeEventArgs(handle);
            RWLocker.AcquireWriterLock(-1);

            try
            {
                foreach (OPCItemState state in e.sts)
                {
                    OPCTag tag;
                    // States whose client handle is not in Tags, such as those of already removed
                    // tags, are ignored.
                    if (Tags.TryGetValue(state.HandleClient, out tag))
                    {
                        if (HRESULTS.Succeeded(state.Error))
                        {
                            tag.Value = state.DataValue;
                            tag.Quality = state.Quality;
                            tag.TimeStamp = state.TimeStamp;
                            args.Add(tag);

                            if (tag.ItemID.IndexOf(".Timestamp", StringComparison.Ordinal) != -1)
                            {
                                //Название тега таймстампа образуется добавлением к имени основного тега
                                // в конце строки ".Timestamp".
                                //Надо попытаться найти основной тег и запрашивать именно его.
                                //При этом основной тег необходимо отдать в вызывающий код, причём обязательно
                                //с тем же timestamp, что у его хранителя.
                                int pos = tag.ItemID.LastIndexOf('.');
                                // For "A.B.Timestamp", LastIndexOf('.') points at the last dot, so
                                // the base tag name is "A.B".
                                string refTagName = tag.ItemID.Substring(0, pos);
                                OPCTag refTag = GetTagByName(refTagName);
                                if (refTag != null)
                                {
                                    //Цепляемся за таймстамп, раз пришёл таймстамп - событие изменения,
                                    // надо отдать основной тег.
                                    bool bWaitTag = false;
                                    // Checks whether the base tag arrived in this same callback;
                                    // if it did, it is already in args.
                                    foreach (OPCItemState itemState in e.sts)
                                    {
                                        if (itemState.HandleClient == refTag.handleClient)
                                        {
                                            bWaitTag = true;
                                            break;
                                        }
                                    }

                                    // GetValue reads the base item straight from the server and
                                    // stamps it with the timestamp tag's time. If that read fails,
                                    // the base tag is left out of args.
                                    if (bWaitTag == false)
                                    {
                                        //Основной тег к нам не пришёл. Надо запросить.
                                        if (GetValue(refTag, state.TimeStamp))
                                            args.Add(refTag);
                                    }
                                }
                            }

                        }
                        else
                        {
                            _logger.Error(
                                tag.ItemID + " Error=0x" + state.Error.ToString("X"));
                        }
                    }
                }
            }
            finally
            {
                RWLocker.ReleaseWriterLock();
            }

            // The event is raised after the lock is released and only in immediate mode. Unlike
            // the timer path, it is raised even when args is empty.
            if (OnDataChange != null && updateRate == 0)
                OnDataChange(this, args);
        }

        /// <summary>
        /// Получение свойств тега сервера OPC путем прямого обращения к нему
        /// </summary>
        /// <param name="_tag"></param>
        /// <returns></returns>
        private bool GetValue(OPCTag _tag, long timeStamp)
        {
            // Without a server object there is nothing to query.
            if (srv == null)
                return false;

            // The property ids are passed as given; the code below reads entry 0 as the value and
            // entry 1 as the quality.
            int[] propID = new int[3] {2, 3, 0};
            OPCPropertyData[] propData = null;

            int tries = 0;
            // At most two attempts. Any COMException leads to a retry, a successful call breaks
            // out, and if both calls throw, propData stays null and the method returns false.
            while (tries++ < 2)
            {
                try
                {
                    srv.GetItemProperties(_tag.ItemID, propID, ref propData);
                }
                catch (COMException ex)
                {
                    _logger.Error("Исключение в GetItemProperties(" + _tag.ItemID + "): ", ex);
                    if (ex.Message.Contains("0x800706BA"))
                    {
                        srvNAError = true;
                        if (srv == null)
                            return false;
                    }

                    continue;
                }

                break;
            }

            if (propData == null)
                return false;

            // An error on the value entry fails the whole read, while an error on the quality
            // entry only leaves the old quality in place.
            if (propData[0].Error != 0)
                return false;

            _tag.Value = propData[0].Data;
            if (propData[1].Error == 0)
                _tag.Quality = (short) propData[1].Data;
            // The timestamp comes from the caller, not from the server, so the base tag carries
            // the same time as its timestamp tag.
            _tag.TimeStamp = timeStamp;
            return true;
        }

        /// <summary>
        /// Convenience overload that drops the timestamp and quality.
        /// </summary>
        public bool GetValue(string ItemID, out object val)
        {
            val = null;
            DateTime timeStamp = DateTime.MinValue;
            short quality = 0;

            return GetValue(ItemID, out val, out timeStamp, out quality);
        }

        /// <summary>
        /// Returns defval whenever the read fails, including for an item that cannot be registered.
        /// </summary>
        public object GetValue(string ItemID, object defval)
        {
            object val = null;

            if (!GetValue(ItemID, out val))
                return defval;

            return val;
        }

        /// <summary>
        /// Запрос значения тега OPC v3
        /// </summary>
        /// <param name="ItemID">идентификатор OPC-тега KepServer э.п. "Read Date.Tag2_16bit_Decimal"</param>
        /// <param name="val">запрашиваемое значение</param>
        /// <param name="timeStamp">Метка времени сервера OPC</param>
        /// <param name="quality">Качество</param>
        /// <returns>true - успех, false - неудача</returns>
        public bool GetValueFromOPCv3(string ItemID, out object val, out DateTime timeStamp, out short quality)
        {
            val = null;
            timeStamp = DateTime.MinValue;
            quality = 0;
            // Reads only the cached copy and does not contact the server. It returns false for an
            // unknown tag or for one the server never accepted.
            OPCTag tag = GetTagByName(ItemID);

            RWLocker.AcquireReaderLock(-1);
            try
            {
                if (tag == null || tag.handleServer == -1)
                    return false;

                val = tag.Value;
                // TimeStamp holds a Windows file time, which FromFileTime converts to local time.
                timeStamp = DateTime.FromFileTime(tag.TimeStamp);
                quality = tag.Quality;
            }
            finally
            {
                RWLocker.ReleaseReaderLock();
            }

            return true;
        }

        /// <summary>
        /// Запрос значения свойства KEPServer OPC v5
        /// </summary>
        /// <param name="ItemID">идентификатор OPC-тега</param>
        /// <param name="val">запрашиваемое значение</param>
        /// <param name="timeStamp">Метка времени сервера OPC</param>
        /// <param name="quality">Качество</param>
        /// <returns></returns>
        public bool GetValueFromOPCv5(string ItemID, out object val, out DateTime timeStamp, out short quality)
        {
            val = null;
            timeStamp = DateTime.MinValue;
            quality = 0;

            ObjectProperty[] retProperties;
            // A live lookup on each call. An empty result or an unresolved (null) entry gives
            // false.
            opcCore.GetObjectsOrPropertiesFromFullNames(new[] {ItemID}, out retProperties);
            if (retProperties.Length == 0)
                return false;
            ObjectProperty property = retProperties[0];

            if (property == null)
                return false;

            val = property.Value;
            timeStamp = property.Timestamp;
            quality = property.Quality;

            return true;
        }

        /// <summary>
        /// Запрос значения тега OPC
        /// </summary>
        /// <param name="ItemID">идентификатор OPC-тега KepServer э.п. "Read Date.Tag2_16bit_Decimal"</param>
        /// <param name="val">запрашиваемое значение</param>
        /// <param name="timeStamp">Метка времени сервера OPC</param>
        /// <param name="quality">Качество</param>
        /// <returns>true - успех, false - неудача</returns>
        public bool GetValue(string ItemID, out object val, out DateTime timeStamp, out short quality)
        {
            val = null;
            timeStamp = DateTime.MinValue;
            quality = 0;

            // An unknown item is registered first, then the thread waits 500 ms, during which a
            // callback may fill the cache. A v3 read made before any callback returns the tag's
            // initial null value.
            if (GetTagByName(ItemID) == null)
            {
                AddItems(new List<string> {ItemID});
                System.Threading.Thread.Sleep(500);
            }

            switch (opcType)
            {
                case OPCType.OPCv3:
                    return GetValueFromOPCv3(ItemID, out val, out timeStamp, out quality);

                case OPCType.OPCv5:
                    return GetValueFromOPCv5(ItemID, out val, out timeStamp, out quality);
            }

            return false;
        }

        /// <summary>
        /// Синхронное чтение группы тегов
        /// </summary>
        /// <param name="items">названия тегов</param>
        /// <param name="values">значения тегов</param>
        public void SyncRead(List<string> items, out List<OPCTagData> values)
        {
            // values is never null; it stays empty when there is no group or the read fails.
            values = new List<OPCTagData>();
            if (group == null)
                return;

            List<OPCTag> _tags = new List<OPCTag>();
            OPCItemState[] pItemValues = null;
            bool bSucceeded = false;

            int tries = 0;
            // Up to two attempts. Only the server-unavailable case clears the collected tags
            // before the retry, and it gives up at once if srv or the group is gone.
            while (tries++ < 2)
            {
                foreach (string item in items)
                {
                    OPCTag _tag = GetTagByName(item);
                    if (_tag != null && _tag.handleServer != -1)
                    {
                        _tags.Add(_tag);
                    }
                }

                int[] serverHandles = new int[_tags.Count];
                int ii = 0;
                foreach (OPCTag tag in _tags)
                {
                    serverHandles[ii++] = tag.handleServer;
                }

                try
                {
                    // The read comes from the server's cache (OPC_DS_CACHE) rather than directly
                    // from the device.
                    bSucceeded = group.Read
                    (
                        OPCDATASOURCE.OPC_DS_CACHE,
                        serverHandles,
                        ref pItemValues
                    );
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    if (ex.Message.Contains("0x800706BA"))
                    {
                        srvNAError = true;
                        if (srv == null || group == null)
                            break;

                        _tags.Clear();
                    }

                    continue;
                }

                break;
            }

            if (!bSucceeded)
                return;

            // Results are matched by client handle. They refresh the cached tags, which sets
            // Changed so the timer reports them too, and successful items are copied into values;
            // failed items are left out.
            RWLocker.AcquireWriterLock(-1);
            try
            {
                foreach (OPCItemState item in pItemValues)
                {
                    OPCTag _tag;
                    if (Tags.TryGetValue(item.HandleClient, out _tag))
                    {
                        if (HRESULTS.Succeeded(item.Error))
                        {
                            _tag.Value = item.DataValue;
                            _tag.Quality = item.Quality;
                            _tag.TimeStamp = item.TimeStamp;
                            values.Add
                            (
                                new OPCTagData
                                (
                                    _tag.ItemID,
                                    item.DataValue,
                                    item.TimeStamp,
                                    item.Quality
                                )
                            );
                        }
                    }
                }
            }
            finally
            {
                RWLocker.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Wraps the single item and value in one-element lists, so it follows the same path as the
        /// batch write.
        /// </summary>
        public bool SyncWrite(string item, object value)
        {
            var _itemList = new List<string>();
            _itemList.Add(item);
            var _valueList = new List<object>();
            _valueList.Add(value);
            return SyncWrite(_itemList, _valueList);
        }

        /// <summary>
        /// Синхронная запись массива тегов
        /// </summary>
        /// <param name="items">список тегов для записи</param>
        /// <param name="values">значения тегов для записи</param>
        public bool SyncWriteOPCv3(List<string> items, List<object> values)
        {
            // Items without an accepted tag are logged and skipped, and their values are dropped
            // with them, so the remaining items and values stay paired. For example, items [a, b,
            // c] with b unknown give handles [a, c] and values [v0, v2].
            if (group == null)
                return false;

            List<OPCTag> _tags = new List<OPCTag>();
            List<object> _values = new List<object>();

            int index;
            int[] pErrors = null;

            int tries = 0;
            // Up to five attempts. A retry happens only for the server-unavailable message while
            // srv and the group still exist; any other exception returns false.
            while (tries++ < 5)
            {
                index = 0;
                foreach (string item in items)
                {
                    OPCTag _tag = GetTagByName(item);
                    if (_tag != null && _tag.handleServer != -1)
                    {
                        _tags.Add(_tag);
                        _values.Add(values[index]);
                    }
                    else
                    {
                        _logger.Error("Тег " + item + " не доступен для записи");
                    }

                    index++;
                }

                if (_tags.Count == 0)
                    return false;

                int itemCount = _tags.Count;
                object[] pvValues = new object[itemCount];
                int[] serverHandles = new int[itemCount];
                index = 0;
                foreach (OPCTag tag in _tags)
                {
                    serverHandles[index] = tag.handleServer;
                    // C# evaluates the left side first, so both sides use the same index before it
                    // is incremented.
                    pvValues[index] = _values[index++];
                }

                try
                {
                    group.Write(serverHandles, pvValues, ref pErrors);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    if (ex.Message.Contains("0x800706BA"))
                    {
                        srvNAError = true;
                        if (srv != null && group != null)
                        {
                            _tags.Clear();
                            _values.Clear();
                            continue;
                        }
                    }

                    return false;
                }

                break;
            }

            // True if any one item was written. For example, two writes with one error give true
            // and log the failed one.
            bool bSucceeded = false;
            index = 0;
            if (pErrors != null)
            {
                foreach (OPCTag tag in _tags)
                {
                    string addInfo = "Запись в тег " + tag.ItemID + " значения " +
                                     (_values[index] == null ? string.Empty : _values[index].ToString());
                    if (HRESULTS.Succeeded(pErrors[index]))
                        bSucceeded = true;
                    else
                    {
                        _logger.Error(addInfo + " Error=0x" + pErrors[index].ToString("X"));
                    }

                    index++;
                }
            }

            return bSucceeded;
        }

        /// <summary>
        /// Синхронная запись массива свойств в KepServer OPC v5
        /// </summary>
        /// <param name="items"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public bool SyncWriteOPCv5(List<string> items, List<object> values)
        {
            bool bSucceeded = false;
            ObjectProperty[] objectProperties;
            // Each name is resolved to a property. A batch with any unresolved name or a length
            // mismatch is rejected as a whole, and nothing is written.
            opcCore.GetObjectsOrPropertiesFromFullNames(items.ToArray(), out objectProperties);
            // Maps definition ids to definitions so that log messages can show readable property
            // names.
            Dictionary<long, PropertyDefinitionFull> propertyMap = new Dictionary<long, PropertyDefinitionFull>();
            // Runs before the length check. Unresolved (null) entries are skipped here.
            foreach (var definition in opcCore.GetSpecificPropertyDefinitions(objectProperties.Where(p => p != null).Select(p => p.DefinitionId).ToArray()))
                propertyMap[definition.Id] = definition;

            if (objectProperties.Length == 0 || objectProperties.Length != items.Count || objectProperties.Any(p => p == null))
            {
                if (items.Count > 0)
                {
                    string str = "Не найдены теги в OPCv5: ";
                    foreach (var item in items)
                    {
                        bool found = false;
                        foreach (var property in objectProperties)
                        {
                            // An item counts as found if it ends with the definition name of any
                            // resolved property. The names not found are joined into one log
                            // entry, with the trailing ", " trimmed.
                            if (property != null && item.EndsWith(propertyMap[property.DefinitionId].Name))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            str += item + ", ";
                        }
                    }

                    str = str.TrimEnd(new[] {',', ' '});
                    _logger.Error(str);
                }

                return bSucceeded;
            }

            // Values are paired with properties by position, which matches items because the
            // lengths were checked to be equal; values must be at least as long as items.
            int index = 0;
            List<UpdatePropertyData> newProperties = new List<UpdatePropertyData>();
            foreach (var property in objectProperties)
            {
                UpdatePropertyData data = new UpdatePropertyData(property.Id, values[index]);
                newProperties.Add(data);
                index++;
            }

            UpdatePropertyResult[] results = opcCore.UpdateProperties(newProperties.ToArray());

            // Success and SuccessExistsAlready count as success. Warning results such as SuccessButPluginRestartRequired
            // still make the whole batch false.
            bSucceeded = !results.Any(r => r.Result != OperationResult.Success && r.Result != OperationResult.SuccessExistsAlready);

            // When the whole batch succeeded, nothing is logged.
            if (bSucceeded)
                return bSucceeded;
            
            index = 0;
            foreach (var result in results)
            {
                // SuccessExistsAlready is not skipped here, so it falls to the default branch and is logged
                // as an error.
                if (result.Result == OperationResult.Success)
                {
                    ++index;
                    continue;
                }

                string addInfo = "Запись в тег " + propertyMap[objectProperties[index].DefinitionId].Name + " значения " +
                                 (values[index] == null ? string.Empty : values[index].ToString());
                // isError only chooses between the error and warning log levels; it does not
                // change the return value.
                bool isError = true;
                switch (result.Result)
                {
                    case OperationResult.SuccessButPluginRestartRequired:
                        addInfo += " Warning: Успех, но изменения вступят в силу после перезапуска плагина";
                        isError = false;
                        break;
                    case OperationResult.Processing:
                        addInfo += " Warning: Операция выполняется";
                        isError = false;
                        break;
                    case OperationResult.Warning:
                        addInfo += " Warning: Предупреждение";
                        isError = false;
                        break;
                    // default may appear anywhere in a C# switch; the named cases after it still
                    // match first.
                    default:
                        addInfo += " Error: Не удалось обновить значение параметра";
                        break;
                    case OperationResult.WrongValue:
                        addInfo += " Error: Неверное значение";
                        break;
                    case OperationResult.ValueOutOfRange:
                        addInfo += " Error: Значение вне диапазона";
                        break;
                    case OperationResult.UnknownIdentity:
                        addInfo += " Error: Неизвестный идентификатор";
                        break;
                    case OperationResult.StopRequired:
                        addInfo += " Error: Требуется остановка плагинов";
                        break;
                    case OperationResult.ReferenceOnReference:
                        addInfo += " Error: Ссылка на ссылку";
                        break;
                    case OperationResult.NotLoadedToHost:
                        addInfo += " Error: Отсутствует подключение к серверу";
                        break;
                    case OperationResult.NotAuthorized:
                        addInfo += " Error: Необходимо авторизоваться";
                        break;
                    case OperationResult.Canceled:
                        addInfo += " Error: Операция отменена";
                        break;
                    case OperationResult.CyclicReference:
                        addInfo += " Error: Циклическая ссылка";
                        break;
                    case OperationResult.AccessDenied:
                        addInfo += " Error: Доступ запрещен";
                        break;
                }

                if (isError)
                {
                    _logger.Error(addInfo);
                }
                else
                {
                    _logger.Warn(addInfo);
                }
                ++index;
            }

            return bSucceeded;
        }

        /// <summary>
        /// Синхронная запись
        /// </summary>
        /// <param name="items">тег для записи</param>
        /// <param name="values">значение записываемого тега</param>
        /// <returns>true - запись успешна, false - неудачная запись</returns>
        public bool SyncWrite(List<string> items, List<object> values)
        {
            // Any other opcType value falls through to false.
            switch (opcType)
            {
                case OPCType.OPCv3:
                    return SyncWriteOPCv3(items, values);

                case OPCType.OPCv5:
                    return SyncWriteOPCv5(items, values);
            }

            return false;
        }

        /// <summary>
        /// Вызывается, когда восстановлено соединение с сервером OPC
        /// При этом объект сервера OPC заново создается, т.к. после потери связи старый становится невалидным
        /// </summary>
        /// <param name="_srv">объект сервера OPC</param>
        /// <returns>true - удачно создана группа OPC с тегами, false - неудача</returns>
        public bool Restore(OpcServer _srv)
        {
            // Replaces the server object and drops the old group reference without removing that
            // group; if the new server object is null, the method stops here.
            srv = _srv;
            group = null;
            if (srv == null)
                return false;

            // Clearing the flag through the property fires no event.
            srvNAError = false;

            try
            {
                group = srv.AddGroup(clientName + ".Group_" + handle.ToString("D3"), true, requestedUpdateRate);
                group.DataChanged += DataChange;
                _logger.Trace("Добавлена группа " + group.Name);
            }
            catch (Exception ex)
            {
                group = null;
                _logger.Error(ex, "Исключение при добавлении группы " + handle.ToString("D3"));
                if (ex.Message.Contains("0x800706BA"))
                {
                    // The field is set directly, so OnServerNAError is not raised from Restore.
                    _srvNAError = true;
                }

                return false;
            }

            // Re-registers every cached tag on the new group.
            return AddItems();
        }

        /// <summary>
        /// Добавление тегов в группу
        /// </summary>
        private bool AddItems()
        {
            // Re-registers each tag already in Tags under its existing client handle, so callbacks
            // keep resolving to the same cached objects. An empty cache counts as success.
            if (group == null)
                return false;

            int itemCount;
            OPCItemDef[] def;
            RWLocker.AcquireReaderLock(-1);
            try
            {
                itemCount = Tags.Count;
                if (itemCount == 0)
                    return true;

                def = new OPCItemDef[itemCount];

                int ii = 0;
                // The tags are walked under the read lock, so the def array matches a consistent
                // snapshot of Tags.
                foreach (KeyValuePair<int, OPCTag> kvp in Tags)
                {
                    def[ii++] = new OPCItemDef
                    (
                        kvp.Value.ItemID,
                        true,
                        kvp.Value.handleClient,
                        VarEnum.VT_EMPTY
                    );
                }
            }
            finally
            {
                RWLocker.ReleaseReaderLock();
            }

            _logger.Trace("Добавление тегов в группу " + group.Name + "...");
            OPCItemResult[] result;
            try
            {
                group.AddItems(def, out result);
            }
            catch (COMException ex)
            {
                // The field is set directly, so no OnServerNAError is raised here.
                if (ex.Message.Contains("0x800706BA"))
                {
                    _srvNAError = true;
                }

                _logger.Error(ex);
                return false;
            }

            if (result == null)
            {
                return false;
            }

            bool succeeded = false;
            RWLocker.AcquireWriterLock(-1);
            try
            {
                // Accepted tags get their new server handle and access details. As in
                // AddItemsToOPCv3, one accepted item is enough for true.
                for (int ii = 0; ii < itemCount; ii++)
                {
                    if (result[ii].Error == 0)
                    {
                        OPCTag tag = Tags[def[ii].ClientHandle];
                        tag.handleServer = result[ii].HandleServer;
                        tag.CanonicalDataType = result[ii].CanonicalDataType;
                        tag.AccessRight = result[ii].AccessRights;
                        succeeded = true;
                        _logger.Trace(tag.ItemID);
                    }
                    else
                    {
                        _logger.Error(def[ii].ItemId + " - ошибка 0x" + result[ii].Error.ToString("X"));
                    }
                }
            }
            finally
            {
                RWLocker.ReleaseWriterLock();
            }

            return succeeded;
        }
    }
}
