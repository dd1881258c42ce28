/*
 * Detects duplicate information object addresses inside a controller's addressing tables. Only
 * controllers that support addressing tables and have addressing configured are checked. Both the
 * regular tables and the default tables pass through CheckProblemsFor, which groups each table's
 * units by address and reports neighbouring duplicates. A cancelled scan returns null, while
 * objects that fail the preconditions get a shared empty list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.KP.Interfaces;

namespace Melnoro.Model.Services.Diagnostics.Scanners
{
  public class TableAddressingScanner : IProblemScanner
  {
    private readonly List<Problem> _dummy;
    private readonly Workspace     _workspace;

    public TableAddressingScanner(Workspace workspace)
    {
      _dummy     = new List<Problem>();
      _workspace = workspace;
    }

    public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
    {
      var model = _workspace.ModelByObject(@object);
      if (model == null) return _dummy;

      var controller = model as Controller;
      // Any failed precondition returns the shared empty list rather than null, so only
      // cancellation makes DetectProblems return null.
      if (controller == null || !controller.SupportAddressingTables()
          || controller.Addressing == null || !controller.Addressing.IsExistAddressing) return _dummy;

      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();

      var result = new List<Problem>();

      if (!controller.Addressing.Tables.IsNullOrEmpty())
        foreach (TableAddressing table in controller.Addressing.Tables)
          CheckProblemsFor(table, controller, result, cancellationToken);

      if (cancellationToken.IsCancellationRequested) return null;

      if (!controller.Addressing.DefaultTables.IsNullOrEmpty())
        foreach (TableAddressing table in controller.Addressing.DefaultTables)
          CheckProblemsFor(table, controller, result, cancellationToken);

      if (cancellationToken.IsCancellationRequested) return null;

      stopwatch.Stop();
      return result;
    }

    private void CheckProblemsFor(TableAddressing table, Controller controller, List<Problem> problems,
                                  CancellationToken cancellationToken)
    {
      if (cancellationToken.IsCancellationRequested) return;

      var addressingUnits = table.GetAddressingUnits();
      if (addressingUnits.IsNullOrEmpty()) return;

      // Grouping happens within one table, so equal addresses in different tables are not compared
      // with each other.
      var group = addressingUnits.GroupBy(a => a.AddressObjInf);
      foreach (var objInfGrouping in @group)
      {
        if (cancellationToken.IsCancellationRequested) return;

        var units = objInfGrouping.ToArray();
        if (units.IsNullOrEmpty() || units.Length == 1) continue;
        // Adjacent pairs are reported, so a group of n units gives n-1 problems. For example,
        // units A, B and C at one address yield A with B and B with C.
        for (var i = 0; i < units.Length - 1; ++i)
        {
          var left  = units[i];
          var right = units[i + 1];

          AddProblem(problems, controller, left, right);
        }

      }
    }

    private void AddProblem(List<Problem> problems, Controller controller,
                            AddressingUnit left, AddressingUnit right)
    {
      if (problems == null || controller == null || left == null || right == null) return;

      var scanProperty = left.CommonProperties.AddressObjInf;
      // The problem takes its type from the left unit's address property. If that property is
      // absent, nothing is reported for the pair.
      if (scanProperty == null) return;

      problems.Add(new Problem(this, controller.Object, Severity.Error, ProblemType.SameValues,
                               left.Object, right.Object,
                               scanProperty.Definition.Type));
    }
  }
}
