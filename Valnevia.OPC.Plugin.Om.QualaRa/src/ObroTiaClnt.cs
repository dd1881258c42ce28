/*
 * Duplex WCF client for one driver host process, identified by _id. It uses BaseClient with the
 * polling binding preset and acts as its own callback object. Configuration calls pass straight to
 * the service through CallAction or CallFunction, and host callbacks are forwarded to public
 * events. Each new connection subscribes for callbacks and records the host's process id.
 * PoolService then uses that id to check the process, send KeepAlive and, on failure, kill the
 * host and raise OnNeedRestartService. Shutdown runs BeforeStop, Stop, Disconnect, and the
 * volatile flags they set silence callbacks and restarts across threads.
 */
using System;
using System.Diagnostics;
using System.Net.Security;
using System.ServiceModel;
using System.Threading;
using Valnevia.OPC.Core;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;
using Valnevia.OPC.Plugin.Om.QualaRa.ValneviaDrv;
using NLog;
using ValneviaDrvServiceClient = Valnevia.OPC.Plugin.Om.QualaRa.ValneviaDrv.ValneviaDrvServiceClient;

namespace Valnevia.OPC.Plugin.Om.QualaRa
{
    /// <summary>
    /// Multiple lets WCF run callbacks concurrently, and UseSynchronizationContext false runs them
    /// on WCF threads rather than a captured context. For this reason the fields shared with
    /// callbacks are volatile.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class ObroTiaClnt: BaseClient<ValneviaDrv.ValneviaDrvServiceClient,
        IValneviaDrvService>, IValneviaDrvServiceCallback
    {

        /// <summary>
        /// Произошла ошибка
        /// </summary>
        volatile bool _diagnosticError;

        /// <summary>
        /// Было самодиагностирование с ошибкой
        /// </summary>
        public bool SelfDiagnosticError => _diagnosticError;

        private readonly Logger _logger;

        #region Public methods

        /// <summary>
        /// Does not connect. The first Channel access, usually through one of the calls below,
        /// creates the client and runs AfterConnect. _hostProcessId starts at -1, meaning no host
        /// is known yet, so PoolService skips its checks.
        /// </summary>
        public ObroTiaClnt(int id, string hostName)
        {
            _logger = LogManager.GetCurrentClassLogger();
            _hostProcessId = -1;
            _inCallback = false;
            _stop = false;
            _stopped = false;
            _id = id;
            HostName = hostName;
        }

        /// <summary>
        /// Доступные актуальные свойства - указываются в dic - файле - списка доступных свойств объекта дополнительно
        /// Посылает на сервер описание объекта
        /// </summary>
        /// <param name="properties">Описание объекта</param>
        public void SetDicProperties( DicProperty[] properties)
        {
            // Channel is read inside the lambda, so a faulted client is replaced at the moment the
            // call actually runs.
            CallAction(() => Channel.SetDicProperties(properties));
        }

        /// <summary>
        /// Устанавливает пространство имен объект - свойство - состояние
        /// </summary>
        /// <param name="objects">Список объектов</param>
        /// <param name="properties">Свойства объектов</param>
        /// <param name="startTime">Начальное время</param>
        /// <param name="idHost">константа всех объектов, в покетах данных - своя</param>
        /// <param name="formulasInHost">формулы выполняются хостом максимально правильно - ура</param>
        public int[] SetSpace(ObjectDescriptor[] objects, PropertyDescriptor[] properties, System.DateTime startTime, int idHost = 0, bool formulasInHost = true)
        {
            return CallFunction(() => 
                        Channel.SetSpace(objects, properties, startTime, idHost, formulasInHost));
        }


        /// <summary>
        /// Завершение конфигурирования
        /// </summary>
        public void Run() 
        {
            // The method group conversion reads Channel here, before CallAction starts. The
            // delegate is bound to that client, and an error while connecting is thrown directly
            // rather than through CallAction's logging. BeforeStop, Stop and Disconnect below
            // behave the same way.
            CallAction(Channel.Run);
        }

        /// <summary>
        /// Установить перечень свойств, которые будут аппаратно вычислены
        /// </summary>
        /// <param name="properties">Перечень индексов установленных свойств</param>

        public void Prepare( int[] properties) 
        {
            CallAction(() => Channel.Prepare(properties));
        }

        /// <summary>
        /// Установка свойств объектов
        /// </summary>
        /// <param name="properties">Список свойств для записи</param>
        public int[] SetProperties(SetPropertyData[] properties)
        {
            return CallFunction(() => Channel.SetProperties(properties));
        }

        /// <summary>
        /// Первая фаза остановки хоста. Следует вызывать перед Stop, чтобы дать возможность подготовится без завершения работы
        /// </summary>
        public void BeforeStop()
        {
            // _stop is set before the call, so callbacks arriving during shutdown are dropped and
            // PoolService no longer checks or restarts the host.
            _stop = true;
            CallActionSilent(Channel.BeforeStop);
        }

        /// <summary>
        /// Вторая фаза остановки хоста. Заверщает работу хоста
        /// </summary>
        public void Stop()
        {
            _stop = true;
            // Only a trace is written when a property callback is in progress; Stop is sent either
            // way.
            if (_inCallback)
            {
                _logger.Trace("Stop внутри callback - требуется ожидание завершения callback...");
            }
            CallActionSilent(Channel.Stop);
        }
 
        /// <summary>
        /// Закрывает сессию хоста
        /// </summary>

        public void Disconnect()
        {
            // _stopped keeps RestartHost from raising OnNeedRestartService. The service's
            // Disconnect is marked IsTerminating, so it ends the session. It is separate from
            // BaseClient's private Disconnect.
            _stopped = true;
            CallActionSilent(Channel.Disconnect);
        }


        #endregion


        /// <summary>
        /// Делегат вызова метода интерфейса
        /// </summary>
        /// <param name="id">идентификатор объекта данных, считываемого сервером</param>
        /// <param name="data">сериализованые данные</param>
        /// <returns></returns>
        public delegate int OnReadObjectDataHandler(int id, out byte[] data);

        /// <summary>
        /// Raised from the host's read callback; with no subscriber, the callback answers 1 with
        /// null data.
        /// </summary>
        public event OnReadObjectDataHandler OnReadObjectData;

        /// <summary>
        /// Делегат вызова метода интерфейса
        /// </summary>
        /// <param name="id">идентификатор объекта данных, куда устанавливается значение</param>
        /// <param name="data">сериализованные данные</param>
        /// <returns></returns>
        public delegate int OnWriteObjectDataHandler(int id, byte[] data);

        public event OnWriteObjectDataHandler OnWriteObjectData;

        /// <summary>
        /// Делегат вызова метода интерфейса
        /// </summary>
        /// <param name="properties">сериализованные данные</param>
        public delegate void PropsChangedHandler(PropertyCallback[] properties);

        /// <summary>
        /// Обработчик события изменения свойства
        /// </summary>
        public event PropsChangedHandler OnPropsChanged;

        /// <summary>
        /// Обработчик события самодиагностики
        /// </summary>
        public delegate void DiagnosticEventHandler(SelfDiagnosticData data, int idHost);

        /// <summary>
        /// Receives the diagnostic data together with this client's _id as idHost.
        /// </summary>
        public event DiagnosticEventHandler OnDiagnosticEventHandler;

        public delegate void OnNeedRestartServiceHandler(int idHost);

        /// <summary>
        /// Обработчик события развала сервиса
        /// </summary>
        public event OnNeedRestartServiceHandler OnNeedRestartService;

        /// <summary>
        /// -1 until AfterConnect reads the id from the host; PoolService and GetObroTia treat a
        /// negative value as no host.
        /// </summary>
        volatile int _hostProcessId;

        #region Implementation of IValneviaDrvServiceCallback

        private volatile bool _stop;
        private volatile bool _stopped;
        private volatile bool _inCallback;
        /// <summary>
        /// Holds 0 or 1. It is an int so that Interlocked.CompareExchange can claim it in
        /// PoolService.
        /// </summary>
        private int _inPolling;
        private readonly int _id;


        void IValneviaDrvServiceCallback.OnDiagnosticEvent(SelfDiagnosticData data)
        {
            // The flag is set even after _stop, and the shown code never clears it, so
            // SelfDiagnosticError stays true once any diagnostic event arrives.
            _diagnosticError = true;
            _logger.Info("Получено событие диагностики от {0}: {1}", _id, data);
            if (_stop)
                return;
            if (OnDiagnosticEventHandler != null)
                OnDiagnosticEventHandler(data, _id);
        }

        /// <summary>
        /// Получить данные
        /// </summary>
        /// <param name="data">сериализованные данные</param>
        /// <param name="id">идентификатор объекта данных</param>
        /// <returns></returns>

        int IValneviaDrvServiceCallback.OnReadObjectData(out byte[] data, int id)
        {
            data = null;
            // The out parameter has to be assigned before the no-handler branch returns 1; a
            // subscribed handler overwrites it.
            return OnReadObjectData == null ? 1 : OnReadObjectData(id, out data);
        }

        /// <summary>
        /// Записать данные
        /// </summary>
        /// <param name="id">идентификатор объекта данных</param>
        /// <param name="data">сериализованные данные</param>
        /// <returns></returns>

        int IValneviaDrvServiceCallback.OnWriteObjectData(int id, byte[] data)
        {
            return OnWriteObjectData == null ? 1 : OnWriteObjectData(id, data);
        }

        /// <summary>
        /// Отправка на сервер изменений в значениях свойств - параметров объектов данных
        /// </summary>
        /// <param name="callbackPackets">сериализованные данные</param>
        /// <returns></returns>

        void IValneviaDrvServiceCallback.OnPropertiesChanged(PropertyCallback[] callbackPackets)
        {
            // Dropped once BeforeStop or Stop has run. _inCallback is what Stop checks when it
            // logs that it was called during a callback.
            if (_stop)
                return;
            _inCallback = true;
            try
            {
				// Copying the delegate first means an unsubscribe on another thread between the
				// null check and the call cannot leave a null handler.
				var handler = OnPropsChanged;
				if (handler == null)
					return;
                
                handler(callbackPackets);
            }
            finally
            {
                _inCallback = false;
            }
        }

        /// <summary>
        /// Отправка на сервер изменений в состоянии объектов данных
        /// </summary>
        /// <param name="callbacks">сериализованные данные</param>
        /// <returns></returns>

        void IValneviaDrvServiceCallback.OnObjectsChanged(ObjectCallback[] callbacks)
        {
        }

        #endregion

        public string HostName { get; }

        /// <summary>
        /// Meant to be called repeatedly from outside. CompareExchange swaps _inPolling from 0 to
        /// 1, so a call made while a previous poll is still running returns at once. Nothing is
        /// checked while stopping or before a host process id is known. A missing host process, or
        /// any exception from Channel or KeepAlive, leads to RestartHost.
        /// </summary>
        public void PoolService()
        {
            if (Interlocked.CompareExchange(ref _inPolling, 1, 0) != 0)
                return;

            try
            {
                if (_stop)
                    return;

                if (_hostProcessId < 0)
                    return;

                if (!IsObroTiaAlive())
                {
                    // _stop is read again because shutdown may have started while the process was
                    // being looked up.
                    if (_stop)
                        return;

                    RestartHost();
                    return;
                }

                // Called directly rather than through CallAction, so any failure lands in the
                // catch below. If the client had faulted, the Channel getter reconnects first and
                // AfterConnect refreshes _hostProcessId.
                Channel.KeepAlive();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Сбой при вызове KeepAlive для "+HostName);
                if (e.InnerException != null)
                {
	                _logger.Error(e.InnerException);
                }

                // RestartHost kills the host before it checks _stop and _stopped. A failure here
                // therefore ends the process even during shutdown, and only the restart request is
                // suppressed.
                RestartHost();
            }
            finally
            {
                // Released in finally so that every early return above also frees the guard.
                _inPolling = 0;

            }

        }

        /// <summary>
        /// Runs inside BaseClient's _sync lock during Connect. The Channel reads below re-enter
        /// that lock on the same thread and return the client just created, because a Created
        /// client counts as connected. Any exception propagates out of Connect and the Channel
        /// getter, for example when Process.GetProcessById finds no local process with the returned
        /// id.
        /// </summary>
        protected override void AfterConnect()
        {
            base.AfterConnect();

            try
            {
                CallAction(() => Channel.Subscribe());

                _hostProcessId = Channel.GetProcessId();
                // Cached so GetObroTia can compare its name with whatever process currently holds
                // the id.
                _hostProcess = Process.GetProcessById(_hostProcessId);
            }
            catch
            {
                throw;
            }
        }

        protected override string ContractAddress()
        {
            return string.Empty;
        }

        protected override ValneviaDrvServiceClient CreateChannel()
        {
            return new ValneviaDrvServiceClient(
                new InstanceContext(this),
                ConfigureTcpBindingForPolling(new NetTcpBinding()),
                new EndpointAddress(ServiceAddress + ContractAddress()));
        }

        private void RestartHost()
        {
            KillHost();

            // The kill has already happened; these flags only decide whether OnNeedRestartService
            // subscribers are asked to restart the host.
            if (_stopped || _stop)
                return;

            _logger.Info("Нужен рестарт хоста ValneviaDrv {0}...", _id);
            if (OnNeedRestartService != null)
                OnNeedRestartService(_id);
        }

        /// <summary>
        /// True exactly when GetObroTia returns a process.
        /// </summary>
        private bool IsObroTiaAlive()
        {
            if (_hostProcessId < 0)
                return false;

            var hostProcess = GetObroTia();

            if (hostProcess == null)
                return false;

            return true;
        }

        private Process _hostProcess;
        /// <summary>
        /// Returns the cached Process only when a process still runs under _hostProcessId and its
        /// name matches the cached one, so a reused id that belongs to another program is not
        /// treated as the host. GetProcessById throws when no such process exists, which yields
        /// null here.
        /// </summary>
        private Process GetObroTia()
        {
            if (_hostProcessId < 0)
                return null;
            
            try
            {
                var host = Process.GetProcessById(_hostProcessId);
                if (_hostProcess != null && _hostProcess.Id == _hostProcessId &&
                     host.ProcessName == _hostProcess.ProcessName)
                {
                    return _hostProcess;
                }
            }
            catch (Exception e)
            {
                return null;
            }


            return null;
        }

        /// <summary>
        /// Errors from Kill, such as a process that has already exited, are ignored.
        /// </summary>
        private void KillHost()
        {
            var host = GetObroTia();

            if (host != null)
            {
                try
                {
                    _logger.Info("Принудительно завершаем процесс {0}", HostName);
                    host.Kill();
                }
                catch
                {

                }
            }
        }
    }
}
