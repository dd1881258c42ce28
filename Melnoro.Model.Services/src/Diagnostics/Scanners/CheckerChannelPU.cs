/*
 * Checks a controller's communication-center channels for configuration errors and reports each
 * one as an Error problem. DetectProblems runs three checks in turn, all appending to one shared
 * list: no primary channels, reserve channels without their main channel, and IEC 104 center host
 * addresses. The list is returned even when empty. Null comes back only when the object is not a
 * controller device or has no controller. On cancellation a check stops early, but the later
 * checks are still called, so a partial list can come back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;

namespace Melnoro.Model.Services.Diagnostics.Scanners
{
    public class CheckerChannelPU : IProblemScanner
    {
        private readonly Workspace _workspace;

        public CheckerChannelPU(Workspace workspace)
        {
            _workspace = workspace;
        }

        #region IProblemScanner Members

        public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
        {
            if (!@object.IsController()) return null;
            if (!@object.IsDevice()) return null;
            List<Problem> result = new List<Problem>();
            Controller controllerKp = _workspace.ControllerByObject(@object);
            if (controllerKp == null)
                return null;
            CheckNoChannels(controllerKp, result);
            NoMainChannelForReserve(controllerKp, result, cancellationToken);
            CheckIec104ClientIP(controllerKp, result, cancellationToken);
            return result;
        }

        #endregion

        public void CheckIec104ClientIP(Controller kp, List<Problem> result, CancellationToken cancellationToken)
        {
            // Only the boolean result is used. It decides whether addresses starting with "0" are
            // accepted.
            var onLinux = kp.OnLinux(out var _);
            var iec104Center = kp.Channels.CentersIEC104.ToArray();
            // Centers with neither host set are grouped by TCP port, so two such centers on one
            // port can be flagged further down.
            var groupsChanelsByPorts = new Dictionary<int, HashSet<ChannelPU_104>>();
            var hostList = new List<Tuple<string, ChannelPU_104, PropertyType>>();
            foreach (var centerIEC104 in iec104Center)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                var host = centerIEC104.Host.Get<string>("");
                var host2 = centerIEC104.Host2.Get<string>("");
                // With both hosts empty, the entry text is just ":" plus the port, for example
                // ":2404". It contains no dot, so the address loop below always skips it.
                if (string.IsNullOrWhiteSpace(host) && string.IsNullOrWhiteSpace(host2))
                {
                    if (!groupsChanelsByPorts.TryGetValue(centerIEC104.TCPIPPort, out var channelHashSet))
                        groupsChanelsByPorts[centerIEC104.TCPIPPort] = channelHashSet =
                            new HashSet<ChannelPU_104>();
                    channelHashSet.Add(centerIEC104);
                    hostList.Add(new Tuple<string, ChannelPU_104, PropertyType>(
                        host + ":" + centerIEC104.TCPIPPort,
                        centerIEC104, PropertyType.TCP_HOST_RESERVE));
                }
                else
                {
                    // Host is reported against TCP_HOST_RESERVE and Host2 against TCP_HOST.
                    if (!string.IsNullOrWhiteSpace(host))
                        hostList.Add(new Tuple<string, ChannelPU_104, PropertyType>(
                            host + ":" + centerIEC104.TCPIPPort,
                            centerIEC104, PropertyType.TCP_HOST_RESERVE));
                    if (!string.IsNullOrWhiteSpace(host2))
                        hostList.Add(new Tuple<string, ChannelPU_104, PropertyType>(
                            host2 + ":" + centerIEC104.TCPIPPort, centerIEC104, PropertyType.TCP_HOST));
                }
            }

            // The loop runs over a copy because it removes items from hostList as it goes, and
            // removing from the list being enumerated would throw.
            foreach (var tuple in hostList.ToList())
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                hostList.Remove(tuple);
                var ipPorts = tuple.Item1.Split('.');
                // Host text without a dot, such as "server:2404", cannot be checked and is
                // skipped.
                if (ipPorts.Count() <= 1) continue;
                if (ipPorts[0] == "0" && !onLinux || ipPorts[0] == "127")
                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.WrongValue, tuple.Item2.Object,
                        tuple.Item3));
            }

            // For each port shared by more than one host-less center, every center in that group
            // gets a ValueMustBeSet error on TCP_HOST_RESERVE.
            foreach (var groupChanel in groupsChanelsByPorts.Where(ch => ch.Value.Count > 1))
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                result.AddRange(groupChanel.Value.Select(channel =>
                    new Problem(this, kp.Object, Severity.Error, ProblemType.ValueMustBeSet, channel.Object,
                        PropertyType.TCP_HOST_RESERVE)));
            }
        }

        /// <summary>
        /// Нельзя добавить резервный канал без существующего основного канала
        /// </summary>
        public void NoMainChannelForReserve(Controller kp, List<Problem> result, CancellationToken cancellationToken)
        {
            foreach (var channelKp in kp.Channels.Centers)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                // A reserve center is flagged when no channel in ChannelsTotal has a NumberSection
                // equal to the center's BaseNumberChannel.
                if (channelKp.IsReserve
                    && !kp.Channels.ChannelsTotal.Any(ch => channelKp.BaseNumberChannel == ch.NumberSection))
                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.NoMainChannelForReserve,
                        channelKp.Object, null));
            }
        }

        /// <summary>
        /// Нет каналов (во время проверки бывший сдетектированным)
        /// </summary>
        public void CheckNoChannels(Controller kp, List<Problem> result)
        {
            // A controller with no centers, or only reserve ones, gets one NoChannels error raised
            // against itself. This check does not look at the cancellation token.
            if (kp.Channels.Centers.Any(m => !m.IsReserve))
                return;
            result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.NoChannels, kp.Object));
        }
    }
}
