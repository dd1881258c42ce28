/*
 * For CP2-group controllers, checks each TII subblock for having more distinct polling periods
 * among its discrete inputs than allowed. DetectProblems returns null in four cases: the
 * controller is not CP2, the instance is not a ControllerCP2, there are no TII subblocks, or the
 * scan is cancelled. Otherwise it returns the list, which can be empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Subblocks;

namespace Melnoro.Model.Services.Diagnostics.Scanners
{
    public class CheckerSubBlockTii : IProblemScanner
    {
        /// <summary>
        /// The upper limit on distinct non-zero polling periods in one subblock. It is also passed
        /// into each reported problem.
        /// </summary>
        private const int MaxCountDifferentPollingPeriod = 6;

        private readonly Workspace _workspace;

        public CheckerSubBlockTii(Workspace workspace)
        {
            _workspace = workspace;
        }

        #region IProblemScanner Members

        public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
        {
            if (!@object.IsController()) return null;
            if (!@object.IsDevice()) return null;
            List<Problem> result = new List<Problem>();
            Controller kp = _workspace.ControllerByObject(@object);
            // Both the group check and the cast below must succeed before any subblock is
            // examined.
            if (kp == null || kp.ModificationType.GroupOnly() != KP_Group.CP2)
                return null;
            ControllerCP2 ukp2230 = kp as ControllerCP2;
            if (ukp2230 == null)
                return null;
            SubblocTII2[] tiis = ukp2230.TM.GetSubblocs().ToArray().OfType<SubblocTII2>().ToArray();
            if (!tiis.Any())
                return null;
            foreach (SubblocTII2 tii in tiis)
            {
                if (cancellationToken.IsCancellationRequested)
                    return null;
                CheckCountPorogs(kp, tii, result, cancellationToken);
            }

            return result;
        }

        #endregion

        /// <summary>
		/// контроль количества разных периодов опроса выше допустимого
		/// </summary>
		private void CheckCountPorogs(Controller kp, SubblocTII2 tii, List<Problem> result, CancellationToken cancellationToken)
        {
            // Zero periods are not counted. Periods 0,1,2,3,4,5,6 give six distinct non-zero
            // values and pass, while a seventh distinct value fails.
            if (
                tii.DiscreteInputs().Select(t => t.PeriodMeasure).Distinct().Where(p => p != 0).Count() <=
                MaxCountDifferentPollingPeriod)
                return;
            // When the limit is exceeded, every discrete input of the subblock is reported, not
            // just the subblock once.
            foreach (SubInputTII input in tii.DiscreteInputs())
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                result.Add(new LimitProblem(this, kp.Object, Severity.Error,
                    ProblemType.ExceededTheNumberPollingPeriod, tii.Object, input.Object,
                    MaxCountDifferentPollingPeriod));
            }
        }
    }
}
