/*
 * Scans the TM subblocks of a ControllerCP2 for configuration errors and reports each one as a
 * Problem. DetectProblems finds the controller for the given object and, for ControllerCP2 only,
 * runs three checks in turn. All three add to one shared result list: duplicate addresses among
 * subblocks of the same type, count and address-range limits per type, and a total slot count
 * against the controller's limit. Each check reads the subblock list again from kp.TM. On
 * cancellation a check stops early, and what it already added stays in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Task.TM.Subblocks;

namespace Melnoro.Model.Services.Diagnostics.Scanners
{
    public class CheckerTM_Omj1 : IProblemScanner
    {
        /// <summary>
        /// schuGGirgleGineGarage
        /// </summary>
        private readonly Workspace _workspace;

        /// <summary>
        /// pocuyves
        /// </summary>
        public CheckerTM_Omj1(Workspace workspace)
        {
            _workspace = workspace;
        }

        /// <summary>
        /// Treats two subblocks as equal when they have the same concrete type and the same
        /// DeviceAddress, so Distinct keeps one subblock per type-and-address pair.
        /// </summary>
        private class CompareAddresSubBlock : IEqualityComparer<SubblocBase>
        {
            public bool Equals(SubblocBase x, SubblocBase y)
            {
                 return x.DeviceAddress == y.DeviceAddress && x.GetType() == y.GetType();
            }

            /// <summary>
            /// Equal items must hash alike; the hash uses only the type and DeviceAddress, the
            /// same members Equals compares.
            /// </summary>
            public int GetHashCode(SubblocBase product)
            {
                // A null item hashes to 0 instead of throwing.
                if (ReferenceEquals(product, null))
                {
                    return 0;
                }

                // Combines the address with the type's hash, matching what Equals compares.
                return product.DeviceAddress ^ product.GetType().GetHashCode();
            }
        }
        /// <summary>
        /// otnoshuw AGolu su LgykGikmR.
        /// </summary>
        public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
        {
            // Returns null, not an empty list, in four cases: the object is not a controller, it
            // is not a device, the workspace has no controller for it, or that controller is not a
            // ControllerCP2.
            if (!@object.IsController())
            {
                return null;
            }

            if (!@object.IsDevice())
            {
                return null;
            }

            var currentController = _workspace.ControllerByObject(@object);
            if (currentController == null)
            {
                return null;
            }

            if (!(currentController is ControllerCP2))
            {
                return null;
            }

            var kp = currentController as ControllerCP2;

            var result = new List<Problem>();

            // The three checks share result, so problems appear in this order: duplicate
            // addresses, then per-type limits, then the total subblock count.
            CheckAddress(kp, result, cancellationToken);
            ExceededTheNumberOfDevicesInTypeDev(kp, result, cancellationToken);
            ExceededTheNumberOfDevicesInController(kp, result, cancellationToken);


            return result;
        }

        public void ExceededTheNumberOfDevicesInTypeDev(ControllerCP2 kp, List<Problem> result, CancellationToken cancellationToken)
        {
            var listSubblock = kp.TM.GetSubblocs().ToArray();

            var Subblock_TI = listSubblock.Where(m => m is SubblocTI).ToArray();
            var Subblock_TII2 = listSubblock.Where(m => m is SubblocTII2).ToArray();
            var Subblock_TIT = listSubblock.Where(m => m is SubblocTIT).ToArray();
            var Subblock_TS2 = listSubblock.Where(m => m is SubblocTS2).ToArray();
            var Subblock_TS3 = listSubblock.Where(m => m is SubblocTS3).ToArray();
            var Subblock_TU = listSubblock.Where(m => m is SubblocTU).ToArray();

            // Limits per type are TI 2, TII2 and TIT 7, TS2 and TS3 4, and TU 8. Only these six
            // types get count and address-range checks, since CheckSubBlockType is called only
            // from here.
            CheckSubBlockType(kp, result, Subblock_TI, 2, cancellationToken);
            CheckSubBlockType(kp, result, Subblock_TII2, 7, cancellationToken);
            CheckSubBlockType(kp, result, Subblock_TIT, 7, cancellationToken);
            CheckSubBlockType(kp, result, Subblock_TS2, 4, cancellationToken);
            CheckSubBlockType(kp, result, Subblock_TS3, 4, cancellationToken);
            CheckSubBlockType(kp, result, Subblock_TU, 8, cancellationToken);
        }

        private void CheckSubBlockType(ControllerCP2 kp, List<Problem> result, SubblocBase[] subblck, int limit, CancellationToken cancellationToken)
        {
            // When a type exceeds its limit, every subblock of that type gets its own
            // LimitProblem. For example, 3 TI subblocks with limit 2 yield 3 problems, not one.
            var IsPropertyLimit = subblck.Count() > limit;
            foreach (var modul in subblck)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (IsPropertyLimit)
                {
                    result.Add(new LimitProblem(this, kp.Object, Severity.Error, ProblemType.ExceededTheNumberDevicesOfType, kp.Object, modul.Object, limit));
                }

                // The address-range check runs for each subblock whether or not the count limit
                // was exceeded.
                if (!CheckAddressSubBlock(modul))
                {
                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.OutOfRange, modul.Object, PropertyType.Address));
                }
            }
        }

        public void CheckAddress(ControllerCP2 kp, List<Problem> result, CancellationToken cancellationToken)
        {
            var allSubblock = kp.TM.GetSubblocs().ToArray();
            // Distinct keeps the first subblock of each type-and-address pair. If nothing was
            // dropped, there are no duplicates and the method returns early.
            var allSubblockWlDub = allSubblock.Distinct(new CompareAddresSubBlock()).ToArray();

            if (allSubblockWlDub.Count() == allSubblock.Count())
            {
                return;
            }

            foreach (var modul in allSubblockWlDub)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;                    
                }

                // Each kept subblock is paired with every other subblock that has the same type
                // and address. So three duplicates A, B and C yield two problems, A-B and A-C.
                foreach (var m in allSubblock.Where(m => m != modul && m.DeviceAddress == modul.DeviceAddress && m.GetType() == modul.GetType()))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;                        
                    }

                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.SameValues, modul.Object, m.Object, PropertyType.Address, null));
                }
            }
        }

       
        public void ExceededTheNumberOfDevicesInController(ControllerCP2 kp, List<Problem> result, CancellationToken cancellationToken)
        {
            var i41 = kp.Children.FirstOrDefault(m => m is InterfaceI41) as InterfaceI41;

            // The total limit is 4 when an I41 interface exists and its TypeRack reads "40".
            // Otherwise it is 19, which includes the case where no I41 is present.
            var limit = (i41 != null) && i41.TypeRack.Get<string>() == "40" ? 4 : 19;

            var listSubblock = kp.TM.GetSubblocs().ToArray();

            var countSubBlocNotTU = listSubblock.Where(m => !(m is SubblocTU)).ToArray();
            var Subblock_TU = listSubblock.Where(m => m is SubblocTU).ToArray();

            // TU subblocks count as two slots each. For example, 10 other subblocks plus 5 TU give
            // 10 + 10 = 20, which exceeds 19, so every subblock, TU included, gets a LimitProblem.
            if (countSubBlocNotTU.Count() + (Subblock_TU.Count() * 2) > limit)
            {
                foreach (var modul in listSubblock)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // The problem points at the I41 interface when one exists, and at the
                    // controller otherwise.
                    result.Add(new LimitProblem(this, kp.Object, Severity.Error, ProblemType.ExceededTheNumberOfSubBlock, i41 != null ? i41.Object : kp.Object, modul.Object, limit));
                }
            }
        }
        /// <summary>
        /// Valid addresses start at 1. The upper bound is 8 for TU, 4 for TS2 and TS3, and 7 for
        /// any other type, so an address of 0 or below always fails.
        /// </summary>
        static private bool CheckAddressSubBlock(SubblocBase product)
        {
            var address = product.DeviceAddress;
            var limit = 7;

            if (product is SubblocTU)
            {
                limit = 8;
            }

            if (product is SubblocTS2 || product is SubblocTS3)
            {
                limit = 4;
            }

            return ((address > 0) && (address <= limit));
        }
    }
}
