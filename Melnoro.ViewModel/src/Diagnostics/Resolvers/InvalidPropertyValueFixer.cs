/*
 * Offers a reset-to-default fix for problems about a bad property value. FixesFor yields that fix
 * only for the four value-related problem types, only when the problem names a property, and only
 * when that property's value differs from its definition's default. The fix delegate,
 * ResetToDefaultValue, writes the default back. For WrongValue problems it also removes the
 * object-and-property pair from the owning controller's CfgPropProblems and calls IncrementErrors
 * on that controller.
 */
using System.Collections;
using System.Collections.Generic;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Diagnostics;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.Diagnostics.Resolvers
{
    internal class InvalidPropertyValueFixer: IProblemResolver
    {
        private readonly Workspace _workspace;

        public InvalidPropertyValueFixer(Workspace workspace)
        {
            _workspace = workspace;
        }

        public IEnumerable<Fix> FixesFor(Problem problem)
        {
            switch (problem.Type)
            {
                case ProblemType.OutOfRange:
                case ProblemType.ValueIsTooLong:
                case ProblemType.ValueIsTooShort:
                case ProblemType.WrongValue:
                    if (problem.AffectedProperty.HasValue)
                    {
                        IPropertyBase prop = problem.AffectedObject[problem.AffectedProperty.Value];
                        // The fix is skipped when the value already equals the default, because a
                        // reset there would change nothing.
                        if (prop.Value.ValueEquals(prop.Definition.DefaultValue))
                            break;
                        yield return new Fix(Resources.FixResetToDefault, ResetToDefaultValue);
                    }
                    break;
            }
        }

        private bool ResetToDefaultValue(Problem problem)
        {
            // Returns false, changing nothing, when the problem names no property.
            if (!problem.AffectedProperty.HasValue || !problem.AffectedProperty.HasValue)
                return false;
            var property = problem.AffectedObject[problem.AffectedProperty.Value];
            property.Value = property.Definition.DefaultValue;
            // Wrong values read from the config files are also tracked on the controller, so the matching entry is
            // removed there after the reset.
            if (problem.Type == ProblemType.WrongValue)
            {
                var controller = _workspace.ControllerByObject(problem.Controller);
                if (controller != null)
                {
                    controller.CfgPropProblems.Remove(new System.Tuple<IObjectBase, PropertyType>(problem.AffectedObject, problem.AffectedProperty.Value));
                    controller.IncrementErrors();
                }
            }
            return true;
        }
    }
}
