namespace Melnoro.Channel.OPC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using global::OPC.Data;
    using global::OPC.Wrappers;
    using OPCBase;

    /// <summary>
    /// Reads description and processor type of each controller, plus each channel's description, in
    /// one pass; the constructor blocks until the server's first data callback arrives, or for
    /// FirstDataTimeout at most.
    /// </summary>
    public class ControllersDescriptionReader
    {
        private const string ControllerTypeProperty = ".Тип_ЦП";
        private const string DescriptionProperty = ".Описание";
        private const int FirstDataTimeout = 10000;

        private OpcServer _server;
        private readonly string[] _controllers;

        /// <summary>
        /// Used only during construction and disposed once the first callback has filled the
        /// dictionaries or FirstDataTimeout has passed.
        /// </summary>
        private readonly Group _controllerGroup;
        private readonly Dictionary<string, string> _channelsDescriptions;
        private readonly Dictionary<string, string> _controllersDescriptions;
        private readonly Dictionary<string, ValneviaControllerType> _controllersTypes;

        private readonly ManualResetEvent _completed;

        public ControllersDescriptionReader(OpcServer server, IEnumerable<string> controllers)
        {
            this._server = server;
            this._completed = new ManualResetEvent(false);

            this._controllers = controllers.ToArray();

            List<Item> items =  new List<Item>();
                 
            this._channelsDescriptions = new Dictionary<string, string>();
            this._controllersDescriptions = new Dictionary<string, string>();
            this._controllersTypes = new Dictionary<string, ValneviaControllerType>();

            // Добавляем в OpcGroup Item-ы для получения данных
            this._controllerGroup = new Group(server, "Melnoro.Channel.OPC", 1000);
            this._controllerGroup.DataChanged += OnDataChanged;

            items.AddRange(this._controllers.Select(itemId => new Item(itemId + DescriptionProperty, true)));
            // Channel items come from the part before the first dot, deduplicated, so a channel
            // with several controllers is requested once: "Канал_1.КП_2" and "Канал_1.КП_3" both
            // yield "Канал_1.Описание".
            items.AddRange(this._controllers.Select(c => c.Split('.').First() + DescriptionProperty).Distinct().Select(itemId => new Item(itemId, true)));            
            items.AddRange(this._controllers.Select(itemId => new Item(itemId + ControllerTypeProperty, true)));

            this._controllerGroup.AddItems(items);

            // If the server never raises DataChanged (no items, or none it knows), construction
            // returns after FirstDataTimeout with nothing read.
            this._completed.WaitOne(FirstDataTimeout);
            this._controllerGroup.Dispose();
        }

        public IEnumerable<ControllerInfo> Controllers
        {
            get
            {
                return from controllerId in _controllers
                       let channelName = controllerId.Split('.').First()
                       let channelDescription = this._channelsDescriptions.TryGetValue(channelName, out string description) ? description : string.Empty
                       let controllerDescription = this._controllersDescriptions.TryGetValue(controllerId, out string descr) ? descr : string.Empty
                       let controllerType = this._controllersTypes.TryGetValue(controllerId, out ValneviaControllerType valneviaControllerType) ? valneviaControllerType : (ValneviaControllerType)(-1)
                       select new ControllerInfo(controllerId, channelDescription, controllerDescription, controllerType);
            }
        }

        private void OnDataChanged(object sender, DataChangeEventArgs e)
        {
            // Unsubscribes on the first callback, so only items delivered in that first
            // notification are recorded; later updates are ignored.
            this._controllerGroup.DataChanged -= OnDataChanged;

            foreach (var item in e.Items)
            {
                if (item.ItemId.Contains(ControllerTypeProperty))
                {
                    OnControllerTypeRecieved(item);
                }

                // Type items also fall through here; stripping DescriptionProperty leaves them
                // unchanged, so they are stored as controller descriptions under their full type
                // item id, not the controller id.
                string name = item.ItemId.Replace(DescriptionProperty, string.Empty);

                // A dotted name is a "channel.controller" id; a dotless one is a channel.
                if (name.Contains('.'))
                {
                    this._controllersDescriptions[name] = Convert.ToString(item.Value);
                }
                else
                {
                    this._channelsDescriptions[name] = Convert.ToString(item.Value);
                }
            }
            this._completed.Set();
        }

        private void OnControllerTypeRecieved(Item item)
        {
            var name = item.ItemId.Replace(ControllerTypeProperty, string.Empty);
            // Convert.ToInt32 throws if the value is null or not numeric, which aborts the rest of
            // this callback and leaves the constructor waiting for FirstDataTimeout.
            this._controllersTypes[name] = (ValneviaControllerType)Convert.ToInt32(item.Value);
        }
    }
}
