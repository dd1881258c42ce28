/*
 * Scans one controller object for module configuration problems: repeated device addresses, too
 * many modules on one CAN interface or of one module type, and modules assigned to neither CAN
 * interface. DetectProblems filters the object, resolves its controller through the workspace and
 * reads the TM modules once into an array. That array and one shared result list then pass through
 * the checks in a fixed order. Cancellation ends a check early, so the returned list may be
 * partial.
 */
namespace Melnoro.Model.Services.Diagnostics.Scanners {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Grid;
    using IKPBasis.KP;
    using KP;
    using KP.Task.TM.Modules;

    public class CheckerTM_KT51M : IProblemScanner {
        /// <summary>
        /// Supplies the controller lookup for each scanned object.
        /// </summary>
        private readonly Workspace _workspace;

        public CheckerTM_KT51M(Workspace workspace)
        {
            _workspace = workspace;
        }

        /// <summary>
        /// Returns null when the object does not apply (not a controller, not a device, no
        /// controller found, or not of MP type), and a list, possibly empty, when it was checked.
        /// </summary>
        public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
        {
            if (!@object.IsController())
                return null;

            if (!@object.IsDevice())
                return null;

            var res = _workspace.ControllerByObject(@object);
            if (res == null)
                return null;

            if (!res.IsMPControllerType())
                return null;

            var kt51m = res as ControllerMP04;
            var problems = new List<Problem>();

            // The modules are materialised once so every check counts and filters the same
            // snapshot.
            var modules = kt51m.TM.GetModules().ToArray();
            CheckAddress(@object, modules, problems, cancellationToken);
            ExceededTheNumberOfDevicesInCanPort(@object, modules, problems);
            ExceededTheNumberOfDevicesInTypeDev(@object, modules, problems, cancellationToken);

            return problems;
        }


        /// <summary>
        /// Each of the four module kinds is counted separately against a limit of 32.
        /// </summary>
        protected void ExceededTheNumberOfDevicesInTypeDev(IObjectBase kp, ModuleBase[] modules, List<Problem> result, CancellationToken cancellationToken)
        {
            var ModulesTS = modules.Where(m => m is ModuleTS).ToArray();
            var ModulesTIT = modules.Where(m => m is ModuleTIT).ToArray();
            var ModulesUSO = modules.Where(m => m is ModuleUSO).ToArray();
            var ModulesTU = modules.Where(m => m is ModuleTU).ToArray();

            // Once a kind is over the limit, every module of that kind is reported, not just the
            // extra ones: 33 TS modules give 33 problems.
            if (ModulesTS.Count() > 32)
            {
                foreach (var moduleBase in ModulesTS)
                {
                    // Stopping here leaves the problems added so far in the result.
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    result.Add(new LimitProblem(this, kp, Severity.Error,
                        ProblemType.ExceededTheNumberDevicesOfType,
                        kp, moduleBase.Object, 32));
                }
            }

            if (ModulesTIT.Count() > 32)
            {
                foreach (var moduleBase in ModulesTIT)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    result.Add(new LimitProblem(this, kp, Severity.Error,
                        ProblemType.ExceededTheNumberDevicesOfType,
                        kp, moduleBase.Object, 32));
                }
            }

            if (ModulesUSO.Count() > 32)
            {
                foreach (var moduleBase in ModulesUSO)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    result.Add(new LimitProblem(this, kp, Severity.Error,
                        ProblemType.ExceededTheNumberDevicesOfType,
                        kp, moduleBase.Object, 32));
                }
            }

            if (ModulesTU.Count() > 32)
            {
                foreach (var moduleBase in ModulesTU)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    result.Add(new LimitProblem(this, kp, Severity.Error,
                        ProblemType.ExceededTheNumberDevicesOfType,
                        kp, moduleBase.Object, 32));
                }
            }
        }

        /// <summary>
        /// Modules are grouped by their selected interface, and each CAN interface allows at most
        /// 128 modules.
        /// </summary>
        protected void ExceededTheNumberOfDevicesInCanPort(IObjectBase kp, ModuleBase[] modules, List<Problem> result)
        {
            var modulesInCan1 = modules.Where(m => m.SelectInterface == KP_Interface.Can1_AO).ToArray();
            var modulesInCan2 = modules.Where(m => m.SelectInterface == KP_Interface.Can2_HITECH).ToArray();

            if (modulesInCan1.Count() > 128)
            {
                // As with the type limit, every module on the overloaded interface is reported.
                // The container object is taken from the first module's grandparent, so all
                // problems in a group point at the same object.
                result.AddRange(modulesInCan1.Select(module =>new LimitProblem(this, kp, Severity.Error, ProblemType.ExceededTheNumberOfDevices,
                                                modulesInCan1[0].Parent.Parent.Object, module.Object, 128)));
            }

            if (modulesInCan2.Count() > 128)
            {
                result.AddRange(modulesInCan2.Select(module => new LimitProblem(this, kp, Severity.Error, ProblemType.ExceededTheNumberOfDevices,
                                                modulesInCan2[0].Parent.Parent.Object, module.Object, 128)));
            }

            // The wrong-interface check runs as part of this method rather than from
            // DetectProblems.
            CheckWrongTypeInterface(kp, modules, result);
        }

        /// <summary>
        /// Reports each module whose interface is neither of the two CAN interfaces, paired with
        /// the module's grandparent object.
        /// </summary>
        private void CheckWrongTypeInterface(IObjectBase kp, ModuleBase[] modules, List<Problem> result)
        {
            var res = modules.Where(m => m.SelectInterface != KP_Interface.Can2_HITECH && m.SelectInterface != KP_Interface.Can1_AO).ToArray();
            result.AddRange(res.Select(moduleBase => new Problem(this,kp,Severity.Error,ProblemType.WrongTypeInterface,moduleBase.Object,moduleBase.Parent.Parent.Object)));
            
        }

        protected void CheckAddress(IObjectBase kp, ModuleBase[] modules, List<Problem> result, CancellationToken cancellationToken)
        {
            // Distinct keeps the first module it meets for each address value, so unic holds one
            // representative per address.
            ModuleBase[] unic = modules.Distinct(new CompareAddresModuls()).ToArray();

            // If no address repeats, both arrays have the same length and nothing is reported.
            if (unic.Count() == modules.Count())
                return;

            foreach (var modul in unic)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                // Each representative is paired with every other module that shares its address.
                // For addresses 5, 5, 5, 7, representative A at 5 yields (A, B) and (A, C), and
                // the module at 7 yields nothing.
                foreach (var repeModul in modules.Where(
                    m => m.DeviceAddressProperty != null && m != modul &&
                    m.DeviceAddressProperty.Get(0) == modul.DeviceAddressProperty.Get(0)))
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    result.Add(new Problem(this, kp, Severity.Error, ProblemType.SameValues,
                                                        modul.Object, repeModul.Object, PropertyType.AddressDevValue));
                }
            }
        }

        /// <summary>
        /// Treats two modules as equal when the first value of their device address property
        /// matches.
        /// </summary>
        private class CompareAddresModuls : IEqualityComparer<ModuleBase>
        {
            public bool Equals(ModuleBase x, ModuleBase y)
            {
                return (x).DeviceAddressProperty.Get(0) == (y).DeviceAddressProperty.Get(0);
            }

            /// <summary>
            /// The address value itself serves as the hash, so modules with equal addresses always
            /// land in the same bucket.
            /// </summary>
            public int GetHashCode(ModuleBase product)
            {
                //Check whether the object is null
                if (object.ReferenceEquals(product, null)) return 0;

                return (product).DeviceAddressProperty.Get(0);
            }
        }

    }
}
