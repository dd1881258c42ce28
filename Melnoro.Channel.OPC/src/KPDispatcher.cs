/*
 * Opens KPs for callers of IKPDispatcher and owns the connection to the OPC server that they
 * share. A KP is given either by tag or by numeric OPC id. Both are resolved through one of two
 * server APIs chosen by _opcType: for OPCv3, a COM runtime plus an OpcServer; for OPCv5,
 * CoreClient and ConfigClient over TCP. The tag is split into a channel name and a KP number.
 * Channel2 objects are created on first use and shared by all KPs whose tags have the same prefix.
 * Connections are created by the constructor, re-created when a lookup finds them missing, and
 * torn down by UnInit after every channel is disposed.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Common.Strings;
using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Client;
using Valnevia.OPC.Core.Client.Config;
using Valnevia.OPC.Core.Client.Core;
using NLog;
using OPC.Data;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Files;
using Melnoro.IKPBasis.IKP;
using Melnoro.IKPBasis.IKPDispatcher;
using Melnoro.Strings;
using OpcServer = OPC.Data.OpcServer;
using IKP = Melnoro.IKPBasis.IKP;
using ICommand = Melnoro.IKPBasis.ICommand;

namespace Melnoro.Channel.OPC
{
    /// <summary>
    /// Класс реализующий IKPDispatcher { интерфейс работы с ОМЬ из АРМ ОАР }
    /// </summary>
    /// <remarks>
    /// В класс загоняется опериативная нагрузка коммуникаций с ОМь.
    /// Этот класс будет менять OPC версию сервера для работы с ОМь.
    /// 
    /// </remarks>
    public class KPDispatcher : IKPDispatcher, IDisposable
    {
        private readonly OPCType _opcType = OPCType.OPCv3;
        private readonly Logger _logger;

        /// <summary>
        /// Channels keyed by the tag part before the last '.'; locked on itself while being read or
        /// changed.
        /// </summary>
        private Dictionary<string, Channel2> _channelMap = new Dictionary<string, Channel2>();

        /// <summary>
        /// Process-wide counters, incremented atomically; the first handle each returns is 1.
        /// </summary>
        private static int
            _groupHandle = 0,
            _kpHandle = 0,
            _commandHandle = 0;

        /// <summary>
        /// Guards creation and teardown of the OpcServer and the v5 clients.
        /// </summary>
        private readonly object _opcLock = new object();
        private OpcServer _opcServer;
        private OPCServerEx.IOPCRuntime _opcRuntime;
        /// <summary>
        /// Static, so the v5 clients are shared by every KPDispatcher in the process; a later
        /// InitOPC5 or disconnect replaces them for all of them.
        /// </summary>
        private static CoreClient _opcCore;
        private static ConfigClient _opcConfig;

        private KPFileChecksumStorage _fileServiceChecksumStorage;

        private string _opcHost;
        private int _opcPort;

        public KPDispatcher(OPCType type, KPFileChecksumStorage fileServiceChecksumStorage, string opcHost = "", int opcPort = 0)
        {
            _logger = LogManager.GetCurrentClassLogger();
            _opcType = type;
            _opcHost = opcHost;
            _opcPort = opcPort;
            _fileServiceChecksumStorage = fileServiceChecksumStorage;
            // A failed connection here does not throw; the first lookup that needs the server
            // tries again through InitIfNeedOPCServer.
            InitOPCServer();
        }

        /// <summary>
        /// ОткрытьКп()
        /// </summary>
        /// <param name="kpOpcTag"></param>
        /// <param name="password"></param>
        /// <param name="priority"></param>
        /// <param name="state"></param>
        /// <param name="error_msg"></param>
        /// <returns></returns>
        public global::Melnoro.IKPBasis.IKP.IKP2 OpenKP(string kpOpcTag, string password,
            KPPriority priority, out ICommand.KPCommandState state, out string error_msg)
        {
            // A tag that cannot be resolved to an id yields a NullKP with state Error, not null.
            NullKP retval = new NullKP();
            error_msg = string.Empty;
            state = ICommand.KPCommandState.Error;

            int kpOPCId = GetId(kpOpcTag);

            if (kpOPCId < 0)
            {
                error_msg = "Сбой при получении идентификатора объекта КП";
                return retval;
            }

            return OpenKP(kpOPCId, password, priority, out state, out error_msg);
        }

        /// <summary>
        /// ОткрытьКп()
        /// </summary>
        /// <param name="kp_opc_id"></param>
        /// <param name="password"></param>
        /// <param name="priority"></param>
        /// <param name="state"></param>
        /// <param name="error_msg"></param>
        /// <returns></returns>
        public global::Melnoro.IKPBasis.IKP.IKP2 OpenKP(int kp_opc_id, string password,
            KPPriority priority, out ICommand.KPCommandState state, out string error_msg)
        {
            // Resolves the id to a tag, then parses it. Everything before the last '.' names the
            // channel, and the digits after the last '_' are the KP number. For example,
            // "Ch1.KP_5" gives channel "Ch1" and number 5. For "A_1.KP" the text after '_' is
            // "1.KP", which does not convert, so the number stays -1 and the call fails. Each
            // failure returns a NullKP with state Error and a message.
            error_msg = string.Empty;
            state = ICommand.KPCommandState.Error;
            NullKP retval = new NullKP();

            _logger.Trace("Открытие канала с КП OPCID=" + kp_opc_id.ToString() + " ...");
            string kp_tag_name = GetKPItemId(kp_opc_id, out error_msg);
            if (kp_tag_name == string.Empty)
                return retval;

            _logger.Trace("Найден КП - " + kp_tag_name);
            int index = kp_tag_name.LastIndexOf('.');

            if (index == -1)
            {
                error_msg = "Некорректное имя КП в АП ОРС сервера";
                _logger.Error(error_msg);
                return retval;
            }

            string channel_name = kp_tag_name.Substring(0, index);

            int num = -1;
            index = kp_tag_name.LastIndexOf('_');

            if (index != -1)
                try
                {
                    num = Convert.ToInt32(kp_tag_name.Substring(index + 1));
                }
                catch (Exception)
                {
                }

            // 0 is rejected along with the parse failure, so KP numbers must be positive.
            if ((num == -1) || (num == 0))
            {
                error_msg = "Невозможно определить номер КП из имени " + kp_tag_name;
                _logger.Error(error_msg);
                return retval;
            }

            Channel2 channel;
            bool channel_is_found = true;

            // The channel is created inside the map lock, so two concurrent opens of the same
            // channel cannot create it twice.
            lock (_channelMap)
                if (!_channelMap.TryGetValue(channel_name, out channel))
                {
                    channel_is_found = false;
                    channel = new Channel2(channel_name, _opcServer, _opcCore, OnServerNAError);
                    _channelMap.Add(channel_name, channel);
                    _logger.Trace("Создан объект канал - " + channel_name);
                }

            KP2 kp = null;

            // A channel created just now has no KPs yet, so the search is only needed for an
            // existing channel.
            if (channel_is_found)
            {
                kp = channel.FindKP(num);
                if (kp != null)// Найден КП - ошибка
                {
                    error_msg = "КП уже было открыто";
                    _logger.Error(error_msg);
                    // Reopening an already open KP returns the same object with an extra
                    // reference. It can also raise the KP's priority. State is Completed, although
                    // error_msg is filled in.
                    kp.AddRef();
                    channel.SetKPPriority(kp, priority);

                    state = ICommand.KPCommandState.Completed;
                    return kp;
                }
            }

            // Create KP
            kp = new KP2(kp_opc_id, password, priority, GetKPHandle(), 
                kp_tag_name, num, _opcServer, _opcCore, channel, OnServerNAError);
            // The KP is added to the channel's map only. AddKP throws if a KP with this number is
            // already there.
            channel.AddKP(kp);

            // Set FILE delegates
            if (_fileServiceChecksumStorage != null)
            {
                // Delegates from the checksum storage are wired only when a storage was passed in;
                // otherwise they are left unset.
                kp.FileNumbersByNameFileAlreadyUpToDateHandler =
                    _fileServiceChecksumStorage.FileAlreadyUpToDate;

                kp.GetFileNumbersByNameFileDataHandler = _fileServiceChecksumStorage.GetFileData;

                kp.GetCommandCheckHashOnDeviceHandler = _fileServiceChecksumStorage.GetCommandCheckHashOnDevice;

                kp.SetFileNumbersByNameFileHashHandler = _fileServiceChecksumStorage.SaveHash;

                kp.GetFileNumbersByNameFileHashHandler = _fileServiceChecksumStorage.GetMD5Hash;
            }

            _logger.Trace("Создан объект КП - " + kp_tag_name);

            state = ICommand.KPCommandState.Completed;
            return kp;
        }//OpenKP

        /// <summary>
        /// Закрывает каналы и OPC-сервер
        /// </summary>
        public void UnInit()
        {
            // Disposes every channel, logging each failure and going on to the next, then empties
            // the map. The finally block disconnects from the server even when the method returns
            // early on an empty or null map.
            try
            {
                if (_channelMap == null) return;
                lock (_channelMap)
                {
                    if (_channelMap.Count == 0) return;
                    _logger.Trace("Удаление каналов...");
                    foreach (Channel2 ch in _channelMap.Values)
                    {
                        string chname = ch.ItemID;
                        try
                        {
                            ch.Dispose();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Исключение при удалении канала " + chname + " в UnInit()");
                        }
                    }
                    _channelMap.Clear();
                    _logger.Trace("Удаление каналов закончено");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Исключение при удалении каналов в UnInit()");
            }
            finally
            {
                DisconnectOPCServer();
            }
        }//UnInit()

        /// <summary>
        /// Диспоузит все открытые каналы
        /// </summary>
        public void Dispose()
        {
            // Same as UnInit; safe to call more than once because UnInit finds the map empty the
            // second time.
            UnInit();
        }

        /// <summary>
        /// GetKPItemId()
        /// </summary>
        /// <param name="kp_opc_id"></param>
        /// <param name="error_msg"></param>
        /// <returns></returns>
        private string GetKPItemId(int kp_opc_id, out string error_msg)
        {
            string retval = string.Empty;
            error_msg = string.Empty;

            // Connects first if needed; without a connection the result is an empty string plus an
            // error message.
            if (!InitIfNeedOPCServer())
            {
                error_msg = "Не удалось подключиться к Сервер ОМЬ";
                _logger.Error(error_msg);
                return retval;
            }

            return GetKPItemIdFromOPCServer(kp_opc_id, out error_msg);
        }

        //GetKPItemIdFromOPCServer()
        private string GetKPItemIdFromOPCServer(int kp_opc_id, out string error_msg)
        {
            error_msg = string.Empty;
            // An unknown server type yields an empty string with no error message.
            switch (_opcType)
            {
                case OPCType.OPCv3: return GetKPItemIdFromOPCv3(kp_opc_id, out error_msg);
                case OPCType.OPCv5: return GetKPItemIdFromOPCv5(kp_opc_id, out error_msg);
                default: return string.Empty;
            }
        }

        //GetKPItemIdFromOPCv5()
        private string GetKPItemIdFromOPCv5(int kp_opc_id, out string error_msg)
        {
            string retval = string.Empty;
            error_msg = string.Empty;

            try
            {
                // An id with no name gives an empty string and no error message; only an exception
                // sets error_msg.
                var fullNames = _opcCore.GetFullNamesFromIds(new long[] { kp_opc_id });
                if (fullNames.Length > 0)
                    retval = fullNames[0];
            }
            catch (Exception)
            {
                retval = string.Empty;
                error_msg = "Не найден объект с указанным OPCID";
                _logger.Error(error_msg);
            }
            return retval;
        }

        //GetKPItemIdFromOPCv3()
        private string GetKPItemIdFromOPCv3(int kp_opc_id, out string error_msg)
        {
            string retval = string.Empty;
            error_msg = string.Empty;

            // At most two attempts. When the exception message contains the error code that
            // CheckOPCServerStatus also treats as a lost connection, the runtime object is
            // re-created and the call retried once. Any other failure ends the loop with an error
            // message. If both attempts fail with that code, the result is empty and error_msg
            // stays empty.
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    _opcRuntime.GetItemID(kp_opc_id, true, out retval);
                }
                catch (Exception ex)
                {
                    retval = string.Empty;
                    if (ex.Message.Contains("0x800706BA"))
                    {
                        _opcRuntime = null;
                        InitOPCRuntime();
                        continue; // и все сначала
                    }

                    error_msg = "Не найден объект с указанным OPCID";
                    _logger.Error(error_msg);
                    break;
                }
                break;
            }

            return retval;
        }//GetKPItemIdFromOPCv3()

        /// <summary>
        /// GetId()
        /// </summary>
        /// <param name="kpItemId"></param>
        /// <returns></returns>
        private int GetId(string kpItemId)
        {
            // When the server check fails, a modal error box is shown on the calling thread and -1
            // is returned; the same -1 is returned if connecting fails.
            if (!Utils.CheckOPCServer(_opcType, _opcHost, _opcPort))
            {
                string strVersion = Utils.GetOPCIdByType(_opcType);
                MessageBox.Show(
                    string.Format(Melnoro.Strings.Properties.Resources.ServerErrorRegistrationTryAgain, strVersion),
                    global::Common.Strings.Properties.Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return -1;
            }

            if (!InitIfNeedOPCServer())
                return -1;

            return GetIdFromOPCServer(kpItemId);
        }//GetId()


        private int GetIdFromOPCServer(string kpItemId)
        {
            // Every failure path of the lookups returns -1, which OpenKP treats as "not found".
            switch (_opcType)
            {
                case OPCType.OPCv3: return GetIdFromOPCv3(kpItemId);
                case OPCType.OPCv5: return GetIdFromOPCv5(kpItemId);
                default: return -1;
            }
        }

        //GetIdFromOPCv5()
        private int GetIdFromOPCv5(string kpItemId)
        {
            int retval = -1;
            string[] ids = kpItemId.Split('.');

            if (ids.Length == 0)
                return retval;

            try
            {
                // An empty result leaves -1. The object id is a long, narrowed to int here.
                var objects = _opcCore.GetObjectsFromFullNames(new string[] { kpItemId });
                if (objects.Length > 0)//объект найден
                    retval = (int)objects[0].ObjectId;
            }
            catch (Exception exception)
            {
                retval = -1;
                _logger.Error(exception, "Исключение в OPC, идентификатора объекта");
            }
            return retval;
        }

        //GetIdFromOPCv3()
        private int GetIdFromOPCv3(string kpItemId)
        {
            string[] ids = new string[] { kpItemId };
            object pids;
            object pErrors;
            string info;

            try
            {
                _logger.Info("Пытаемся запустить функцию IOPCRuntime.GetIDsByItemID: " + kpItemId);
                // Every v3 lookup is delayed by half a second before the runtime is called.
                System.Threading.Thread.Sleep(500);
                _opcRuntime.GetIDsByItemID(ids.Length, ids, out pids, out pErrors, out info);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Исключение в OPC, идентификатора объекта");
                return -1;
            }

            // Both outputs are arrays with one entry per requested name; a nonzero error for the
            // single name means not found.
            if (((int[])pErrors)[0] != 0)
                return -1;

            return ((int[])pids)[0];
        }// GetIdFromOPCv3()

        /// <summary>
        /// makes group handle
        /// </summary>
        /// <returns></returns>
        private static int GetGroupHandle()
        {
            return Interlocked.Increment(ref _groupHandle);
        }

        /// <summary>
        /// makes KP handle
        /// </summary>
        /// <returns></returns>
        private static int GetKPHandle()
        {
            return Interlocked.Increment(ref _kpHandle);
        }

        /// <summary>
        /// makes command handle
        /// </summary>
        /// <returns></returns>
        internal static int GetCommandHandle()
        {
            return Interlocked.Increment(ref _commandHandle);
        }
        /// <summary>
        /// Инициализация Runtime сервера
        /// </summary>
        /// <returns></returns>
        private bool InitOPCRuntime()
        {
            // Creates the COM runtime only when there is none, so it can be called repeatedly;
            // returns whether a runtime now exists.
            if (_opcRuntime == null)
            {
                try
                {
                    Type srvtype;
                    // OPCServerEx.OPCRuntime
                    srvtype = Type.GetTypeFromCLSID(new Guid("125FADFA-357D-4DFD-9DEE-DB7C0B75F591"));
                    _opcRuntime = (OPCServerEx.OPCRuntime)Activator.CreateInstance(srvtype);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }

            return _opcRuntime != null;
        }//InitOPCRuntime()

        /// <summary>
        /// InitIfNeedOPCServer()
        /// </summary>
        /// <returns></returns>
        private bool InitIfNeedOPCServer()
        {
            // v3 is treated as initialized when the runtime exists; v5 when both clients exist.
            // For v5, Start is called again on each check that finds them present.
            bool need_init = false;
            switch (_opcType)
            {
                case OPCType.OPCv3:
                    need_init = (_opcRuntime == null);
                    break;

                case OPCType.OPCv5:
                    need_init = ((_opcCore == null) || (_opcConfig == null));
                    if (!need_init)
                        _opcCore.Start();
                    break;
            }

            // Reconnects only when needed; the result of InitOPCServer decides the return value.
            return !need_init ? true : InitOPCServer();
        }

        //InitOPCServer()
        private bool InitOPCServer()
        {
            switch (_opcType)
            {
                // The runtime is created first, and a failure there is only logged. The return
                // value comes from connecting the OpcServer alone.
                case OPCType.OPCv3:
                    try
                    {
                        Type srvtype;
                        // OPCServerEx.OPCRuntime
                        srvtype = Type.GetTypeFromCLSID(new Guid("125FADFA-357D-4DFD-9DEE-DB7C0B75F591"));
                        _opcRuntime = (OPCServerEx.OPCRuntime)Activator.CreateInstance(srvtype);
                        _logger.Trace("Подключение к OPCServerEx.OPCRuntime() - успешно");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Исключение в конструкторе OPCServerEx.OPCRuntime()");
                    }
                    // VALNEVIA.OPCServerOm3
                    return InitOPC3("VALNEVIA.OPCServerOm3");

                case OPCType.OPCv5:
                    // v5 needs a host name; an empty one fails without any attempt to connect.
                    if (string.IsNullOrEmpty(_opcHost))
                    {
                        _logger.Error("Задано пустое имя хоста");
                        return false;
                    }
                    string appName = "KPChannel_" + Process.GetCurrentProcess().Id;
                    string messageText = string.Format(string.Format("Попытка подключения к Серверу ОМЬ v5: {0}:{1}",
                        0, 1), _opcHost, _opcPort);
                    _logger.Trace(messageText);
                    bool connectSuccessfully = InitOPC5(appName, _opcHost, _opcPort);
                    _logger.Trace("Попытка подключения к Серверу ОМЬ v5 - " +
                                  (connectSuccessfully ? Melnoro.Strings.Properties.Resources.Successfully : Melnoro.Strings.Properties.Resources.Unsuccessfully));
                    return connectSuccessfully;

                default:
                    return false;
            }
        }//InitOPCServer()

        /// <summary>
        /// Creates fresh static clients, points both at host:port, and starts the core client only
        /// when both report a connection. An exception is logged at trace level and returns false.
        /// </summary>
        private bool InitOPC5(string appName, string host, int port)
        {
            try
            {
                var assemble = Assembly.GetExecutingAssembly();
                _opcCore = new CoreClient();
                _opcConfig = new ConfigClient();
                _opcCore.SetTcpServiceAddress(host, port);
                _opcCore.Init(appName, false);
                _opcConfig.SetTcpServiceAddress(host, port);
                _opcConfig.SetClientInfo(appName, assemble.GetType().GUID);
                // Both clients must report a connection; otherwise the clients created here are
                // released and false is returned.
                if (!_opcCore.IsConnected || !_opcConfig.IsConnected)
                {
                    DisconnectOPCServer5();
                    return false;
                }
                _opcCore.Start();
            }
            catch (Exception ex)
            {
                _logger.Trace(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces _opcServer under _opcLock with a new instance, connects it, and sets the client
        /// name. It returns false at the first step that fails.
        /// </summary>
        private bool InitOPC3(string ProgID)
        {
            lock (_opcLock)
            {
                // Instantiate the OpcServer object
                try
                {
                    _opcServer = new OpcServer();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Исключение в конструкторе OpcServer");
                    return false;
                }

                // Connect to an OPC server
                try
                {
                    _opcServer.Connect(ProgID);
                    _logger.Trace("Подключение к " + ProgID + " - успешно");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Не удалось подключиться к ОРС серверу " + ProgID);
                    return false;
                }

                try
                {
                    string cname = "KPChannel_" + Process.GetCurrentProcess().Id;
                    _opcServer.SetClientName(cname);
                    _logger.Trace("Установлено имя клиента " + cname);
                }//try
                catch (Exception ex)
                {
                    _logger.Error(ex, "Исключение в SetClientName()");
                    return false;
                }
            }//lock(_opcLock)

            return true;
        }//InitOPC3()

        // CheckOPCServerStatus()
        private bool CheckOPCServerStatus()
        {
            // Reports whether GetStatus on the OpcServer succeeds. With no server object it is
            // false at once.
            if (_opcServer == null) return false;

            try
            {
                SERVERSTATUS sst;
                _opcServer.GetStatus(out sst);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Исключение в OPCServer.GetStatus()");
                // After a disconnect _opcServer is null, so later checks return false without
                // calling the server.
                if (ex.Message.Contains("0x800706BA")) DisconnectOPCServer(); // RPC_S_SERVER_UNAVAILABLE + "Конечная точка RPC была отключена"
                return false;
            }

            return true;
        }//CheckOPCServerStatus()

        // DisconnectOPCServer()
        private void DisconnectOPCServer()
        {
            // Unknown server types have nothing to disconnect.
            switch (_opcType)
            {
                case OPCType.OPCv3:
                    DisconnectOPCServer3();
                    break;
                case OPCType.OPCv5:
                    DisconnectOPCServer5();
                    break;
            }
        }//DisconnectOPCServer()

        // DisconnectOPCServer3()
        private void DisconnectOPCServer3()
        {
            // The reference is dropped even if Disconnect throws, so a later InitOPC3 always
            // starts with a new object.
            lock (_opcLock)
                try
                {
                    if (_opcServer != null)
                    {
                        _logger.Trace("Отключение от ОРС...");
                        _opcServer.Disconnect();
                        _opcServer = null;
                        _logger.Trace("Отключение от ОРС - успешно");
                    }
                }
                catch (Exception ex)
                {
                    _opcServer = null;
                    _logger.Error(ex, "Исключение при отключении от ОРС: ");
                }
        }//DisconnectOPC3()

        // DisconnectOPCServer5()
        private void DisconnectOPCServer5()
        {
            // Does nothing unless both clients exist. It stops the core client, disconnects the
            // config client, then the core client. Both references are cleared even on an
            // exception, which makes InitIfNeedOPCServer reconnect next time.
            lock (_opcLock)
                try
                {
                    if (_opcConfig != null && _opcCore != null)
                    {
                        _logger.Trace("Отключение от ОРС...");
                        _opcCore.Stop();
                        _opcConfig.Disconnect();
                        _opcCore.Disconnect();
                        _opcConfig = null;
                        _opcCore = null;
                        _logger.Trace("Отключение от ОРС - успешно");
                    }
                }
                catch (Exception ex)
                {
                    _opcConfig = null;
                    _opcCore = null;
                    _logger.Error(ex, "Исключение при отключении от ОРС: ");
                }
        }

        // OnServerNAError(): Handler of opc server disconnecting event
        protected void OnServerNAError(object sender, EventArgs e)
        {
            // Passed to every channel and KP as their server-error callback. Only v3 is handled,
            // and only when the sender is an OPCGroup. If the server no longer answers, it
            // reconnects. The group is then restored on the current server, or given null when
            // reconnecting fails.
            switch (_opcType)
            {
                case OPCType.OPCv3:
                    var groupSender = sender as OPCGroup;
                    if (groupSender == null) return;
                    if (!CheckOPCServerStatus())
                    {
                        _logger.Trace("Восстановление подключения к ОРС серверу...");
                        if (!InitOPC3("VALNEVIA.OPCServerOm3"))
                            {groupSender.Restore(null); return;}
                    }
                    groupSender.Restore(_opcServer);
                    break;
            }
        }
    }
}
