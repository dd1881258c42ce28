/*
 * Writes etc/userinit into etcDir as a shell script: a shebang, a header with the controller's MAC
 * address, the user's commands line by line and a blank line. Carriage returns are removed and the
 * text is encoded in code page 1251.
 */
using System.IO;
using System.Text;
using Melnoro.CfgFiles.Common.Wrappers.Sh;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.Etc
{
	internal static class Userinit
	{
		internal static void FromModel(Controller kp, string etcDir)
		{
			var userInit = new StringBuilder();
			userInit.AppendLine("#!/bin/sh");
			userInit.AppendLine(ShellWrapper.HeaderFile(kp.Config.MACAddress, "Custom script. Enter the text below"));

			var commands = kp.Config.UserinitCommands;
			if (!string.IsNullOrWhiteSpace(commands))
			{
				foreach (var command in commands.Split('\n'))
					userInit.AppendLine(command);
			}
			userInit.AppendLine();

			File.WriteAllBytes(ExtensionsPath.CombineWin(etcDir, Path.GetFileName("/etc/userinit")),
				Encoding.GetEncoding(1251).GetBytes(userInit.ToString().Replace("\r",string.Empty)));
		}
	}
}
