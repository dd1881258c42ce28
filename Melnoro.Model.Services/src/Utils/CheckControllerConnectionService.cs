/*
 * Checks whether a controller is reachable and keeps the result in Connected, choosing the check
 * from the agent's channel and protocol. Run takes one of three paths. A controller with an OPC
 * channel is tested by writing a generated request file through a FileWriter subservice when it
 * runs on Linux, and by a telnet command when it does not. With _useOnlyPing, the controller is
 * pinged. Otherwise CheckConnectionByProtocol chooses between an IEC parameter read and the telnet
 * check. A successful telnet command is followed by a one-byte FTP upload, so the telnet step
 * alone never reports success. Every outcome goes through NotifyConnectionSuccess or
 * NotifyConnectionFailed, which set Connected, State and the base service's completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Grid.Commands;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.RAY;
using Melnoro.CfgFiles.RAY.ConfigJson;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.KP;
using static Melnoro.Logic.KP.ServiceDeviceInfo;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.FileTransfer;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Strings;

namespace Melnoro.Model.Services.Utils
{
    /// <summary>
    /// Сервис для проверки доступности КП
    /// </summary>
    public class CheckControllerConnectionService : ControllerServiceBase
    {
        /// <summary>
        /// The protocol names below become the prefix of State and of the success and failure
        /// messages built by ChangeState and the Notify methods.
        /// </summary>
        private const string IpProtocolName = "IP";

        private const string TelnetProtocolName = "TELNET";

        private const string FtpProtocolName = "FTP";

        private const string Iec101ProtocolName = "IEC101";

        private const string Iec104ProtocolName = "IEC104";

        private const string EthernetProtocolName = "Ethernet";

        private const string EthernetTelnetProtocolName = "Ethernet(Telnet)";

        private const string EthernetIEC104ProtocolName = "Ethernet(IEC104)";

        /// <summary>
        /// CheckConnectionByOPC picks OPC5 when IsControllerWithOPC5Channel is true and OPC3 in
        /// every other case.
        /// </summary>
        private const string OPC3ConnectionTypeName = "OPC3";

        private const string OPC5ConnectionTypeName = "OPC5";

        private readonly Logger _logger;

        #region Telnet

        /// <summary>
        /// The FTP test writes to this remote path, so the uploaded byte is thrown away and only
        /// whether the transfer succeeded matters.
        /// </summary>
        private const string devNull = "/dev/null";

        /// <summary>
        /// The command's output goes to /dev/null, so only its result status is checked in
        /// OnTelnetCheckComplete.
        /// </summary>
        private static readonly string testCmd = "echo \"CheckConnection\" > /dev/null";

        /// <summary>
        /// One byte is enough to prove that an FTP write works.
        /// </summary>
        private static readonly byte[] testFileContent = new byte[] { 1 };

        #endregion

        /// <summary>
        /// Проверять связь только по ping ->использовать на тех параметрах, где нет opc сервера
        /// </summary>
        private readonly bool _useOnlyPing;

        /// <summary>
        /// Создать экземпляр сервиса проверки доступности КП по заданному адресу
        /// </summary>
        /// <param name="controllerAgent">Агент контроллера, для которого требуется выполнить сервис</param>
        /// <param name="services">Службы для выполнения сервиса</param>
        /// <param name="useOnlyPing">Признак проверки с помощью ping (true - ping, false - все протоколы)</param>
         public CheckControllerConnectionService(AgentController controllerAgent, IServiceLocator services, KP_HotReserveType hotReserveType, bool useOnlyPing = false) : base(controllerAgent, services, useOnlyPing ? 1 : 2, hotReserveType, ProgressType.SubService)
         {
             // The base gets 1 stage when only pinging and 2 otherwise. This matches the single
             // NextStage in OnPingCompleted and the two made by the telnet and FTP callbacks.
             _logger = LogManager.GetCurrentClassLogger();
            _useOnlyPing = useOnlyPing;
         }

         public override void Run()
         {
             // Connected is reset on every run, so a failed rerun does not keep an earlier
             // success.
             Connected = false;
             // The OPC check comes before _useOnlyPing, so a controller with an OPC channel is
             // never pinged.
             if (Agent.IsControllerWithOPCChannel())
             {
                CheckConnectionByOPC();
                return;
             }

             if (_useOnlyPing)
             {
                ChangeState(IpProtocolName);

                // Agent.Host is pinged for MainController and HostMP2 for any other reserve type.
                // The result arrives later in OnPingCompleted.
                ControllerUtils.PingAsync(HotReserveType == KP_HotReserveType.MainController ? Agent.Host : Agent.HostMP2, OnPingCompleted);
            }
            else
            {
                CheckConnectionByProtocol();
            }
         }

        /// <summary>
        /// Only NotifyConnectionSuccess sets this to true.
        /// </summary>
        public bool Connected { get; private set; }

        private void OnCheckedConnectionByOPC(object sender, EventArgs e, string nameTypeConnection)
        {
            // The sender is the FileWriter subservice, and its Succeded flag decides the result,
            // which is reported under the OPC3 or OPC5 name.
            if ((sender as ControllerServiceBase).Succeded)
            {
                NotifyConnectionSuccess(nameTypeConnection);
            }
            else
            {
                var message = "Не удалось запросить параметр, необходимый для проверки наличия соединения с " +
                               FullAgentName;
                NotifyConnectionFailed(nameTypeConnection, message);
            }
        }

        private void CheckConnectionByOPC()
        {
            var nameTypeConnection = Agent.IsControllerWithOPC5Channel() ? OPC5ConnectionTypeName : OPC3ConnectionTypeName;
            ChangeState(nameTypeConnection);

            // если контроллер на Linux, то команда на проверку связи
            if(Agent.OnLinux())
            {
                // Keeps only the entries whose Value equals the first entry's Value, so every
                // address passed to the request generator is the same number.
                var addressesIEC = DeviceInfoIECAddresses.Where(d => DeviceInfoIECAddresses.First().Value == d.Value).Select(d => (int)d.Value);

                var fileGenerator = new RequestConfigJson();
                var path = FileCache.OutCachePath(Agent.Physical);
                // Only the first file name produced by the generator is read and sent.
                var fileName = fileGenerator.GenerateRequestFileFor(addressesIEC, path).FirstOrDefault();

                _logger.Trace("Запуск запроса параметра для проверки наличия связи");
                var content = File.ReadAllBytes(ExtensionsPath.CombineWin(path, fileName));
                var requestFile = new List<FileData>{new FileData { Name = fileName, Content = content } };

                // The total byte count for FileWriter treats a null Content as 0. With this one
                // file it equals content.Length.
                var filesLength = 0;
                foreach (var fileData in requestFile)
                {
                    filesLength += fileData.Content?.Length ?? 0;
                }
                var fileWriterService = new FileWriter(null, Agent, HotReserveType, Services, requestFile, filesLength, State, false, false, true);
                // The writer shares this service's cancellation token, so cancelling the check
                // also stops the write.
                fileWriterService.SetCancellation(GetCancellationToken());

                // The lambda captures nameTypeConnection so the callback can report under the OPC
                // label chosen above.
                RunSubservice(fileWriterService, (s, e) => OnCheckedConnectionByOPC(s, e, nameTypeConnection), false);
            }
            else
            {
                // Non-Linux OPC controllers go through the telnet and FTP chain. Its callbacks
                // report under TELNET, Ethernet(Telnet) or FTP names, not the OPC label.
                CheckTelnet(nameTypeConnection);
            }
        }

        /// <summary>
        /// Проверяет, что у контроллера есть связь, с помощью имеющегося протокола соединения 
        /// </summary>
        private void CheckConnectionByProtocol()
        {
            // проверим, что у нас УСПД[МП2] и протокол соединения ТЕЛНЕТ
            var mPControllerWithTelnetProtocol = Agent.IsMPControllerType() && Agent.TypeProtocol == KP_Connect.Ethernet;

            // УСПД[МП2] с телнетом и соединением по IEC104
            var ethernetConnectionType = mPControllerWithTelnetProtocol &&
                                          Agent.ConnectionType == KP_EthernetConnectionType.IEC104;

            // An MP controller on Ethernet sets at most one of ethernetConnectionType and
            // telnetTypeConnection, according to ConnectionType (IEC104 or Telnet).
            var telnetTypeConnection = mPControllerWithTelnetProtocol &&
                                       Agent.ConnectionType == KP_EthernetConnectionType.Telnet;

            // УСПД[МП2] с телнетом, но с неизвестным типом соединения
            if (mPControllerWithTelnetProtocol && !ethernetConnectionType && !telnetTypeConnection)
            {
                // An MP Ethernet controller with any other ConnectionType fails at once, without a
                // network attempt.
                NotifyConnectionFailed(EthernetProtocolName);
                return;
            }

            // если не телнет, то проверяем iec
            AgentControllerIEC controllerWithIECProtocol;
            // The IEC read runs only when OnLinux hands back a non-null AgentControllerIEC. Every
            // other controller falls through to telnet.
            if (Agent.OnLinux(out controllerWithIECProtocol) && controllerWithIECProtocol != null)
            {
                // IEC101 gives "IEC101". Otherwise an MP Ethernet controller with IEC104 gives
                // "Ethernet(IEC104)", and everything else gives "IEC104".
                var protocolName = controllerWithIECProtocol.TypeProtocol == KP_Connect.Iec101 ? Iec101ProtocolName : ethernetConnectionType ? EthernetIEC104ProtocolName : Iec104ProtocolName;
                 
                CheckIECConnection(protocolName);
                return;
            }

            // An MP Ethernet controller with Telnet is labelled "Ethernet(Telnet)", and any other
            // controller "TELNET".
            var nameProtocol = telnetTypeConnection ? EthernetTelnetProtocolName : TelnetProtocolName;

            CheckTelnet(nameProtocol);
        }

        /// <summary>
        /// Оберабатывает событие о завершении пинга
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPingCompleted(object sender, PingCompletedEventArgs e)
        {
            // Reply is null when the ping completes with an error.
            if (e.Reply == null || e.Reply.Status != IPStatus.Success)
            {
                // A null Reply and any status other than Success are both treated as failure.
                NotifyConnectionFailed(IpProtocolName);
            }
            else
            {
                NotifyConnectionSuccess(IpProtocolName);
            }

            // NextStage runs after either outcome, which completes the single stage of a ping-only
            // run.
            NextStage();
        }

        /// <summary>
        /// Выполняет попытку подключиться к КП по IEC протоколу и запросить время
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns>Если получен ответ с сообщением TRUE, если неполучен ответ с сообщением FALSE</returns>
        private bool TryConnectIEC(out string errMsg)
        {
            errMsg = string.Empty;
            var connect = false;
            // A non-IEC agent returns false with errMsg left empty.
            var agentController = Agent as AgentControllerIEC;

            if (agentController == null)
            {
                return false;
            }

            var cmd = ControllerCommands.CheckFreeSpaceCommand();

            // Надо запросить параметры iec контроллера
            var param = new Dictionary<int, TypeSurvey>();

            // 1305 - параметр с типом Int64 - телеметрия, где особым образом требуется перевести время контроллера в человеческий вид
            param[1305] = TypeSurvey.TS5;

            IDictionary<int, lib60870.ParamVariant> dictIecValues;

            // читаем параметры из контроллера
            string errMsgRequest;
            // Reads parameter 1305 synchronously at SendLinkState priority. The call returns
            // whether the read succeeded and fills dictIecValues.
            connect = IECConnectionService.ReadParameters(agentController, param, CommandPriority.SendLinkState,
                                              GetCancellationToken(), out dictIecValues, out errMsgRequest);
            lib60870.ParamVariant value;
            double valueStrring;
            // The check fails if the read failed, if 1305 is missing from the answer, or if its
            // text does not parse as a double under the current culture.
            if (!connect || !dictIecValues.TryGetValue(1305, out value) || !double.TryParse(value.ToString(), out valueStrring))
            {
                errMsg = errMsgRequest;
                var failedToRequestMessage = PermamentTemplates.GetTextWithExplanation(Properties.Resources.FailedToRequestCurrentControllerTime, errMsgRequest);

                _logger.Error($"({Agent.Name}) " + failedToRequestMessage);
                return false;
            }
            // контроллер доступен, т.к. передали время

            connect = true;

            // конвертируем время из секунд в дату и время
            var currentControllerDateTime = FunctionTime.ConvertFromUnixTimestamp(valueStrring);

            // The converted time is only logged. Success depends only on getting a value that
            // parses.
            _logger.Trace($"Дата и время на контроллере ({Agent.Name}) = " + currentControllerDateTime);

            return connect;
        }

        /// <summary>
        /// This path runs synchronously and calls NextStage nowhere.
        /// </summary>
        private void CheckIECConnection(string nameProtocol)
        {
            ChangeState(nameProtocol);

            string errMsg;
            var isComplete = TryConnectIEC(out errMsg);

            if (isComplete)
            {
                NotifyConnectionSuccess(nameProtocol);
            }
            else
            {
                NotifyConnectionFailed(nameProtocol, errMsg);
            }
        }

        private void CheckTelnet(string nameProtocol)
        {
            ChangeState(nameProtocol);

            // выполняем комнаду на УСПД
            RunCommandLine(testCmd, HotReserveType, OnTelnetCheckComplete);
        }

        /// <summary>
        /// NextStage runs after both branches and counts the telnet stage. The FTP stage is counted
        /// in OnFtpCheckCompleted.
        /// </summary>
        private void OnTelnetCheckComplete(object sender, ObjectCommandCompleteEventArgs e)
        {
            if (e.Command.Result == CommandResult.Successed)
            {
                CheckFtpConnection();
            }
            else
            {
                // The label is computed again from the agent instead of passed along. A failed
                // telnet step of an OPC check is therefore reported as TELNET or Ethernet(Telnet).
                var nameProtocol = (Agent.IsMPControllerType() && Agent.TypeProtocol == KP_Connect.Ethernet && Agent.ConnectionType == KP_EthernetConnectionType.Telnet)
                                       ? EthernetTelnetProtocolName
                                       : TelnetProtocolName;
                NotifyConnectionFailed(nameProtocol);
            }

            NextStage();
        }

        private void CheckFtpConnection()
        {
            // создаём файл и выполняем его заливку
            SendFile(devNull, testFileContent, HotReserveType, OnFtpCheckCompleted);
        }

        private void OnFtpCheckCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            // State moves to the FTP label only once the upload has finished.
            ChangeState(FtpProtocolName);

            if (e.Command.Result == CommandResult.Successed)
            {
                NotifyConnectionSuccess(FtpProtocolName);
            }
            else
            {
                NotifyConnectionFailed(FtpProtocolName);
            }

            NextStage();
        }

        /// <summary>
        /// Изменить состояние текущего протокола
        /// </summary>
        /// <param name="nameProtocol"></param>
        private void ChangeState(string nameProtocol)
        {
            // Gives, for example, "TELNET: " followed by the connection string of the address in
            // use.
            State = nameProtocol + ": " + GetCurrentConnectionString(false);

            _logger.Trace(State + $" ({Agent.Name})");
        }

        /// <summary>
        /// Отправить успешное завершение задачи
        /// </summary>
        /// <param name="nameProtocol"></param>
        private void NotifyConnectionSuccess(string nameProtocol)
        {
            Connected = true;
            Progress = 100;
            // NotifyComplete is called before State is rewritten with the success prefix.
            NotifyComplete(true);
            State = Properties.Resources.PingSuccess + ": " + nameProtocol + ": " + GetCurrentConnectionString(false);
        }

        /// <summary>
        /// Получить название строку соединения, в зависимости от того, какая выполняется задача
        /// </summary>
        /// <param name="withName">Добавить в строку название перед IP</param>
        /// <returns>Строка соединения, либо пустая строка</returns>
        private string GetCurrentConnectionString(bool withName = false)
        {
            // The reserve address is chosen only when HotReserveType is Reserve.
            return Agent.GetConnectionString(HotReserveType == KP_HotReserveType.Reserve, withName, true);
        }

        /// <summary>
        /// Отправить сообщение о провале задачи
        /// </summary>
        private void NotifyConnectionFailed(string nameProtocol)
        {
            Connected = false;
            // Passes an empty explanation to the two-argument overload.
            NotifyConnectionFailed(nameProtocol, string.Empty);
            if (Agent.IsMPControllerType() && Agent.TypeProtocol == KP_Connect.Ethernet)
            {
                Agent.OnConnectionLost();
            }
        }

        private void NotifyConnectionFailed(string nameProtocol, string errorMessage)
        {
            Connected = false;
            // The failure prefix, the protocol name and the connection string form the message,
            // and errorMessage is attached as its explanation.
            string message = PermamentTemplates.GetTextWithExplanation(Properties.Resources.PingFail + ": " + nameProtocol + ": " + GetCurrentConnectionString(false), errorMessage);

            if (Agent.IsMPControllerType() && Agent.TypeProtocol == KP_Connect.Ethernet)
            {
                Agent.OnConnectionLost();
            }
            // The failure is reported to the base service before it is logged.
            NotifyFail(message);
            _logger.Trace(message + $" ({Agent.Name})");
        }
    }
}
