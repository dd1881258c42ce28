/*
 * For each LAN interface of the agent's physical device that has DHCP on for the given kit,
 * resolves an IP address from the interface's DHCP name and stores it in TMPData for that
 * interface and kit. CountStages builds the stage count from the same interface list, one stage
 * per interface, so the loop's NextStage calls match it. A missing physical device or an empty
 * interface list finishes as a success with nothing stored.
 */
using System;
using System.Linq;
using lib60870.Extensions.EnumerableExtensions;
using CommonServiceLocator;
using NLog;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using Melnoro.Model.KP;
using Melnoro.Model.Services.FileTransfer;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Objects;

namespace Melnoro.Model.Services.Utils
{
    /// <summary>
    /// Сервис, который проверяет модуль. На данный момент имеет значение только DHCP IP адрес. Используется при работе с MP2
    /// </summary>
    public class CheckDHCPConnectionService : CommonServiceBase
    {
        /// <summary>
        /// Used when there is no physical device or no LAN interface.
        /// </summary>
        private const int DefaultStagesCount = 0;

        private readonly AgentController _agent;

        private readonly Logger _logger;

        private readonly KitNumber _kit;

        public CheckDHCPConnectionService(AgentController controllerAgent, IServiceLocator services, KitNumber kit)
            : base(services, CountStages(controllerAgent))
        {
            _logger = LogManager.GetCurrentClassLogger();
            _agent = controllerAgent;
            _kit = kit;
        }

        public override void Run()
        {
            // Completes successfully without calling base.Run.
            if (_agent?.Physical == null)
            {
                NotifyComplete(true);
                return;
            }

            base.Run();

            var lanInterFaces = _agent.Physical.InterfacesLan();

            if (lanInterFaces.IsNullOrEmpty())
            {
                // No LAN interfaces counts as a successful, empty run.
                NotifyComplete(true);
                return;
            }

            // Each interface takes one stage. A requested stop after NextStage leaves the loop at
            // once.
            foreach (var interfaceLan in lanInterFaces)
            {
                NextStage();

                if (IsStopRequestedNotify())
                {
                    return;
                }

                // The second kit uses the MP2 flag and name, for example DhcpActiveMP2 and
                // DhcpNameMP2. Any other kit uses DhcpActive and DhcpName.
                var dhcpActiveKit = _kit.IsSecond() ? interfaceLan.DhcpActiveMP2 : interfaceLan.DhcpActive;

                // если включено DHCP
                if (dhcpActiveKit)
                {
                    var dhcpName = _kit.IsSecond() ? interfaceLan.DhcpNameMP2 : interfaceLan.DhcpName;
                    var dhcpIpAddress = FunctionNetwork.GetIPAddressFromDHCPName(dhcpName);

                    _agent.Physical.TMPData.SetDHCPIPAddressFor(interfaceLan.SelectInterface, _kit, dhcpIpAddress);
                }
            }

            // A stop requested during the last interface reports the run as failed.
            NotifyComplete(!IsStopRequested());
        }

        /// <summary>
        /// Получить число стадий
        /// </summary>
        /// <param name="agent">Агент</param>
        /// <returns>Число стадий, 0, если нет лан интерфейсов</returns>
        private static int CountStages(AgentController agent)
        {
            // This is static because it runs inside the base constructor call, before any field is
            // set.
            if (agent?.Physical == null)
            {
                return DefaultStagesCount;
            }

            var lanInterFaces = agent.Physical.InterfacesLan();

            if (!lanInterFaces.IsNullOrEmpty())
            {
                return lanInterFaces.Count();
            }

            return DefaultStagesCount;
        }
    }
}
