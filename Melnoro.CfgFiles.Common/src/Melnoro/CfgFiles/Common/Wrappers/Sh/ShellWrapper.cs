/*
 * Static helpers for building shell script text: a header of "#### " comment lines, checks for
 * whether a line invokes a given command, and appending a blank or sleep line to a line list
 * without doubling them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.CfgFiles.Common.Wrappers.Sh
{
	public static class ShellWrapper
	{
		private const int FormatVersionFile = 2;

		public static string HeaderFile(string mac, string text=null)
		{
			var result = string.Empty;
			if (!string.IsNullOrWhiteSpace(mac))
				result = result + ("#### MAC: " + mac) + "\n";
			result = result + ("#### Version: " + 2) + "\n";

			if (!string.IsNullOrWhiteSpace(text))
			{
				result = result + ("#### " + text) + "\n";
			}
			return result;
		}
		/// <summary>
		/// The trailing space is required, so for name "ls" both "ls -l" and "/bin/ls -l" match but
		/// "lsof" does not.
		/// </summary>
		public static bool ProcessSystem(string line, string name)
		{
			return line.StartsWith(name + " ")
				|| line.StartsWith("/bin/" + name + " ");
		}
		public static bool ProcessDirTM(string line, string name)
		{
			return line.StartsWith(name + " ")
				|| line.StartsWith("./" + name + " ")
				|| line.StartsWith("/TM/" + name + " ");
		}
		/// <summary>
		/// Does nothing on an empty list, and adds no blank line after a blank or sleep line.
		/// </summary>
		public static void AddEmpty(List<string> lines)
		{
			if (lines.Any() == false)
				return;
			var last = lines.LastOrDefault();
			if (!string.IsNullOrWhiteSpace(last) && !last.StartsWith("sleep"))
				lines.Add(string.Empty);
		}
		public static void AddSleep(List<string> lines, string sleep)
		{
			if (lines.Any() == false)
				return;
			var last = lines.LastOrDefault();
			if (string.IsNullOrWhiteSpace(last) || !last.StartsWith("sleep"))
				lines.Add(sleep);
		}
	}
}
