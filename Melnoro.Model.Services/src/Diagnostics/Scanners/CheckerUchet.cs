/*
 * Finds conflicting meter settings on a controller and reports them as SameValues problems.
 * DetectProblems finds the controller for a controller device object, of any controller type, then
 * runs two checks that add to one shared result list. The first looks for meters on the same
 * interface with the same first address element. The second looks for meters on the controller
 * with the same CEE id, or with the same IED id when both meters use telemechanics. RS channels
 * with different baud rates are not counted as a conflict. Each loop stops early on cancellation,
 * and earlier findings stay in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Task;

namespace Melnoro.Model.Services.Diagnostics.Scanners
{
    public class CheckerUchet : IProblemScanner
    {
        /// <summary>
        /// schuGGirgleGineGarage
        /// </summary>
        private readonly Workspace _workspace;

        public CheckerUchet(Workspace workspace)
        {
            _workspace = workspace;
        }

        /// <summary>
        /// otnoshuw AGolu su LgykGikmR.
        /// </summary>
        public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
        {
            // Returns null instead of an empty list when the object is not a controller device, or
            // when the workspace has no controller for it.
            if (!@object.IsController())
            {
                return null;
            }

            if (!@object.IsDevice())
            {
                return null;
            }

            var result = new List<Problem>();           

            var currentController = _workspace.ControllerByObject(@object);
            if (currentController == null)
            {
                return null;
            }
            
            // Both checks run against any Controller, not only a particular subtype.
            CheckCompatibleAddressInInterface(currentController, result, cancellationToken);
            CheckCompatibleIDsInInterface(currentController, result, cancellationToken);

            return result;
        }

        public void CheckCompatibleAddressInInterface(Controller kp, List<Problem> result, CancellationToken cancellationToken)
        {
            // A null controller, or one without interfaces, yields no problems.
            if (ReferenceEquals(kp, null) || kp.Interfaces().IsNullOrEmpty())
            {
                return;
            }
            foreach (var currentInterface in kp.Interfaces())
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // Meters are compared only with other meters on the same interface.
                var Agents = currentInterface.Agents<AgentMeter>();
                if (!Agents.IsNullOrEmpty())
                {
                    foreach (var cee in Agents)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        // Matches other meters whose first DeviceAddress element equals this
                        // one's. Meters with no address are skipped, as is any meter whose
                        // SecondAgentChannel is cee. Each meter in turn plays the cee role, so a
                        // conflicting pair can be reported twice, once from each side.
                        var ListAgents = Agents.Where(m => m.DeviceAddress != null && cee.DeviceAddress != null && m != cee && m.DeviceAddress.Get(0) == cee.DeviceAddress.Get(0) && m.SecondAgentChannel != cee);
                        if (!ListAgents.IsNullOrEmpty())
                        {
                            foreach (var m in ListAgents)
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    return;
                                }

                                var meterM = m.Channel as ChannelIU_RS;
                                var meterCEE = cee.Channel as ChannelIU_RS;
                                // Two RS channels with different baud rates do not conflict. If
                                // either channel is not RS, the baud rate is not compared.
                                if (meterCEE == null || meterM == null || meterCEE.Baudrate == meterM.Baudrate)
                                {
                                    var tcpM = m.Channel as ChannelIU_LAN;
                                    var tcpCEE = cee.Channel as ChannelIU_LAN;
                                    // A LAN channel on either meter suppresses the address
                                    // conflict.
                                    if (tcpM == null && tcpCEE == null)
                                    {
                                        result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.SameValues, cee.Device.Object, m.Device.Object, PropertyType.Address, null));
                                    }
                                }
                            }
                        }
                    }
                }
                
            }            
        }

        public void CheckCompatibleIDsInInterface(Controller kp, List<Problem> result, CancellationToken cancellationToken)
        {
            // Compares all meters of the controller together, regardless of interface.
            var listIED = kp.Agents<AgentMeter>();

            if (listIED.IsNullOrEmpty())
            {
                return;
            }

            foreach (var cee in listIED)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
            }   

                // Matches meters with the same ID_CEE, requiring only the other meter's
                // ID_CEEProperty to be set. Unlike the address check, a LAN channel does not
                // suppress a match here.
                var ListAgents = listIED.Where(m => m != cee && m.ID_CEEProperty != null && m.ID_CEE == cee.ID_CEE && m.SecondAgentChannel != cee);
                if (!ListAgents.IsNullOrEmpty())
                {
                    foreach (var m in ListAgents)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        var meterM = m.Channel as ChannelIU_RS;
                        var meterCEE = cee.Channel as ChannelIU_RS;
                        if (meterCEE == null || meterM == null || meterCEE.Baudrate == meterM.Baudrate)
                        {
                            result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.SameValues, cee.Device.Object, m.Device.Object, PropertyType.IedCeeId, null));
                        }
                    }
                }

                    // IED id conflicts are checked only when both meters use telemechanics, with
                    // the same baud-rate rule as the CEE check.
                    if ((cee.Device as Meter).UseTelemechanicsIU())
                    {
                        var uts1 = listIED.Where(m => m != cee && (m.Device as Meter).UseTelemechanicsIU() && m.ID_IED == cee.ID_IED && m.SecondAgentChannel != cee);
                        if (!uts1.IsNullOrEmpty())
                        {
                            foreach(var m in uts1 )
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    return;
                                }

                                var meterM = m.Channel as ChannelIU_RS;
                                var meterCEE = cee.Channel as ChannelIU_RS;
                                if (meterCEE == null || meterM == null || meterCEE.Baudrate == meterM.Baudrate)
                                {
                                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.SameValues, cee.Device.Object, m.Device.Object, PropertyType.Device_IedId, null));
                                }
                            }
                        }
                    }
            }   
        }
    }
}
