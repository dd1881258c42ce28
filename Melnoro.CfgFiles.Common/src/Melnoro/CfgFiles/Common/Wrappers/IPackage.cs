/*
 * A package of named files: add, fetch, count or clear them, save or load the package, and extract
 * the files to a directory.
 */
using System.Collections.Generic;

namespace Melnoro.CfgFiles.Common.Wrappers
{
  public interface IPackage
  {
    string Filename { get; }
    int CountFiles();
    void Clear();
    void AddFile(string filename, byte[] fileData);
    byte[] GetFile(string filename);
    bool SavePackage(string filename);
    IEnumerable<string> SaveFilesTo(string dirOutput, string pathController = "");
    bool LoadPackage(string filename);
  }
}
