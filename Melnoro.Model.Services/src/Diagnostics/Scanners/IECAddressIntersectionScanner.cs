/*
 * Finds information object addresses that collide within a controller's per-channel address maps.
 * The full map set is built once. Every address entry holding more than one item is checked by
 * comparing only its first and last items, so items in between are never paired. A pair of I/O
 * points that both sit on union modules is tolerated when accounting is not GOST. AddProblem
 * resolves each item to its address property and owning object before reporting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Grid;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Extensions;

namespace Melnoro.Model.Services.Diagnostics.Scanners
{
  public class IECAddressIntersectionScanner : IProblemScanner
  {
    /// <summary>
    /// One instance is reused across calls for objects that are not controllers, so anything added
    /// to it would appear in later results.
    /// </summary>
    private readonly List<Problem> _dummy;
    private readonly Workspace     _workspace;

    public IECAddressIntersectionScanner(Workspace workspace)
    {
      _dummy     = new List<Problem>();
      _workspace = workspace;
    }

    public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
    {
      var model = _workspace.ModelByObject(@object);
      if (model == null) return _dummy;

      var controller = model as Controller;
      if (controller == null) return _dummy;

      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();

      bool gostAccount = controller.Accounting.GOST();

      List<Problem> result = new List<Problem>();

      var maps = IoaStorage.GetMapIoaIec870(controller, IoaStorage.ModeMap.FullMap);

      // Channels beyond the number of maps returned are skipped rather than indexed, so a map list
      // shorter than MaxChannels is tolerated.
      for (var channel = 0; channel < ExtensionBaseInfo.MaxChannels(controller); channel++)
      {
        // On cancellation the scan returns null rather than a partial list.
        if (cancellationToken.IsCancellationRequested) return null;
        if (channel >= maps.Count()) continue;

        var map = maps[channel];
        if (!map.Any()) continue;

        foreach (var interior in map)
        {
          if (cancellationToken.IsCancellationRequested) return null;
          // Only entries where two or more items share an address can collide.
          if (interior.Value.Count <= 1) continue;

          var left  = interior.Value.First();
          var right = interior.Value.Last();

          if (IsAllowAccount(gostAccount, left, right))
            continue;

          AddProblem(result, controller, channel, left, right);
        }

      }

      stopwatch.Stop();

      return result;
    }

    private static bool IsAllowAccount(bool gostAccount, object left, object right)
    {
      bool UchetUnionIoaDevice(EModule dev)
      {
        return dev == EModule._10X_Union
               || dev == EModule._10X_Union_ARMArcFlashProtection_v1_3_1;
      }

      // The exemption applies only without GOST accounting, and only when both items are I/O
      // points whose TOIs resolve to one of the two union modules. Any other pair is reported.
      if (gostAccount == false)
      {
        var leftIo = left as InputOutput;
        if (leftIo != null)
        {
          var rightIo = right as InputOutput;
          if (rightIo != null)
          {
            var leftToi  = leftIo.GetToi();
            var rightToi = rightIo.GetToi();
            if (leftToi != null && rightToi != null &&
                UchetUnionIoaDevice(leftToi.Module)
                && UchetUnionIoaDevice(rightToi.Module))
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    private void AddProblem(List<Problem> problems, Controller controller, int center, object left, object right)
    {
      IPropertyBase leftIoaProperty;
      IObjectBase   leftObject;
      var           leftIoa = left as InputOutput;
      // An I/O point's address for this channel is looked up by number. Any other item is
      // unwrapped to a property, and that property's owner becomes the reported object.
      leftIoaProperty = leftIoa == null ? GetProperty(left) : leftIoa.AddressByNumber(center);
      if (leftIoa != null) leftObject  = leftIoa.Object;
      else if (leftIoaProperty != null) leftObject = leftIoaProperty.Owner;
      else leftObject                              = null;

      IPropertyBase rightIoaProperty;
      IObjectBase   rightObject;
      var           rightIoa = right as InputOutput;
      rightIoaProperty  = rightIoa == null ? GetProperty(right) : rightIoa.AddressByNumber(center);
      if (rightIoa != null) rightObject = rightIoa.Object;
      else if (rightIoaProperty != null) rightObject = rightIoaProperty.Owner;
      else rightObject                                = null;

      // If only one side resolved to a property, a problem naming just that side's object is
      // added, with the left side preferred. If neither side resolved, nothing is reported.
      if (leftIoaProperty == null || rightIoaProperty == null)
      {
        if (leftIoaProperty != null && leftObject != null)
          problems.Add(new Problem(this, controller.Object, Severity.Error,
            ProblemType.SameValues, leftObject, leftIoaProperty.Definition.Type));
        else
        if (rightIoaProperty != null && rightObject != null)
          problems.Add(new Problem(this, controller.Object, Severity.Error,
            ProblemType.SameValues, rightObject, rightIoaProperty.Definition.Type));
        return;
      }

      // Only pairs whose address values compare equal are reported. When the left item is an I/O
      // point, the left object is listed first; otherwise the right object comes first.
      var same = leftIoaProperty.Value == rightIoaProperty.Value;
      if (leftIoa != null && same)
      {
        problems.Add(new Problem(this, controller.Object, Severity.Error,
          ProblemType.SameValues, leftObject, rightObject, leftIoaProperty.Definition.Type));
        return;
      }

      if (same)
        problems.Add(new Problem(this, controller.Object, Severity.Error,
          ProblemType.SameValues, rightObject, leftObject, rightIoaProperty.Definition.Type));
    }

    private static IPropertyBase GetProperty(object left)
    {
      // Map records wrap a parameter, so they are unwrapped before the cast. Anything that is not
      // a property yields null.
      if (left is IoaStorage.IoaMapRecord)
        left = ((IoaStorage.IoaMapRecord) left).Parameter;

      return left as IPropertyBase;
    }
  }
}
