/*
 * Owns the OPC server connection and a runtime object that maps numeric OPC ids to item names, and
 * hands out channels and devices. The constructor creates the runtime and connects, logging any
 * failure instead of throwing; OpenKPChannel later turns a missing runtime or server into an error
 * message. OpenKPChannel resolves an id to a name like "Chan.KP_5", splits it into a channel name
 * and a device number, then finds or creates the Channel in _channelMap and the KP in that
 * channel's KPMap, each under a lock on its map. UnInit disposes every channel and disconnects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using NLog;
using OPC.Data;
using OPCServerEx;

namespace Melnoro.Channel.OPC
{
    public class ChannelDisp: IDisposable
    {
        private OpcServer _opcServer;
        private readonly IOPCRuntime OpcRuntime;

        /// <summary>
        /// Shared by all instances; incremented atomically, so group handles are unique within the
        /// process and start at 1.
        /// </summary>
        private static int _groupHandle;

        public static int GetGroupHandle()
        {
            return Interlocked.Increment(ref _groupHandle);
        }

        /// <summary>
        /// Channels keyed by channel name, the part of the item name before its last dot. Access is
        /// under a lock on this dictionary.
        /// </summary>
        readonly Dictionary<string, Channel> _channelMap = new Dictionary<string, Channel>();

        private readonly Logger _logger;

        private readonly EventHandler<StateChangeEventArgs> _onStateChangeHandler;

        public ChannelDisp(EventHandler<StateChangeEventArgs> onStateChange)
        {
            _onStateChangeHandler = onStateChange;
            _logger = LogManager.GetCurrentClassLogger();

            try
            {
                // On failure OpcRuntime stays null and every later OpenKPChannel call returns
                // false.
                OpcRuntime = (OPCRuntime)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("125FADFA-357D-4DFD-9DEE-DB7C0B75F591")));
            }
            catch(Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(ex, "Исключение в конструкторе OPCServerEx.OPCRuntime(): ");
                }
            }

            // Init also only logs failures, leaving _opcServer null rather than throwing from the
            // constructor.
            Init("VALNEVIA.OPCServerOm3");
        }

        #region Реализация IDisposable

        /// <summary>
        /// Calling it again is harmless: after the first UnInit the map is empty and _opcServer is
        /// null.
        /// </summary>
        public void Dispose()
        {
            UnInit();
        }
        #endregion

        public void UnInit()
        {
            try
            {
                // Each channel disposes its own devices, so this releases every KP opened through
                // this dispatcher.
                lock (_channelMap)
                {
                    foreach (Channel channel in _channelMap.Values)
                        channel.Dispose();

                    _channelMap.Clear();
                }

                if (_opcServer != null)
                    _opcServer.Disconnect();

                _opcServer = null;
            }
            catch (Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(ex, "Исключение в UnInit(): ");
                }
            }
        }

        /// <summary>
        /// Метод открытия КП
        /// </summary>
        /// <param name="KPOPCID"></param>
        /// <param name="mode"></param>
        /// <param name="kp"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        public bool OpenKPChannel(Int32 KPOPCID, Mode mode, out KP kp, out String ErrMsg)
        {
            kp = null;
            ErrMsg = String.Empty;

            if (_logger.IsTraceEnabled)
            {                
                _logger.Trace("Открытие канала...");
            }

            /// проверка корректности объекта OpcRuntime
            if (OpcRuntime == null)
            {
                ErrMsg = "Не удалось подключиться к OPCRuntime";
                return false;
            }

            /// проверка корректности подключения к серверу
            if (_opcServer == null)
            {
                ErrMsg = "Не удалось подключиться к OPCServer";
                return false;
            }            

            /// Получение полного id КП (ChannelID.KPID_NUMBER) по его OPC ID
            string ItemID = String.Empty;
            try
            { 
                // ItemID - KPITEMNAME_(полное имя КП с номером) при успешном исполнении
                OpcRuntime.GetItemID(KPOPCID, true, out ItemID);
            }
            catch (Exception)
            {
                ErrMsg = "Не найден объект с указанным OPCID";

                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(ErrMsg);
                }
             
                return false;
            }

            /// Определение имени канала
            int delimIdx = ItemID.LastIndexOf('.');
            if (delimIdx == -1)
            {
                ErrMsg = "Некорректное имя КП в АП ОРС сервера";
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(ErrMsg);
                }

                return false;
            }
            string ChannelName = ItemID.Substring(0, delimIdx);

            /// Определение номера КП
            int KPNumber = -1;
            // The number is taken after the last underscore of the whole name: "Chan.KP_5" gives
            // 5. "Chan_2.KP" gives "2.KP", which fails to convert and leaves -1.
            delimIdx = ItemID.LastIndexOf('_');
            if (delimIdx != -1)
            {
                try
                { 
                    KPNumber = Convert.ToInt32(ItemID.Substring(delimIdx + 1));
                }
                catch (Exception) { }
            }

            // Both a failed parse and a parsed 0 are rejected.
            if (KPNumber == -1 || KPNumber == 0)
            {
                ErrMsg = "Невозможно определить номер КП из имени " + ItemID;
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(ErrMsg);
                }

                return false;                
            }
            
            bool oldKP = true;
            Channel channel;
            lock (_channelMap)
            {
                if (!_channelMap.TryGetValue(ChannelName, out channel))
                {
                    oldKP = false;
                    // No core client is passed, so every channel created here runs in OPCv3 mode
                    // and receives tag callbacks.
                    channel = new Channel(ChannelName, _opcServer, null);
                    _channelMap.Add(ChannelName, channel);

                    // Subscribed once, when the channel is created, so a reused channel does not
                    // add a second handler.
                    channel.StateChanged += _onStateChangeHandler;
                }
            }

            // A new device is looked up again and inserted under one lock on KPMap, so two
            // concurrent opens of the same new device share one KP.
            if (oldKP)
            {
                lock (channel.KPMap)
                {
                    if (channel.KPMap.TryGetValue(KPNumber, out kp))
                        return true;
                }
            }

            lock (channel.KPMap)
            {
                if (channel.KPMap.TryGetValue(KPNumber, out kp))
                    return true;

                // The new KP joins the channel's map, and the channel disposes it.
                kp = new KP(KPOPCID, ItemID, KPNumber, _opcServer, null, channel, null);
                channel.KPMap.Add(KPNumber, kp);
            }

            return true;
        }
        
        /// <summary>
        /// Инициализация объекта OPCServer
        /// </summary>
        /// <param name="ProgID"></param>
        private void Init(String ProgID)
        {            
            /// подключение к серверу
            try
            {
                /// создание объекта OpcServer
                _opcServer = new OpcServer();
            }
            catch (Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(ex, "Исключение в конструкторе OpcServer: ");
                }

                return;
            }

            try
            {
                // Connects by ProgID; on failure _opcServer is set to null, which OpenKPChannel
                // reports.
                _opcServer.Connect(ProgID);                
            }
            catch(Exception ex)
            {               
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error("Не удалось подключиться к ОРС серверу " + ProgID + ": " + ex.Message);
                }

                _opcServer = null;
                return;
            }

            // Blocks for one second after connecting before the client name is set.
            System.Threading.Thread.Sleep(1000);

            try
            {
                // The process id makes the client name differ per process, for example
                // "KPChannel_1234". A failure here is logged and leaves the connection in use.
                _opcServer.SetClientName("KPChannel_" + Process.GetCurrentProcess().Id);
            }
            catch (Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(ex, "Исключение в SetClientName(): ");
                }
            }
        }
    }
}
