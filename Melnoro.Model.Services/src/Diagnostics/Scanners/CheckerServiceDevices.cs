/*
 * Checks a controller device object for how its radio clocks and operator panels are placed. For
 * each of these device types it reports two kinds of limit problem: other agents sharing an
 * interface with such a device, and more than one such device on the controller. Objects that are
 * not controllers or devices, or that resolve to no controller, yield null rather than an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;

namespace Melnoro.Model.Services.Diagnostics.Scanners
{
  public class CheckerServiceDevices : IProblemScanner
  {
    private readonly Workspace _workspace;

    public CheckerServiceDevices(Workspace workspace)
    {
      _workspace = workspace;
    }

    public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
    {
      if (!@object.IsController()) return null;
      if (!@object.IsDevice()) return null;

      var result = new List<Problem>();
      var kp     = _workspace.ControllerByObject(@object);
      if (kp == null) return null;

      CheckDev<AgentRadioClock>(kp, result, cancellationToken);
      CheckCount<AgentRadioClock>(kp, result);

      CheckDev<AgentPanelOperator>(kp, result, cancellationToken);
      CheckCount<AgentPanelOperator>(kp, result);

      return result;
    }

    public void CheckDev<T>(Controller kp, List<Problem> result, CancellationToken cancellationToken)
      where T : AgentDevice
    {
      foreach (InterfaceKP interfaceKp in kp.Interfaces())
      {
        // Interfaces with no T device are skipped. On the rest, the first T device is the
        // reference, and every other agent on that interface, whatever its type, is reported
        // against it with limit 0.
        if (!interfaceKp.Agents<T>().Any()) continue;
        T device = interfaceKp.Agents<T>().FirstOrDefault();

        result.AddRange(
          interfaceKp.Agents()
            .Where(dev => !dev.Equals(device))
            .Select(d => new LimitProblem(this, kp.Object, Severity.Error,
                                          ProblemType.TheChannelShouldBeOnlyOneTypeDevice,
                                          device.Object, d.Object,
                                          0)));
      }
    }

    public void CheckCount<T>(Controller kp, List<Problem> result)
      where T : AgentDevice
    {
      T[] list = kp.Agents<T>();
      // With two or more T devices, the first is kept and each extra one is reported with limit 1.
      // For example, three radio clocks give two problems.
      if (list.Count() <= 1) return;

      T device = list.FirstOrDefault();

      result.AddRange(
        list.Where(dev => !dev.Equals(device))
            .Select(d => new LimitProblem(this, kp.Object, Severity.Error,
                                          ProblemType.ExceededTheNumberDevicesOfType,
                                          device.Object, d.Object,
                                          1)));
    }
  }
}
