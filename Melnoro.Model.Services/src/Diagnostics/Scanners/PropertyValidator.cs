using System.Collections.Generic;
using System.Threading;
using Grid;
using Melnoro.Model.KP;

namespace Melnoro.Model.Services.Diagnostics.Scanners
{
  /// <summary>
  /// Reports every property of the object whose value fails validation against its definition and
  /// ranges.
  /// </summary>
  public class PropertyValidator : IProblemScanner
  {
    private readonly Workspace _workspace;

    public PropertyValidator(Workspace workspace)
    {
      _workspace = workspace;
    }

    public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
    {
      var controller = _workspace.ControllerByObject(@object);
      // Objects outside any controller produce no problems.
      if (controller == null)
        yield break;

      foreach (var property in @object.Properties)
      {
        switch (ValueValidation.ValidateValue(property.Definition, property.Value, property.Ranges))
        {
          // The zero value of ValidationResult counts as valid.
          case default(ValidationResult):
            break;
          case ValidationResult.OutOfRange:
            yield return new Problem(this, controller.Object, Severity.Error,
              ProblemType.OutOfRange, @object, property.Definition.Type);
            break;
          case ValidationResult.TooLong:
            yield return new Problem(this, controller.Object, Severity.Error,
              ProblemType.ValueIsTooLong, @object, property.Definition.Type);
            break;
          case ValidationResult.TooShort:
            yield return new Problem(this, controller.Object, Severity.Error,
              ProblemType.ValueIsTooShort, @object, property.Definition.Type);
            break;
          // Any other result, including values added to ValidationResult later, is reported as a
          // generic wrong value.
          default:
            yield return new Problem(this, controller.Object, Severity.Error,
              ProblemType.WrongValue, @object, property.Definition.Type);
            break;
        }
      }
    }
  }
}
