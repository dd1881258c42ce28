/*
 * Offers a recalculation fix for SameValues problems on IO address properties.
 * RecalcBaseIecAddresses looks up the controller, then the model behind the affected object. For
 * an AddressingUnit, the object-information address is reset to its default IOA. For an
 * InputOutput, every assigned address slot is zeroed, and when its parent is a Meter, the matching
 * agent re-initialises three register addresses. The same reset is applied to the linked object
 * when it resolves to a different model of the same kind. Each path returns false as soon as a
 * lookup fails. If the reset of the linked object fails, the changes already made to the affected
 * object remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.Services.Diagnostics;
using Melnoro.Strings.Properties;
using PropertyType = Grid.PropertyType;

namespace Melnoro.ViewModel.Diagnostics.Resolvers
{
    class IecAddressFixer : IProblemResolver
    {
        private readonly Workspace _workspace;
        public IecAddressFixer(Workspace workspace)
        {
            _workspace = workspace;
        }

        public IEnumerable<Fix> FixesFor(Problem problem)
        {
            if (problem.Type == ProblemType.SameValues)
            {
                // Reads Value directly, so SameValues problems must carry an affected property.
                var propType = problem.AffectedProperty.Value;
                // The test compares enum values, so every PropertyType lying between AddrIO1 and
                // AddrIO8 qualifies.
                if (propType >= PropertyType.AddrIO1 && propType <= PropertyType.AddrIO8)
                {
                    yield return new Fix(Resources.FixIecAddressByRecalcBaseIec, RecalcBaseIecAddresses);
                }
            }
        }

        /// Пересчитать настройки адресации в таблице адресации
        private bool RecalcBaseAddressesInTableAddressing(Problem problem)
        {
            // Все ошибки возвращаем false, если же всё отработает - возвращяем true
            var ctl = _workspace.ControllerByObject(problem.Controller);
            if (ctl == null)
                return false;

            // A model that is not an AddressingUnit returns false before anything is reset.
            var addressAffectedObj = _workspace.ModelByObject(problem.AffectedObject) as AddressingUnit;
            if (addressAffectedObj == null)
                return false;

            if (!ResetBaseAddressInTableAddressing(addressAffectedObj))
                return false;

            var linkedObj = _workspace.ModelByObject(problem.LinkedObject) as AddressingUnit;
            // A missing linked object, or one that is the same unit, counts as success because the
            // first reset already covered it.
            if (linkedObj == null || linkedObj == addressAffectedObj)
                return true;

            if (!ResetBaseAddressInTableAddressing(linkedObj))
                return false;

            return true;
        }

        private bool RecalcBaseIecAddresses(Problem problem)
        {
            // Все ошибки возвращаем false, если же всё отработает - возвращяем true
            var controller = _workspace.ControllerByObject(problem.Controller);
            if (controller == null)
                return false;

            var model = _workspace.ModelByObject(problem.AffectedObject);
            // This branch takes over the whole operation. It looks up the controller and the model
            // again and treats the linked object as an AddressingUnit.
            if (model is AddressingUnit)
                return RecalcBaseAddressesInTableAddressing(problem);

            var addressAffectedObj = model as InputOutput;
            if (addressAffectedObj == null)
                return false;

            if (!ResetBaseIecAddressInInput(addressAffectedObj))
                return false;
            
            var linkedObj = _workspace.ModelByObject(problem.LinkedObject) as InputOutput;
            // As in the table path, a missing linked object or the same object ends with success
            // after a single reset.
            if (linkedObj == null || linkedObj == addressAffectedObj)
                return true;

            if (!ResetBaseIecAddressInInput(linkedObj))
                return false;

            return true;
        }

        /// Пересчитать настройки адресации в таблице адресации
        private bool ResetBaseAddressInTableAddressing(AddressingUnit address)
        {
            if (address == null)
                return false;

            // The default IOA is cast to uint before it is stored.
            address.AddressObjInf = (uint)address.GetIoaByDefaultAddressing();
            return true;
        }

        private bool ResetBaseIecAddressInInput(InputOutput input)
        {
            // Visits address slots 0 to 7. Slots that are missing or unassigned are skipped. For
            // example, if only slots 0 and 3 are assigned, exactly those two become 0.
            for (int i = 0; i < 8; ++i)
            {
                var addressProp = input.AddressByNumber(i);
                if (addressProp == null || !addressProp.Assigned)
                    continue;
                addressProp.Value = 0;
            }

            // When the parent is not a Meter, zeroing the slots is the whole reset.
            var owner = input.Parent as Model.KP.Task.Meter;
            if (owner == null)
                return true;

            ResetBaseIecAddressInDevice(owner);
            return true;
        }

        private static void ResetBaseIecAddressInDevice(Model.KP.Task.Meter device)
        {
            // Finds the agent whose Device is this meter. If there is none, the registers are left
            // as they are.
            var agent = device.Controller.Agents().FirstOrDefault(a => a.Device == device);
            if (agent == null)
                return;

            // Registers 242, 244 and 243 are passed to InitAddress in that order. Any register the
            // object lacks is skipped.
            var address = device.Object[PropertyType.Register242];
            if (address != null)
                agent.InitAddress(address);

            address = device.Object[PropertyType.Register244];
            if (address != null)
                agent.InitAddress(address);

            address = device.Object[PropertyType.Register243];
            if (address != null)
                agent.InitAddress(address);
        }
    }
}
