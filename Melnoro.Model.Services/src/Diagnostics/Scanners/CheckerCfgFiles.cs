/*
 * Turns problems already recorded on a controller model into warning-level Problem entries for the
 * diagnostics scan. DetectProblems looks up the controller through the workspace and walks five
 * problem collections in a fixed order. Each entry is tagged with a ProblemType that names the
 * collection it came from. Cancellation and an empty outcome both return null, not an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grid;
using Melnoro.Model.KP;

// ReSharper disable SwitchStatementMissingSomeCases
// ReSharper disable PossibleInvalidOperationException
namespace Melnoro.Model.Services.Diagnostics.Scanners
{
    public class CheckerCfgFiles : IProblemScanner
    {
        private readonly Workspace _workspace;

        public CheckerCfgFiles(Workspace workspace)
        {
            _workspace = workspace;
        }

        #region IProblemScanner Members

        public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
        {
            // Both IsController and IsDevice must hold; if either fails, the scanner reports
            // nothing for this object.
            if (!@object.IsController()) return null;
            if (!@object.IsDevice()) return null;

            var controller = _workspace.ControllerByObject(@object);
            if (controller == null)
                return null;

            var problemResult = new List<Problem>();
            foreach (var problem in controller.CfgLoadProblems)
            {
                // On cancellation, entries already collected are dropped and null is returned, so
                // a caller cannot tell a cancelled scan from a clean one.
                if (cancellationToken.IsCancellationRequested)
                    return null;
                problemResult.Add(new Problem(this, controller.Object, Severity.Warning, ProblemType.ConfigFilesToModel,
                    problem));
            }

            foreach (var problem in controller.CfgSaveProblems)
            {
                if (cancellationToken.IsCancellationRequested)
                    return null;
                problemResult.Add(new Problem(this, controller.Object, Severity.Warning, ProblemType.ModelToConfigFiles,
                    problem));
            }

            foreach (var problem in controller.CustomProblems)
            {
                if (cancellationToken.IsCancellationRequested)
                    return null;
                problemResult.Add(new Problem(this, controller.Object, Severity.Warning, ProblemType.CustomProblem,
                    problem));
            }

            foreach (var problem in controller.CustomAffectedProblems)
            {
                if (cancellationToken.IsCancellationRequested)
                    return null;
                // These entries are attached to the object in each pair's Value, not to the
                // controller. The pair's Key fills the argument that the other loops fill with the
                // item itself.
                problemResult.Add(new Problem(this, problem.Value, Severity.Warning, ProblemType.CustomProblem,
                    problem.Key));
            }

            foreach (var problem in controller.CfgPropProblems)
            {
                if (cancellationToken.IsCancellationRequested)
                    return null;
                // Each tuple is split into two separate arguments for a WrongValue problem.
                problemResult.Add(new Problem(this, controller.Object, Severity.Warning, ProblemType.WrongValue,
                    problem.Item1, problem.Item2));
            }

            // Null stands for "no problems", so callers must handle null rather than expect an
            // empty sequence.
            if (!problemResult.Any())
                return null;
            return problemResult;
        }

        #endregion
    }
}
