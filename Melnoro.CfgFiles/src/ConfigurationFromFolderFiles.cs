/*
 * Copies a named file from the FolderFiles.Path folder into a TM subfolder of a given directory,
 * and returns a TM-relative path to the copy, or null when the source file does not exist.
 */
using System.IO;

using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Files;
using Melnoro.Strings;

namespace Melnoro.CfgFiles
{

    public static class ConfigurationFromFolderFiles
    {
        public static string CopyToFolderTM_ByName(string filename, string dir)
        {
            string fileTM = Path.Combine(FolderFiles.Path, filename);

            if (File.Exists(fileTM))
            {
                string dirTM = dir.CombineWin("/TM");
                if (!Directory.Exists(dirTM))
                {
                    Directory.CreateDirectory(dirTM);
                }
                // Passing true overwrites an earlier copy, so calling this again with the same
                // name replaces the file instead of throwing.
                File.Copy(fileTM, Path.Combine(dirTM, filename), true);
                return "/TM".CombineUnix(filename);
            }
            return null;
        }
    }
}
