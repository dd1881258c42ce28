/*
 * Adapts UfParser to the IPackage interface so a uf container can be filled, saved and unpacked
 * like the other packages. Files added by name become CSV parts whose kind is chosen by name
 * prefix; the container type is fixed at construction and only changes when LoadPackage reads a
 * file of another type.
 */
namespace Melnoro.CfgFiles.Common.Wrappers
{
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using Common.Wrappers.Uf;
  using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
  using Strings;

  /// <summary>
  /// Представляет упакованный в формат uf набор данных
  /// </summary>
  public class UfPackage : IPackage
  {
    private readonly UfParser _parserUf;

    protected UfPackage(TypeUf type, string filename)
    {
      this.Filename = filename;
      this._parserUf = new UfParser { TypeConfig = type };
    }

    public string Filename { get; }

    public int CountFiles()
    {
      return this._parserUf.Data.Count;
    }

    public void Clear()
    {
      this._parserUf.Data.Clear();
    }

    public void AddFile(string filename, byte[] fileData)
    {
      // Names starting with "devs." become device CSV parts, "chans." channel CSV parts, and all
      // others other CSV parts. Unlike the dictionary-based packages, adding a name twice keeps
      // both parts, and GetFile returns the first.
      var file = new UfPartCsv { Filename = filename, FileData = fileData }; 
      if (filename.StartsWith("devs."))
      {
        file.Ident = ETypeFile.DeviceCsv;
      }
      else if (filename.StartsWith("chans."))
      {
        file.Ident = ETypeFile.ChannelCsv;
      }
      else
      {
        file.Ident = ETypeFile.OtherCsv;
      }

      this._parserUf.Data.Add(file);
    }

    public byte[] GetFile(string filename)
    {
      return this._parserUf.Data.FirstOrDefault(uf => uf.Filename == filename)?.FileData;
    }

    public bool SavePackage(string filename)
    {
      var directory = Path.GetDirectoryName(filename);
      if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
      {
        Directory.CreateDirectory(directory);
      }

      // The file is created before content is checked, so an empty package leaves an empty file on
      // disk and returns false.
      using (var openStream = File.Create(filename))
      using (var stream = this.ToStream())
      {
        if (stream != null)
        {
          var bytes = new byte[stream.Length];
          // SaveToStream leaves its stream at the end, so it is rewound before reading.
          stream.Position = 0;
          stream.Read(bytes, 0, bytes.Length);
          openStream.Write(bytes, 0, bytes.Length);
          return true;
        }
      }

      return false;
    }

    public IEnumerable<string> SaveFilesTo(string dirOutput, string pathController)
    {
      dirOutput = dirOutput.CombineWin(pathController);
      if (!Directory.Exists(dirOutput))
      {
        Directory.CreateDirectory(dirOutput);
      }

      var files = new List<string>(this._parserUf.Data.Count);
      foreach (var data in this._parserUf.Data)
      {
        // Every part's name is reported whatever SaveToDir returns.
        data.SaveToDir(dirOutput);
        files.Add(pathController.CombineUnix(data.Filename));
      }
      return files;

    }

    public bool LoadPackage(string filename)
    {
      return this._parserUf.LoadFile(filename);
    }

    private Stream ToStream()
    {
      // Null tells SavePackage that the package is empty.
      return this._parserUf.Data.Any() ? this._parserUf.SaveToStream() : null;
    }

    internal IList<IUfPart> Data => this._parserUf.Data;

    internal void AddFile(IUfPart file)
    {
      this._parserUf.Data.Add(file);
    }
  }
}
