/*
 * Checks that the devices on each controller interface can work together, and reports each
 * conflict as an Error. DetectProblems first checks every agent against its interface's CanPost.
 * It then goes through each interface twice: once for mixed meter protocols on non-LAN interfaces,
 * and once for a server agent that shares the interface with other agents. All findings go into
 * one list, which is returned even when empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using DeviceList = System.Collections.Generic.List<Melnoro.Model.KP.AgentDevice>;
using IecProtocolList = System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Melnoro.Model.KP.AgentDevice>>;
using Melnoro.Model.KP.Interfaces;

namespace Melnoro.Model.Services.Diagnostics.Scanners
{
    /// <summary>
    /// Проверка поддержки интерфейсов устройствами
    /// </summary>
    public class CheckerCompatibleInterfaces : IProblemScanner
    {
        private readonly Workspace _workspace;

        public CheckerCompatibleInterfaces(Workspace workspace)
        {
            _workspace = workspace;
        }

        #region IProblemScanner Members

        public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
        {
            if (!@object.IsController()) return null;
            if (!@object.IsDevice()) return null;

            var controllerKp = _workspace.ControllerByObject(@object);
            if (controllerKp == null)
                return null;

            var result = new List<Problem>();
            CheckCompatibleDevice(controllerKp, result, cancellationToken);
            CheckCompatibleInterfaces(controllerKp, result, cancellationToken);
            return result;
        }

        #endregion

        /// <summary>
        /// Устройства, не поддерживаемые интерфейсом
        /// </summary>
        public void CheckCompatibleDevice(Controller kp, List<Problem> result, CancellationToken cancellationToken)
        {
            // Each agent is checked on its own against the interface it sits on. A device the
            // interface cannot post produces one WrongTypeInterface error.
            foreach (InterfaceKP interfaceKp in kp.Interfaces())
            {
                foreach (AgentDevice dev in interfaceKp.Agents())
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    if (!interfaceKp.CanPost(dev))
                        result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.WrongTypeInterface,
                            dev.Object));
                }
            }
        }

        /// <summary>
        /// Несовместимые интерфейсы
        /// </summary>
        public void CheckCompatibleInterfaces(Controller kp, List<Problem> result, CancellationToken cancellationToken)
        {
            foreach (InterfaceKP interfaceKp in kp.Interfaces())
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                CheckCompatibleInterface(interfaceKp, kp, result, cancellationToken);
                CheckCompatibleInterfaceForPu(interfaceKp, kp, result, cancellationToken);
            }
        }

        private void CheckCompatibleInterface(InterfaceKP interfaceKp, Controller kp, List<Problem> result
            , CancellationToken cancellationToken)
        {
            // LAN interfaces are exempt from the protocol-mixing check.
            if (interfaceKp is InterfaceLAN)
                return;

            var protocolsDevice = new IecProtocolList();

            foreach (var agentDevice in interfaceKp.Agents())
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                var protocol = agentDevice.Protocol;
                // Agents with a negative protocol number are left out, so they never count as a
                // conflicting protocol.
                if (protocol < 0)
                    continue;
                if (!protocolsDevice.ContainsKey(protocol))
                    protocolsDevice[protocol] = new DeviceList();
                protocolsDevice[protocol].Add(agentDevice);
            }

            // With zero or one distinct protocol there is nothing to conflict.
            if (protocolsDevice.Count <= 1)
                return;

            //Если есть разные типы протоколов, то сообщаем custom сообщение о несовместимости
            foreach (var protokol in protocolsDevice)
            {
                // Every device is compared with every device under each other protocol, so each
                // conflicting pair is met twice, once from each side.
                foreach (var device in protokol.Value)
                {
                    foreach (var variable in protocolsDevice.Where(p => p.Key != protokol.Key))
                    {
                        foreach (var anyDevice in variable.Value)
                        {
                            if (cancellationToken.IsCancellationRequested)
                                return;
                            // Two devices on RS channels with different baud rates are not treated
                            // as conflicting.
                            if (device.Channel is ChannelIU_RS chIURs
                                && anyDevice.Channel is ChannelIU_RS chIURsDev
                                && chIURs.Baudrate != chIURsDev.Baudrate)
                                continue;
                            // Protocol keys are cast to ProtocolMeter. Protocols that
                            // ProtocolMeterEqualer puts in the same group are compatible.
                            if (ProtocolMeterEqualer.IsEqualGroup((ProtocolMeter)protokol.Key, (ProtocolMeter)variable.Key)) continue;
                            // The lambda ignores its parameter, so each conflicting pair adds as
                            // many identical entries as the first protocol has devices. For
                            // example, two protocol-A devices against one protocol-B device add
                            // 2+2 entries from the A side and 1+1 from the B side, six in all.
                            result.AddRange(protokol.Value.Select(module => new LimitProblem(this, kp.Object,
                                Severity.Error, ProblemType.IncompatibleDevicesInInterfaces, device.Object,
                                anyDevice.Object)));
                        }
                    }
                }
            }
        }

        private void CheckCompatibleInterfaceForPu(InterfaceKP interfaceKp, Controller kp, List<Problem> result
            , CancellationToken cancellationToken)
        {
            var agents = interfaceKp.Agents();
            foreach (var agentDevice in agents)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                // Only AgentServer agents trigger this check.
                if (!(agentDevice is AgentServer agServer)) continue;
                var chanelPU = agServer.Channel;
                // Servers on IEC 104 or DLMS TCP channels may share an interface with other
                // agents.
                if (chanelPU is ChannelPU_104 || chanelPU is ChannelPU_DLMS_TCP) continue;
                // Every other agent on the interface gets one entry paired with the offending
                // server, so a server with three neighbours adds three problems.
                result.AddRange(interfaceKp.Agents().Where(dev => !dev.Equals(agentDevice)).Select(dev =>
                    new LimitProblem(this, kp.Object, Severity.Error,
                        ProblemType.TheChannelShouldBeOnlyOneCommunicationCenter, agentDevice.Object,
                        dev.Object)));
            }
        }
    }
}
