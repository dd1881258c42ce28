/*
 * Finds a process's Windows performance counter instance name by scanning every Process-category
 * instance for a matching ID Process value. It then builds a % Processor Time counter for that
 * instance.
 */
using System;
using System.Diagnostics;

namespace Thread.Utils
{
	public static class Performance
	{
		public const String ProcessCategoryName = "Process";
		public const String ProcessIdCounterName = "ID Process";
		public const String CpuUsageCounterName = "% Processor Time";

		public static String GetProcessInstanceName(int pid)
		{
			var cat = new PerformanceCounterCategory(ProcessCategoryName);

			foreach (var instance in cat.GetInstanceNames())
			{
				using (var cnt = new PerformanceCounter(ProcessCategoryName, ProcessIdCounterName, instance))
				{
					// The first instance whose raw ID matches wins. Each probe counter is disposed
					// after it is read.
					if ((int)cnt.RawValue == pid)
						return instance;
				}
			}
			// Thrown when no instance carries the ID, for example after the process has exited.
			throw new ArgumentException(String.Format("Could not find performance counter for Process ID = {0}", pid), "pid");
		}
		public static PerformanceCounter CreateCpuUsageCounterForCurrentProcess()
		{
			return CreateCpuUsageCounterByInstanceName(GetProcessInstanceName(Process.GetCurrentProcess().Id));
		}
		public static PerformanceCounter CreateCpuUsageCounterByInstanceName(String instanceName)
		{
			return new PerformanceCounter(ProcessCategoryName, CpuUsageCounterName, instanceName);
		}
		public static PerformanceCounter CreateCpuUsageCounterByProcessId(int pid)
		{
			return CreateCpuUsageCounterByInstanceName(GetProcessInstanceName(pid));
		}
	}
}
