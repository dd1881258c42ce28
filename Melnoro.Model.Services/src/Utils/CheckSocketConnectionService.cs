using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Grid;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Objects;

namespace Melnoro.Model.Services.Utils
{
    /// <summary>
    /// Представляеет проверяемое соединение
    /// </summary>
    public class SocketConnection
    {
        public SocketConnection(string host, ushort port)
        {
            Host = host;
            Port = port;
            State = SocketConnectionState.Unknown;
        }

        /// <summary>
        /// The int is cast to ushort before comparing, so values outside 0..65535 wrap.
        /// </summary>
        public bool TcpPortIs(int port)
        {
            return Port == (ushort)port;
        }

        public bool TcpPortIs(TCPPortType port)
        {
            return Port == (ushort)port;
        }

        /// <summary>
        /// Inclusive on both ends.
        /// </summary>
        public bool TcpPortInRange(TCPPortType portStart, TCPPortType portEnd)
        {
            return Port >= (ushort) portStart && Port <= (ushort) portEnd;
        }

        /// <summary>
        /// Вернуть строку для отображения источника и порта для подключения
        /// </summary>
        /// <returns>Строка в формате 'host:port'</returns>
        public override string ToString()
        {
            return $"{Host}:{Port}";
        }

        /// <summary>
        /// Вернуть подробное текстовое описание
        /// </summary>
        /// <returns>Строка вида 'host:port - состояние'</returns>
        public string ToStringWithState()
        {
            return $"{ToString()} - {SocketConnectionExtensions.Description(State)}";
        }

        /// <summary>
        /// Установить состояние для данного соединения
        /// </summary>
        /// <param name="state">Состояние</param>
        public void SetState(SocketConnectionState state)
        {
            State = state;
        }

        /// <summary>
        /// Получить/установить строку IP-адреса
        /// </summary>
        public string Host { get; private set; }

        /// <summary>
        /// Получить/установить порт доступа
        /// </summary>
        public ushort Port { get; private set; }

        /// <summary>
        /// Получить/установить состояние
        /// </summary>
        public SocketConnectionState State { get; private set; }
    }

    /// <summary>
    /// Сервис для проверки доступности сокетов - рекомендуется использовать только для быстрой проверки
    /// сетевой доступности источника
    /// </summary>
    public class CheckSocketConnectionService : CommonServiceBase
    {
        /// <summary>
        /// Ожидать соединения каждые n мс
        /// </summary>
        private const int TimeoutWaitConnectionMS = 500;

        /// <summary>
        /// Количество попыток соединения при быстрой проверке, каждые <see cref="TimeoutWaitConnectionMS"/> мс
        /// </summary>
        private const int CountTryFastCheck = 1;

        /// <summary>
        /// Количество попыток соединения при надежной проверке, каждые <see cref="TimeoutWaitConnectionMS"/> мс
        /// </summary>
        private const int CountTryReliableCheck = 3;

        private readonly List<SocketConnection> _socketConnections;

        private readonly bool _untilFirstAvailable;

        private readonly bool _isFastCheck;

        private readonly Logger _logger;

        /// <summary>
        /// Создать сервис проверки доступности соединения
        /// </summary>
        /// <param name="controllerAgent">Агент кп</param>
        /// <param name="services">Сервисы</param>
        /// <param name="untilFirstAvailable">Признак остановки при первом успехе</param>
        /// <param name="isFastCheck">Признак псевдо-пинга (попытка соединения без пинга)</param>
        /// <param name="kit">Комплект контроллера</param>
        public CheckSocketConnectionService(AgentController controllerAgent, IServiceLocator services, KitNumber kit, bool untilFirstAvailable = true, bool isFastCheck = true)
            : base(services, isFastCheck ? 2 : 6) 
        {
            _logger = LogManager.GetCurrentClassLogger();
            _untilFirstAvailable = untilFirstAvailable;
            _isFastCheck = isFastCheck;
            _socketConnections = new List<SocketConnection>();

            // определим порты для проверки
            var tcpIpPort = controllerAgent.DefaultOrSelectedTCPIPPort(KP_EthernetConnectionType.IEC104);
            var telnetPort = (ushort)CfgFiles.Common.Extensions.Settings().AppConfig_Protocol_Telnet_PortNumber;

            var host = kit == KitNumber.SecondDevice ? controllerAgent.HostMP2 : controllerAgent.Host;
            var socketTelnet = new SocketConnection(host, telnetPort);
            var socketTcp = new SocketConnection(host, tcpIpPort);

            // Telnet is checked before the IEC 104 port, so with untilFirstAvailable an open
            // Telnet port ends the check without probing the other.
            _socketConnections.Add(socketTelnet); // порядок важен
            _socketConnections.Add(socketTcp);
        }

        public IEnumerable<SocketConnection> TestedSockets => _socketConnections;

        public override void Run()
        {
            if (_socketConnections.IsNullOrEmpty())
            {
                NotifyComplete(true);
                return;
            }

            base.Run();

            // проводим проверку соединений n раз, пока, как минимум, одно окажется удачным
            // если удачных нет, продолжаем проверку
            var checkMaxCount = _isFastCheck ? CountTryFastCheck : CountTryReliableCheck;
            var isSuccess = false;
            // Fast check runs one pass and reliable check runs up to three, with each attempt
            // waiting up to 500 ms and then sleeping 500 ms.
            for (var iteration = 0; iteration < checkMaxCount; iteration++)
            {
                if (isSuccess)
                {
                    // удачная попытка соединения произошла
                    break;
                }

                foreach (var currentConnection in _socketConnections)
                {
                    NextStage();

                    if (IsStopRequestedNotify())
                    {
                        return;
                    }

                    try
                    {
                        _logger.Info("Проверка сокетного соединения для: " + currentConnection);

                        using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                        {
                            IAsyncResult result;

                            // Socket.Connected is also tested because the wait handle is signalled
                            // on a failed connect too.
                            var connected = IsConnectionAttempSuccessfull(socket, currentConnection.Host, currentConnection.Port, TimeSpan.FromMilliseconds(TimeoutWaitConnectionMS), out result);
                            
                            currentConnection.SetState(connected && socket.Connected
                                                           ? SocketConnectionState.Available
                                                           : SocketConnectionState.Unavailable);

                            // EndConnect throws if the connect failed, which is caught below and
                            // marks the connection Unavailable.
                            if (!connected)
                            {
                                // прервать ожидающее подключение, чтобы EndConnect не ждал таймаута ОС
                                socket.Close();
                            }

                            socket.EndConnect(result); // иначе будет исключение при close() при неудачном подключении
                        }
                    }
                    catch (Exception exception)
                    {
                        currentConnection.SetState(SocketConnectionState.Unavailable);
                        _logger.Error(exception);
                    }

                    _logger.Info($"Сокетное соединение для (Попытка номер {iteration + 1}): " + currentConnection.ToStringWithState());

                    // With untilFirstAvailable false every socket is probed on every pass, since
                    // isSuccess is never set.
                    if (currentConnection.State == SocketConnectionState.Available && _untilFirstAvailable)
                    {
                        // если мы только для 1го проверяем соединение, то выходим
                        isSuccess = true;
                        break;
                    }

                    // перед проверкой, пауза
                    System.Threading.Thread.Sleep(TimeoutWaitConnectionMS);
                }
            }

            NotifyComplete(!IsStopRequested());
        }

        #region методы из подпроекта Commander

        private bool IsConnectionAttempSuccessfull(Socket socket, string host, int port, TimeSpan timeout, out IAsyncResult asyncResult)
        {
            return IsSocketConnectionAvailable(socket, (s, a, o) => s.BeginConnect(host, port, a, o), timeout, out asyncResult);
        }

        private bool IsSocketConnectionAvailable(Socket socket, Func<Socket, AsyncCallback, object, IAsyncResult> connect, TimeSpan timeout, out IAsyncResult asyncResult)
        {
            asyncResult = connect(socket, null, null);

            // A timeout returns false while the connect is still pending.
            if (!asyncResult.AsyncWaitHandle.WaitOne(timeout))
            {
                // соединение не установлено
                return false;
            }

            return true;
        }

        #endregion
    }
}
