/*
 * Keeps a set of named files in memory, keyed by name, and writes them out as loose files under a
 * per-controller output folder. AddFile replaces any entry with the same name, GetFile returns
 * null for an unknown name, and SaveFilesTo returns each written name joined to pathController
 * with CombineUnix rather than the disk path.
 */
namespace Melnoro.CfgFiles.Common.Wrappers
{
  using System.Collections.Generic;
  using System.IO;
  using Melnoro.Strings;

  public class CsvPackage : IPackage
  {
    /// <summary>
    /// File contents keyed by name; the names are used directly as file names when saving.
    /// </summary>
    private readonly Dictionary<string, byte[]> _files;

    public CsvPackage()
    {
      Filename = string.Empty;

      this._files = new Dictionary<string, byte[]>();
    }

    public string Filename { get; }

    public int CountFiles()
    {
      return this._files.Count;
    }

    public void Clear()
    {
      this._files.Clear();
    }

    public void AddFile(string filename, byte[] fileData)
    {
      this._files[filename] = fileData;
    }

    public byte[] GetFile(string filename)
    {
      return this._files.TryGetValue(filename, out var data) ? data : null;
    }

    public bool SavePackage(string filename)
    {
      return false;
    }

    public IEnumerable<string> SaveFilesTo(string dirOutput, string pathController)
    {
      // The output folder is dirOutput joined with pathController through CombineWin, and it is
      // created if it is missing.
      dirOutput = dirOutput.CombineWin(pathController);
      if (!Directory.Exists(dirOutput))
      {
        Directory.CreateDirectory(dirOutput);
      }
      var files = new List<string>(this._files.Count);
      foreach (var pair in this._files)
      {
        File.WriteAllBytes(Path.Combine(dirOutput, pair.Key), pair.Value);
        files.Add(pathController.CombineUnix(pair.Key));
      }
      return files;

    }

    public bool LoadPackage(string filename)
    {
      return false;
    }
  }
}
