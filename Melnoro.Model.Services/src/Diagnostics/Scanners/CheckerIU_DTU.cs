/*
 * Validates every DTU output of a device controller. Each output must have on and off inputs that
 * are set, differ from each other and are used by no other DTU output. It also needs an attached
 * parent device and an address that, if nonzero, no other output shares. DetectProblems returns
 * null for non-device objects, unresolved controllers, controllers without DTU outputs, or when
 * cancellation is seen mid-loop, discarding findings already collected. Each finding uses the
 * controller as affected object and the DTU output as linked object.
 */
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Melnoro.Model.Services.Diagnostics.Scanners
{
    /// <summary>
    /// Проверки конфигурация ИУ ДТУ
    /// </summary>
    public class CheckerIU_DTU : IProblemScanner
    {
        private readonly Workspace _workspace;



        public CheckerIU_DTU(Workspace workspace)
        {
            _workspace = workspace;
        }

        public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
        {
            if (!@object.IsController())
                return null;
            if (!@object.IsDevice())
                return null;

            List<Problem> result = new List<Problem>();

            var kp = _workspace.ControllerByObject(@object);
            if (kp == null) return null;

            // Materialized once so the nested Any scans below reuse the same array; comparing each
            // item with every other makes the loop quadratic in the item count.
            var dtu_items = kp.InputOutputs<IuOutputDTU>().ToArray(); 
            if (!dtu_items.Any()) return null;

            foreach (IuOutputDTU dtu_item in dtu_items) 
            {
                if (cancellationToken.IsCancellationRequested)
                    return null;

                // Все входы должны быть заполнены
                if (dtu_item.SourceOff == null || dtu_item.SourceOn == null)
                {
                    // A missing input skips the equality check below via else, so a
                    // half-configured item gets only this finding.
                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.WrongDTUConfigInputNotDefined, kp.Object, dtu_item.Object));
                }
                else
                    // Между собой входы не могут совпадать
                    if (dtu_item.SourceOff != null && dtu_item.SourceOn != null && dtu_item.SourceOff.Object.Equals(dtu_item.SourceOn.Object))
                    {
                        result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.WrongDTUConfigInputsAreEqual, kp.Object, dtu_item.Object));
                    }

                // Входы off нигде еще не используются
                if (dtu_item.SourceOff != null && dtu_items.Any(o => dtu_item != o && ((o.SourceOff != null && o.SourceOff.Object.Equals(dtu_item.SourceOff.Object) || (o.SourceOn != null && o.SourceOn.Object.Equals(dtu_item.SourceOff.Object))))))
                {
                    // The self-exclusion dtu_item != o means an item whose own on and off inputs
                    // coincide is reported only as InputsAreEqual, not as already used; if X and Y
                    // share an off input, both X and Y get this finding.
                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.WrongDTUConfigInputOffAlreadyUse, kp.Object, dtu_item.Object));
                }

                // Входы on нигде еще не используются
                if (dtu_item.SourceOn != null && dtu_items.Any(o => dtu_item != o && ((o.SourceOff != null && o.SourceOff.Object.Equals(dtu_item.SourceOn.Object) || (o.SourceOn != null && o.SourceOn.Object.Equals(dtu_item.SourceOn.Object))))))
                {
                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.WrongDTUConfigInputOnAlreadyUse, kp.Object, dtu_item.Object));
                }

                // Должно быть привязано оборудование
                if (dtu_item.Parent == null)
                {
                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.WrongDTUConfigDeviceNotDefined, kp.Object, dtu_item.Object));
                }

                // Address 0 is skipped; with X and Y both at address 5, each gets a finding, and
                // the two stay distinct in Problem.Equals because their linked objects differ.
                if (dtu_item.GetIoaCommonDefault() != 0 && dtu_items.Any(o => dtu_item != o && o.GetIoaCommonDefault() == dtu_item.GetIoaCommonDefault()))
                {
                    result.Add(new Problem(this, kp.Object, Severity.Error, ProblemType.WrongDTUConfigAddressAreEqual, kp.Object, dtu_item.Object));
                }
            }
            return result;
        }
    }
}
