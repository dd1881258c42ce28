/*
 * Scans agent controllers for hot-reserve configuration errors. DetectProblems filters the object
 * and resolves it to a Controller through the workspace, returning null when any step fails.
 * CheckConfigurationController then appends findings to a list that is returned even when empty.
 */
using Grid;
using Melnoro.Model.KP;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Melnoro.Model.Services.Diagnostics.Scanners
{
    public class CheckerControllerCommonConfiguration : IProblemScanner
    {
        private readonly Workspace _workspace;

        public CheckerControllerCommonConfiguration(Workspace workspace)
        {
            _workspace = workspace;
        }

        public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
        {
            if (!@object.IsController())
                return null;
            if (!@object.IsAgent()) // Все проверки не касаются PCI 1500
                return null;

            var kp = _workspace.ControllerByObject(@object);
            if (kp == null)
                return null;
            List<Problem> result = new List<Problem>();

            CheckConfigurationController(kp, result, cancellationToken);

            return result;
        }


        public void CheckConfigurationController(Controller kp, List<Problem> result, CancellationToken cancellationToken)
        {
            // --- горячий резерв ---
            KP.Controllers.HotReserveConfig reserv;
            if (kp.SupportHotReserveOnLinux() && kp.HotReserveActive && kp.HotReserveAvailable(out reserv))
            {
                // Any equality of the two ports is a clash, e.g. 5000 and 5000; no value is
                // exempt.
                bool err = reserv.TCPIPPort == reserv.TCPIPPort2;
                if (err)
                {
                    // Two findings that differ only in AffectedProperty, so both the LAN port and
                    // the bitmask property of the reserve object are flagged; Problem.Equals keeps
                    // them distinct because the property is part of equality.
                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.HotReserveConfigSameTCPPortsForRS232AndLAN,
                        reserv.Object, PropertyType.HotReservePortLAN));
                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.HotReserveConfigSameTCPPortsForRS232AndLAN,
                        reserv.Object, PropertyType.ActiveBitMask));
                }
            }
        }
    }
}
