/*
 * Wraps single commands from ControllerCommands into complete sh scripts and turns script text
 * into file content. Each script builder writes the HeadScript shebang first and then appends one
 * command. GetScriptsFileData encodes the text with the caller's encoding and packs it, together
 * with a file name, into FileData.
 */
using System.Text;
using Melnoro.CfgFiles.Common;
using Melnoro.Model.KP.Task.TM;

namespace Melnoro.Model.Services
{
    public static class ControllerScripts
    {
        /// <summary>
        /// This must be appended first, because a shebang line only takes effect at the very start
        /// of the file.
        /// </summary>
        public static void HeadScript(StringBuilder script)
        {
            script.Append("#!/bin/sh\n");
        }

        /// <summary>
        /// Копирование файла
        /// </summary>
        /// <param name="source">Откуда</param>
        /// <param name="destination">Куда</param>
        public static string CopyFile(string source, string destination)
        {
            StringBuilder script = new StringBuilder();
            HeadScript(script);
            script.Append(ControllerCommands.CopyFile(source, destination));
            return script.ToString();
        }

        public static string CheckTM1CsvFiles()
        {
            StringBuilder script = new StringBuilder();
            HeadScript(script);
            script.Append(ControllerCommands.CheckTM1CsvFiles());
            return script.ToString();
        }

        public static FileData GetScriptsFileData(Encoding encode, string fileName, string scriptData)
        {
            byte[] contents = GetScriptBytes(encode, scriptData);
            return new FileData { Name = fileName, Content = contents };
        }

        public static byte[] GetScriptBytes(Encoding encode, string scriptData)
        {
            return encode.GetBytes(scriptData);
        }
    }
}
