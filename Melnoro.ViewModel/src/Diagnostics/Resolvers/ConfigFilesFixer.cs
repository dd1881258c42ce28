/*
 * Offers a "mark" fix that dismisses recorded configuration problems. MarkFix resolves the
 * controller through the workspace, then removes the matching entry from one of the controller's
 * problem collections. The load, save and custom collections are keyed by the problem's text
 * message; the property collection is keyed by an (object, property) pair. After that, it
 * increments the controller's error counter.
 */
using System;
using System.Collections.Generic;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Diagnostics;
using Melnoro.Strings.Properties;
using Tuple = System.Tuple;

namespace Melnoro.ViewModel.Diagnostics.Resolvers
{
    class ConfigFilesFixer : IProblemResolver
    {
        private readonly Workspace _workspace;

        public ConfigFilesFixer(Workspace workspace)
        {
            _workspace = workspace;
        }

        public IEnumerable<Fix> FixesFor(Problem problem)
        {
            switch (problem.Type)
            {
                case ProblemType.ModelToConfigFiles:
                case ProblemType.ConfigFilesToModel:
                // These three types get the fix with no further condition.
                case ProblemType.CustomProblem:                    
                    yield return new Fix(Resources.FixMarkProblem, MarkFix);
                    break;
                case ProblemType.WrongValue:
                    if (problem.AffectedProperty != null && problem.AffectedProperty != null)
                    {
                        var prop = problem.AffectedObject[problem.AffectedProperty.Value];
                        // The fix is offered only when the current value differs from the
                        // definition's default value. A value that equals its default produces no
                        // fix.
                        if (!prop.Value.ValueEquals(prop.Definition.DefaultValue))
                            yield return new Fix(Resources.FixMarkProblem, MarkFix);
                    }
                    break;
            }
        }

        private bool MarkFix(Problem problem)
        {
            var controller = _workspace.ControllerByObject(problem.Controller);
            // Without a controller, false is returned before any collection or counter is touched.
            if (controller == null)
                return false;

            switch (problem.Type)
            {
                case ProblemType.ModelToConfigFiles:
                    controller.CfgSaveProblems.Remove(problem.TextMessage);
                    break;
                case ProblemType.ConfigFilesToModel:
                    controller.CfgLoadProblems.Remove(problem.TextMessage);
                    break;
                case ProblemType.WrongValue:
                    // System.Tuple compares its components with Equals, so only an entry for this
                    // same object and property is removed.
                    controller.CfgPropProblems.Remove(new Tuple<Grid.IObjectBase, Grid.PropertyType>(problem.AffectedObject, problem.AffectedProperty.Value));
                    break;
                case ProblemType.CustomProblem:
                    controller.CustomProblems.Remove(problem.TextMessage);
                    break;
            }
            // Runs for every problem type that reaches this point, including types the switch does
            // not handle.
            controller.IncrementErrors();
            return true;
        }
    }
}
