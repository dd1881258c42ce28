/*
 * Implements ISourceService with the paths from DefaultStrings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melnoro.Model.Services.Iec61850
{
	public class SourceService : ISourceService
	{
		public string GetContentOfSclTemplateFile()
		{
			return File.ReadAllText(DefaultStrings.PathToDefaultTemplate);
		}

		public Task Run61850(params string[] args)
		{
			// Any running process named after the executable without its extension makes the call
			// throw before anything starts.
			var other = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(DefaultStrings.Executable));
			if (other != null && other.Count() > 0)
				throw new Exception("Executable is already running.");

			// The task completes when the process exits. The arguments are joined with single
			// spaces and not quoted, so an argument that contains a space reaches the executable
			// as several arguments.
			return Task.Factory.StartNew(() =>
			{
				var process = Process.Start(DefaultStrings.PathToExecutable, string.Join(" ", args));
				process.WaitForExit();
			});
		}
	}
}
