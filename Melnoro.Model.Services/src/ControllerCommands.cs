/*
 * Builds the text of shell commands for the controller's Linux shell. Nothing here runs them;
 * callers such as ControllerScripts join them into scripts. Paths and names are inserted as given,
 * without quoting, except in ChmodFile and WriteCustomFile, which put paths in single quotes. Some
 * results end with a newline and some do not, so a caller that joins several commands must add
 * separators where one is missing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Grid;

namespace Melnoro.Model.Services
{
    public static class ControllerCommands
    {

        public static string RenameFile(string source, string destination)
        {
            string strRenameFormat = "mv -v -f {0} {1}" + "\n";
            string strRenameCommand = string.Format(strRenameFormat, source, destination);
            return (strRenameCommand);
        }

        public static string RemoveFile(string @file, bool viewRes = true, bool force = false)
        {
            string sview = string.Empty;
            string sforce = string.Empty;
            if (viewRes == true) sview = "-v";
            if (force) sforce = "-f";
            // With the defaults the result is rm -v, two spaces, the name and a newline. The shell
            // treats the extra space as an ordinary separator.
            string strRemoveCommand = "rm " + sview + " " + sforce + " " + file + "\n";
            return (strRemoveCommand);
        }

        public static string ChmodFile(string @file, int mode)
        {
            // The mode is written as decimal digits and chmod reads them as octal, so pass 755
            // rather than 493 for rwxr-xr-x.
            string commandFormat = "chmod -v {0} '{1}'";
            string modeStr = mode.ToString();
            return string.Format(commandFormat, modeStr, file);
        }

        public static string CreateFolder(string folder)
        {
            string strCommand = "mkdir " + folder + "\n";
            return (strCommand);
        }

        public static string CreateFolders(string folder)
        {
            string strCommand = "mkdir -p " + folder + "\n";
            return (strCommand);
        }

        public static string RemoveFolder(string folder)
        {
            string strCommand = "rm -R " + folder + "\n";
            return (strCommand);
        }

        #region Команды bash
        public static string Shutdown()
        {
            return "shutdown -f";
        }

        public static string Reboot(bool forLinux)
        {
            // Targets that are not Linux get a bare shutdown command instead of reboot.
            return forLinux? "reboot":"shutdown";
        }

        public static string CheckFileExistCommand(string filePath)
        {
            // The command prints exist or notfound, so the caller can read the result from the
            // command output.
            return "if [ -f " + filePath +" ]; then echo exist; else echo notfound; fi";
        }

        public static string CheckFreeSpaceCommand()
        {
            return "df";
        }

        public static string CheckStartedProcessesCommand()
        {
            return "ps";
        }

        public static string CopyFile(string source, string destination)
        {
            return "cp -f " + source + " " + destination + "\n";
        }

        public static string EchoSession(int session)
        {
            // The backquotes make the shell put the output of date into the echoed line.
            return string.Format("echo [Session {0}, `date`]", session);
        }

        public static string CheckFilesInDirectory(string directoryName, bool recusive, bool exList, bool dirSlash)
        {
            string R = recusive ? "R" : string.Empty;
            string l = exList ? "l" : string.Empty;
            string p = dirSlash ? "p" : string.Empty;

            string ks = l + R + p;
            // Options are joined in the order l, R, p, so recursive plus extended listing gives ls
            // -lR dir. With no options the dash is left out.
            if (!string.IsNullOrWhiteSpace(ks))
                ks = "-" + ks;

            return "ls " + ks + " " + directoryName;
        }

        public static string CheckFiles(IEnumerable<string> fileNames)
        {
            var sb = new StringBuilder("ls");
            // With no names the result is just ls, which lists the current directory.
            if (fileNames.IsNullOrEmpty())
                return sb.ToString();
            foreach (var fn in fileNames)
            {
                sb.Append(" ");
                sb.Append(fn);
            }
            return sb.ToString();
        }

        public static string CheckTM1CsvFiles()
        {
            return "ls /TM/*.1.csv";
        }

        public static string CheckTestDetect()
        {
            return "ls /test/detect";
        }

        public static string SysinitFile()
        {
            return "/etc/config/sysinit";
        }

        public static string ViewFile(string fileName)
        {
            return "cat " + fileName + "\n";
        }

        public static string GetExtendedInfoOnProduct()
        {
            return "/test/detect";
        }

        public static string StartInstallBootRam()
        {
            return "/ram/melnoro -boot;";
        }
        #endregion

        public static string ViewSysinitFile()
        {
            return ViewFile(SysinitFile());
        }

        public static string MD5Hash(string destFilePath)
        {

            // Produces two lines, the checksum and a long listing of the same path, so the file
            // size can be checked as well.
            string strPrFormat = "md5sum {0}\nls -l {0}\n";
            return string.Format(strPrFormat, destFilePath);
        }

        public static string WriteCustomFile(string destFilePath, byte[] content, int encoding, bool createDirectory = true)
        {
            // The content is decoded with the given code page and appended as text after the
            // header.
            string str = Encoding.GetEncoding(encoding).GetString(content);
            string fileName = Path.GetFileName(destFilePath);
            string folder = Path.GetDirectoryName(destFilePath);
            string command = createDirectory ? ("mkdir -p " + folder + "\n") : string.Empty;
            // The header is a self-extracting script. dd copies the script file itself ($0) byte
            // by byte, starting just past the header; exit stops the shell before it reaches the
            // payload; and # is the last header character.
            command += "dd if=$0 of='" + destFilePath + "' bs=1 skip=***\nchmod 0777 '" + destFilePath + "'\nexit\n#";
            int length = command.Length;
            // The skip value is the header length including the #, so dd starts at the first
            // payload character. For headers under 1000 characters, the three-digit count is as
            // wide as the *** placeholder, so the replacement keeps the length it encodes.
            command = command.Replace("***", length.ToString("000"));
            command += str;
            return command;
        }
    }
}
