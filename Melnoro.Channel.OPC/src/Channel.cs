/*
 * Models one channel object of the OPC server and the devices opened on it. The constructor
 * subscribes a group of fifteen channel tags, each named ItemID plus a dot and a property name.
 * Server callbacks then update Connected, forward the channel-state text through StateChanged, and
 * record the activity-control value from the first callback. Callers read and write any channel
 * property by its suffix and use TestOpenKPChannel to see whether a device may be opened now.
 * Dispose detaches the callbacks, removes the group and disposes every KP in KPMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using OPC.Data;

namespace Melnoro.Channel.OPC
{
    public class Channel: IDisposable
    {
        public readonly string ItemID; // DA
        /// <summary>
        /// Devices opened on this channel, keyed by the device number that ChannelDisp parses from
        /// the item name. Callers lock on this dictionary when they read or change it, and Dispose
        /// does the same.
        /// </summary>
        public readonly Dictionary<Int32, KP> KPMap = new Dictionary<Int32, KP>(); // DA
        /// <summary>
        /// Volatile because the callback threads write it and other threads read it; it is true
        /// while the server reports Нет_связи as false.
        /// </summary>
        public volatile bool Connected; // DA

        protected OPCGroup _group;
        /// <summary>
        /// Set until the first data or property callback arrives; TestOpenKPChannel blocks while it
        /// is set.
        /// </summary>
        private bool _firstCallback;        // первый callback не игнорируется
        /// <summary>
        /// счетчик callbackов; для любого callback значение переменной CallbackNumber +1
        /// </summary>
        private int _callbackNumber;

        /// <summary>
        /// OPCv5 when a core client is passed, otherwise OPCv3; Dispose uses it to choose which
        /// callback to detach.
        /// </summary>
        private readonly Melnoro.IKPBasis.OPCType _opcType;
        private readonly OpcServer _srv;
        private readonly Valnevia.OPC.Core.Client.CoreClient _opcCore;
        private byte? _activeControl;
        private readonly EventHandler<EventArgs> _onServerNAErrorHandler;

        private readonly Logger _logger;

        public Channel(String itemID, OpcServer srv, Valnevia.OPC.Core.Client.CoreClient opcCore, EventHandler<EventArgs> onServerNaError = null)
        {
            _logger = LogManager.GetCurrentClassLogger();

            ItemID = itemID;

            _srv = srv;
            _opcCore = opcCore;

            if (_opcCore != null)
            {
                _opcType = Melnoro.IKPBasis.OPCType.OPCv5;
            }
            else { _opcType = Melnoro.IKPBasis.OPCType.OPCv3; }

            // The suffixes after the dot are the names the callbacks switch on and the property
            // names callers pass to GetPropertyValue.
            List<String> _itemIDsChannel = new List<String>
            {
                    ItemID + ".Активность",
                    ItemID + ".Управление_активностью",
                    ItemID + ".Тип_резервирования",
                    ItemID + ".Права_канала",
                    ItemID + ".СОМ_порт",
                    ItemID + ".Модем",
                    ItemID + ".Последовательный_опрос",
                    ItemID + ".Текущее_КП",
                    ItemID + ".Ограничение_времени_сеанса",
                    ItemID + ".Ограничение_времени_соединения",
                    ItemID + ".Приоритет_передачи_файлов_в_канале",
                    ItemID + ".Приоритет_передачи_файлов_в_КП",
                    ItemID + ".Запрет_обмена",
                    ItemID + ".Состояние_канала",
                    ItemID + ".Нет_связи"
            };

            _firstCallback = true;
            _onServerNAErrorHandler = onServerNaError;

            /// создание группы серверных тэгов для обращения к каналу
            /// & реализация отписки создаваемых в классе объектов
            /// & реализация подписки на callback сервера            
            _group = new OPCGroup(_srv, _opcCore, "KPChannel", ChannelDisp.GetGroupHandle(),
                _itemIDsChannel,
                OnDataChange, OnPropertiesChanged, onServerNaError, 20);
        }

        /// <summary>
        /// propertyName is appended to ItemID as is, so it must include the leading dot, as in
        /// ".Активность". Returns defaultValue once the group is disposed or has failed.
        /// </summary>
        public object GetPropertyValue(string propertyName, object defaultValue)
        {
            if (_group == null || _group.Error)
                return defaultValue;

            return _group.GetValue(ItemID + propertyName, defaultValue);
        }

        /// <summary>
        /// Returns false with value null when the group is disposed or has failed; otherwise
        /// returns the group's own result.
        /// </summary>
        public bool GetPropertyValue(string propertyName, out object value)
        {
            value = null;

            if (_group == null || _group.Error)
                return false;

            return _group.GetValue(ItemID + propertyName, out value);
        }

        /// <summary>
        /// Writes synchronously through the group, with the same dotted-suffix naming as
        /// GetPropertyValue; returns false without a usable group.
        /// </summary>
        public bool SetPropertyValue(string propertyName, object value)
        {
            if (_group == null || _group.Error)
                return false;

            return _group.SyncWrite(ItemID + propertyName, value);
        }

        /// <summary>
        /// Only Mode.Normal checks anything. There an inactive channel refuses; a non-modem or
        /// non-sequential channel accepts any device; otherwise only the device in Текущее_КП is
        /// accepted.
        /// </summary>
        public bool TestOpenKPChannel(Mode mode, int kpNumber)
        {
            if (_group.Error)
                return false;

            // Ждем окончания ServerStart - первого callback
            while (_firstCallback)
                System.Threading.Thread.Sleep(100);

            if (mode == Mode.Normal)
            {
                if (!(bool) _group.GetValue(ItemID + ".Активность", true))
                    return false;

                if (!(bool) _group.GetValue(ItemID + ".Модем", false))
                    return true;

                if (!(bool)_group.GetValue(ItemID + ".Последовательный_опрос", false))
                    return true;

                // Reached only for an active channel that uses a modem with sequential polling;
                // for example, with Текущее_КП = 3 only kpNumber 3 passes.
                var curKPNumber = (byte)_group.GetValue(ItemID + ".Текущее_КП", (byte)0);
                return curKPNumber == kpNumber;
            }

            return true;
        }

        #region Обратный вызов сервера

        // Callback может вызываться как из одного потока, так и из разных потоков, причем не обязательно одновременно
        // Важно не держать объекты заблокированными более чем на время выполнения callback

        public event EventHandler<StateChangeEventArgs> StateChanged;

        /// <summary>
        /// The event is raised on the callback thread that called this method.
        /// </summary>
        void SendState(string msg, double p = 0)
        {
            if (StateChanged != null)
                StateChanged(this, new StateChangeEventArgs(msg, p));
        }

        void OnPropertiesChanged(object sender, Valnevia.OPC.Core.Client.PropertiesChangedEventArgs e)
        {
            System.Threading.Interlocked.Increment(ref _callbackNumber);
            // Reads and clears the flag, so only a callback that still sees it set treats its
            // batch as the first. Clearing it also releases the wait in TestOpenKPChannel.
            var firstCallback = _firstCallback;
            _firstCallback = false;

            Valnevia.OPC.Core.ObjectProperty[] Properties = e.Updates;
            // идет выделение св-в объекта
            List<Valnevia.OPC.Core.ObjectProperty> OPCPropertiesList = new List<Valnevia.OPC.Core.ObjectProperty>(Properties);

            Dictionary<long, Valnevia.OPC.Core.PropertyDefinitionFull> defsDic = new Dictionary<long, Valnevia.OPC.Core.PropertyDefinitionFull>();
            // Fetches the definitions for all updated ids in one call and indexes them by Id, so
            // each update's property name is found by lookup. This needs _opcCore, which the
            // constructor sets only in OPCv5 mode.
            foreach (var def in _opcCore.GetSpecificPropertyDefinitions(OPCPropertiesList.Select(p => p.DefinitionId).ToArray()))
                defsDic[def.Id] = def;

            foreach (Valnevia.OPC.Core.ObjectProperty opcProperty in OPCPropertiesList)
            {
                string name = defsDic[opcProperty.DefinitionId].Name;

                switch (name)
                {
                    case "Состояние_канала":
                        SendState("Состояние канала: " + opcProperty.Value, 0);
                        break;

                    case "Нет_связи":
                        // The server tag reports a lost link, so its value is inverted: Нет_связи
                        // = true makes Connected false.
                        Connected = !(bool) opcProperty.Value;
                        break;

                    case "Управление_активностью":
                        // После старта сервера, если активна = 2, то мы забираем право управления активностью, чтобы активность канала не переключалась СМ.                        
                        if(firstCallback)
                            _activeControl = (byte) opcProperty.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Метод подписки на callback сервера при смене состояния устройства
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Список объектов который сменил свое состояние</param>
        void OnDataChange(object sender, OnDataChangeEventArgs e)
        {
            System.Threading.Interlocked.Increment(ref _callbackNumber);
            var firstCallback = _firstCallback;
            _firstCallback = false;

            foreach (OPCTagData opcTag in e.data)
            {
                //Определяем какое св-во канала изменилось и какой канал изменил св-во                
                int delimIdx = opcTag.ItemID.LastIndexOf('.');
                string pref = opcTag.ItemID.Substring(0, delimIdx);
                string name = opcTag.ItemID.Substring(delimIdx + 1);

                if (pref != ItemID) continue;

                switch (name)
                {
                    case "Состояние_канала":
                        SendState("Состояние канала: " + opcTag.Value, 0);
                        break;

                    case "Нет_связи":
                        Connected = !(bool)opcTag.Value;
                        break;

                    case "Управление_активностью":
                        // После старта сервера, если активна = 2, то мы забираем право управления активностью, чтобы активность канала не переключалась СМ.                        
                        if (firstCallback)
                            _activeControl = (byte)opcTag.Value;
                        break;
                }
            }
        }
        #endregion

        #region Реализация IDisposable

        public virtual void Dispose()
        {            
            // Cleared first, so readers see the channel as disconnected even if the cleanup below
            // throws.
            Connected = false;

            try
            {
                if (_group != null)
                {
                    // удаление потоковой подписки
                    switch (_opcType)
                    {
                        case Melnoro.IKPBasis.OPCType.OPCv3:
                            _group.OnDataChange -= OnDataChange;
                            break;
                        case Melnoro.IKPBasis.OPCType.OPCv5:
                            _group.OnPropertiesChanged -= OnPropertiesChanged;
                            break;
                    }

                    if (_onServerNAErrorHandler != null)
                        _group.OnServerNAError -= _onServerNAErrorHandler;

                    _group.Remove();
                    // With _group null, the property accessors return their defaults or false from
                    // here on.
                    _group = null;
                }

                lock (KPMap)
                {
                    foreach (KP kp in KPMap.Values)
                        kp.Dispose();

                    KPMap.Clear();
                }
            }
            catch (Exception ex)
            {
                // Errors during cleanup are only logged; Dispose never rethrows them, and
                // finalization is still suppressed.
                if (_logger.IsErrorEnabled) _logger.Error(ex);
            }

            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
